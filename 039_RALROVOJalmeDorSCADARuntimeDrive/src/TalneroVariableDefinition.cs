/*
 * Defines the fixed catalogue of Talnero variables for each device type and lets callers look them
 * up. Each TalneroVariableDefinitionItem bundles a display name, unit, device type, request
 * parameters, data type, variable kind, K value and communication-variable type. It derives its
 * RequestType from the parameter class it was given. TalneroVariableDefinition keeps one static
 * array of these items. Both GetDeviceVariables overloads scan that array in order and return the
 * matching shared instances, filtered either by device type alone or by device type and request
 * type together.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    /// <summary>
    /// Describes one catalogue entry. Its setters allow later changes, which also alter the shared
    /// static table, because lookups hand out the same objects.
    /// </summary>
    public class TalneroVariableDefinitionItem
    {
        private DeviceType m_DeviceType;
        private RequestType m_RequestType;
        private ITalneroValueParameters m_ValueParameters;
        /// <summary>
        /// Protected, unlike the other fields, so derived classes can read and set it directly.
        /// </summary>
        protected ValueDataType m_ValueDataType;
        private VariableType m_VariableType;
        /// <summary>
        /// Stored as given; the table uses 1, 0.1, 0.01 and 0.001.
        /// </summary>
        private double m_K;
        private string m_Name;
        private string m_Unit;
        /// <summary>
        /// Filled from the constructor's alvotixVariableType argument. The table uses
        /// StringCommunicationVariable, Int64CommunicationVariable and DoubleCommunicationVariable.
        /// </summary>
        private Type m_SplcVariableType;
        public DeviceType DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }
        public RequestType RequestType
        {
            get { return m_RequestType; }
            set { m_RequestType = value; }
        }
        public ITalneroValueParameters ValueParameters
        {
            get { return m_ValueParameters; }
            set { m_ValueParameters = value; }
        }
        public ValueDataType ValueType
        {
            get { return m_ValueDataType; }
            set { m_ValueDataType = value; }
        }
        public VariableType VariableType
        {
            get { return m_VariableType; }
            set { m_VariableType = value; }
        }
        public double K
        {
            get { return m_K; }
            set { m_K = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Unit
        {
            get { return m_Unit; }
            set { m_Unit = value; }
        }
        public Type SplcVariableType
        {
            get { return m_SplcVariableType; }
            set { m_SplcVariableType = value; }
        }
        public override string ToString()
        {
	        // Returns Name, which is null if the entry was built with a null name.
	        return Name;
        }
        /// <summary>
        /// RequestType is inferred from the runtime class of valueParameters: CANRequestParameters
        /// gives CANRequest, HealthRequestParameters gives GetHealth, and EfficencyBlockParameters
        /// gives GetEfbBlock. The three classes are unrelated, so at most one test matches. Any
        /// other class, or null, leaves the enum's default value.
        /// </summary>
        public TalneroVariableDefinitionItem(string name, string unit, DeviceType deviceType, ITalneroValueParameters valueParameters, ValueDataType valueDataType, VariableType variableType, double K, Type alvotixVariableType)	
        {
            m_Name = name;
            m_Unit = unit;
            m_DeviceType = deviceType;
            if (valueParameters is CANRequestParameters)
                m_RequestType = RequestType.CANRequest;
            if (valueParameters is HealthRequestParameters)
                m_RequestType = RequestType.GetHealth;
            if (valueParameters is EfficencyBlockParameters)
                m_RequestType = RequestType.GetEfbBlock;
            m_ValueParameters = valueParameters;
            m_ValueDataType = valueDataType;
            m_VariableType = variableType;
            m_K = K;
            m_SplcVariableType = alvotixVariableType;
        }

    }
    /// <summary>
    /// Purely static catalogue; its instances hold no state.
    /// </summary>
    public class TalneroVariableDefinition
    {
        /// <summary>
        /// Order only affects the order in which results come back. Health rows can share an
        /// offset, for example inverter CANStatus and Operation status both use offset 0, with
        /// STRING and UINT8 data types. The Errors rows are Inverter entries placed after the
        /// irradiation rows, so they come last in inverter results.
        /// </summary>
        private static TalneroVariableDefinitionItem[] definitionArray =
        {
            // inverter
            #region Inverter
            new TalneroVariableDefinitionItem("CANStatus", "", DeviceType.Inverter, new HealthRequestParameters(0), ValueDataType.STRING,VariableType.CANDeviceStatus,1d,typeof(StringCommunicationVariable)),
            new TalneroVariableDefinitionItem("Operation status", "", DeviceType.Inverter, new HealthRequestParameters(0), ValueDataType.UINT8,VariableType.InverterStatus,1d,typeof(Int64CommunicationVariable)),
            new TalneroVariableDefinitionItem("Input Current", "A", DeviceType.Inverter, new HealthRequestParameters(16), ValueDataType.SINT16,VariableType.InputCurrent,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Input Voltage", "V", DeviceType.Inverter, new HealthRequestParameters(18), ValueDataType.SINT16,VariableType.InputVoltage,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Output Power", "kW", DeviceType.Inverter, new HealthRequestParameters(8), ValueDataType.SINT32,VariableType.OutputPower,0.001d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Total Yield", "kWh", DeviceType.Inverter, new HealthRequestParameters(24), ValueDataType.UINT32,VariableType.TotalYield,0.001d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Voltage L1", "V", DeviceType.Inverter, new CANRequestParameters(0x200800,3),ValueDataType.SINT16,VariableType.L1_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Current L1", "A", DeviceType.Inverter, new CANRequestParameters(0x200500,3),ValueDataType.SINT16,VariableType.L1_Current,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Voltage L2", "V", DeviceType.Inverter, new CANRequestParameters(0x200900,3),ValueDataType.SINT16,VariableType.L2_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Current L2", "A", DeviceType.Inverter, new CANRequestParameters(0x200600,3),ValueDataType.SINT16,VariableType.L2_Current,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Voltage L3", "V", DeviceType.Inverter, new CANRequestParameters(0x200A00,3),ValueDataType.SINT16,VariableType.L3_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Current L3", "A", DeviceType.Inverter, new CANRequestParameters(0x200700,3),ValueDataType.SINT16,VariableType.L3_Current,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Temperature circuit board", "°C", DeviceType.Inverter, new CANRequestParameters(0x202001,2),ValueDataType.SINT8,VariableType.TemperatureCircuitBoard,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Temperature power stage", "°C", DeviceType.Inverter, new CANRequestParameters(0x202002,2),ValueDataType.SINT8,VariableType.TemperaturePowerStage,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Temperature transformer", "°C", DeviceType.Inverter, new CANRequestParameters(0x202003,2),ValueDataType.SINT8,VariableType.TemperatureTransformer,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Generator", "%", DeviceType.Inverter, new CANRequestParameters(0x202507,2),ValueDataType.SINT8,VariableType.Generator,1d,typeof(DoubleCommunicationVariable)),
            #endregion
            // string controller
            #region String Controller
            new TalneroVariableDefinitionItem("CANStatus", "", DeviceType.String, new HealthRequestParameters(0), ValueDataType.STRING,VariableType.CANDeviceStatus,1d,typeof(StringCommunicationVariable)),
            new TalneroVariableDefinitionItem("Operation status", "", DeviceType.String, new HealthRequestParameters(0), ValueDataType.UINT8,VariableType.InverterStatus,1d,typeof(Int64CommunicationVariable)),
            new TalneroVariableDefinitionItem("String1 Voltage", "V", DeviceType.String, new HealthRequestParameters(8), ValueDataType.SINT16,VariableType.SMU1_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String2 Voltage", "V", DeviceType.String, new HealthRequestParameters(10), ValueDataType.SINT16,VariableType.SMU2_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String3 Voltage", "V", DeviceType.String, new HealthRequestParameters(12), ValueDataType.SINT16,VariableType.SMU3_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String4 Voltage", "V", DeviceType.String, new HealthRequestParameters(14), ValueDataType.SINT16,VariableType.SMU4_Voltage,0.1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String1_1 Current", "A", DeviceType.String, new HealthRequestParameters(16), ValueDataType.SINT16,VariableType.SMU1_CH1_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String1_2 Current", "A", DeviceType.String, new HealthRequestParameters(18), ValueDataType.SINT16,VariableType.SMU1_CH2_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String2_1 Current", "A", DeviceType.String, new HealthRequestParameters(20), ValueDataType.SINT16,VariableType.SMU2_CH1_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String2_2 Current", "A", DeviceType.String, new HealthRequestParameters(22), ValueDataType.SINT16,VariableType.SMU2_CH2_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String3_1 Current", "A", DeviceType.String, new HealthRequestParameters(24), ValueDataType.SINT16,VariableType.SMU3_CH1_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String3_2 Current", "A", DeviceType.String, new HealthRequestParameters(26), ValueDataType.SINT16,VariableType.SMU3_CH2_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String4_1 Current", "A", DeviceType.String, new HealthRequestParameters(28), ValueDataType.SINT16,VariableType.SMU4_CH1_Current,0.01d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("String4_2 Current", "A", DeviceType.String, new HealthRequestParameters(30), ValueDataType.SINT16,VariableType.SMU4_CH2_Current,0.01d,typeof(DoubleCommunicationVariable)),
            #endregion
            // irradiation sensor
            #region Irradation sensor
            new TalneroVariableDefinitionItem("Irradiation [W/m2]", "W/m2", DeviceType.IrradiationSensor, new EfficencyBlockParameters(), ValueDataType.DOUBLE,VariableType.Eff_Block_Irradiation,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Energy", "", DeviceType.IrradiationSensor, new EfficencyBlockParameters(), ValueDataType.DOUBLE,VariableType.Eff_Block_Energy,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Efficiency", "", DeviceType.IrradiationSensor, new EfficencyBlockParameters(), ValueDataType.DOUBLE,VariableType.Eff_Block_Efficiency,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("Temperature", "°C", DeviceType.IrradiationSensor, new EfficencyBlockParameters(),ValueDataType.DOUBLE,VariableType.Eff_Block_Temperature,1d,typeof(DoubleCommunicationVariable)),
            new TalneroVariableDefinitionItem("SensorState", "", DeviceType.IrradiationSensor, new EfficencyBlockParameters(), ValueDataType.DOUBLE,VariableType.Eff_Block_SensorState,1d,typeof(Int64CommunicationVariable)),
            #endregion
            #region Errors
            new TalneroVariableDefinitionItem("Error 1", "", DeviceType.Inverter, new CANRequestParameters(0x305002, 1), ValueDataType.UINT8, VariableType.Error1, 1d, typeof(Int64CommunicationVariable)),
            new TalneroVariableDefinitionItem("Error 2", "", DeviceType.Inverter, new CANRequestParameters(0x305003, 1), ValueDataType.UINT8, VariableType.Error2, 1d, typeof(Int64CommunicationVariable)),
            new TalneroVariableDefinitionItem("Error 3", "", DeviceType.Inverter, new CANRequestParameters(0x305004, 2), ValueDataType.UINT16, VariableType.Error3, 1d, typeof(Int64CommunicationVariable)),
            #endregion
        };		
        /// <summary>
        /// Linear scan in table order. Example: DeviceType.Inverter yields 19 items, the 16 in the
        /// Inverter region followed by the 3 error rows; String yields 14 and IrradiationSensor
        /// yields 5. A device type with no rows gives an empty array, never null.
        /// </summary>
        public static TalneroVariableDefinitionItem[] GetDeviceVariables(DeviceType deviceType)
        {
            List<TalneroVariableDefinitionItem> ret = new List<TalneroVariableDefinitionItem>();
            for (int i = 0; i < definitionArray.Length; i++)
            {
                if (definitionArray[i].DeviceType == deviceType)
                {
                    ret.Add(definitionArray[i]);
                }
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Same scan with the request type as a second filter, returned as a List. Example:
        /// Inverter with CANRequest gives 13 items, the 10 phase, temperature and generator rows
        /// plus the 3 errors. Inverter with GetHealth gives 6, and IrradiationSensor with
        /// GetEfbBlock gives all 5.
        /// </summary>
        public static List<TalneroVariableDefinitionItem> GetDeviceVariables(DeviceType deviceType, RequestType requestType)
        {
            List<TalneroVariableDefinitionItem> ret = new List<TalneroVariableDefinitionItem>();
            for (int i = 0; i < definitionArray.Length; i++)
            {
                if (definitionArray[i].DeviceType == deviceType && definitionArray[i].RequestType == requestType)
                {
                    ret.Add(definitionArray[i]);
                }
            }
            return ret;
        }
    }
}
