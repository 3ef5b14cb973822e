// Stand-in for the control-box server, which commands hardware boxes and is not part of this project.
using System;
using System.Collections.Generic;
using System.Threading;
using RscOptimizedRmtIFace;

namespace RscServerStub
{
	/// <summary>
	/// A plain stand-in for the control-box server: it holds stand-in boxes instead of hardware and
	/// tells its listeners when a box is added or removed or when it goes online or offline.
	/// </summary>
	public class StubServer : MarshalByRefObject, IServer
	{
		private Guid guid = new Guid ("5e7e0000-0000-0000-0000-000000000001");
		private List<StubControlBox> boxes = new List<StubControlBox> ();
		private Listeners<IServerListener> listeners = new Listeners<IServerListener> ();
		private bool online = true;
		private int boxesMade;
		private Timer pingTimer;

		public StubServer ()
		{
			// The pings renew the listeners' leases on the clients.
			pingTimer = new Timer ((object o) => Ping (), null, 30000, 30000);
		}

		/// <summary>
		/// No lease: the server lives as long as the process.
		/// </summary>
		public override object InitializeLifetimeService ()
		{
			return null;
		}

		public void AttachServerListener (IServerListener l)
		{
			listeners.Attach (l);
		}

		public void DetachServerListener (IServerListener l)
		{
			listeners.Detach (l);
		}

		public Guid Guid
		{
			get
			{
				return guid;
			}
		}

		public bool IsOnline
		{
			get
			{
				return online;
			}
		}

		public string HostName
		{
			get
			{
				return Environment.MachineName;
			}
		}

		public BoxPropertyGroup[] GetAllBoxPropertyGroups ()
		{
			lock (boxes) {
				return boxes.ConvertAll (b => b.GetProperties ()).ToArray ();
			}
		}

		/// <summary>
		/// Null for a guid that the server does not know.
		/// </summary>
		public IControlBox GetBox (Guid boxGuid)
		{
			lock (boxes) {
				return boxes.Find (b => b.Guid == boxGuid);
			}
		}

		public int GetNumBoxes ()
		{
			lock (boxes) {
				return boxes.Count;
			}
		}

		public IControlBox GetBox (int index)
		{
			lock (boxes) {
				return boxes [index];
			}
		}

		/// <summary>
		/// The n-th box made gets the same guid at every start, so clients find their boxes again
		/// after a restart.
		/// </summary>
		public StubControlBox AddBox ()
		{
			StubControlBox box;
			lock (boxes) {
				boxesMade++;
				box = new StubControlBox (new Guid (boxesMade, 0, 0, new byte [8]), boxesMade);
				boxes.Add (box);
			}
			listeners.Notify ((IServerListener l) => l.BoxAdded (this, box));
			return box;
		}

		public void RemoveBox (Guid boxGuid)
		{
			StubControlBox box = (StubControlBox)GetBox (boxGuid);
			lock (boxes) {
				boxes.Remove (box);
			}
			listeners.Notify ((IServerListener l) => l.BoxRemoved (this, box));
		}

		public void SetOnline (bool online)
		{
			this.online = online;
			ServerStatus status = online ? ServerStatus.Online : ServerStatus.Offline;
			listeners.Notify ((IServerListener l) => l.ServerStatusChanged (this, status));
		}

		private void Ping ()
		{
			listeners.Notify ((IServerListener l) => l.Ping (this));
			lock (boxes) {
				boxes.ForEach (b => b.Ping ());
			}
		}
	}
}
