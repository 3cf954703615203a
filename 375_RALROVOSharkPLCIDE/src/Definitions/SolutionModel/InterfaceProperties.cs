/*
 * Holds two default endpoint strings, one for TorsaRix and one for a proxy host. They are static
 * but not readonly, so a reassignment changes the default for every later reader.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class InterfaceProperties
    {
        public static string DEFAULT_TorsaRixUrl = "http://db.vendor.example/rt/xxxxx/save";
        public static string DEFAULT_ProxyHost = "https://proxy2.vendor.example:6678";
    }
}
