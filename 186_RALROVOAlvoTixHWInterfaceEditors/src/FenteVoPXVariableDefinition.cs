/*
 * Holds one FenteVoPX variable definition, which combines values fixed at construction with
 * communication settings that start at default values. The name, description, unit, data type, K,
 * decimal places, priority and write command come from the constructor. Description, Unit,
 * DataType, DecimalPlaces and K have no setters, so they keep their constructor values. CommId,
 * Length, Category and Address always start at fixed defaults and can only take other values
 * through their setters, as can DBF_Id, Name, Priority and WriteCommand.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.FenteVoPX
{
    public class FenteVoPXVariableDefinition
    {
        /// <summary>
        /// Reads 0xFFFF until a caller assigns a value.
        /// </summary>
        public ushort CommId
        {
            get { return m_CommId; }
            set { m_CommId = value; }
        }
        
        public ushort DBF_Id
        {
            get { return m_DBF_Id; }
            set { m_DBF_Id = value; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Unit
        {
            get { return m_Unit; }
        }

        public JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.FenteVoCommObjectDataType DataType
        {
            get
            {
                return m_DataType;
            }
        }

        public int DecimalPlaces
        {
            get { return m_DecimalPlaces; }
        }

        /// <summary>
        /// Read-only, so the value passed as k to the constructor cannot be changed afterwards.
        /// </summary>
        public double K
        {
            get
            {
                return m_K;
            }
        }

        public JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.PXVariableCategory Category
        {
            get { return m_Category; }
            set { m_Category = value; }
        }

        public ushort WriteCommand
        {
            get { return m_WriteCommand; }
            set { m_WriteCommand = value; }
        }

        public int Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>
        /// No argument is checked, so null strings and any numeric values are stored exactly as
        /// passed.
        /// </summary>
        public FenteVoPXVariableDefinition(ushort dbfId, string name, string description, string unit,
            JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.FenteVoCommObjectDataType dataType, double k, int decimalPlaces,
            int priority, ushort writeCommand)
        {
            // values for Special Communication Variable
            m_DBF_Id = dbfId;
            m_Name = name;
            m_Description = description;
            m_Unit = unit;
            m_DataType = dataType;
            m_K = k;
            m_DecimalPlaces = decimalPlaces;
            m_Priority = priority;
            m_WriteCommand = writeCommand;
            // values for PXCommunicationVariable
            m_CommId = 0xFFFF;
            m_Length = 0;
            // Category starts as None_BitOrNumeric until a caller assigns another value through
            // its setter.
            m_Category = JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.PXVariableCategory.None_BitOrNumeric;
            m_Address = 0;
        }

        private ushort m_CommId;

        private ushort m_DBF_Id;
        private string m_Description;
        private string m_Name;
        private string m_Unit;
        private JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.FenteVoCommObjectDataType m_DataType;
        private int m_DecimalPlaces;
        private double m_K;
        private JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.PXVariableCategory m_Category;
        private ushort m_WriteCommand;
        private int m_Length;
        private int m_Address;
        private int m_Priority;
    }
}
