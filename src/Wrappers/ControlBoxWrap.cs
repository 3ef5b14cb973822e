/*
 * Client-side proxy for one remote control box: it caches the box's properties and one SignalWrap
 * per signal, serves reads from that cache, and sends writes to the box through RmtCall. On a
 * socket or remoting failure, RmtCall asks the owning ServerWrap for the box again by guid,
 * re-runs Init on the new proxy and retries once. Init re-registers the lease sponsor, refreshes
 * the cache and reattaches the same BoxListener, whose callbacks from the server update the cache
 * and signal wrappers and then notify local listeners on the thread pool.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using RscOptimizedRmtIFace;

namespace RscOptimizedRmtIFace.Wrappers
{
	/// <summary>
	/// This is a client-side wrapper for the IControlBox interface, adding the concepts of listeners,
	/// arbitrary client data in a tag, and disconnection from a remote server. See the interface
	/// for more details.
	/// </summary>
	/// <remarks>
	/// Implementation note: Use the LocalNotifier object to generate and handle multicasts
	/// to multiple listeners.
	/// </remarks>
	public class ControlBoxWrap : IClientDataProvider
	{
		private IControlBox box;
		private ServerWrap server;
		private IControlBoxListener boxListener;
		private BoxPropertyGroup props;
		private SignalWrap[] signals;
		private object tag;
		private Guid guid;
		private int numSignals;
		/// <summary>
		/// While a proxy is registered, the sponsor renews its lease so the remote box is not
		/// collected between calls.
		/// </summary>
		private ClientSponsor sponsor = new ClientSponsor();
		private LocalNotifier<IControlBoxWrapListener> notifier = new LocalNotifier<IControlBoxWrapListener>();

		private void Init(IControlBox box, ServerWrap server)
		{
		    this.box = box;
			this.server = server;
			this.numSignals = box.NumSignals;
			sponsor.Register((MarshalByRefObject)box);
			props = box.GetProperties();
			SignalPropertyGroup[] boxSigProps = box.GetSignalPropertiesAll ();
			SignalStateGroup boxSignalStateGrp = props.SignalState;
			guid = props.Guid;
			// The first Init builds the signal wrappers; on reconnect the existing ones are kept,
			// so client tags and listeners on them survive, and only their state and label are
			// refreshed. The state refresh notifies only on change; the label refresh always
			// notifies.
			if (signals == null) {
				// Sized from the state group's NumSignals (18) while both loops run to
				// box.NumSignals, and boxSigProps is indexed by i, so it must hold at least
				// numSignals entries.
				signals = new SignalWrap[boxSignalStateGrp.NumSignals];

				for (int i = 0; i < numSignals; i++) {
					signals [i] = new SignalWrap (this, boxSigProps [i], boxSignalStateGrp);
				}
			} else {
				for (int i = 0; i < numSignals; i++) {
					SignalID sigId = signals [i].SignalID;
					signals [i].SetSignalState (boxSignalStateGrp.GetSignalAssertionState (sigId));
					signals [i].SetSignalLabel (boxSigProps [i].Label);
				}
			}
			// One listener object is reused across reconnects, so server callbacks keep reaching
			// this wrapper and its cache.
			if (boxListener == null) {
				boxListener = new BoxListener (this);
			}
			box.AttachListener (boxListener);
		}

		internal ControlBoxWrap(IControlBox box, ServerWrap server)
		{
			Init (box, server);
		}

		/// <summary>
		/// A failed clean-up is swallowed: the server may be gone, and a throw here ends the process.
		/// </summary>
		~ControlBoxWrap() 
		{
			try {
				box.DetachListener (boxListener);
				sponsor.Unregister ((MarshalByRefObject)box);
			} catch (Exception) {
			}
		}

		delegate object RmtCallMethod();

		/// <summary>
		/// Only socket and remoting failures lead to a reconnect; any other exception, such as
		/// RscCommandFailedException, leaves straight from the first attempt.
		/// </summary>
		private object RmtCall(RmtCallMethod tryMethod) {
			Exception first_e;
			try {
				return tryMethod ();
			} catch (System.Net.Sockets.SocketException se) {
				first_e = se;
			} catch (System.Runtime.Remoting.RemotingException re) {
				first_e = re;
			}
			Exception rc_e = null;
			IControlBox newBox;
			// This indicates that the connection to the server is gone.

			try {
				// ServerWrap.GetBox runs through the server wrapper's own RmtCall, which may
				// reconnect to the server up to three times with five-second pauses before this
				// returns or throws.
				newBox = server.GetBox (guid);
				if (newBox != null) {
					Init (newBox, server);
					// Exactly one retry; a socket or remoting failure here is caught below, logged
					// and thrown instead of the first failure.
					return tryMethod ();
				}
			} catch (System.Net.Sockets.SocketException se) {
				rc_e = se;
			} catch (System.Runtime.Remoting.RemotingException re) {
				rc_e = re;
			}
			if (rc_e != null) {
				Log.Instance.Write ("Failed to execute a command " + rc_e.Message, Severity.Med);
				throw rc_e;
			}
			// Reached when the server no longer knows the guid; callers get the first failure.
			throw first_e;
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

		public void AttachListener(IControlBoxWrapListener l)
		{
			notifier.AttachListener (l);
		}

		public void DetachListener(IControlBoxWrapListener l)
		{
			notifier.DetachListener (l);
		}

		public string Description
		{
			get
			{
				return props.Description;
			}
		}

		public string UserLabel
		{
			get
			{
				return props.UserLabel;
			}

			set
			{
				// Only this setter logs a RscCommandFailedException at High before rethrowing it;
				// the other writes let it pass unlogged.
				try {
					RmtCall (
						() => {
							box.SetUserLabel (value);
							// The cache changes only after the remote call returns, so a failed
							// call leaves the cached label as it was.
							props.UserLabel = value;
							return null;
						}
					);
				} catch (RscCommandFailedException e) {

					Log.Instance.Write (e.Message, Severity.High);
					throw e;
				}
			}
		}

		public int NumSignals
		{
			get
			{
				return numSignals;
			}
		}

		public string KvmAddress
		{
			get
			{
				return props.KvmAddress;
			}

			set
			{
				RmtCall (
					() => {
						box.SetKvmAddress (value);
						props.KvmAddress = value;
						return null;
					}
				);
			}
		}

		public string LockHolder
		{
			get
			{
				return props.LockHolder;
			}
		}

		public string LockHost
		{
			get
			{
				return props.LockHost;
			}
		}

		public string LockHolderContactString
		{
			get
			{
				return props.LockHolderContactString;
			}
		}

		public BoxStatus BoxStatus
		{
			get
			{
				return props.BoxStatus;
			}
		}

		public UsbMuxState UsbMuxState
		{
			get
			{
				return props.UsbMuxState;
			}
			set
			{
				RmtCall (
					() => {
						box.SetUsbMux (value);
						props.UsbMuxState = value;
						return null;
					}
				);
			}
		}

		public string InternalSerialPortName
		{
			get
			{
				return props.InternalSerialPortName;
			}
		}

		public SignalWrap GetSignal(SignalID sigId)
		{
			// The enum value is the array index, so SignalID values must map to 0..numSignals-1;
			// anything else throws IndexOutOfRangeException.
			return signals [(int)sigId];
		}

		public void SetACPorts(SignalState[] state)
		{
			RmtCall (
				() => {
					box.SetACPorts (state);
					return null;
				}
			);
		}

		public void Lock(string userName, string hostName, string contactInfo)
		{
			RmtCall (
				() => {
					box.Lock (userName, hostName, contactInfo); 
					return null;
				}
			);
		}

		public void Unlock(string userName)
		{
			RmtCall (
				() => {
					box.Unlock (userName);
					return null;
				}
			);
		}

		public void PowerCycleStart(PwrCycleType cycleType, ushort cycleCount, ushort bootTimeout,
			ushort startOffTime, ushort endOffTime, ushort offTimeStep, ushort acDcDelay)
		{
			RmtCall (
				() => {
					box.PowerCycleStart (cycleType, cycleCount, bootTimeout, startOffTime, endOffTime,
						offTimeStep, acDcDelay);
					return null;
				}
			);
        }

        public void PowerCycleContinue()
        {
			RmtCall (
				() => {
					box.PowerCycleContinue (); 
					return null;
				}
			);
		}

		public void PowerCycleStop()
		{
			RmtCall (
				() => {
					box.PowerCycleStop (); 
					return null;
				}
			);
		}

		public PwrCycleStatus PowerCyclePoll()
		{
			// RmtCall throws if the box could not be found again, so the cast never meets null.
			return (PwrCycleStatus) RmtCall (
				() => {
					return box.PowerCyclePoll (); 
				}
			);
		}

		public int TotalPowerCycleTime()
		{
			// The remote result comes back boxed as object and is unboxed to int here.
			return (int)(RmtCall (
				() => {
					return box.TotalPowerCycleTime (); 
				}
			));
		}

		internal void SetSignalState(SignalID sig, SignalState state)
		{
			RmtCall (
				() => {
					box.SetSignalState (sig, state); 
					return null;
				}
			);
		}

		internal void SetSignalAssertionType(SignalID sig, AssertionType type)
		{
			RmtCall (
				() => {
					box.SetSignalAssertionType (sig, type); 
					return null;
				}
			);
		}

		internal void SetSignalLabel(SignalID signalID, string value)
		{
			RmtCall (
				() => {
					box.SetSignalLabel (signalID, value); 
					return null;
				}
			);
		}

		private class BoxListener : MarshalByRefObject, IControlBoxListener
		{
			private ControlBoxWrap box;

			public BoxListener(ControlBoxWrap box)
			{
				this.box = box;
			}

			public override object InitializeLifetimeService()
			{
				// This object lives in the client and is called by the server: it starts with two
				// minutes of lease, and each incoming call extends the lease to at least thirty
				// seconds.
				ILease lease = (ILease)base.InitializeLifetimeService();
				lease.InitialLeaseTime = TimeSpan.FromMinutes(2.0);
				lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
				return lease;
			}

			/// <summary>
			/// Nothing to do; the incoming call by itself renews the lease.
			/// </summary>
			public void Ping(ControlBoxID source)
			{
			}

			public void BoxStatusChanged(ControlBoxID source, BoxStatus status)
			{
				// props is a field, so the write lands in the wrapper's cache before listeners are
				// queued and read it.
				box.props.BoxStatus = status;
				box.notifier.Notify ((IControlBoxWrapListener l) => l.BoxStatusChanged(box));
			}

			public void LockHolderChanged(ControlBoxID source, string lockHolder, string lockHolderHost,
				string contactString)
			{
				box.props.LockHolder = lockHolder;
				box.props.LockHolderContactString = contactString;
				box.props.LockHost = lockHolderHost;
				box.notifier.Notify ((IControlBoxWrapListener l) => l.LockHolderChanged(box));
			}

			public void UserLabelChanged(ControlBoxID source, string label)
			{
				box.props.UserLabel = label;
				box.notifier.Notify((IControlBoxWrapListener l) => l.UserLabelChanged(box));
			}

			public void KvmAddressChanged(ControlBoxID source, string address)
			{
				box.props.KvmAddress = address;
				box.notifier.Notify ((IControlBoxWrapListener l) => l.KvmAddressChanged(box));
			}

			public void UsbMuxChanged(ControlBoxID source, UsbMuxState state)
			{
				box.props.UsbMuxState = state;
				box.notifier.Notify ((IControlBoxWrapListener l) => l.UsbMuxChanged(box));
			}

			public void SignalStateChanged(ControlBoxID source, SignalStateGroup sigState)
			{
				// Every wrapper receives the whole group and picks out its own bit; only those
				// whose state changed, or that are forced by a pending client write, notify.
				for (int i = 0; i < box.numSignals; i++) {
					box.signals [i].SetSignalState (sigState);
				}
			}

			public void SignalLabelChanged(ControlBoxID source, SignalID sig, string label)
			{
				// Goes through the internal method, which updates the cache and notifies without a
				// remote call.
				box.signals [(int)sig].SetSignalLabel (label);
			}
				
			public void SignalAssertionTypeChanged(ControlBoxID source, SignalID sig, AssertionType assertType)
			{
				// The public setter is used, so the type is also sent back to the box through
				// RmtCall before local listeners are notified.
				box.signals [(int)sig].AssertionType = assertType;
			}
		}
	}
}
