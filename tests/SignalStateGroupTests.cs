/*
 * Checks how SignalStateGroup packs signal states into bits. A signal's state bit is set for
 * Asserted only when its assertion type is active-high. The output, input and AC fields are views
 * of one StateBits value. The second test shows the layout: output bits 0 to 9, input bits 10 to
 * 15, AC bits 16 to 17.
 */
using RscOptimizedRmtIFace;
using Xunit;

namespace RscOptimizedRmtIFace.Tests
{
	public class SignalStateGroupTests
	{
		[Fact]
		public void KeepsEachStateUnderItsAssertionType ()
		{
			SignalStateGroup g = new SignalStateGroup ();
			g.SetSignalAssertionType (SignalID.LedPower, AssertionType.ActiveLow);
			g.SetSignalAssertionState (SignalID.LedPower, SignalState.Asserted);
			g.SetSignalAssertionState (SignalID.FPButtonReset, SignalState.Asserted);

			// Only LedPower was made active-low, so only its bit, 10, is set in the assertion
			// types.
			Assert.Equal (1 << 10, g.AssertionTypeBits);
			Assert.Equal (AssertionType.ActiveLow, g.GetSignalAssertionType (SignalID.LedPower));
			Assert.Equal (AssertionType.ActiveHigh, g.GetSignalAssertionType (SignalID.FPButtonReset));
			// Asserted on an active-low signal is a clear bit; on an active-high one a set bit.
			Assert.Equal (1 << 1, g.StateBits);
			Assert.Equal (SignalState.Asserted, g.GetSignalAssertionState (SignalID.LedPower));
			Assert.Equal (SignalState.Asserted, g.GetSignalAssertionState (SignalID.FPButtonReset));

			g.SetSignalAssertionState (SignalID.LedPower, SignalState.Deasserted);
			// Deasserting the active-low LedPower sets bit 10, which gives 0x402.
			Assert.Equal ((1 << 1) | (1 << 10), g.StateBits);
			Assert.Equal (SignalState.Deasserted, g.GetSignalAssertionState (SignalID.LedPower));
			Assert.Equal (SignalState.Deasserted, g.GetSignalAssertionState (SignalID.FPButtonPower));
		}

		[Fact]
		public void FieldSettersKeepTheOtherFields ()
		{
			SignalStateGroup g = new SignalStateGroup ();
			g.StateBits = 0x3ffff;
			g.InpStateBits = 0;
			// Clearing the input field removes bits 10 to 15 from 0x3ffff, which leaves 0x303ff.
			Assert.Equal (0x303ff, g.StateBits);
			g.ACStateBits = 0x1;
			Assert.Equal (0x103ff, g.StateBits);
			Assert.Equal (0x3ff, g.OutStateBits);
			g.InpStateBits = 0x21;
			Assert.Equal (0x21, g.InpStateBits);
			Assert.Equal (0x1, g.ACStateBits);
			g.OutStateBits = 0x5;
			// The AC value 0x10000, the input value 0x21 at bit 10 (0x8400) and the output value 5
			// give 0x18405.
			Assert.Equal (0x18405, g.StateBits);
		}
	}
}
