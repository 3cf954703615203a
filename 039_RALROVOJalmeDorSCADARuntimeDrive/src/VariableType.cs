/*
 * Variable kinds selectable on a TalneroAddress; the values are implicit ordinals, and the XML
 * stores the member name, so reordering members changes their numbers but not how saved addresses
 * are read back.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public enum VariableType
    {
        /// <summary>
        /// TalneroAddress uses this as the default variable type for new addresses and before each
        /// load.
        /// </summary>
        CANDeviceStatus,
        InverterStatus,
        OutputPower,
        InputCurrent,
        InputVoltage,
        TotalYield,
        L1_Voltage,
        L1_Current,
        L2_Voltage,
        L2_Current,
        L3_Voltage,
        L3_Current,
        TemperatureCircuitBoard,
        TemperaturePowerStage,
        TemperatureTransformer,
        Generator,
        Error1,
        Error2,
        Error3,
        StringBoxStatus,
        SMU1_Voltage,
        SMU2_Voltage,
        SMU3_Voltage,
        SMU4_Voltage,
        SMU1_CH1_Current,
        SMU1_CH2_Current,
        SMU2_CH1_Current,
        SMU2_CH2_Current,
        SMU3_CH1_Current,
        SMU3_CH2_Current,
        SMU4_CH1_Current,
        SMU4_CH2_Current,
        Eff_Block_SensorState,
        Eff_Block_Temperature,
        Eff_Block_Irradiation,
        Eff_Block_Energy,
        Eff_Block_Efficiency
    }
}
