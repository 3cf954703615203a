using System;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
	/*
	 * Class DetectedDevice
	 * 
	 * contains a description of the device detection on the network
	 * 
	 */ 
	public class DetectedDevice
	{
		private byte m_Address;								// Device address (unique identificator)
		private string m_Name;								// Device name
		private byte m_Variant;								// Variant
		private byte m_Type;								// Device type
		private byte[] m_Version;							// Software version 
		private int m_DataLength;							// Data length on the device

		// Address access
		public byte Address
		{
			get 
			{
				return m_Address;
			}
			set
			{ 
				m_Address = value;
			}
		}

		// Name access
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		// Variant access
		public byte Variant
		{
			get
			{
				return m_Variant;
			}
			set
			{
				m_Variant = value;
			}
		}

		// Type access
		public byte Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}

		// Software Version
		public byte[] Version
		{
			get
			{
				return m_Version;
			}
			set
			{
				m_Version = value;
			}
		}

		// Data length
		public int DataLength
		{
			get
			{
				return m_DataLength;
			}
			set
			{
				m_DataLength = value;
			}
		}


		// Access to data length in string format
		public string StrDataLength
		{
			// A length of 0 is shown as "Unknown" rather than as a number.
			get
			{
				if (m_DataLength != 0)
					return m_DataLength.ToString();
				else
					return "Unknown";
			}
		}


		// Access to the software versioin in string format
		public string StrVersion
		{
			get
			{
				return DeltaProtocolLayer.ConvertSWVersionToString( m_Version );
			}
		}


		/// <summary>
		/// Fields are still at their defaults here, so the lookup sees variant 0, type 0, a null
		/// version and length 0; any name set later replaces the suffix added below.
		/// </summary>
		public DetectedDevice()
		{
			bool isKnownDevice = false;
			DeviceDefinition deviceDefinition = DeviceDefinitions.GetDeviceDefinition( m_Variant, m_Type,
																					   m_Version, m_DataLength,
																					   out isKnownDevice );
			// Appending to a null name yields just " (unknown)", since string concatenation treats
			// null as empty.
			if (!isKnownDevice)
				m_Name += " (unknown)";
		}


		/// <summary>
		/// The lookup uses the current field values, so set Variant, Type, Version and DataLength
		/// before calling.
		/// </summary>
		public DeviceDefinition GetDeviceDefinition( out bool isKnownDevice )
		{
			DeviceDefinition deviceDefinition = DeviceDefinitions.GetDeviceDefinition( m_Variant, m_Type, 
																					   m_Version, m_DataLength, 
																					   out isKnownDevice );
			return deviceDefinition;
		}
	}
}
