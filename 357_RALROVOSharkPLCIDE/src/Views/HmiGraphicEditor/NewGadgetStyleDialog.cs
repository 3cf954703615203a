/*
 * Dialog that lets the user choose a source style set and the gadget definitions to add styles
 * for. Each definition is wrapped in an item with a selection flag. Setting SourceStyles (through
 * the property-changed hook) or AllSelected calls UpdateResult. UpdateResult produces a result
 * only when a source is chosen and at least one definition is selected, and otherwise sets an
 * error message. It also derives the tri-state AllSelected and the PartialSelect flag from the
 * current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  /// <summary>
  /// Carries the chosen definitions and a reference to the item that owns the source styles.
  /// </summary>
  public class NewGadgetStyleDialogResult
  {
    public IEnumerable<HmiGraphicGadgetDefinition> Definitions { get; private set; }
    public ItemReference SourceStyles { get; private set; }

    public NewGadgetStyleDialogResult(IEnumerable<HmiGraphicGadgetDefinition> definitions, ItemReference sourceStyles)
    {
      Definitions = definitions;
      SourceStyles = sourceStyles;
    }
  }

  public class NewGadgetStyleDialog : DialogLogicBase<NewGadgetStyleDialogResult>
  {
    /// <summary>
    /// Changing an item's IsSelected only notifies its own binding; the dialog is not recalculated
    /// by that change.
    /// </summary>
    public class NewGadgetStyleDialogItem : PropertyChangedNotifierBase
    {
      private bool m_IsSelected;

      public NewGadgetStyleDialogItem(HmiGraphicGadgetDefinition definition, bool isSelected = false)
      {
        Definition = definition;
        m_IsSelected = isSelected;
      }

      public HmiGraphicGadgetDefinition Definition { get; private set; }
      public bool IsSelected
      {
        get { return m_IsSelected; }
        set { DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value); }
      }
    }

    private string m_ErrorMessage;
    private string m_HintMessage;
    private WeakReference<Item> m_GadgetStylesItem;
    private GadgetStyles m_SourceStyles;
    private RALROVO.Core.Collections.ObservableCollectionImpl<GadgetStyles> m_AvailableStyles;
    private RALROVO.Core.Collections.ObservableCollectionImpl<NewGadgetStyleDialogItem> m_UnusedGadgetStyles;
    private IDisposable m_ToAddSubscription;

    public IObservableList<GadgetStyles> AvailableStyles
    {
      get { return m_AvailableStyles; }
    }

    public IObservableList<NewGadgetStyleDialogItem> UnusedGadgetStyles
    {
      get { return m_UnusedGadgetStyles; }
    }

    public GadgetStyles SourceStyles
    {
      get { return m_SourceStyles; }
      set { DoPropertyChange(ref m_SourceStyles, nameof(SourceStyles), value); }
    }

    public string ErrorMessage
    {
      get { return m_ErrorMessage; }
      set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
    }

    public string HintMessage
    {
      get { return m_HintMessage; }
      set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
    }

    private bool? m_AllSelected;
    public bool? AllSelected
    {
      get { return m_AllSelected; }
      set
      {
        DoPropertyChange(ref m_AllSelected, nameof(AllSelected), value);

        // The outer DoPropertyChange has already stored null. The recursive set to true then takes
        // the else branch, selects every item and rebuilds the result.
        if (value == null)
        {
          AllSelected = true;
        }
        else
        {
          
          // Setting each item's IsSelected does not call UpdateResult by itself, so Result and
          // PartialSelect are rebuilt once after the loop.
          foreach (var item in m_UnusedGadgetStyles)
          {
            item.IsSelected = value.Value;
          }
          UpdateResult();
        }
      }
    }

    private bool m_PartialSelect;
    public bool PartialSelect
    {
      get { return m_PartialSelect; }
      set { DoPropertyChange(ref m_PartialSelect, nameof(PartialSelect), value); }
    }

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);

      // Keeps Result and the error text in step with the chosen source.
      if(propertyName == nameof(SourceStyles))
        UpdateResult();
    }

    private void UpdateResult()
    {
      // Result is cleared first, so any invalid combination leaves no stale result behind.
      Result = null;
      HasResult = false;
      ErrorMessage = null;

      var source = SourceStyles;
      var definitions = m_UnusedGadgetStyles.Where(i => i.IsSelected).Select(i => i.Definition).ToList();
      if (source != null)
      {
        if (definitions.Count > 0)
        {
          // The result stores a reference to the styles' parent item, not the GadgetStyles object
          // itself.
          Result = new NewGadgetStyleDialogResult(definitions, source.ParentItem.GetRefSafe());
          HasResult = true;
        }
        else
        {
          ErrorMessage = GT._("Select gadget types for which you want to add style.");
        }
      }
      else
      {
        ErrorMessage = GT._("Select styles that you wish to use as default for newly added styles.");
      }

      // With 3 items and 2 selected, neither flag holds, so PartialSelect becomes true and
      // AllSelected null. With no items at all, both flags hold, so AllSelected becomes true.
      var selectAll = definitions.Count == m_UnusedGadgetStyles.Count;
      var selectNone = definitions.Count == 0;

      // Both fields are updated through DoPropertyChange rather than the properties. Going through
      // the AllSelected setter would loop over the items again and call UpdateResult recursively.
      DoPropertyChange(ref m_PartialSelect, nameof(PartialSelect), !selectNone && !selectAll);

      DoPropertyChange(ref m_AllSelected, nameof(AllSelected), selectAll ? (bool?)true
        : (selectNone ? (bool?)false : null));
    }

    protected override void OnDisposing()
    {
      base.OnDisposing();
      m_SourceStyles = null;
      m_AvailableStyles = null;
      m_GadgetStylesItem = null;
    }
  }
}
