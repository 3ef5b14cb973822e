/*
 * Tests ServerWrap against a fresh StandIn for each test: reading the server and its two boxes,
 * following box and online events, and waiting through a server restart. The last test runs the
 * example program as its own process and checks its output and exit code.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using RscOptimizedRmtIFace.Wrappers;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	public class ServerWrapTests : IDisposable
	{
		private StandIn standIn = new StandIn ();

		public void Dispose ()
		{
			standIn.Dispose ();
		}

		[Fact]
		public void ConnectsToTheServer ()
		{
			ServerWrap server = standIn.Connect ();

			Assert.Equal (standIn.Server.Guid, server.Guid);
			Assert.Equal (standIn.Server.HostName, server.HostName);
			Assert.True (server.IsOnline);
			Assert.Equal (new[] { standIn.Box (0).Guid, standIn.Box (1).Guid },
				Array.ConvertAll (server.Boxes, b => b.Guid));
		}

		[Fact]
		public void FollowsTheServersEvents ()
		{
			ServerWrap server = standIn.Connect ();
			Recorder recorder = new Recorder ();
			server.AttachServerListener (recorder);

			Guid added = standIn.Server.AddBox ().Guid;
			recorder.WaitFor ("BoxAdded " + added);
			// The server starts with two boxes, so the added one is third.
			Assert.Equal (added, server.Boxes [2].Guid);

			Guid removed = standIn.Box (0).Guid;
			standIn.Server.RemoveBox (removed);
			recorder.WaitFor ("BoxRemoved " + removed);
			Assert.Equal (2, server.Boxes.Length);

			standIn.Server.SetOnline (false);
			recorder.WaitFor ("Online False");
		}

		[Fact]
		public async Task ReconnectsWhenTheServerComesBack ()
		{
			ServerWrap server = standIn.Connect ();
			Recorder recorder = new Recorder ();
			server.AttachServerListener (recorder);
			standIn.Stop ();

			// HostName blocks while the server is down, so it runs on a task; losing the race
			// against the two-second delay shows the call is still waiting.
			Task<string> call = Task.Run (() => server.HostName);
			// The call has failed and waits to try again.
			Assert.NotSame (call, await Task.WhenAny (call, Task.Delay (2000)));
			standIn.Start (2);
			Assert.Equal (standIn.Server.HostName, await call);

			// The new server knows the wrapper's listener.
			Guid added = standIn.Server.AddBox ().Guid;
			recorder.WaitFor ("BoxAdded " + added);
		}

		[Fact]
		public void AClientEndsWithExitCodeZero ()
		{
			// Runs the example program against this test's server URL and reads all of its output
			// before waiting for it to exit.
			Process example = StandIn.Run ("RscExample.exe", standIn.Url);
			string output = example.StandardOutput.ReadToEnd ();
			example.WaitForExit ();

			Assert.Contains ("Event: lock holder", output);
			// The wrappers' finalizers run at exit, when the remote calls in them fail.
			Assert.Equal (0, example.ExitCode);
		}
	}
}
