/*
 * Assigned-properties editor built on AssignedPropertiesPiranhaItemEditor items; it only adds a
 * view key and passes its targets to the base.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Views
{
    internal class CaldelioPiranhaEditor : AssignedPropertiesEditor<AssignedPropertiesPiranhaItemEditor>
    {
        public const string DefaultViewKey = "AssignableProperties_Piranha";

        public CaldelioPiranhaEditor(object[] targets) : base(targets)
        {

        }
    }
}
