/*
 * An editor for assigned properties of platform IO items, keyed by DefaultViewKey.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

namespace RALROVO.SharkPLC.IDE.Views
{
    class PlatformIOEditor : AssignedPropertiesEditor<AssignedPropertiesPlatformIoItemEditor>
    {
        public PlatformIOEditor(object[] targets)
            : base(targets)
        {
        }

        public const string DefaultViewKey = "AssignableProperties_PlatformIO";
    }
}
