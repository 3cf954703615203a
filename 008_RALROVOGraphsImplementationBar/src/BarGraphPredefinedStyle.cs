/*
 * Names the predefined styles that can be chosen for a bar graph.
 */
namespace RALROVO.Graphs.Implementation.Bar
{
    public enum BarGraphPredefinedStyle
    {
        Normal,
        Months_12,
        Days_30,
        Days_7,
        Hours_24,
        HourQuaters_4
    }
}
