/*
 * Declares the contracts for remotely driving control boxes that are reached through servers. A
 * box exposes its signals, keyed by SignalID, along with its labels, KVM address, USB mux setting,
 * a user lock and AC power cycling. It reports changes to the IControlBoxListener objects attached
 * to it. A server hands out its boxes by Guid or by index and reports box additions, box removals
 * and its own status to IServerListener objects. Listeners are added and removed through paired
 * Attach and Detach methods on each source.
 */
using System;

namespace RscOptimizedRmtIFace {

  public interface IControlBox {

    /// <summary>
    /// Callbacks reach the listener through the IControlBoxListener methods, each carrying a
    /// ControlBoxID that says which box raised it.
    /// </summary>
    void AttachListener(IControlBoxListener l);
    void DetachListener(IControlBoxListener l);
    BoxPropertyGroup GetProperties();
    void SetUserLabel(string label);
    void SetKvmAddress(string addr);
    void SetUsbMux(UsbMuxState state);
    void Lock(string user, string host, string contactString);
    void Unlock(string user);

    Guid Guid { get; }
    int NumSignals { get; }
    string InternalSerialPortName { get; }

    void SetSignalStateAll(SignalStateGroup state);
    void SetSignalState(SignalID sig, SignalState state);
    SignalState GetSignalState(SignalID sig);
    void SetSignalLabel(SignalID signalID, string value);
    void SetSignalAssertionType(SignalID sig, AssertionType type);
    AssertionType GetSignalAssertionType(SignalID sig);

    SignalStateGroup GetSignalStateGroup();
    void SetSignalPropertiesAll(SignalPropertyGroup[] properties);
    void SetSignalProperties(SignalID sig, SignalPropertyGroup properties);
    SignalPropertyGroup[] GetSignalPropertiesAll();
    SignalPropertyGroup GetSignalProperties(SignalID sig);

    void SetACPorts(SignalState[] state);
    void PowerCycleContinue();
    /// <summary>
    /// cycleType picks AC, DC or both, using the PwrCycleType values.
    /// </summary>
    void PowerCycleStart (PwrCycleType cycleType, ushort cycleCount, ushort bootTimeout, ushort startOffTime, ushort endOffTime, ushort offTimeStep, ushort acDcDelay);
    void PowerCycleStop();
    PwrCycleStatus PowerCyclePoll();
    int TotalPowerCycleTime();

  }

  public interface IControlBoxListener {
    void Ping(ControlBoxID source);
    void BoxStatusChanged(ControlBoxID source, BoxStatus status);
    void LockHolderChanged(ControlBoxID source, string lockHolder, string lockHolderHost, string contactString);
    void UserLabelChanged(ControlBoxID source, string label);
    void KvmAddressChanged(ControlBoxID source, string address);
    void UsbMuxChanged(ControlBoxID source, UsbMuxState state);
    void SignalStateChanged(ControlBoxID source, SignalStateGroup sigState);
    void SignalLabelChanged(ControlBoxID source, SignalID sig, string label);
    void SignalAssertionTypeChanged(ControlBoxID source, SignalID sig, AssertionType assertType);
  }

  /// <summary>
  /// BoxListChanged is a plain EventHandler, so handlers learn only that the list changed and must
  /// read Boxes again to see the new contents.
  /// </summary>
  public interface IControlBoxProvider {
    IControlBox[] Boxes { get; }
    event EventHandler BoxListChanged;
  }

  public enum IOType { Input, Output }

  public interface IServer {

    void AttachServerListener(IServerListener l);
    void DetachServerListener(IServerListener l);

    Guid Guid { get; }
    bool IsOnline { get; }

    BoxPropertyGroup[] GetAllBoxPropertyGroups();

    /// <summary>
    /// Boxes can be looked up by their Guid or by their position, with GetNumBoxes giving the count
    /// for the positional overload.
    /// </summary>
    IControlBox GetBox(Guid boxGuid);
    int GetNumBoxes();
    IControlBox GetBox(int index);

    string HostName { get; }

  }

  public interface IServerListener {
    void Ping(IServer source);
    void BoxAdded(IServer source, IControlBox box);
    void BoxRemoved(IServer source, IControlBox box);
    void ServerStatusChanged(IServer source, ServerStatus status);
  }

  /// <summary>
  /// The Serializable attribute lets this status be copied by value through .NET serialization, for
  /// example across a remoting boundary.
  /// </summary>
  [Serializable]
  public struct PwrCycleStatus {
    public byte Status;
    public bool IsCyclingInProgress;
    public bool IsPhaseErrorDetected;
    public bool IsTimedOutWaitingForContinue;
    public PwrCycleType CycleType;
    public int NumCycles;
    public int ContinueWaitTimeSecs;
    public int OffTimeMSecs;
  }

  /// <summary>
  /// AC_DC equals AC | DC numerically (1 | 2 = 3), but the enum has no Flags attribute.
  /// </summary>
  public enum PwrCycleType {
    AC     = 1,
    DC     = 2,
    AC_DC  = 3
  }

  public enum ServerStatus { Online, Offline }

  public enum Severity { High, Med, Low, Info }

  /// <summary>
  /// Outputs take the values 0 to 9, inputs 10 to 15 and AC ports 16 and 17. Each Out_/Inp_ name
  /// shares its value with a role name, so FPButtonPower and Out_1 are both 0, and a switch
  /// statement cannot have a case for both.
  /// </summary>
  public enum SignalID
  {
    Out_1 = 0, FPButtonPower = Out_1,
    Out_2 = 1, FPButtonReset = Out_2,
    Out_3 = 2, FPButtonID = Out_3,
    Out_4 = 3, JmpMfgMode = Out_4,
    Out_5 = 4, JmpClrCmos = Out_5,
    Out_6 = 5, JmpFrcUpdate = Out_6,
    Out_7 = 6, JmpBiosRecovery = Out_7,
    Out_8 = 7, OutAux_A = Out_8,
    Out_9 = 8, OutAux_B = Out_9,
    Out_10 = 9, OutAux_C = Out_10,
    Inp_1 = 10, LedPower = Inp_1,
    Inp_2 = 11, LedStatusGreen = Inp_2,
    Inp_3 = 12, LedStatusAmber = Inp_3,
    Inp_4 = 13, LedIDBlue = Inp_4,
    Inp_5 = 14, InpAux_A = Inp_5,
    Inp_6 = 15, InpAux_B = Inp_6,
    AC_1 = 16,
    AC_2 = 17
  }

  /// <summary>
  /// Only two distinct values exist, 1 and 0, and each per-type name is an alias for one of them.
  /// ToString on a value therefore returns one of the matching aliases, not necessarily the one
  /// that fits the signal's type.
  /// </summary>
  public enum SignalState { 
    Asserted = 1, Deasserted = 0, 
    JmpEnabled = 1, JmpDisabled = 0, 
    ButtonPressed = 1, ButtonReleased = 0, 
    AC_On = 1, AC_Off = 0, 
    LedOn = 1, 
    LedOff = 0 }

  public enum SignalType {
    Gpio,
    Jumper,
    Button,
    AcPort,
    Led
  }

  public enum UsbMuxState {
    Disabled,
    Host,
    Sut,
    Disconnected,
    Unknown
  }

}
