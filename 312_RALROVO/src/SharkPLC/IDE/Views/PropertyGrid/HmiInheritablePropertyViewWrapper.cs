/*
 * Base for property-grid wrappers that show where an HMI property's value comes from. A subclass
 * supplies GetInheritanceKind. The wrapper exposes that value under the view name "hmiinheritable"
 * as a number and as a localized tooltip. Refresh raises change notifications for both values so a
 * bound view reads them again.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Resources;

namespace RALROVO.SharkPLC.IDE.Views.PropertyGrid
{
    public abstract class HmiInheritablePropertyViewWrapper<Twrapper, TProperty> : SimplePropertyViewWrapper<Twrapper>
    {
        public HmiInheritablePropertyViewWrapper(SimplePropertyView<Twrapper> view)
            : base(view)
        {
        }

        #region Abstract

        /// <summary>
        /// Called on every read of InheritanceKind and ToolTip without caching, so it must reflect
        /// current state whenever it is asked.
        /// </summary>
        protected abstract HmiInheritance GetInheritanceKind();

        #endregion Abstract

        public override string ViewName
        {
            get
            {
                return "hmiinheritable";
            }
        }

        #region Properties

        public virtual int InheritanceKind
        {
            get
            {
                // The view receives the enum's numeric value, not its name.
                return (int) GetInheritanceKind();
            }
        }

        public virtual string ToolTip
        {
            get
            {
                switch (GetInheritanceKind())
                {
                    case HmiInheritance.DefaultValue:
                        return IDE.Hmi.Base.Resources.Strings.ToolTipInheritanceKindDefault;
                    case HmiInheritance.InheritedValue:
                        return IDE.Hmi.Base.Resources.Strings.ToolTipInheritanceKindInherited;
                    case HmiInheritance.DirectValue:
                        return IDE.Hmi.Base.Resources.Strings.ToolTipInheritanceKindDirect;
                    default:
                        // Inheritance kinds other than the three listed get no tooltip.
                        return null;
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Only the two values derived from GetInheritanceKind are announced, because they are the
        /// ones that change when the inheritance state does.
        /// </summary>
        protected override void Refresh()
        {
            RaisePropertyChanged("InheritanceKind");
            RaisePropertyChanged("ToolTip");
        }
    }
}
