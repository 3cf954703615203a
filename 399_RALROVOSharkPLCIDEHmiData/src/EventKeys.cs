/*
 * Holds one event key constant, the string "onLeftDown".
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public static class EventKeys
    {
        public const string OnLeftDown = "onLeftDown";
    }
}
