/*
 * Carries a snapshot of one box's properties as a single serializable value, so a remote caller
 * gets all of them in one round trip instead of one call per property. The constructor fills every
 * field except the connected-client list, which starts null and is set afterwards through
 * ConnectedClients. Being a struct, each copy is independent: changing a property on a copy that
 * was returned changes nothing in the holder unless the copy is stored back.
 */
using System;

namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// A property group for all the properties of a box that can be communicated
	/// over remoting. Using a property group makes it easier for any remoting object
	/// to get all the properties straight from the source, in a single call.
	/// </summary>
	[Serializable]
	public struct BoxPropertyGroup
	{
		private Guid boxGuid;
		private string description;
		private string userLabel;
		private string kvmAddress;
		private string lockHolder;
		private string lockHost;
		private string lockHolderContactString;
		private string[] connectedClients;
		private string internalSerialPortName;
		private BoxStatus boxStatus;
		UsbMuxState muxState;
		/// <summary>
		/// Packed signal states; as a struct it is returned by value, so a caller who changes the
		/// returned group must assign it back through SignalState for the change to stick.
		/// </summary>
		SignalStateGroup signalState;

		public BoxPropertyGroup(Guid boxGuid, string description, string userLabel,
			string kvmAddress, string lockHolder, string lockHost, 
			string lockHolderContactString, BoxStatus boxStatus, UsbMuxState muxState,
			SignalStateGroup signalState, string internalSerialPortName)
		{
			this.boxGuid = boxGuid;
			this.description = description;
			this.userLabel = userLabel;
			this.kvmAddress = kvmAddress;
			this.lockHolder = lockHolder;
			this.lockHost = lockHost;
			this.lockHolderContactString = lockHolderContactString;
			this.boxStatus = boxStatus;
			this.muxState = muxState;
			this.signalState = signalState;
			this.internalSerialPortName = internalSerialPortName;
			// Not a constructor parameter, so it stays null until ConnectedClients is set; readers
			// must handle null.
			this.connectedClients = null;
		}

		// private member accessors

		public Guid Guid
		{
			// No setter: the box identity is fixed when the group is built.
			get
			{
				return boxGuid;
			}
		}

		public string Description
		{
			set
			{
				description = value;
			}
			get
			{
				return description;
			}
		}

		public string UserLabel
		{
			get
			{
				return userLabel;
			}

			set
			{
				userLabel = value;
			}
		}

		public string KvmAddress
		{
			get
			{
				return kvmAddress;
			}

			set
			{
				kvmAddress = value;
			}
		}

		public string LockHolder
		{
			get
			{
				return lockHolder;
			}

			set
			{
				lockHolder = value;
			}
		}

		public string LockHost
		{
			get
			{
				return lockHost;
			}

			set
			{
				lockHost = value;
			}
		}

		public string LockHolderContactString
		{
			get
			{
				return lockHolderContactString;
			}

			set
			{
				lockHolderContactString = value;
			}
		}

		public BoxStatus BoxStatus
		{
			get
			{
				return boxStatus;
			}

			set
			{
				boxStatus = value;
			}
		}

		public UsbMuxState UsbMuxState
		{
			get
			{
				return muxState;
			}

			set
			{
				muxState = value;
			}
		}

		public SignalStateGroup SignalState
		{
			get
			{
				return signalState;
			}

			set
			{
				signalState = value;
			}
		}

		public string[] ConnectedClients
		{
			get
			{
				return connectedClients;
			}

			set
			{
				connectedClients = value;
			}
		}

		/// <summary>
		/// Read-only like Guid; only the constructor sets it.
		/// </summary>
		public string InternalSerialPortName
		{
			get
			{
				return internalSerialPortName;
			}
		}
	}
}
