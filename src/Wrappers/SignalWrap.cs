/*
 * Client-side view of one signal on a ControlBoxWrap: it caches the signal's properties, logical
 * state and assertion type, forwards writes to the owning box and notifies attached listeners on
 * the thread pool. Client writes go through the public setters, which call the box first; server
 * updates come in through the internal SetSignalState and SetSignalLabel.
 */
using RscOptimizedRmtIFace;

namespace RscOptimizedRmtIFace.Wrappers
{
	/// <summary>
	/// This is the wrapper for a signal interface. It implements the listener stuff.
	/// </summary>
	public class SignalWrap : IClientDataProvider
	{
		private ControlBoxWrap box;
		private SignalPropertyGroup props;
		private SignalState state;
		AssertionType assertType;
		private object tag;

		private LocalNotifier<ISignalWrapListener> notifier = new LocalNotifier<ISignalWrapListener>();

		internal SignalWrap (ControlBoxWrap box, SignalPropertyGroup props, SignalStateGroup stateGroup)
		{
			this.box = box;
			this.props = props;
			// State and assertion type are picked out of the packed group by this signal's ID.
			this.state = stateGroup.GetSignalAssertionState (props.ID);
			this.assertType = stateGroup.GetSignalAssertionType (props.ID);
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

		public SignalID SignalID 
		{
			get
			{
				return props.ID;
			}
		}

		public RscOptimizedRmtIFace.SignalType SignalType
		{
			get
			{
				return props.SignalType;
			}
			set
			{
				props.SignalType = value;
			}
		}

		public void AttachListener (ISignalWrapListener l)
		{
			notifier.AttachListener (l);
		}

		public void DetachListener (ISignalWrapListener l)
		{
			notifier.DetachListener (l);
		}

		/// <summary>
		/// Set by the State setter, which stores the value without notifying, so the next server
		/// report fires SignalStateChanged even when it equals the cache. Example: the cache is
		/// Deasserted, the client sets Asserted, so the cache is Asserted; the server then reports
		/// Asserted, and only this flag makes that report raise the event.
		/// </summary>
		private bool fireStateChangedEventEvenIfEqual = false;

		public SignalState State 
		{ 
			get
			{
				return state;
			}

			set
			{
				// The remote call comes first; if it throws, neither the cached state nor the flag
				// changes.
				box.SetSignalState (props.ID, value);
				fireStateChangedEventEvenIfEqual = true;
				state = value;
			}
		}

		internal void SetSignalState(SignalState state)
		{
			if (this.state != state || fireStateChangedEventEvenIfEqual) {
				fireStateChangedEventEvenIfEqual = false;
				this.state = state;
				notifier.Notify ((ISignalWrapListener l) => l.SignalStateChanged(this));
			}
		}

		internal void SetSignalState(SignalStateGroup state)
		{
			SetSignalState (state.GetSignalAssertionState (props.ID));
		}

		internal void SetSignalLabel(string label)
		{
			props.Label = label;
			notifier.Notify ((ISignalWrapListener l) => l.SignalLabelChanged(this));
		}

		public AssertionType AssertionType
		{
			get
			{
				return assertType;
			}

			set
			{
				// The remote call comes first, so a failure leaves the cached value unchanged.
				box.SetSignalAssertionType(props.ID, value);
				assertType = value;
				notifier.Notify ((ISignalWrapListener l) => l.SignalAssertionTypeChanged(this));
			}
		}

		public string DefaultName
		{
			get
			{
				return props.DefaultName;
			}
		}

		public string GenericName
		{
			get
			{
				return props.GenericName;
			}
		}

		public string Label 
		{
			get
			{
				return props.Label;
			}
			set
			{
				// No notification here; listeners hear of the change when the server's
				// SignalLabelChanged callback reaches SetSignalLabel.
				box.SetSignalLabel(props.ID, value);
				props.Label = value;
			}
		}
	}
}
