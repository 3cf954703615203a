/*
 * Marks selection changes made inside its using block as a rubberband activity. It holds nothing
 * to release and does not extend lifetime.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class RubberbandSelectionContext : ActivityContextBase
    {
        public override bool ExtendsLifetime
        {
            get { return false; }
        }

        protected override void DisposeCore()
        {
        }
    }
}
