namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// Indicates the current status of the control box.
	/// </summary>
	/// <remarks>
	/// Note: Update in progress is no longer an accessible state for remoting code. It is a state internal
	/// to this assembly only.
	/// </remarks>
	public enum BoxStatus {
		/// <summary>Cannot retrieve the status of the control box.</summary>
		Unknown,
		/// <summary>The box is available to be used.</summary>
		Available,
		/// <summary>The box is locked by someone else.</summary>
		Locked,
		/// <summary>The control box has gone offline somehow.</summary>
		Offline,
		/// <summary>The firmware is being updated.</summary>
		UpdateInProgress
	};
}
