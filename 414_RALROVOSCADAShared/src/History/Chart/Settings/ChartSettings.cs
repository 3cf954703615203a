/*
 * Enum settings for charts: bar aggregation and value type, data range, modulo period and time
 * alignment. Each enum starts at 0, which is the value a new field holds.
 */
namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
    public enum BarChartShowMode
    {
        Sum = 0,
        Avg,
        Min,
        Max,
        Diff,
    }

    public enum ChartDataRange
    {
        None = 0,
        AllData,
        ShownOnly
    }

    public enum BarChartValueType
    {
        Accumulated = 0,
        Current,
    }

    public enum ModuloChartPeriod : int
    {
        OneDay = 0,
        OneWeek,
        OneMonth,
    }

    public enum ChartTimeAlign
    {
        Year = 0,
        Month,
        Week,
        Day,
        Hour,
    }

}
