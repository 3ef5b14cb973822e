using System;

namespace RscOptimizedRmtIFace
{
	/// <summary>
	///   Wrapper for the GUID. Using a ControlBoxID object instead of a raw Guid increases
	///   type safety.
	/// </summary>
	[Serializable]
	public struct ControlBoxID
	{
		private Guid guid;

		// Easy to create a cb id from a guid.
		public ControlBoxID(Guid guid)
		{
			this.guid = guid;
		}

		// Fetches the internal guid.
		public Guid Guid
		{
			get 
			{
				return guid;
			}
		}

		// Easy conversion from Guid to ControlBoxID. It's as if its not even there.
		public static explicit operator ControlBoxID(Guid guid)
		{
			return new ControlBoxID(guid);
		}
	}
}
