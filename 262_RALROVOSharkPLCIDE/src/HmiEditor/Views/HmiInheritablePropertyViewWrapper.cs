/*
 * Property-grid wrappers that report whether a property's value on the selected HMI objects is
 * Default, Inherited or Direct, both as an int and as a tooltip. The abstract base turns the
 * subclass's GetInheritanceKind into InheritanceKind and ToolTip. Its Refresh raises change
 * notifications for both so the view reads them again. One subclass inspects the selected targets
 * themselves, but only when every one is an IHmiTextGadget. The other inspects the gadgets behind
 * the selected HmiTextMenuEntry items. Both return Undefined unless every inspected object reports
 * the same kind as the first.
 */
using System.Linq;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiEditor.Resources;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    public abstract class HmiInheritablePropertyViewWrapper<Twrapper, TProperty> : SimplePropertyViewWrapper<Twrapper>
    {
        /// <summary>
        /// Recomputed on each read of InheritanceKind and ToolTip. Subclasses return Undefined when
        /// there is no common answer.
        /// </summary>
        protected abstract HmiInheritance GetInheritanceKind();

        public HmiInheritablePropertyViewWrapper(SimplePropertyView<Twrapper> view)
            : base(view)
        {
        }

        public override string ViewName => "hmiinheritable";

        /// <summary>
        /// Exposed as the enum's integer value, so a view can bind it without referencing the enum
        /// type.
        /// </summary>
        public virtual int InheritanceKind => (int) GetInheritanceKind();

        public virtual string ToolTip
        {
            get
            {
                switch (GetInheritanceKind())
                {
                    case HmiInheritance.Default:
                        return Strings.ToolTipInheritanceKindDefault;

                    case HmiInheritance.Inherited:
                        return Strings.ToolTipInheritanceKindInherited;

                    case HmiInheritance.Direct:
                        return Strings.ToolTipInheritanceKindDirect;

                    // Undefined, and any other kind, gives no tooltip.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only raises notifications; both getters compute their values fresh when the view reads
        /// them again.
        /// </summary>
        protected override void Refresh()
        {
            base.RaisePropertyChanged("InheritanceKind");
            base.RaisePropertyChanged("ToolTip");
        }
    }

    public class HmiTextGadgetInheritablePropertyViewWrapper<TWrapper, TProperty>
        : HmiInheritablePropertyViewWrapper<TWrapper, TProperty>
    {
        public HmiTextGadgetInheritablePropertyViewWrapper(
            SimplePropertyView<TWrapper> view)
            : base(view)
        {
        }

        protected override HmiInheritance GetInheritanceKind()
        {
            var prop = Property;

            if (prop == null)
                return HmiInheritance.Undefined;

            var targets = SimplePropertyGrid.UnwrapTarget(WrappedItem);

            // A mixed selection, such as one gadget plus one non-gadget object, yields Undefined
            // rather than a partial answer.
            if (targets == null || targets.Length == 0 || !((targets.All(tar => tar is IHmiTextGadget))))
                return HmiInheritance.Undefined;

            var hmiTargets = targets.OfType<IHmiTextGadget>().ToList();

            var inheritanceKindOfFirstTarget = hmiTargets.First().InheritanceInfo.GetInheritanceInfoForProperty(prop);

            // With one target, Skip(1) is empty and All returns true, so that target's own kind is
            // returned. With kinds Inherited, Inherited, Direct, the third differs from the first,
            // so the result is Undefined.
            return hmiTargets.Skip(1).All(ut => ut.InheritanceInfo.GetInheritanceInfoForProperty(prop) == inheritanceKindOfFirstTarget)
                ? inheritanceKindOfFirstTarget
                : HmiInheritance.Undefined;
        }
    }

    public class HmiTextGadgetInheritablePropertyViewWrapper<T>
        : HmiTextGadgetInheritablePropertyViewWrapper<T, T>
    {
        public HmiTextGadgetInheritablePropertyViewWrapper(SimplePropertyView<T> view) : base(view)
        {
        }
    }

    public class HmiTextEntryPropertyInheritableViewWrapper<T> : HmiInheritablePropertyViewWrapper<T, T>
    {
        public HmiTextEntryPropertyInheritableViewWrapper(SimplePropertyView<T> view) : base(view)
        {
        }

        protected override HmiInheritance GetInheritanceKind()
        {
            var prop = Property;

            if (prop == null)
                return HmiInheritance.Undefined;

            // Non-entry targets are dropped here. A mixed selection is therefore judged on its
            // menu entries alone, unlike the gadget wrapper above.
            var textMenuEntryTargets = SimplePropertyGrid.UnwrapTarget(WrappedItem).OfType<HmiTextMenuEntry>().ToArray();

            if (textMenuEntryTargets == null || textMenuEntryTargets.Length == 0)
                return HmiInheritance.Undefined;

            // Entries whose Gadget is not an IHmiTextGadget are discarded. Two entries sharing one
            // gadget contribute the same kind twice, which cannot change the result.
            var targets = textMenuEntryTargets.Select(entry => entry.Gadget).OfType<IHmiTextGadget>().ToArray();

            if (targets == null || targets.Length == 0)
                return HmiInheritance.Undefined;

            var inheritanceKindOfFirstTarget = targets.First().InheritanceInfo.GetInheritanceInfoForProperty(prop);

            return targets.Skip(1).All(ut => ut.InheritanceInfo.GetInheritanceInfoForProperty(prop) == inheritanceKindOfFirstTarget)
                ? inheritanceKindOfFirstTarget
                : HmiInheritance.Undefined;
        }
    }
}
