/*
 * Base for HMI property wrappers whose value is default, inherited or set directly, with
 * subclasses supplying that kind. The "hmiinheritable" view reads it as an integer and as a
 * matching tooltip.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using Resources = RALROVO.SharkPLC.IDE.Hmi.Base.Resources;

namespace RALROVO.SharkPLC.IDE.Views.Hmi.Base
{
  public abstract class HmiInheritablePropertyViewWrapper<Twrapper, TProperty> : SimplePropertyViewWrapper<Twrapper>
  {
    public HmiInheritablePropertyViewWrapper(SimplePropertyView<Twrapper> view) : base(view)
    { 
    }

    protected abstract HmiInheritance GetInheritanceKind();

    public override string ViewName => "hmiinheritable";

    /// <summary>
    /// Exposes the enum as its integer value for the view.
    /// </summary>
    public virtual int InheritanceKind => (int)GetInheritanceKind();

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
          // Any other kind gets no tooltip.
          default:
            return null;
        }
      }
    }
    /// <summary>
    /// Raising both names makes bound views read the getters again, which call GetInheritanceKind
    /// afresh; the strings must match the property names.
    /// </summary>
    protected override void Refresh()
    {
      RaisePropertyChanged("InheritanceKind");
      RaisePropertyChanged("ToolTip");
    }
  }
}
