/*
 * Reports whether a property in the property grid is inherited when the selection is made of HMI
 * graphic gadgets. GetInheritanceKind unwraps the selected objects and returns their shared
 * inheritance kind. It returns Unknown when there is no property, no target, a target that is not
 * a gadget, or gadgets that disagree. The single-parameter class uses one type for both the
 * wrapper and the property.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiGraphicGadgetInheritablePropertyViewWrapper<TWrapper, TProperty> : HmiInheritablePropertyViewWrapper<TWrapper, TProperty>
    {
        public HmiGraphicGadgetInheritablePropertyViewWrapper(SimplePropertyView<TWrapper> view)
            : base(view)
        {
        }

        protected override HmiInheritance GetInheritanceKind()
        {
            PropertyDefinitionBase prop = Property;
            if(prop == null)
                return HmiInheritance.Unknown;

            object[] targets = RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.UnwrapTarget(WrappedItem);
            // A mixed selection, for example one gadget plus one object of another type, gives
            // Unknown here.
            if(targets == null || targets.Length == 0 || !targets.All(tar => tar is GadgetBase))
                return HmiInheritance.Unknown;

            List<GadgetBase> gadgets = targets.OfType<GadgetBase>().ToList();
            // Example: three gadgets report A, A and B, so the first gives A, the check fails on
            // the third, and the result is Unknown. With one gadget, Skip(1) is empty, All returns
            // true, and that gadget's kind is returned.
            HmiInheritance inheritanceKindOfFirstTarget = gadgets.First().InheritanceInfo.GetInheritanceInfoForProperty(prop);
            if(gadgets.Skip(1).All(ut => ut.InheritanceInfo.GetInheritanceInfoForProperty(prop) == inheritanceKindOfFirstTarget))
                return inheritanceKindOfFirstTarget;

            return HmiInheritance.Unknown;
        }
    }

    public class HmiGraphicGadgetInheritablePropertyViewWrapper<T> : HmiGraphicGadgetInheritablePropertyViewWrapper<T, T>
    {
        public HmiGraphicGadgetInheritablePropertyViewWrapper(SimplePropertyView<T> view)
            : base(view)
        {
        }
    }
}
