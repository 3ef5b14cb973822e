namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// The signal assertion type indicates whether a signal is defined as Active High,
	/// or Active Low
	/// </summary>
	public enum AssertionType
	{
		/// <summary>
		/// ActiveHigh is the default value and matches a clear bit in
		/// SignalStateGroup.AssertionTypeBits.
		/// </summary>
		ActiveHigh,
		ActiveLow
	}
}
