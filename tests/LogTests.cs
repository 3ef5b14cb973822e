using System;
using System.Diagnostics;
using System.IO;
using RscOptimizedRmtIFace;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	public class LogTests
	{
		[Fact]
		public void AppendsMessagesAndExceptionsToTheFileAndStderr ()
		{
			string file = Process.GetCurrentProcess ().MainModule.ModuleName + ".log";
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
	}
}
