// Stand-in for the control-box server, which commands hardware boxes and is not part of this project.
using System;
using RscOptimizedRmtIFace;

namespace RscServerStub
{
	/// <summary>
	/// A plain stand-in for one control box: each call stores what it sets, reads answer from what is
	/// stored, and each change is sent to the attached listeners.
	/// </summary>
	public class StubControlBox : MarshalByRefObject, IControlBox
	{
		private BoxPropertyGroup props;
		private SignalPropertyGroup[] signalProps;
		private SignalStateGroup state = new SignalStateGroup ();
		private PwrCycleStatus cycleStatus;
		private int totalCycleTime;
		private Listeners<IControlBoxListener> listeners = new Listeners<IControlBoxListener> ();

		public StubControlBox (Guid guid, int number)
		{
			props = new BoxPropertyGroup (guid, "Stand-in control box " + number, "Box " + number, "",
				null, null, null, BoxStatus.Available, UsbMuxState.Host, state, "ttyS" + number);
			// Each SignalID value has a generic name (Out_n, Inp_n) and a role name (FPButtonPower);
			// the AC ports have only the one.
			string[] genericNames = new string [state.NumSignals];
			string[] roleNames = new string [state.NumSignals];
			foreach (string name in Enum.GetNames (typeof(SignalID))) {
				int i = (int)Enum.Parse (typeof(SignalID), name);
				if (name.StartsWith ("Out_") || name.StartsWith ("Inp_")) {
					genericNames [i] = name;
				} else {
					roleNames [i] = name;
				}
			}
			signalProps = new SignalPropertyGroup [state.NumSignals];
			for (int i = 0; i < state.NumSignals; i++) {
				string role = roleNames [i];
				string generic = genericNames [i] ?? role;
				SignalType type = role.StartsWith ("FPButton") ? SignalType.Button
					: role.StartsWith ("Jmp") ? SignalType.Jumper
					: role.StartsWith ("Led") ? SignalType.Led
					: role.StartsWith ("AC_") ? SignalType.AcPort
					: SignalType.Gpio;
				IOType ioType = generic.StartsWith ("Inp_") ? IOType.Input : IOType.Output;
				signalProps [i] = new SignalPropertyGroup ((SignalID)i, generic, role, ioType, type);
			}
		}

		/// <summary>
		/// No lease: the box lives as long as the server holds it.
		/// </summary>
		public override object InitializeLifetimeService ()
		{
			return null;
		}

		private ControlBoxID ID
		{
			get
			{
				return new ControlBoxID (props.Guid);
			}
		}

		public void AttachListener (IControlBoxListener l)
		{
			listeners.Attach (l);
		}

		public void DetachListener (IControlBoxListener l)
		{
			listeners.Detach (l);
		}

		internal void Ping ()
		{
			listeners.Notify ((IControlBoxListener l) => l.Ping (ID));
		}

		public BoxPropertyGroup GetProperties ()
		{
			lock (this) {
				props.SignalState = state;
				return props;
			}
		}

		/// <summary>
		/// An offline box refuses its settings, as a box that can't be reached would.
		/// </summary>
		private void CheckOnline ()
		{
			if (props.BoxStatus == BoxStatus.Offline) {
				throw new RscCommandFailedException ("The box is offline.");
			}
		}

		public void SetStatus (BoxStatus status)
		{
			props.BoxStatus = status;
			listeners.Notify ((IControlBoxListener l) => l.BoxStatusChanged (ID, status));
		}

		public void SetUserLabel (string label)
		{
			CheckOnline ();
			props.UserLabel = label;
			listeners.Notify ((IControlBoxListener l) => l.UserLabelChanged (ID, label));
		}

		public void SetKvmAddress (string addr)
		{
			CheckOnline ();
			props.KvmAddress = addr;
			listeners.Notify ((IControlBoxListener l) => l.KvmAddressChanged (ID, addr));
		}

		public void SetUsbMux (UsbMuxState muxState)
		{
			CheckOnline ();
			props.UsbMuxState = muxState;
			listeners.Notify ((IControlBoxListener l) => l.UsbMuxChanged (ID, muxState));
		}

		public void Lock (string user, string host, string contactString)
		{
			lock (this) {
				if (props.LockHolder != null && props.LockHolder != user) {
					throw new RscCommandFailedException ("The box is locked by " + props.LockHolder + ".");
				}
				SetLockHolder (user, host, contactString, BoxStatus.Locked);
			}
		}

		public void Unlock (string user)
		{
			lock (this) {
				if (props.LockHolder != user) {
					throw new RscCommandFailedException (user + " does not hold the lock.");
				}
				SetLockHolder (null, null, null, BoxStatus.Available);
			}
		}

