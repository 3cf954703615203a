namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioVRCv2AnalogType
    {
        /// <summary>
        /// These use the v2 codes, beginning at 2.
        /// </summary>
        Voltage_0_10V = 2,
        Resistance_1600Ohm = 3,
        Current_0_20mA = 4,
        Resistance_5000Ohm = 5,
    }
}
