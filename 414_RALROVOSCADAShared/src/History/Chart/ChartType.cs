/*
 * Kinds of chart; Line is zero and the other four follow as 1 to 4.
 */
namespace RALROVO.SCADA.Shared.History.Chart
{
    public enum ChartType
    {
        Line = 0,
        Bar,
        Modulo,
        Carpet,
        Differential
    }
}