		private void SetLockHolder (string user, string host, string contactString, BoxStatus status)
		{
			props.LockHolder = user;
			props.LockHost = host;
			props.LockHolderContactString = contactString;
			listeners.Notify ((IControlBoxListener l) => l.LockHolderChanged (ID, user, host, contactString));
			SetStatus (status);
		}

		public Guid Guid
		{
			get
			{
				return props.Guid;
			}
		}

		public int NumSignals
		{
			get
			{
				return state.NumSignals;
			}
		}

		public string InternalSerialPortName
		{
			get
			{
				return props.InternalSerialPortName;
			}
		}

		private void StateChanged ()
		{
			SignalStateGroup current = state;
			listeners.Notify ((IControlBoxListener l) => l.SignalStateChanged (ID, current));
		}

		public void SetSignalStateAll (SignalStateGroup state)
		{
			lock (this) {
				this.state = state;
				StateChanged ();
			}
		}

		public void SetSignalState (SignalID sig, SignalState state)
		{
			lock (this) {
				this.state.SetSignalAssertionState (sig, state);
				StateChanged ();
			}
		}

		public SignalState GetSignalState (SignalID sig)
		{
			return state.GetSignalAssertionState (sig);
		}

		public void SetSignalLabel (SignalID signalID, string value)
		{
			signalProps [(int)signalID].Label = value;
			listeners.Notify ((IControlBoxListener l) => l.SignalLabelChanged (ID, signalID, value));
		}

		/// <summary>
		/// Tells the listeners only when the type really changes: the wrapper answers the event by
		/// setting the type again.
		/// </summary>
		public void SetSignalAssertionType (SignalID sig, AssertionType type)
		{
			lock (this) {
				if (state.GetSignalAssertionType (sig) != type) {
					state.SetSignalAssertionType (sig, type);
					listeners.Notify ((IControlBoxListener l) => l.SignalAssertionTypeChanged (ID, sig, type));
				}
			}
		}

		public AssertionType GetSignalAssertionType (SignalID sig)
		{
			return state.GetSignalAssertionType (sig);
		}

		public SignalStateGroup GetSignalStateGroup ()
		{
			return state;
		}

		public void SetSignalPropertiesAll (SignalPropertyGroup[] properties)
		{
			signalProps = (SignalPropertyGroup[])properties.Clone ();
		}

		public void SetSignalProperties (SignalID sig, SignalPropertyGroup properties)
		{
			signalProps [(int)sig] = properties;
		}

		public SignalPropertyGroup[] GetSignalPropertiesAll ()
		{
			return signalProps;
		}

		public SignalPropertyGroup GetSignalProperties (SignalID sig)
		{
			return signalProps [(int)sig];
		}

		/// <summary>
		/// Entry 0 is AC_1 and entry 1 is AC_2.
		/// </summary>
		public void SetACPorts (SignalState[] state)
		{
			lock (this) {
				this.state.SetSignalAssertionState (SignalID.AC_1, state [0]);
				this.state.SetSignalAssertionState (SignalID.AC_2, state [1]);
				StateChanged ();
			}
		}

		/// <summary>
		/// The total is each cycle's off time, which starts at startOffTime and grows by offTimeStep
		/// up to endOffTime, plus the boot timeout, plus the AC to DC delay for an AC_DC cycle.
		/// </summary>
		public void PowerCycleStart (PwrCycleType cycleType, ushort cycleCount, ushort bootTimeout,
			ushort startOffTime, ushort endOffTime, ushort offTimeStep, ushort acDcDelay)
		{
			lock (this) {
				cycleStatus = new PwrCycleStatus ();
				cycleStatus.IsCyclingInProgress = true;
				cycleStatus.CycleType = cycleType;
				cycleStatus.NumCycles = cycleCount;
				cycleStatus.OffTimeMSecs = startOffTime;
				totalCycleTime = 0;
				for (int i = 0; i < cycleCount; i++) {
					totalCycleTime += Math.Min (startOffTime + i * offTimeStep, Math.Max (startOffTime, endOffTime))
						+ bootTimeout + (cycleType == PwrCycleType.AC_DC ? acDcDelay : 0);
				}
			}
		}

		public void PowerCycleContinue ()
		{
			if (!cycleStatus.IsCyclingInProgress) {
				throw new RscCommandFailedException ("No power cycle is in progress.");
			}
			cycleStatus.IsTimedOutWaitingForContinue = false;
		}

		public void PowerCycleStop ()
		{
			cycleStatus.IsCyclingInProgress = false;
		}

		public PwrCycleStatus PowerCyclePoll ()
		{
			return cycleStatus;
		}

		public int TotalPowerCycleTime ()
		{
			return totalCycleTime;
		}
	}
}
