/*
 * Serializable snapshot of one signal's identity, names, IO type and signal type, passed whole
 * across remoting. After construction only Label and SignalType can change.
 */
using System;

namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// A property group for the properties of a signal that can be communicated using
	/// .Net remoting.
	/// </summary>
	[Serializable]
	public struct SignalPropertyGroup
	{
		string defaultName;
		string genericName;
		string label;
		SignalID id;
		IOType ioType;
		SignalType sigType;

		public SignalPropertyGroup(SignalID id, string name, string label,
			IOType ioType, SignalType sigType)
		{
			this.id = id;
			// The default name takes the label, not the name, so DefaultName keeps the initial
			// label after Label is changed.
			this.defaultName = label;
			this.genericName = name;
			this.label = label;
			this.ioType = ioType;
			this.sigType = sigType;
		}

		public SignalID ID
		{
			get
			{
				return id;
			}
		}

		public string GenericName
		{
			get
			{
				return genericName;
			}
		}

		public string Label
		{
			get
			{
				return label;
			}

			set
			{
				label = value;
			}
		}

		public string DefaultName
		{
			get
			{
				return defaultName;
			}
		}

		public IOType IOType
		{
			get
			{
				return ioType;
			}
		}

		public SignalType SignalType
		{
			get
			{
				return sigType;
			}

			set
			{
				sigType = value;
			}
		}
	}
}
