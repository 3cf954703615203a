namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// How a SCADA analog output gadget sets its value (never came; written from its callers:
    /// the data point gadget's and the variable metadata's AnalogOutputType property, PlusMinusInit by
    /// default, and the data point storage's matching).
    /// </summary>
    public enum AnalogOutputType
    {
        PlusMinusInit,
        Increment,
        DiscreteValues
    }
}
