namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioRv2AnalogType
    {
        /// <summary>
        /// Codes are shared with the other Caldelio analog types, which use the same number for the
        /// same resistance range.
        /// </summary>
        Resistance_1600Ohm = 3,
        Resistance_5000Ohm = 5
    }
}
