using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor
{
    /// <summary>  
    /// <para>Stores informations about regular values of variables.</para> 
    /// </summary>
    public class KACOValue
    {
        /// <summary>
        /// <para>Name of the variable, displayed in the user interface.</para>
        /// </summary>
        private string m_ValueName;

        /// <summary>
        /// <para>This is the Variable order No. in KTP protocol, this number is lso the value of that variable in the driver's 
        /// gloable value array which used to hold and track variable values.</para> 
        /// </summary>
        private short m_ValueOrder;

        /// <summary>
        /// <para>Device type(s) that the variable is defined for.</para> 
        /// </summary>
        private KACODeviceType m_DeviceType;

        /// <summary>
        /// <para>Is writable?</para>
        /// </summary>
        private bool m_IsWritable;

        /// <summary>
        /// <para>Defines the variable's unit (kW, Hz, V, ...).</para>
        /// </summary>
        private string m_Unit;
        /// <summary>
        /// Values' Name for user interface display
        /// </summary>
        public string ValueName
        {
            get { return m_ValueName; }
            set { m_ValueName = value; }
        }
        /// <summary>
        /// Values' Order, The value is compatible with the definition in KTP Protocol Document, We use it as 
        /// an index for accessing our device variables' value in the driver's value array which used to hold information for all the 
        ///  devices that been defined in project.
        /// </summary>
        public short ValueOrder
        {
            // The same order number is reused. 1 is "(S) Status", "Power Limit - Write", "String
            // Input 01" and "Sensor 1 (Analog)", and the last two are on the same Argus boxes. An
            // order alone therefore does not identify a variable.
            get { return m_ValueOrder; }
            set { m_ValueOrder = value; }
        }
        /// <summary>
        /// Device Type that this variable been defined for
        /// </summary>
        public KACODeviceType DeviceType
        {
            // This is a bit set rather than a single type. One entry may list several device types
            // combined with |, so test membership with a bitwise AND rather than ==.
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }
        /// <summary>
        /// If this is a writable variable
        /// </summary>
        public bool IsWritable
        {
            // Writable entries are set-points sent to the device, and they reuse order numbers 1
            // to 3 of readable values.
            get { return m_IsWritable; }
            set { m_IsWritable = value; }
        }
        /// <summary>
        /// Variables' unit or other information such as string input information etc.
        /// </summary>
        public string Unit
        {
            // Values without a unit, such as status or Cosphi, hold an empty string rather than
            // null.
            get { return m_Unit; }
            set { m_Unit = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="valueName">Value Name</param>
        /// <param name="valueOrder">Value Order, also a index that we use for accessing driver's internal value array</param>
        /// <param name="deviceType">what device type that this value is been defined for</param>
        /// <param name="isWritable">if this is a writable variable</param>
        /// <param name="unit">Value's unit or additional information</param>
        public KACOValue(string valueName, short valueOrder, KACODeviceType deviceType, bool isWritable, string unit)
        {
            // Values are stored as given; nothing checks the order against the table or the device
            // type.
            m_ValueName = valueName;
            m_ValueOrder = valueOrder;
            m_DeviceType = deviceType;
            m_IsWritable = isWritable;
            m_Unit = unit;
        }
        /// <summary>
        /// Overriding ToString() method, the returned value been used in various controles' drop-down list to be displayed when 
        /// pull-down menu is selected
        /// </summary>
        /// <returns>Value Name</returns>
        public override string ToString()
        {
            // Drop-down lists show this text, so two entries with the same name look identical.
            return ValueName;
        }
    }


    /// <summary>  
    /// <para>It will be used by Editor's user interface only, simply to record the name and device type.</para> 
    /// </summary>
    public class KACODevice
    {

        /// <summary>  
        /// <para>Device Type.</para> 
        /// </summary>
        public KACODeviceType DeviceType;
        /// <summary>  
        /// <para>Device name which will be used uisplayed in pull-down menu.</para> 
        /// </summary>
        public string DeviceName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceType">Device Type</param>
        /// <param name="deviceName">Device Name</param>
        public KACODevice(KACODeviceType deviceType, string deviceName)
        {
            DeviceType = deviceType;
            DeviceName = deviceName;
        }
        /// <summary>
        /// override string formatting method. Returned value will be displayed in editor's pull-down menus.
        /// </summary>
        /// <returns>Device Name</returns>
        public override string ToString()
        {
            // This is the drop-down text; the device type itself is not shown.
            return DeviceName;
        }
    }
}
