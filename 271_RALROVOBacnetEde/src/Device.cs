using System.Collections.Generic;
using System.Globalization;

namespace RALROVO.Bacnet.Ede {
	/// <summary>
	/// Class which serves as bacnet device
	/// </summary>
	public class Device {

		//A list of Variables, contains every variable of a device
		public List<Variable> Variables = new List<Variable>();
		//The BACnet Instance of the device
		public uint DeviceObjectInstance {
			get;
			private set;
		}
		//Name which is to be inserted into modelGUI as well as in LC
		public string KeyName {
			get;
			private set;
		}
		//Name of the device which will be shown in LC
		public string ObjectName {
			get;
			private set;
		}

		//Constructor
		public Device(uint deviceObjectInstance, string keyName, string objectName) {
			//Set the Variables to the given values
			DeviceObjectInstance = deviceObjectInstance;
			KeyName = keyName;
			ObjectName = objectName;
		}

		//Adds a variable to the list of the device
		internal void AddVariable(Variable variable) {
			// Variables is also a public field, so entries can be added here or directly through
			// that field without any check.
			Variables.Add(variable);
		}

		//Returns the number of sub devices i. e. variables the device has
		public int GetNumberOfSubDevices() {
			return Variables.Count;
		}

		//Returns the List of variables
		public List<Variable> GetVariables() {
			// Returns the live list rather than a copy, so changes made by the caller show up in
			// the device.
			return Variables;
		}

		//Returns the DeviceObjectInstance which is used for identification
		public override string ToString() {
			// Formatting uses the invariant culture, so an instance of 1234 always prints as
			// "Device:1234".
			return string.Format(CultureInfo.InvariantCulture, "Device:{0}", DeviceObjectInstance);
		}
	}
}
