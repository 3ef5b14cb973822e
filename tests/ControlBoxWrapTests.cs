/*
 * Checks ControlBoxWrap against StubControlBox objects that a fresh StandIn holds for each test.
 * xUnit makes a new instance of the class per test and calls Dispose after it. A test either sets
 * state on the StubControlBox and reads it through a wrapper from Connect, or goes the other way.
 * Events arrive on the thread pool, so they are awaited through a Recorder's WaitFor and not
 * asserted at once. Stop and Start restart the server to test reconnection.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using RscOptimizedRmtIFace.Wrappers;
using RscServerStub;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	public class ControlBoxWrapTests : IDisposable
	{
		private StandIn standIn = new StandIn ();

		public void Dispose ()
		{
			standIn.Dispose ();
		}

		[Fact]
		public void ReadsTheBoxsProperties ()
		{
			StubControlBox stub = standIn.Box (0);
			stub.SetKvmAddress ("kvm-7");
			stub.Lock ("ann", "host-a", "ext. 12");
			// Lock on the StubControlBox sets the holder and then the status, so Locked is
			// expected rather than the Available a new box starts with.
			BoxPropertyGroup expected = stub.GetProperties ();

			ControlBoxWrap box = standIn.Connect ().Boxes [0];

			Assert.Equal (expected.Guid, box.Guid);
			Assert.Equal (expected.Description, box.Description);
			Assert.Equal (expected.UserLabel, box.UserLabel);
			Assert.Equal ("kvm-7", box.KvmAddress);
			Assert.Equal ("ann", box.LockHolder);
			Assert.Equal ("host-a", box.LockHost);
			Assert.Equal ("ext. 12", box.LockHolderContactString);
			Assert.Equal (BoxStatus.Locked, box.BoxStatus);
			Assert.Equal (expected.UsbMuxState, box.UsbMuxState);
			Assert.Equal (stub.NumSignals, box.NumSignals);
			Assert.Equal (expected.InternalSerialPortName, box.InternalSerialPortName);
		}

		[Fact]
		public void SettingsGoToTheBox ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];

			box.UserLabel = "bench 3";
			box.KvmAddress = "kvm-3";
			box.UsbMuxState = UsbMuxState.Sut;

			// Read straight from the StubControlBox, which proves the setters reached the box and
			// were not only kept in the wrapper.
			BoxPropertyGroup stored = standIn.Box (0).GetProperties ();
			Assert.Equal ("bench 3", stored.UserLabel);
			Assert.Equal ("kvm-3", stored.KvmAddress);
			Assert.Equal (UsbMuxState.Sut, stored.UsbMuxState);
			Assert.Equal ("bench 3", box.UserLabel);
			Assert.Equal ("kvm-3", box.KvmAddress);
			Assert.Equal (UsbMuxState.Sut, box.UsbMuxState);
		}

		[Fact]
		public void LocksAndUnlocks ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			Recorder recorder = new Recorder ();
			box.AttachListener (recorder);

			box.Lock ("ann", "host-a", "ext. 12");
			recorder.WaitFor ("LockHolder ann host-a ext. 12");
			recorder.WaitFor ("BoxStatus Locked");
			Assert.Equal ("ann", standIn.Box (0).GetProperties ().LockHolder);

			box.Unlock ("ann");
			// Unlock sets holder, host and contact string to null, so the text after the event
			// name is three empty values.
			recorder.WaitFor ("LockHolder   ");
			recorder.WaitFor ("BoxStatus Available");
		}

		[Fact]
		public void RefusalsReachTheCallerAndChangeNothing ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			Recorder recorder = new Recorder ();
			box.AttachListener (recorder);
			box.Lock ("ann", "host-a", "ext. 12");
			recorder.WaitFor ("BoxStatus Locked");

			// ann holds the lock, so Lock and Unlock by bob are both refused and the holder stays
			// ann.
			Assert.Throws<RscCommandFailedException> (() => box.Lock ("bob", "host-b", "ext. 34"));
			Assert.Throws<RscCommandFailedException> (() => box.Unlock ("bob"));
			Assert.Equal ("ann", box.LockHolder);
			Assert.Equal ("host-a", box.LockHost);

			// SetStatus does not call CheckOnline, so the status can be set offline; after that
			// SetUserLabel and SetUsbMux throw from CheckOnline.
			standIn.Box (0).SetStatus (BoxStatus.Offline);
			recorder.WaitFor ("BoxStatus Offline");
			string label = box.UserLabel;
			Assert.Throws<RscCommandFailedException> (() => box.UserLabel = "refused");
			Assert.Throws<RscCommandFailedException> (() => box.UsbMuxState = UsbMuxState.Disabled);
			Assert.Equal (label, box.UserLabel);
			// Host is the USB mux state each StubControlBox starts with.
			Assert.Equal (UsbMuxState.Host, box.UsbMuxState);
		}

		[Fact]
		public void EventsFollowChangesByAnotherClient ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			Recorder recorder = new Recorder ();
			box.AttachListener (recorder);
			// The StubControlBox itself acts as a second client, so these changes reach the
			// wrapper only as events.
			IControlBox other = standIn.Box (0);

			other.SetUserLabel ("from elsewhere");
			recorder.WaitFor ("UserLabel from elsewhere");
			other.SetKvmAddress ("kvm-9");
			recorder.WaitFor ("KvmAddress kvm-9");
			other.SetUsbMux (UsbMuxState.Disconnected);
			recorder.WaitFor ("UsbMux Disconnected");
			other.Lock ("bob", "host-b", "ext. 34");
			recorder.WaitFor ("LockHolder bob host-b ext. 34");
			recorder.WaitFor ("BoxStatus Locked");
		}

		[Fact]
		public void SetsTheACPorts ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			Recorder recorder = new Recorder ();
			box.GetSignal (SignalID.AC_1).AttachListener (recorder);

			// Entry 0 goes to AC_1 and entry 1 to AC_2; the listener is on AC_1 only, so AC_2 is
			// checked on the box.
			box.SetACPorts (new[] { SignalState.AC_On, SignalState.AC_Off });

			recorder.WaitFor (SignalID.AC_1 + " state " + SignalState.AC_On);
			Assert.Equal (SignalState.AC_On, standIn.Box (0).GetSignalState (SignalID.AC_1));
			Assert.Equal (SignalState.AC_Off, standIn.Box (0).GetSignalState (SignalID.AC_2));
		}

		[Fact]
		public void PowerCycles ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			Assert.Equal (0, box.TotalPowerCycleTime ());

			// With 3 cycles, off time 5 growing by 5 up to 15, boot timeout 60 and AC to DC delay
			// 2, the StubControlBox adds 5+62, 10+62 and 15+62, a total of 216.
			box.PowerCycleStart (PwrCycleType.AC_DC, 3, 60, 5, 15, 5, 2);
			PwrCycleStatus status = box.PowerCyclePoll ();
			Assert.True (status.IsCyclingInProgress);
			Assert.Equal (PwrCycleType.AC_DC, status.CycleType);
			Assert.Equal (3, status.NumCycles);
			Assert.Equal (standIn.Box (0).TotalPowerCycleTime (), box.TotalPowerCycleTime ());
			Assert.NotEqual (0, box.TotalPowerCycleTime ());
			box.PowerCycleContinue ();

			box.PowerCycleStop ();
			Assert.False (box.PowerCyclePoll ().IsCyclingInProgress);
		}

		[Fact]
		public void ReconnectsToTheBoxThroughTheServer ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [0];
			SignalWrap led = box.GetSignal (SignalID.LedPower);
			Recorder recorder = new Recorder ();
			led.AttachListener (recorder);
			// Box guids come from the count of boxes made, so after a fresh start with two boxes
			// the first box has its old guid again.
			standIn.Stop ();
			standIn.Start (2);

			box.KvmAddress = "after restart";

			Assert.Equal ("after restart", standIn.Box (0).GetProperties ().KvmAddress);
			// The wrapper keeps its SignalWrap across the restart, and the listener attached
			// before the restart still gets the new server's event.
			Assert.Same (led, box.GetSignal (SignalID.LedPower));
			standIn.Box (0).SetSignalState (SignalID.LedPower, SignalState.LedOn);
			recorder.WaitFor (SignalID.LedPower + " state " + SignalState.LedOn);
		}

		[Fact]
		public void ACommandForABoxTheServerNoLongerKnowsFails ()
		{
			ControlBoxWrap box = standIn.Connect ().Boxes [1];
			standIn.Stop ();
			// Only one box after the restart, so the guid of the former second box is unknown and
			// GetBox by guid returns null.
			standIn.Start (1);

			Exception e = Record.Exception (() => box.KvmAddress = "nowhere");

			// Concatenating e puts the exception text into the failure message.
			Assert.True (e is RemotingException || e is SocketException, "" + e);
			Assert.Equal ("", box.KvmAddress);
			// Later calls fail with the same exception type as the failed set.
			Assert.Throws (e.GetType (), () => box.PowerCyclePoll ());
		}
	}
}
