/*
 * Reports how a property shown in the property grid is inherited when the grid's targets are HMI
 * text menu entries. The targets are unwrapped and reduced to their text gadgets. The inheritance
 * kind is returned only when every gadget agrees. With no property, no menu entry or no text
 * gadget, the result is Unknown.
 */
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTextEntryPropertyInheritableViewWrapper<T> : HmiInheritablePropertyViewWrapper<T, T>
    {
        public HmiTextEntryPropertyInheritableViewWrapper(SimplePropertyView<T> view)
            : base(view) { }

        protected override HmiInheritance GetInheritanceKind()
        {
            var prop = Property;
            if(prop == null)
                return HmiInheritance.Unknown;
            // Targets that are not HmiTextMenuEntry are dropped without notice, so a mixed
            // selection is judged only by its menu entries.
            HmiTextMenuEntry[] unwrappedTargets = SimplePropertyGrid.UnwrapTarget(WrappedItem).OfType<HmiTextMenuEntry>().ToArray();
            if(unwrappedTargets == null || unwrappedTargets.Length == 0)
                return HmiInheritance.Unknown;
            // Entries whose Gadget is not an IHmiTextGadget, null included, are skipped.
            IHmiTextGadget[] enumerable = unwrappedTargets.Select(entry => entry.Gadget).OfType<IHmiTextGadget>().ToArray();
            if(enumerable == null || enumerable.Length == 0)
                return HmiInheritance.Unknown;

            var inheritanceKindOfFirstTarget = enumerable.First().InheritanceInfo.GetInheritanceInfoForProperty(prop);
            // Gadgets reporting A, A and B give Unknown. A single gadget returns its own kind,
            // because Skip(1) leaves an empty sequence and All on it yields true.
            if(enumerable.Skip(1).All(ut => ut.InheritanceInfo.GetInheritanceInfoForProperty(prop) == inheritanceKindOfFirstTarget))
                return inheritanceKindOfFirstTarget;

            return HmiInheritance.Unknown;
        }
    }
}
