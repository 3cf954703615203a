/*
 * Wraps an FBD link as a view model for selection, clipboard and routing. Selecting or deselecting
 * attaches or detaches its lookup under the current parent's lookup. Copying is allowed only in
 * the default editing mode, and pasting is never accepted. Control points are read from and
 * written to the link model.
 */
namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  using System.Collections.Generic;
  using System.Windows;

  using RALROVO.ApplicationModel;
  using RALROVO.ApplicationModel.View;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Lookup;
  using RALROVO.Core.Extensions;
  using RALROVO.Core.Persistence.Serialization;
  using RALROVO.Diagrams.Graphs.Wpf;
  using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
  using RALROVO.SharkPLC.IDE.Definitions;

  using Point = System.Windows.Point;

  public class LinkView : ModelViewModel<FbdLink>, ILinkView, ICopyPaste
  {
    private LookupBase m_Lookup;

    public LinkView(FbdLink link)
      : base("property_provider", link)
    {
      m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
    }

    #region ISelectable Members


    /// <summary>
    /// The parent lookup is fetched on each call, so a changed parent is honoured, provided
    /// selection and deselection see the same parent.
    /// </summary>
    protected override void OnSelected()
    {
      GlobalContext.LookupManager.GetLookup(this.ParentInfo.Parent, true).AddChild(m_Lookup);
    }

    protected override void OnDeselected()
    {
      GlobalContext.LookupManager.GetLookup(this.ParentInfo.Parent, true).RemoveChild(m_Lookup);
    }
    #endregion

    #region ICopyPaste

    // Возможно ли копирование
    public bool CanCopy() { return EditingModes.Default.IsCurrent(); }

    // Можно ли осуществить вставку объекта o
    public bool CanPaste(IRalrovoSerializable o) { return false; }

    // Создание копии объекта
    public IRalrovoSerializable Copy() { return WrappedItem; }

    // Процедура вставки
    public void Paste(IRalrovoSerializable o) { }


    #endregion

    #region IParented<object> Members

    private readonly ParentInfo m_ParentInfo = new ParentInfo();

    /// <summary>
    /// The parent is assigned externally through this `ParentInfo`; the selection handlers depend
    /// on it being set.
    /// </summary>
    public IParentInfo<object> ParentInfo
    {
      get { return m_ParentInfo; }
    }

    #endregion

    #region ILinkView Members


    public IEnumerable<Point> LinkControlPoints
    {
      get
      {
        // The control points are stored on the model link itself, so edits persist with the graph
        // rather than with this view.
        return FbdEditorProperties.LinkControlPoints.Get(WrappedItem);
      }
      set
      {
        FbdEditorProperties.LinkControlPoints.Set(WrappedItem, value);
      }
    }
    #endregion
  }
}
