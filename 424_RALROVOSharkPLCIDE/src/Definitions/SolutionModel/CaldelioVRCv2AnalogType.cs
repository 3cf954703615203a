namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioVRCv2AnalogType
    {
        /// <summary>
        /// These use the v2 codes, beginning at 2.
        /// </summary>
        /// <summary>
        /// An input without a module setting, read as a constant (269's internal-bus deploy gives it to the
        /// inputs no device defines); no part gives its code: 0, below the v2 codes
        /// </summary>
        AI_CONST = 0,
        Voltage_0_10V = 2,
        Resistance_1600Ohm = 3,
        Current_0_20mA = 4,
        Resistance_5000Ohm = 5,
    }
}
