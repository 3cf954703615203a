/*
 * Abstract base for linked text gadget definitions; adds no members beyond its base.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    public abstract class LinkedGadgetBaseDefinition : HmiTextGadgetBaseDefinition {
        protected LinkedGadgetBaseDefinition()
            : base() {

        }
    }
}
