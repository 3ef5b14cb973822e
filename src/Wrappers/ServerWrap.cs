using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;

namespace RscOptimizedRmtIFace.Wrappers
{
	/// <summary>
	/// A wrapper for the IServer physical, providing listener capability, automatic network reconnect
	/// features,
	/// and provides a tag, which allows for easy attachment of client data to each server wrapper. Removed
	/// a lot of the estranging factors of the IServer, like the index methods, and turned the
	/// box retrieval methods
	/// into properties, to make the programming easier.
	/// </summary>
	/// <remarks>
	/// Implementation notes: Try to use the LocalNotifier object to deal with notification of
	/// multiple listeners.
	/// </remarks>
	public class ServerWrap : IClientDataProvider
	{
		private IServer server = null;
		private IServerListener serverListener;
		private object tag;
		private Guid guid;
		private List<ControlBoxWrap> boxes;
		private string serverUri;

		#region Reconnect_logic
		// This function syncs up this object with the remoting server.
		public void Init(IServer server)
		{
			this.server = server;
			guid = server.Guid;
			// The URI is saved so a new proxy can be made with Activator.GetObject after the
			// connection is lost.
			serverUri = RemotingServices.GetObjectUri ((MarshalByRefObject)server);
			if (serverListener == null) {
				serverListener = new ServerListener (this);
			}
			server.AttachServerListener (serverListener);
			int numBoxes = server.GetNumBoxes ();
			if (boxes == null) {
				boxes = new List<ControlBoxWrap> ();
				for (int i = 0; i < numBoxes; i++) {
					boxes.Add (new ControlBoxWrap (server.GetBox (i), this));
				}
			}
		}

		delegate object RmtCallMethod();

		/// <summary>
		/// One direct attempt and then up to three reconnect attempts, each followed by a
		/// five-second pause when it fails.
		/// </summary>
		private object RmtCall(RmtCallMethod tryMethod) {
			Exception rc_e = null;
			try {
				return tryMethod ();
			} catch (System.Net.Sockets.SocketException) {
			} catch (System.Runtime.Remoting.RemotingException) {
			}
            for (int i = 0; i < 3; i++) {
                try {
                    rc_e = null;
					// GetObject does not connect, so a dead server shows up only in Init or in the
					// retried call.
					server = (IServer)Activator.GetObject (typeof(IServer), serverUri);
					Init (server);

					return tryMethod ();
				} catch (System.Net.Sockets.SocketException se) {
					rc_e = se;
				} catch (System.Runtime.Remoting.RemotingException re) {
					rc_e = re;
				}
				Log.Instance.Write ("Failed to execute a command " + rc_e.Message, Severity.Med);
				Thread.Sleep (5000);
			}
			if (rc_e != null) {
				throw rc_e;
			}
			// Not reached: a failing loop always leaves rc_e set.
			return null;
		}

		public bool IsOnline
		{
			get 
			{
				return (bool) RmtCall (
					() => {
							return server.IsOnline;
					}
				);
			}
		}
		#endregion

		// Constructs and initializes the new ServerWrap
		public ServerWrap(IServer server)
		{
			Init (server);
		}

		/// <summary>
		/// A failed detach is swallowed: the server may be gone, and a throw here ends the process.
		/// </summary>
		~ServerWrap() 
		{
			try {
				server.DetachServerListener (serverListener);
			} catch (Exception) {
			}
		}

		public object Tag
		{
			get
			{
				return tag;
			}

			set
			{
				tag = value;
			}
		}

		public Guid Guid 
		{
			get
			{
				return guid;
			}
		}

		private LocalNotifier<IServerWrapListener> notifier = new LocalNotifier<IServerWrapListener>();

		public void AttachServerListener(IServerWrapListener l) 
		{
			notifier.AttachListener (l);
		}

		public void DetachServerListener(IServerWrapListener l) 
		{
			notifier.DetachListener (l);
		}

		public ControlBoxWrap[] Boxes
		{
			get
			{
				lock (boxes) {
					return boxes.ToArray ();
				}
			}
		}

		private void AddBox(ControlBoxWrap box)
		{
			lock (boxes) {
				boxes.Add (box);
			}
		}

		private void RemoveBox(ControlBoxWrap box)
		{
			lock (boxes) {
				boxes.Remove (box);
			}
		}

		internal IControlBox GetBox(Guid boxGuid)
		{
			return (IControlBox)RmtCall (
				() => {
					return server.GetBox (boxGuid);
				}
			);
		}

		public string HostName
		{
			get
			{
				return (string) RmtCall (() => { 
					return server.HostName; 
				}
				);
			}
		}

		// The listener for the base server
		private class ServerListener : MarshalByRefObject, IServerListener
		{
			private ServerWrap server;

			public ServerListener(ServerWrap server)
			{
				this.server = server;
			}

			/// <summary>
			/// Same lease settings as the box listener: two minutes at first, thirty seconds of
			/// renewal on each call.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				ILease lease = (ILease)base.InitializeLifetimeService();
				lease.InitialLeaseTime = TimeSpan.FromMinutes(2.0);
				lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
				return lease;
			}

			public void Ping(IServer source)
			{
			}

			/// <summary>
			/// Boxes are matched by guid, not by proxy, since a proxy obtained again after
			/// reconnecting is a different object.
			/// </summary>
			private ControlBoxWrap FindBox (IControlBox box)
			{
				// The guid is a remote call, so it is read once and outside the lock.
				Guid boxGuid = box.Guid;
				lock (server.boxes) {
					foreach (ControlBoxWrap cb in server.boxes) {
						if (cb.Guid == boxGuid) {
							return cb;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// A box that is already known is not added twice, but listeners are still notified.
			/// </summary>
			public void BoxAdded(IServer source, IControlBox box)
			{
				ControlBoxWrap cbw = FindBox (box);
				if (cbw == null) {
					Log.Instance.Write ("Couldn't find box. Creating new one.", Severity.Info);
					cbw = new ControlBoxWrap (box, server);
					server.AddBox (cbw);
				}
				server.notifier.Notify ((IServerWrapListener l) => l.BoxAdded(server, cbw));
			}

			public void BoxRemoved(IServer source, IControlBox box)
			{
				ControlBoxWrap cbw = FindBox (box);
				if (cbw == null) {
					Log.Instance.Write ("Couldn't find box.", Severity.Med);
					return;
				}
				server.RemoveBox (cbw);
				server.notifier.Notify ((IServerWrapListener l) => l.BoxRemoved(server, cbw));
			}

			public void ServerStatusChanged(IServer source, ServerStatus status)
			{
				server.notifier.Notify ((IServerWrapListener l) => l.ServerStatusChanged(server));
			}
		}
	}
}
