/*
 * Reports how a property shown in the property grid is inherited when the grid's targets are HMI
 * text gadgets themselves. A selection holding anything other than an IHmiTextGadget yields
 * Unknown instead of being filtered. The kind comes from the first gadget and is returned only
 * when all the others report the same kind. The one-parameter class fixes the wrapper type and the
 * property type to the same type.
 */
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.PropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTextGadgetInheritablePropertyViewWrapper<TWrapper, TProperty> : HmiInheritablePropertyViewWrapper<TWrapper, TProperty>
    {
        public HmiTextGadgetInheritablePropertyViewWrapper(SimplePropertyView<TWrapper> view)
            : base(view) { }

        protected override HmiInheritance GetInheritanceKind()
        {
            var prop = Property;
            if(prop == null)
                return HmiInheritance.Unknown;
            var unwrappedTargets = SimplePropertyGrid.UnwrapTarget(WrappedItem);
            // Passing this check means the list below is non-empty and holds every target, so
            // First cannot throw.
            if(unwrappedTargets == null || unwrappedTargets.Length == 0 || !unwrappedTargets.All(tar => tar is IHmiTextGadget))
                return HmiInheritance.Unknown;

            var targets = unwrappedTargets.OfType<IHmiTextGadget>().ToList();

            var inheritanceKindOfFirstTarget = targets.First().InheritanceInfo.GetInheritanceInfoForProperty(prop);
            // For two gadgets reporting the same kind, that kind is returned. If a second gadget
            // differs, the result is Unknown.
            if(targets.Skip(1).All(ut => ut.InheritanceInfo.GetInheritanceInfoForProperty(prop) == inheritanceKindOfFirstTarget))
                return inheritanceKindOfFirstTarget;

            return HmiInheritance.Unknown;
        }
    }

    public class HmiTextGadgetInheritablePropertyViewWrapper<T> : HmiTextGadgetInheritablePropertyViewWrapper<T, T>
    {
        public HmiTextGadgetInheritablePropertyViewWrapper(SimplePropertyView<T> view) : base(view) { }
    }
}
