/*
 * Connects as a remoting client to a control-box server whose URL is the first argument, prints
 * the server and its boxes, then works the first box and its power-button signal through the
 * wrapper types. A TCP channel with its own server sink is registered first, so the server can
 * call back into this process when Printer is attached as a listener. Each property set or method
 * call on a wrapper is a remote call to the box, and each change it causes comes back
 * asynchronously as a Printer event, which prints the wrapper's current value.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using RscOptimizedRmtIFace;
using RscOptimizedRmtIFace.Wrappers;

namespace RscExample
{
	/// <summary>
	/// Usage: RscExample.exe tcp://127.0.0.1:port/RscServer. Connects to the control-box server and
	/// works the first box.
	/// </summary>
	public static class Program
	{
		public static void Main (string[] args)
		{
			// A channel of our own, so the server can call our listeners back.
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider ();
			// Full lets the server sink accept the object references that arrive in the server's
			// callbacks; the default Low level would refuse them.
			formatter.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable props = new Hashtable ();
			// Port 0 asks the system for any free port, and bindTo keeps the callback socket on
			// the loopback address, so only a server on the same machine can reach it.
			props ["port"] = 0;
			props ["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel (new TcpChannel (props, null, formatter), false);

			// Activator.GetObject only builds a proxy without contacting the server, so a wrong
			// URL first fails at the reads on the next line.
			ServerWrap server = new ServerWrap ((IServer)Activator.GetObject (typeof(IServer), args [0]));
			Console.WriteLine ("Server {0} on {1}, online: {2}", server.Guid, server.HostName, server.IsOnline);
			foreach (ControlBoxWrap b in server.Boxes) {
				Console.WriteLine ("Box {0}: {1}, {2}", b.Guid, b.UserLabel, b.BoxStatus);
			}

			// Throws if the server reports no boxes.
			ControlBoxWrap box = server.Boxes [0];
			Printer printer = new Printer ();
			box.AttachListener (printer);
			Console.WriteLine ("{0}, KVM '{1}', USB {2}, {3} signals, serial port {4}",
				box.Description, box.KvmAddress, box.UsbMuxState, box.NumSignals, box.InternalSerialPortName);
			box.UserLabel = "Bench " + Environment.UserName;
			// The same user name is passed to Lock and Unlock; the pause between them leaves time
			// for the lock-holder event to print.
			box.Lock (Environment.UserName, Environment.MachineName, "ext. 1234");
			Thread.Sleep (500);
			box.Unlock (Environment.UserName);

			SignalWrap power = box.GetSignal (SignalID.FPButtonPower);
			power.AttachListener (printer);
			power.State = SignalState.ButtonPressed;
			power.Label = "Power button";
			Console.WriteLine ("{0} ({1}): {2}, {3}, label '{4}'",
				power.SignalID, power.GenericName, power.SignalType, power.State, power.Label);
			// The events come on the thread pool; give them time to arrive.
			Thread.Sleep (500);
		}

		/// <summary>
		/// One object serves as both box and signal listener, so it is attached to the box and to
		/// the power signal alike; each handler reads the new value back from the wrapper passed
		/// in.
		/// </summary>
		private class Printer : IControlBoxWrapListener, ISignalWrapListener
		{
			public void BoxStatusChanged (ControlBoxWrap source)
			{
				Console.WriteLine ("Event: status {0}", source.BoxStatus);
			}

			public void LockHolderChanged (ControlBoxWrap source)
			{
				Console.WriteLine ("Event: lock holder '{0}' on {1}", source.LockHolder, source.LockHost);
			}

			public void UserLabelChanged (ControlBoxWrap source)
			{
				Console.WriteLine ("Event: user label '{0}'", source.UserLabel);
			}

			public void KvmAddressChanged (ControlBoxWrap source)
			{
				Console.WriteLine ("Event: KVM address '{0}'", source.KvmAddress);
			}

			public void UsbMuxChanged (ControlBoxWrap source)
			{
				Console.WriteLine ("Event: USB mux {0}", source.UsbMuxState);
			}

			public void SignalStateChanged (SignalWrap source)
			{
				Console.WriteLine ("Event: {0} state {1}", source.SignalID, source.State);
			}

			public void SignalLabelChanged (SignalWrap source)
			{
				Console.WriteLine ("Event: {0} label '{1}'", source.SignalID, source.Label);
			}

			public void SignalAssertionTypeChanged (SignalWrap source)
			{
				Console.WriteLine ("Event: {0} assertion type {1}", source.SignalID, source.AssertionType);
			}
		}
	}
}
