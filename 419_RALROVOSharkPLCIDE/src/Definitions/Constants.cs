// Written from its caller (WatchDocument's XML read/write): the IDE's shared XML namespace, the value
// every part's own copy of XML_NAMESPACE_SHARKIDE2 carries.
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class Constants
    {
        public const string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
    }
}
