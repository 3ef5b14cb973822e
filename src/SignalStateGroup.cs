using System;

namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// Encapsulation of all the states of the control box signals. Each bit
	/// indicates the logical state of one signal. This allows
	/// for a compact mechanism to store all the signal state information in one
	/// datum.
	/// </summary>
	[Serializable]
	public struct SignalStateGroup
	{
		private const int NUM_SIGNALS = 18;

		// Holds the raw state of the signals, as well as the
		// assertion type of the signals.
		private int stateBits;
		private int assertionTypeBits;

		/// <summary>
		/// Stores the raw bit: for an active-low signal, asserted is stored as 0. With assertion
		/// bit 1 and Asserted, bit ^ 1 = 0, so the bit stays clear.
		/// </summary>
		public void SetSignalAssertionState(SignalID signal, SignalState state)
		{
			int bit = 1 << (int)signal;
			int assertionState = (assertionTypeBits & bit);
			stateBits &= ~bit;
			if (state == SignalState.Asserted) {
				stateBits |= bit ^ assertionState;
			} else {
				stateBits |= assertionState;
			}
		}

		// Returns the current logical signal state.
		public SignalState GetSignalAssertionState(SignalID signal)
		{
			int mask = 1 << (int)signal;
			int sigState = (stateBits & mask);
			int assertState = (assertionTypeBits & mask);

			// Logical state is raw XOR assertion type: raw 0 on an active-low signal reads as
			// Asserted.
			if ((sigState ^ assertState) != 0) {
				return SignalState.Asserted;
			} else {
				return SignalState.Deasserted;
			}
		}

		public void SetSignalAssertionType(SignalID signal, AssertionType type)
		{
			int bit = 1 << (int)signal;
			if (type == AssertionType.ActiveHigh) {
				assertionTypeBits &= ~bit;
			} else {
				assertionTypeBits |= bit;
			}
		}

		public AssertionType GetSignalAssertionType(SignalID signal)
		{
			int bit = 1 << (int)signal;
			int set = assertionTypeBits & bit;
			if (set != 0) {
				return AssertionType.ActiveLow;
			} else {
				return AssertionType.ActiveHigh;
			}
		}

		// Takes the raw set of bit flags.
		public int StateBits 
		{ 
			get
			{
				return stateBits;
			}
			set
			{
				stateBits = value;
			}
		}

		// Gets the ten-bit mask for the output states.
		public int OutStateBits 
		{ 
			get
			{
				return stateBits & 0x03ff;
			}
			set
			{
				// The value is not masked, so bits above 0x3ff in it overwrite the input and AC
				// fields.
				stateBits = (stateBits & ~0x03ff) | value;
			}
		}

		// Gets the six-bit mask for the input states.
		public int InpStateBits 
		{ 
			get
			{
				return (stateBits >> 10) & 0x3f;
			}
			set
			{
				// 0x303FF keeps the ten output bits and the two AC bits at 16 and 17 while the six
				// input bits at 10..15 are replaced.
				stateBits = (stateBits & 0x303FF) | (value << 10);
			}
		}

		public int ACStateBits 
		{ 
			get
			{
				return (stateBits >> 0x10) & 0x3;
			}
			set
			{
				// Keeps bits 0..15 and puts the two AC bits at 16 and 17; a bit set above 17 in
				// the old value is dropped.
				stateBits = (stateBits & 0xFFFF) | (value << 0x10);
			}
		}

		// The number of signals this group is meant for.
		public int NumSignals
		{
			get
			{
				return NUM_SIGNALS;
			}
		}

		public int AssertionTypeBits
		{
			get
			{
				return assertionTypeBits;
			}

			set
			{
				assertionTypeBits = value;
			}
		}
	}
}
