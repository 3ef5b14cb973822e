/*
 * Defines listener contracts for the ServerWrap, ControlBoxWrap and SignalWrap types, plus a Tag
 * slot for caller data. Unlike the base listeners, these callbacks pass only the source wrapper,
 * so a receiver reads the changed value from that object.
 */
using RscOptimizedRmtIFace;
namespace RscOptimizedRmtIFace.Wrappers {

  public interface IClientDataProvider {
    object Tag { get; set; }
  }

  public interface IControlBoxWrapListener {
    void BoxStatusChanged(ControlBoxWrap source);
    void LockHolderChanged(ControlBoxWrap source);
    void UserLabelChanged(ControlBoxWrap source);
    void KvmAddressChanged(ControlBoxWrap source);
    void UsbMuxChanged(ControlBoxWrap source);
  }

  public interface IServerWrapListener {
    void BoxAdded(ServerWrap source, ControlBoxWrap box);
    void BoxRemoved(ServerWrap source, ControlBoxWrap box);
    void ServerStatusChanged(ServerWrap source);
  }

  /// <summary>
  /// Covers the three per-signal events of IControlBoxListener, but without Ping.
  /// </summary>
  public interface ISignalWrapListener {
    void SignalStateChanged(SignalWrap source);
    void SignalLabelChanged(SignalWrap source);
    void SignalAssertionTypeChanged(SignalWrap source);
  }
 
}
