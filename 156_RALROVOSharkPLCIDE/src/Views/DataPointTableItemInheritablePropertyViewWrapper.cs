/*
 * Variant for DpTableItem targets that reads inheritance from each item's gadget instead of from
 * the target itself.
 */
using System.Linq;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using static RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel.DpTableItemProperties;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class DataPointTableItemInheritablePropertyViewWrapper<T>
    : DataPointTableInheritablePropertyViewWrapper<T>
    {
        public DataPointTableItemInheritablePropertyViewWrapper
             (SimplePropertyView<T> view) : base(view) {}

        /// <summary>
        /// Targets without a gadget are dropped. If none has one, the result is InheritedValue
        /// rather than Unknown; otherwise the gadgets must all agree, as in the base class.
        /// Example: two items, one without a gadget, give the other item's gadget kind.
        /// </summary>
        protected override HmiInheritance GetInheritanceKind()
        {
            var prop = Property;
            if (prop == null)
                return HmiInheritance.Unknown;

            var targets = SimplePropertyGrid.UnwrapTarget(WrappedItem);
            if ((targets == null) || (targets.Length == 0))
                return HmiInheritance.Unknown;

            if (!targets.All(tar => tar is ApplicationModel
                .Infrastructure.Document.DpTableItem))
                return HmiInheritance.Unknown;

            // Lazy query: Any, First and Skip each run it again, calling GadgetProperty.Get anew
            // every time.
            var props = targets.Select
                       (x => GadgetProperty.Get(x))
                       .Where (x => x != null);

            if (props.Any())
            {
                var inheritanceFirst = props.First()
                      .InheritanceInfo
                      .GetInheritanceInfoForProperty(prop);

                if (props.Skip(1).All
                    (g => g.InheritanceInfo
                      .GetInheritanceInfoForProperty(prop)
                      == inheritanceFirst))
                    return inheritanceFirst;

                return HmiInheritance.Unknown;
            }
            return HmiInheritance.InheritedValue;
        }
    }
}
