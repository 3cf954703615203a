/*
 * Names the kinds of bar arrangement a bar graph can use.
 */
namespace RALROVO.Graphs.Implementation.Bar
{
    public enum BarsKindType
    {
        Simple,
        Above,
        NextTo,
        Behind,
        Function
    }
}
