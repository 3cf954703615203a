/*
 * Solution tree view for a template item. Its name postfix comes from the item's document when
 * that document is a DpTableTemplate, and from the base view otherwise. Paste, delete and copy are
 * refused unless the default editing mode is current; otherwise the base view decides.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.Views.SolutionExplorer
{
  public class DataPointTableEditorSolutionItemView : SolutionItemView
  {
    public const string DefaultViewKey = "HMI_TEMPLATE_ITEM_VIEW";

    public DataPointTableEditorSolutionItemView(Item item) : base(item)
    {
    }

    /// <summary>
    /// Null when the wrapped item's document is not a DpTableTemplate, because of the as cast;
    /// NamePostfix then falls back to the base postfix.
    /// </summary>
    private DpTableTemplate Template
    {
      get { return WrappedItem.GetDocument() as DpTableTemplate; }
    }

    public override string NamePostfix
    {
      get 
      {
        var appTypeEntryItem = Template;
        if (appTypeEntryItem != null)
          return appTypeEntryItem.Postfix;
        return base.NamePostfix;
      }
    }
    
    public override bool CanPaste(IRalrovoSerializable o)
    {
      if (!EditingModes.Default.IsCurrent())
        return false;

      return base.CanPaste(o);
    }

    public override bool CanDelete()
    {
      if (!EditingModes.Default.IsCurrent())
        return false;

      return base.CanDelete();
    }

    public override bool CanCopy()
    {
      if (!EditingModes.Default.IsCurrent())
        return false;

      return base.CanCopy();
    }

    public override IRalrovoSerializable Copy()
    {
      return base.Copy();
    }
  }
}
