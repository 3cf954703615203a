/*
 * Stretch choice with two members; an unset field defaults to Fill, not None.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum Stretch
    {
        Fill,
        None
    }
}
