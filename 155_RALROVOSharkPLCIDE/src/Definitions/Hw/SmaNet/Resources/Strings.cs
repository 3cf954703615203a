/*
 * Supplies the translatable user-interface texts for SmaNet detection, readdressing, device
 * parameters and variable import. Each property calls GT._ with a fixed English text on every read
 * and caches nothing, so callers should read the property where the text is shown.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.SmaNet.Resources
{
	public static class Strings
	{
		public static string DetectionProgress
		{
			get
			{
				return GT._("Detection Progress");
			}
		}

		public static string RetrievingVariables
		{
			get
			{
				return GT._("Retrieving device variables");
			}
		}

		public static string ChangingDeviceAddress
		{
			get
			{
				return GT._("Changing device variable address");
			}
		}

		public static string DetectionType
		{
			get
			{
				return GT._("Detection type");
			}
		}

		public static string AllDevices
		{
			get
			{
				return GT._("All devices");
			}
		}

		public static string NewAddedDevices
		{
			get
			{
				return GT._("New added devices");
			}
		}

		public static string Parameters
		{
			get
			{
				return GT._("Parameters");
			}
		}

		public static string Readdress
		{
			get
			{
				return GT._("Readdress");
			}
		}

		public static string ExpectedDeviceCount
		{
			get
			{
				return GT._("Expected device count");
			}
		}

		public static string SerialNumber
		{
			get
			{
				return GT._("Serial number");
			}
		}

		public static string DeviceType
		{
			get
			{
				return GT._("Device type");
			}
		}

		public static string Address
		{
			get
			{
				return GT._("Address");
			}
		}

		public static string DeviceParameters
		{
			get
			{
				return GT._("Device parameters");
			}
		}

		public static string AvailableVariables
		{
			get
			{
				return GT._("Available variables");
			}
		}

		public static string FoundDevices
		{
			get
			{
				return GT._("Found devices");
			}
		}

		/// <summary>
		/// The label is shorter than the property name: SetAddress shows only "Set" and
		/// VariableImport shows only "Import", so the surrounding dialog has to supply the context.
		/// </summary>
		public static string SetAddress
		{
			get
			{
				return GT._("Set");
			}
		}

		public static string VariableImport
		{
			get
			{
				return GT._("Import");
			}
		}

		/// <summary>
		/// The variable column texts "ChannelIndex", "ChannelType" and "DataType" have no spaces,
		/// unlike the other labels, so they read as field names rather than phrases.
		/// </summary>
		public static string VariableChannelIndex
		{
			get
			{
				return GT._("ChannelIndex");
			}
		}

		public static string VariableChannelType
		{
			get
			{
				return GT._("ChannelType");
			}
		}

		public static string VariableDataType
		{
			get
			{
				return GT._("DataType");
			}
		}

		public static string VariableName
		{
			get
			{
				return GT._("Name");
			}
		}

		public static string VariableUnit
		{
			get
			{
				return GT._("Unit");
			}
		}
	}
}
