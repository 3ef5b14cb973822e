/*
 * Tests Log.Instance, which writes to a file named after the process's main module plus ".log" and
 * echoes to stderr. The tests share that file, and one of them puts a directory in its place, so
 * the Log collection stops them from running in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using RscOptimizedRmtIFace;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	/// <summary>
	/// Alone, since one test here keeps the log file from being opened.
	/// </summary>
	[CollectionDefinition ("Log", DisableParallelization = true)]
	public class LogCollection
	{
	}

	[Collection ("Log")]
	public class LogTests
	{
		[Fact]
		public void AppendsMessagesAndExceptionsToTheFileAndStderr ()
		{
			string file = Process.GetCurrentProcess ().MainModule.ModuleName + ".log";
			// The log is appended to across runs, so only text after this length is checked.
			long start = File.Exists (file) ? new FileInfo (file).Length : 0;
			TextWriter stderr = Console.Error;
			StringWriter echo = new StringWriter ();
			Console.SetError (echo);
			try {
				Log.Instance.Write ("log test message", Severity.Low);
				Log.Instance.Write (new InvalidOperationException ("log test failure"), Severity.Med);
			} finally {
				Console.SetError (stderr);
			}

			string written;
			// ReadWrite sharing lets the file open even while the log still has it open for
			// writing.
			using (FileStream f = File.Open (file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				f.Seek (start, SeekOrigin.Begin);
				written = new StreamReader (f).ReadToEnd ();
			}
			foreach (string text in new string[] { written, echo.ToString () }) {
				Assert.Contains (",  Low, ", text);
				Assert.Contains ("]: log test message", text);
				Assert.Contains ("[Severity: Med]", text);
				Assert.Contains ("System.InvalidOperationException" + Environment.NewLine + "log test failure", text);
			}
		}

		[Fact]
		public void AFileThatCannotBeOpenedDoesNotBlockLaterWrites ()
		{
			string file = Process.GetCurrentProcess ().MainModule.ModuleName + ".log";
			File.Delete (file);
			// A directory under the file's name makes the log's open fail.
			Directory.CreateDirectory (file);
			try {
				Assert.ThrowsAny<Exception> (() => Log.Instance.Write ("not written", Severity.Low));
			} finally {
				Directory.Delete (file);
			}

			// Run as a task with a five-second wait, so a write that blocks after the failed one
			// fails the test instead of hanging the run.
			Task write = Task.Run (() => Log.Instance.Write ("written", Severity.Low));
			Assert.True (write.Wait (5000));
			Assert.Contains ("]: written", File.ReadAllText (file));
		}
	}
}
