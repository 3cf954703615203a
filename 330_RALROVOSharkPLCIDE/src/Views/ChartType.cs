/*
 * Lists two chart layouts; MultiSeries has value 0 and VerticallyStacked has value 1.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    public enum ChartType
    {
        MultiSeries,
        VerticallyStacked
    }
}
