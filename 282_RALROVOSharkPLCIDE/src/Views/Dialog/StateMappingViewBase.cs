/*
 * View model for one editable state-mapping row. InitializeView loads a mapping into the fields,
 * the user then edits the notifying properties, and a subclass's GetStateMapping builds a mapping
 * from them again. The visibility flags and DisplayValue are computed and have no fields of their
 * own, so OnPropertyChanged re-announces them whenever a property they read changes. Typed value
 * text goes through SetUnparsedValue, which normalizes the decimal separator and then either
 * updates Value or sets ErrorMessage. Dispose releases whatever was collected in m_Subscriptions.
 */
using System;
using System.Globalization;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

using RALROVO.Core.Gettext;
#region IDE only


#endregion

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public abstract class StateMappingViewBase<TStateMapping> : ViewModelBase, ISelectable, IDisposable, IOrderIndex
    where TStateMapping : IStateMapping
  {
    private StateMappingType m_MappingType;
    private decimal m_Value;
    /// <summary>
    /// Raw text of the value as the user typed it; while that text fails to parse, it differs from
    /// Value.
    /// </summary>
    private string m_UnparsedValue;
    private ulong m_AndMask;
    private ulong m_NopMask;
    private string m_Text;
    private bool m_IsUnknownValue;
    private bool m_IsUnknownValueVisible;
    private bool m_IsDefaultState;

    private string m_ErrorMessage;
    private int m_OrderIndex;

    public StateMappingType MappingType
    {
      get { return m_MappingType; }
      set { DoPropertyChange(ref m_MappingType, "MappingType", value); }
    }

    public decimal Value
    {
      get { return m_Value; }
      set { DoPropertyChange(ref m_Value, "Value", value); }
    }

    public string UnparsedValue
    {
      get { return m_UnparsedValue; }
      set { SetUnparsedValue(value); }
    }

    public ulong AndMask
    {
      get { return m_AndMask; }
      set { DoPropertyChange(ref m_AndMask, "AndMask", value); }
    }

    public ulong NopMask
    {
      get { return m_NopMask; }
      set { DoPropertyChange(ref m_NopMask, "NopMask", value); }
    }

    public string Text
    {
      get { return m_Text; }
      set { DoPropertyChange(ref m_Text, "Text", value); }
    }

    public bool IsUnknownValue
    {
      get { return m_IsUnknownValue; }
      set { DoPropertyChange(ref m_IsUnknownValue, "IsUnknownValue", value); }
    }

    public bool IsUnknownValueVisible
    {
      get { return m_IsUnknownValueVisible; }
      set { DoPropertyChange(ref m_IsUnknownValueVisible, "IsUnknownValueVisible", value); }
    }

    public bool IsDefaultState
    {
      get { return m_IsDefaultState; }
      set { DoPropertyChange(ref m_IsDefaultState, "IsDefaultState", value); }
    }

    /// <summary>
    /// The getter always returns true here; the setter stores nothing and only raises a
    /// notification so that bindings read the getter again.
    /// </summary>
    public virtual bool IsValueEditable
    {
      get { return true; }
      set { RaisePropertyChanged("IsValueEditable"); }
    }

    /// <summary>
    /// Text mappings always show the value; value mappings show it unless the row is the unknown
    /// value; mask mappings never show it.
    /// </summary>
    public bool IsValueVisible
    {
      get { return (MappingType == StateMappingType.TextMapping) || (!IsUnknownValue && MappingType == StateMappingType.Value); }
    }

    /// <summary>
    /// The text is hidden only for an unknown-value row of a text mapping.
    /// </summary>
    public bool IsTextVisible
    {
      get { return !IsUnknownValue || (MappingType != StateMappingType.TextMapping); }
    }

    public bool IsMaskVisible
    {
      get { return !IsUnknownValue && MappingType == StateMappingType.Mask; }
    }

    public string ErrorMessage
    {
      get { return m_ErrorMessage; }
      set { DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value); }
    }

    public virtual string DisplayValue => ToString();

    public int OrderIndex
    {
      get { return m_OrderIndex; }
      set { DoPropertyChange(ref m_OrderIndex, "OrderIndex", value); }
    }

    public abstract TStateMapping GetStateMapping();

    //---- конструктор ---------------------------------
    public StateMappingViewBase() : base()
    {
    }

    /// <summary>
    /// With a null mapping, only the order index and mapping type are set, and every other field
    /// keeps its previous content. m_UnparsedValue is written directly, so it skips parsing and
    /// raises no UnparsedValue notification.
    /// </summary>
    public virtual void InitializeView(TStateMapping stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
    {
      OrderIndex = orderIndex;
      MappingType = mappingType;
      if (stateMapping != null)
      {
        Value = stateMapping.Value;
        m_UnparsedValue = stateMapping.Value.ToString();
        AndMask = stateMapping.AndMask;
        NopMask = stateMapping.NopMask;
        Text = stateMapping.Text;
        IsUnknownValue = stateMapping.IsUnknownValue;
        IsUnknownValueVisible = isUnknownValueVisible;
        IsDefaultState = stateMapping.IsDefaultState;
      }
    }

    /// <summary>
    /// The visibility flags depend on MappingType and IsUnknownValue, and DisplayValue also depends
    /// on Value, the masks and Text. Without these extra notifications, bound controls would keep
    /// showing stale state.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
      switch (propertyName)
      {
        case "MappingType":
        case "IsUnknownValue":
          RaisePropertyChanged("IsValueVisible");
          RaisePropertyChanged("IsMaskVisible");
          RaisePropertyChanged("IsTextVisible");
          RaisePropertyChanged("DisplayValue");
          break;
        case "Value":
        case "AndMask":
        case "NopMask":
        case "Text":
          RaisePropertyChanged("DisplayValue");
          break;
      }
      base.OnPropertyChanged(propertyName);
    }

    protected void SetUnparsedValue(string value)
    {
      if (!string.Equals(m_UnparsedValue, value))
      {
        RaisePropertyChanging("UnparsedValue");
        // Null becomes empty text, which fails to parse and so produces an error message.
        string currentValue = value ?? string.Empty;
        // Both '.' and ',' are rewritten to the current culture's separator; for example, with
        // separator "," the text "1.5" becomes "1,5". With any other separator the text is left
        // unchanged.
        string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
        if (sep == ".")
          currentValue = currentValue.Replace(',', '.');
        else if (sep == ",")
          currentValue = currentValue.Replace('.', ',');

        m_UnparsedValue = currentValue;
        // Text ending in the separator, such as "3,", counts as invalid. On any failure, Value
        // keeps its last valid number and only ErrorMessage changes.
        if (currentValue.EndsWith(sep) || !decimal.TryParse(currentValue, out decimal computedValue))
          ErrorMessage = SH.Format(GT._("Invalid value {0}"), m_UnparsedValue);
        else
        {
          Value = computedValue;
          ErrorMessage = null;
        }
        RaisePropertyChanged("UnparsedValue");
      }
    }

    /// <summary>
    /// Sort key: unknown-value rows get decimal.MaxValue so they sort after all others in ascending
    /// order; mask mappings compare by AndMask, and all other types by Value.
    /// </summary>
    public virtual decimal GetComparableValue()
    {
      if (IsUnknownValue)
        return decimal.MaxValue;
      switch (MappingType)
      {
        case StateMappingType.Mask:
          return AndMask;
        default:
          return Value;
      }
    }

    public virtual string GetStateId()
    {
      // The id is built from the current field values, with no element type supplied.
      return StateMappingHelper.GetStateId(MappingType, AndMask, NopMask, Value, Text, IsUnknownValue, (ElementaryType)null);
    }

    public override string ToString()
    {
      // This is what DisplayValue shows: text mappings appear as the quoted id followed by the
      // value, and all others as the id followed by the quoted text.
      if (MappingType == StateMappingType.TextMapping)
        return SH.Format("'{0}' → {1}", GetStateId(), Value);
      else
        return SH.Format("{0} → '{1}'", GetStateId(), Text);
    }

    /// <summary>The change subscriptions a row view makes when it is initialized (159's state-mapping rows
    /// add theirs here); disposed with the row.</summary>
    protected readonly System.Collections.Generic.List<IDisposable> m_Subscriptions = new System.Collections.Generic.List<IDisposable>();

    public virtual void Dispose()
    {
      // The list is cleared after disposal, so a second Dispose call disposes nothing again.
      m_Subscriptions.ForEach(subscription => subscription.Dispose());
      m_Subscriptions.Clear();
    }
  }
}
