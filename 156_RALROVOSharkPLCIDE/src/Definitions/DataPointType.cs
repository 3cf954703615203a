/*
 * Kinds of data point: input/output pairs per value type, plus Tpg and a NotSet default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public enum DataPointType
    {
        NotSet,
        DigitalInput,
        DigitalOutput,
        AnalogInput,
        AnalogOutput,
        StringInput,
        StringOutput,
        DateTimeInput,
        DateTimeOutput,
        TimeSpanInput,
        TimeSpanOutput,
        Tpg
    }
}
