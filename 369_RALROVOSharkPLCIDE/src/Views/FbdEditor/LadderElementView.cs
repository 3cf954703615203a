/*
 * Gives a ladder slot element a selectable view-model presence. On selection its own lookup is
 * attached to the parent's lookup, and on deselection it is detached. `InitializeParentLookup`
 * must run after a parent is assigned and before any selection; otherwise `m_ParentLookup` is
 * still null when the handlers use it.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  public class LadderElementView : ViewModelBase, IActivable, IGuiContextProvider, ISelectable, IChild<object>, ICommandable
  {
    private LookupBase m_Lookup;
    private LookupBase m_ParentLookup;

    public LadderType Type { get; private set; }

    /// <summary>
    /// LadderElement
    /// </summary>
    public LadderElement Owner { get; private set; }

    public LadderElementView(LadderElement owner)
    {
      this.ParentInfo = new ParentInfo();

      Type = owner.Type;
      Owner = owner;

      // The view registers itself as a context provider.
      ContextsList.Add(this);

      m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
    }

    public void InitializeParentLookup()
    {
      // The lookup is resolved once from the parent that is current at call time; a later change
      // of parent is not picked up.
      m_ParentLookup = GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true);
    }

    protected override void OnSelected()
    {
      m_ParentLookup.AddChild(m_Lookup);
    }

    protected override void OnDeselected()
    {
      m_ParentLookup.RemoveChild(m_Lookup);
    }

    #region IParent × 2

    public IParentInfo<object> ParentInfo { get; private set; }
    #endregion
  }
}
