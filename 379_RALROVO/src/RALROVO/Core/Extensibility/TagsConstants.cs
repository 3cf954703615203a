using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Konstanty pro tagovaci mechanismy
    /// </summary>
    public static class TagsConstants
    {
        /// <summary>
        /// NS pro xml dokumentč
        /// </summary>
        public const string GroupsXmlNamespace = "http://dev.jalmedor.eu/groups";
    }
}
