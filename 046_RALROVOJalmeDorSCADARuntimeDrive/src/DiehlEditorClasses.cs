/*
 * Describes each Diehl variable the editor can offer and holds two fixed lookup tables of them. A
 * shared abstract base stores the name, object type and data type, and its ToString returns the
 * name. Standard items add a byte length, a factor K and a signed flag. EasyConnect items add a
 * position number, because many of them share one object type. Both tables are public static
 * arrays typed as the base class, so a reader casts an entry to the subclass it needs, and every
 * user sees any change made to them.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl.Editor
{
    #region Diehl Variable Item classes

    /// <summary>
    /// Abstract base of both item kinds. The properties are writable, so an entry taken from a
    /// shared table can be changed after it is built.
    /// </summary>
    public abstract class DiehlVariableItem
    {
        private string m_VariableName; // the name for display		
        private ObjectType m_ObjectType;
        private DataType m_DataType;

        public string VariableName { set { m_VariableName = value; } get { return m_VariableName; } }
        public ObjectType ObjectType { set { m_ObjectType = value; } get { return m_ObjectType; } }
        public DataType DataType { set { m_DataType = value; } get { return m_DataType; } }

        /// <summary>
        /// Any list or formatter that calls ToString shows the display name; a null name gives
        /// null.
        /// </summary>
        public override string ToString()
        {
            return VariableName;
        }

        /// <summary>
        /// Stores the three values as given, with no checks.
        /// </summary>
        public DiehlVariableItem(string name, ObjectType objectType, DataType dataType)
        {
            m_VariableName = name;
            m_ObjectType = objectType;
            m_DataType = dataType;
        }

    }

    public class DiehlStandardVariableItem : DiehlVariableItem
    {
        private int m_DataLength;		// data length [byte]
        private double m_K; 			// constant multiplicator
        private bool m_Signed; 		// signed value

        public int DataLength { set { m_DataLength = value; } get { return m_DataLength; } }
        /// <summary>
        /// In the standard table K is 1.0 for every entry except DC Current (0.1) and Frequency
        /// (0.01).
        /// </summary>
        public double K { set { m_K = value; } get { return m_K; } }
        public bool Signed { set { m_Signed = value; } get { return m_Signed; } }

        /// <summary>
        /// The argument order (length, K, signed) matches the Size, K and Signed columns of
        /// VarItemsStandard.
        /// </summary>
        public DiehlStandardVariableItem(string name, ObjectType objectType, DataType dataType, int dataLength, double k, bool signed)
            :
            base(name, objectType, dataType)
        {
            m_DataLength = dataLength;
            m_Signed = signed;
            m_K = k;
        }
    }

    /// <summary>
    /// Items of this kind are told apart by DataOrder, because several of them share one
    /// ObjectType.
    /// </summary>
    public class DiehlEasyConnectVariableItem : DiehlVariableItem
    {
        private int m_DataOrder;

        /// <summary>
        /// Within each object type in the table the values run 0, 1, 2 with no gaps: EasyConnect1
        /// uses 0 to 8 (nine items) and EasyConnect2 uses 0 to 11 (twelve items), so each pair of
        /// object type and order appears once.
        /// </summary>
        public int DataOrder { set { m_DataOrder = value; } get { return m_DataOrder; } }

        public DiehlEasyConnectVariableItem(string name, ObjectType objectType, DataType dataType, int dataOrder)
            :
            base(name, objectType, dataType)
        {
            m_DataOrder = dataOrder;
        }
    }


    #endregion

    /// <summary>
    ///  The Diehl variable definition table
    ///  
    /// This table list all available variables with:
    /// 1. source address
    /// 2. data type
    /// 3. display unit
    /// 4. calculation
    /// </summary>
    class DiehlVariableDefinition
    {
        /// <summary>
        /// Everything useful is static, so no instance is needed to read the tables.
        /// </summary>
        public DiehlVariableDefinition()
        { }

        /// <summary>
        /// Fifteen entries, one per object type. Size is 1, 2 or 4 bytes. For example, Energy total
        /// reads 4 bytes and Operating state reads 1 byte. Only the two PQ entries (cos phi and
        /// reactive power) are signed. All entries are Analog. The element type is
        /// DiehlVariableItem, so DataLength, K and Signed need a cast to DiehlStandardVariableItem.
        /// </summary>
        public static DiehlVariableItem[] VarItemsStandard = new DiehlVariableItem[]
				{
					//           Variable Name                        Object Type                      DataType  Size   K        Signed 
					//--------------------------------------------------------------------------------------------------------	
					new DiehlStandardVariableItem("Operating state",         ObjectType.OperatingState,      DataType.Analog, 1, 1.0, false),
					new DiehlStandardVariableItem("Energy today",            ObjectType.EnergyToday,         DataType.Analog, 4, 1.0, false),
					new DiehlStandardVariableItem("Energy total",            ObjectType.EnergyTotal,         DataType.Analog, 4, 1.0, false),
					new DiehlStandardVariableItem("DC Voltage",              ObjectType.DcVoltage,           DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("DC Current",              ObjectType.DcCurrent,           DataType.Analog, 2, 0.1, false),
					new DiehlStandardVariableItem("DC Power",                ObjectType.DcPower,             DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("AC Voltage",              ObjectType.AcVoltage,           DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("AC Current",              ObjectType.AcCurrent,           DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("AC Power",                ObjectType.AcPower,             DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("Frequency",               ObjectType.Frequency,           DataType.Analog, 2, 0.01, false),
					new DiehlStandardVariableItem("Operating time - today",  ObjectType.OperatingTimeToday,  DataType.Analog, 2, 1.0, false),
					new DiehlStandardVariableItem("Total operating time",    ObjectType.TotalOperatingTime,  DataType.Analog, 4, 1.0, false),
					new DiehlStandardVariableItem("PQ - cos phi",            ObjectType.PqCosPhi,            DataType.Analog, 2, 1.0, true), 
					new DiehlStandardVariableItem("PQ - reactive power",     ObjectType.PqReactivePower,     DataType.Analog, 2, 1.0, true),
					new DiehlStandardVariableItem("PQ - power limit",        ObjectType.PqPowerLimit,        DataType.Analog, 1, 1.0, false)
					//----------------------------------------------------------------------------------------------							
				};

        /// <summary>
        /// Twenty-one entries in two groups. Nine share EasyConnect1 and twelve share EasyConnect2,
        /// so ObjectType alone does not identify a variable; the DataOrder number does that within
        /// each group. Unlike the standard table, the names here include units such as [W] or
        /// [kWh]. There is no K or size column, and every entry is Analog.
        /// </summary>
        public static DiehlVariableItem[] VarItemsEasyConnect = new DiehlVariableItem[]
				{ 
					//           Variable Name           Object Type              DataTyoe  Data order
					//----------------------------------------------------------------------------------------	
					new DiehlEasyConnectVariableItem("AC Power eff. [W]",     ObjectType.EasyConnect1, DataType.Analog,  0),
					new DiehlEasyConnectVariableItem("DC Power eff. [W]",     ObjectType.EasyConnect1, DataType.Analog,  1),
					new DiehlEasyConnectVariableItem("Power react. [var]",    ObjectType.EasyConnect1, DataType.Analog,  2),
					new DiehlEasyConnectVariableItem("Phase Shift Angle [°]", ObjectType.EasyConnect1, DataType.Analog,  3),
					new DiehlEasyConnectVariableItem("Power Reduction [%]",   ObjectType.EasyConnect1, DataType.Analog,  4),
					new DiehlEasyConnectVariableItem("Energy today [kWh]",    ObjectType.EasyConnect1, DataType.Analog,  5),
					new DiehlEasyConnectVariableItem("Energy total [kWh]",    ObjectType.EasyConnect1, DataType.Analog,  6),
					new DiehlEasyConnectVariableItem("Temperature [°C]",      ObjectType.EasyConnect1, DataType.Analog,  7),
					new DiehlEasyConnectVariableItem("Inverter State",        ObjectType.EasyConnect1, DataType.Analog,  8),
					new DiehlEasyConnectVariableItem("AC Current 1",          ObjectType.EasyConnect2, DataType.Analog,  0),
					new DiehlEasyConnectVariableItem("AC Current 2",          ObjectType.EasyConnect2, DataType.Analog,  1),
					new DiehlEasyConnectVariableItem("AC Current 3",          ObjectType.EasyConnect2, DataType.Analog,  2),
					new DiehlEasyConnectVariableItem("AC Voltage 1",          ObjectType.EasyConnect2, DataType.Analog,  3),
					new DiehlEasyConnectVariableItem("AC Voltage 2",          ObjectType.EasyConnect2, DataType.Analog,  4),
					new DiehlEasyConnectVariableItem("AC Voltage 3",          ObjectType.EasyConnect2, DataType.Analog,  5),
					new DiehlEasyConnectVariableItem("DC Current 1",          ObjectType.EasyConnect2, DataType.Analog,  6),
					new DiehlEasyConnectVariableItem("DC Current 2",          ObjectType.EasyConnect2, DataType.Analog,  7),
					new DiehlEasyConnectVariableItem("DC Current 3",          ObjectType.EasyConnect2, DataType.Analog,  8),
					new DiehlEasyConnectVariableItem("DC Voltage 1",          ObjectType.EasyConnect2, DataType.Analog,  9),
					new DiehlEasyConnectVariableItem("DC Voltage 2",          ObjectType.EasyConnect2, DataType.Analog,  10),
					new DiehlEasyConnectVariableItem("DC Voltage 3",          ObjectType.EasyConnect2, DataType.Analog,  11)
					//----------------------------------------------------------------------------------------	
				};
    }
}
