/*
 * Property-grid wrapper that reports whether a property of the selected DpTableGadget targets is
 * inherited. The one-type-argument form uses the same type for both the wrapper and the property.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Views.Hmi.Base;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class DataPointTableInheritablePropertyViewWrapper<TWrapper>
        : DataPointTableInheritablePropertyViewWrapper
      <TWrapper,TWrapper>
    {
        public DataPointTableInheritablePropertyViewWrapper
           (SimplePropertyView<TWrapper> view) : base(view) {}
    }
    public class DataPointTableInheritablePropertyViewWrapper
    <TWrapper, TProperty>: HmiInheritablePropertyViewWrapper
     <TWrapper, TProperty>
    {
        public DataPointTableInheritablePropertyViewWrapper
           (SimplePropertyView<TWrapper> view) : base(view) {}

        /// <summary>
        /// Returns Unknown unless a property is set, at least one target exists, every target is a
        /// DpTableGadget and all of them report the same inheritance for the property. In that case
        /// the shared kind is returned, so a single gadget always gives its own kind.
        /// </summary>
        protected override HmiInheritance GetInheritanceKind()
        {
            PropertyDefinitionBase prop = Property;
            if (prop == null)   { return HmiInheritance.Unknown; }

            object[] targets = SimplePropertyGrid.UnwrapTarget(WrappedItem);
            if ((targets == null) || (targets.Length == 0))
                return HmiInheritance.Unknown;
            // Passing this check also means props below matches targets one for one and is never
            // empty, so First() cannot throw.
            if      (!targets.All(tar => tar is DpTableGadget))
                return HmiInheritance.Unknown;

            List<DpTableGadget> props = targets.OfType
                                         <DpTableGadget>().ToList();
            HmiInheritance inheritanceKindOfFirstTarget =
                  props.First().InheritanceInfo
                 .GetInheritanceInfoForProperty(prop);

            if (props.Skip(1).All(ut => ut.InheritanceInfo.
                GetInheritanceInfoForProperty(prop)
                 == inheritanceKindOfFirstTarget))
            { return inheritanceKindOfFirstTarget; }

            return HmiInheritance.Unknown;
        }
    }
}
