/*
 * Writes log entries for the process both to a file named after the main module plus ".log" and to
 * standard error. One lazily created instance serializes writers by locking on itself. Each write
 * opens the file in append mode, writes, and closes it again, and a named semaphore held between
 * open and close lets processes with the same module name share the file. Entries are either
 * multi-line exception dumps or one-line messages tagged with severity and the caller's source
 * location.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace RscOptimizedRmtIFace {
	public class Log {
		public const Severity High = Severity.High;
		public const Severity Med = Severity.Med;
		public const Severity Low = Severity.Low;
		public const Severity Info = Severity.Info;
		private static Log instance;
		private static Object instanceLock = new Object();
		private TextWriter outp;
		private string logFileName;
		private Semaphore fileLock;

		protected Log() {
			logFileName = Process.GetCurrentProcess ().MainModule.ModuleName + ".log";
			// Initial and maximum count of 1 make the named semaphore act as a single-holder lock
			// shared by every process that opens the same name.
			fileLock = new Semaphore (1, 1, "File lock: " + logFileName);
		}

		~Log() {
			if (outp != null) {
				outp.Close ();
			}
		}

		void OpenFile() {
			lock (this) {
				if (outp == null) {
					try {
						fileLock.WaitOne ();
					} catch (Exception) {
					}
					try {
						outp = new StreamWriter (File.Open (logFileName, FileMode.Append));
					} catch (Exception) {
						// No CloseFile follows a failed open, so the semaphore is released here.
						fileLock.Release ();
						throw;
					}
				}
			}
		}

		void CloseFile() {
			lock (this) {
				if (outp != null) {
					try {
						outp.Close ();
						// Clearing the writer makes the next OpenFile reopen the file.
						outp = null;
					} finally {
						try {
							fileLock.Release ();
						} catch (Exception) {
						}
					}
				}
			}
		}

		public static Log Instance {
			get {
				// Double-checked: the outer test skips the lock once the instance exists, the
				// inner test stops two threads that both saw null from creating two instances.
				if (instance == null) {
					lock (instanceLock) {
						if (instance == null) {
							instance = new Log ();
						}
					}
				}
				return instance;
			}
		}

		public void Write(Exception ex) {
			Write (ex, Severity.High);
		}

		public void Write(Exception ex, Severity sev) {
			lock (this) {
				OpenFile ();
				try {
					outp.WriteLine ("-------------- Stack Trace Begin ------------");
					outp.WriteLine ("[Time stamp: {0}]", DateTime.Now);
					outp.WriteLine ("[Severity: {0}]", sev);
					outp.WriteLine (ex.GetType ().ToString ());
					outp.WriteLine (ex.Message);
					outp.WriteLine (ex.StackTrace);
					outp.WriteLine ("-------------- Stack Trace End --------------");
				} finally {
					CloseFile ();
				}

				Console.Error.WriteLine ("-------------- Stack Trace Begin ------------");
				Console.Error.WriteLine ("[Time stamp: {0}]", DateTime.Now);
				Console.Error.WriteLine ("[Severity: {0}]", sev);
				Console.Error.WriteLine (ex.GetType ().ToString ());
				Console.Error.WriteLine (ex.Message);
				Console.Error.WriteLine (ex.StackTrace);
				Console.Error.WriteLine ("-------------- Stack Trace End --------------");
			}
		}

		public void Write(string msg, Severity sev) {
			lock (this) {
				// Frame 1 is the method that called Write; file and line are only present when
				// debug symbols are available, otherwise the entry falls back to type and method
				// name.
				StackFrame f = new StackFrame(1, true);
				string sevMsg = "";
				bool fileInfo = true;
				string mName = f.GetMethod ().Name;
				string tName = f.GetMethod ().DeclaringType.ToString ();

				if (String.IsNullOrEmpty (f.GetFileName ())) {
					fileInfo = false;
				}

				switch (sev) {
				case Severity.High:
					sevMsg = "High";
					break;
				case Severity.Info:
					sevMsg = "Info";
					break;
				case Severity.Low:
					// The leading space pads " Low" and " Med" to four characters like "High" and
					// "Info", keeping the columns aligned.
					sevMsg = " Low";
					break;
				case Severity.Med:
					sevMsg = " Med";
					break;
				}
				if (fileInfo) {
					OpenFile ();
					try {
						// Placeholders are out of order on purpose: {3} and {4} are file name and
						// line, {2} the message, giving e.g. "[time, High, Foo.cs(42)]: msg".
						outp.WriteLine ("[{0}, {1}, {3}({4})]: {2}", DateTime.Now, sevMsg, msg, 
							Path.GetFileName (f.GetFileName ()), f.GetFileLineNumber ());
					} finally {
						CloseFile ();
					}
					Console.Error.WriteLine ("[{0}, {1}, {3}({4})]: {2}", DateTime.Now, sevMsg, msg, 
						Path.GetFileName (f.GetFileName ()), f.GetFileLineNumber ());
				} else {
					OpenFile ();
					try {
						// Here {4} is the type and {3} the method, printed as "Type.Method".
						outp.WriteLine ("[{0}, {1}, {4}.{3}]: {2}", DateTime.Now, sevMsg, msg, 
							mName, tName);
					} finally {
						CloseFile ();
					}
					Console.Error.WriteLine ("[{0}, {1}, {4}.{3}]: {2}", DateTime.Now, sevMsg, msg, 
						mName, tName);
				}
			}
		}
	}
}
