/*
 * Checks SignalWrap against a fresh StandIn for each test. The first test sets a signal on the
 * StubControlBox before connecting and reads it through the wrapper, then sets it through the
 * wrapper and reads it back from the box. The second test makes changes on the box from outside
 * and waits for the matching events through a Recorder attached to the wrapper.
 */
using System;
using RscOptimizedRmtIFace.Wrappers;
using RscServerStub;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	public class SignalWrapTests : IDisposable
	{
		private StandIn standIn = new StandIn ();

		public void Dispose ()
		{
			standIn.Dispose ();
		}

		[Fact]
		public void ReadsAndSetsTheSignalAsTheBoxHasIt ()
		{
			StubControlBox stub = standIn.Box (0);
			// Set before Connect, so the wrapper's first values come from the box.
			stub.SetSignalAssertionType (SignalID.LedPower, AssertionType.ActiveLow);
			stub.SetSignalLabel (SignalID.LedPower, "power LED");
			stub.SetSignalState (SignalID.LedPower, SignalState.LedOn);
			SignalPropertyGroup expected = stub.GetSignalProperties (SignalID.LedPower);

			SignalWrap led = standIn.Connect ().Boxes [0].GetSignal (SignalID.LedPower);

			Assert.Equal (SignalID.LedPower, led.SignalID);
			Assert.Equal (expected.DefaultName, led.DefaultName);
			Assert.Equal (expected.GenericName, led.GenericName);
			Assert.Equal ("power LED", led.Label);
			Assert.Equal (SignalType.Led, led.SignalType);
			Assert.Equal (SignalState.LedOn, led.State);
			Assert.Equal (AssertionType.ActiveLow, led.AssertionType);

			led.State = SignalState.LedOff;
			led.Label = "status";
			Assert.Equal (SignalState.LedOff, stub.GetSignalState (SignalID.LedPower));
			Assert.Equal ("status", stub.GetSignalProperties (SignalID.LedPower).Label);
			// The StubControlBox raises an event only when the type changes, which keeps the
			// wrapper's answer to that event from starting a loop.
			led.AssertionType = AssertionType.ActiveHigh;
			Assert.Equal (AssertionType.ActiveHigh, stub.GetSignalAssertionType (SignalID.LedPower));
		}

		[Fact]
		public void EventsFollowTheBox ()
		{
			SignalWrap reset = standIn.Connect ().Boxes [0].GetSignal (SignalID.FPButtonReset);
			Recorder recorder = new Recorder ();
			reset.AttachListener (recorder);
			IControlBox other = standIn.Box (0);

			other.SetSignalState (SignalID.FPButtonReset, SignalState.ButtonPressed);
			recorder.WaitFor (SignalID.FPButtonReset + " state " + SignalState.ButtonPressed);
			other.SetSignalLabel (SignalID.FPButtonReset, "reset");
			recorder.WaitFor (SignalID.FPButtonReset + " label reset");
			// The signal is active-high until now, so this is a real change and raises the event
			// that WaitFor expects.
			other.SetSignalAssertionType (SignalID.FPButtonReset, AssertionType.ActiveLow);
			recorder.WaitFor (SignalID.FPButtonReset + " assertion type " + AssertionType.ActiveLow);
		}
	}
}
