using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using RscOptimizedRmtIFace.Wrappers;
using RscServerStub;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	/// <summary>
	/// The stand-in server of stubs/ in a process of its own on a free port of 127.0.0.1, so that its
	/// boxes and the test's listeners cross a real TCP channel: within one process remoting hands
	/// over the objects themselves.
	/// </summary>
	public class StandIn : IDisposable
	{
		static StandIn ()
		{
			// The test process's one channel, on which the stand-in calls the listeners back.
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider ();
			formatter.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable props = new Hashtable ();
			props ["port"] = 0;
			props ["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel (new TcpChannel (props, null, formatter), false);
		}

		private Process process;
		private int port;
		public string Url;

		public StandIn ()
		{
			TcpListener free = new TcpListener (IPAddress.Loopback, 0);
			free.Start ();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop ();
			Start (2);
		}

		/// <summary>
		/// Runs a program of the test's own folder under Mono: xunit runs a shadow copy of each
		/// assembly, without the programs beside it.
		/// </summary>
		public static Process Run (string program, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo ("mono", "\"" +
				Path.Combine (AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			return Process.Start (start);
		}

		public void Start (int boxes)
		{
			process = Run ("RscServerStub.exe", port + " " + boxes);
			Url = process.StandardOutput.ReadLine ();
		}

		public void Stop ()
		{
			if (!process.HasExited) {
				process.Kill ();
			}
			process.WaitForExit ();
		}

		public void Dispose ()
		{
			Stop ();
		}

		/// <summary>
		/// The stand-in as another client sees it, with the members that only a test calls.
		/// </summary>
		public StubServer Server
		{
			get
			{
				return (StubServer)Activator.GetObject (typeof(StubServer), Url);
			}
		}

		public StubControlBox Box (int index)
		{
			return (StubControlBox)Server.GetBox (index);
		}

		public ServerWrap Connect ()
		{
			return new ServerWrap ((IServer)Activator.GetObject (typeof(IServer), Url));
		}
	}

	/// <summary>
	/// Records each event with the values that its source shows when it comes.
	/// </summary>
	public class Recorder : IServerWrapListener, IControlBoxWrapListener, ISignalWrapListener
	{
		private List<string> events = new List<string> ();

		private void Add (string e)
		{
			lock (events) {
				events.Add (e);
				Monitor.PulseAll (events);
			}
		}

		/// <summary>
		/// Waits up to ten seconds for the event, and takes it off the list.
		/// </summary>
		public void WaitFor (string e)
		{
			lock (events) {
				while (!events.Remove (e)) {
					Assert.True (Monitor.Wait (events, 10000), "No event " + e + " in: " + string.Join ("; ", events));
				}
			}
		}

		public void BoxAdded (ServerWrap source, ControlBoxWrap box)
		{
			Add ("BoxAdded " + box.Guid);
		}

		public void BoxRemoved (ServerWrap source, ControlBoxWrap box)
		{
			Add ("BoxRemoved " + box.Guid);
		}

		public void ServerStatusChanged (ServerWrap source)
		{
			Add ("Online " + source.IsOnline);
		}

		public void BoxStatusChanged (ControlBoxWrap source)
		{
			Add ("BoxStatus " + source.BoxStatus);
		}

		public void LockHolderChanged (ControlBoxWrap source)
		{
			Add ("LockHolder " + source.LockHolder + " " + source.LockHost + " " + source.LockHolderContactString);
		}

		public void UserLabelChanged (ControlBoxWrap source)
		{
			Add ("UserLabel " + source.UserLabel);
		}

		public void KvmAddressChanged (ControlBoxWrap source)
		{
			Add ("KvmAddress " + source.KvmAddress);
		}

		public void UsbMuxChanged (ControlBoxWrap source)
		{
			Add ("UsbMux " + source.UsbMuxState);
		}

		public void SignalStateChanged (SignalWrap source)
		{
			Add (source.SignalID + " state " + source.State);
		}

		public void SignalLabelChanged (SignalWrap source)
		{
			Add (source.SignalID + " label " + source.Label);
		}

		public void SignalAssertionTypeChanged (SignalWrap source)
		{
			Add (source.SignalID + " assertion type " + source.AssertionType);
		}
	}
}
