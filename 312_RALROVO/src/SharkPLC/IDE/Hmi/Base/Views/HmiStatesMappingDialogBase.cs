/*
 * Backs a dialog that edits an ordered list of HMI state mappings. Row views are built from the
 * incoming mappings, and each row's PropertyChanged and each add or remove in the list reruns
 * UpdateResult. UpdateResult rebuilds the mappings in OrderIndex order and publishes Result,
 * HasResult and the error or warning text. Subclasses supply the conversion in both directions and
 * the validation, and an optional caller check runs last. Ranges for the integer and bool types
 * are worked out once up front, and move up and move down commands reorder the selected rows and
 * ask the view to scroll to them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
  /// <summary>
  /// Caches, for one bound variable type, whether it is integer or bool and its value range, so
  /// range checks don't query the type each time.
  /// </summary>
  public struct VarTypePrecomputedInfo
  {
    public readonly bool IsIntegerOrBoolType;
    public readonly Tuple<double, double> ValueRange;
    public readonly Type Type;
    public VarTypePrecomputedInfo(Type type)
    {
      Type = type;
      IsIntegerOrBoolType = Type.IsIntegerVariableType() || Type.IsBoolVariableType();
      if (IsIntegerOrBoolType)
      {
        ValueRange = Type.GetIntegerVariableTypeRange();
      }
      else
      {
        // Other types keep a null range; CheckValueIsWithinRange returns before reading it for
        // them.
        ValueRange = null;
      }

    }

    internal bool CheckValueIsWithinRange(decimal value)
    {
      if (!IsIntegerOrBoolType)
        return true;
      // Both bounds are inclusive and compared as double; with a range of (0, 255), 255 passes and
      // 256 fails.
      return (double)value >= ValueRange.Item1 && (double)value <= ValueRange.Item2;
    }
  }

  public abstract class HmiStatesMappingDialogBase<TMappings, TMapping, TMappingView> : DialogLogicBase<TMappings>
    where TMappings : HmiStateMappingsBase<TMapping>
    where TMapping : HmiStateMapping
    where TMappingView : HmiStatesMappingViewBase<TMapping>
  {
    protected TMappingView m_SelectedItem;
    protected string m_HintMessage;
    protected string m_WarningMessage;
    protected string m_ErrorMessage;
    protected bool m_TextBoxVisibility;

    protected IDisposable m_Subscription;
    protected PropertyChangedEventHandler m_StateMappingViewPropertyChangedHandler;

    /// <summary>
    /// One entry per VariableTypes element, in the same order.
    /// </summary>
    protected VarTypePrecomputedInfo[] m_VarTypePrecomputedInfos;
    /// <summary>
    /// Optional caller check run after the subclass validation: a null reply reports nothing, Item1
    /// true makes Item2 a warning, and false makes it an error that clears Result.
    /// </summary>
    protected Func<TMappings, Tuple<bool, string>> m_ExtraValidationMethod;

    /// <summary>
    /// (the dialog's constructor never came; written from its members and its subclass's call): the
    /// mappings' rows, each watched while edited, the bound types' ranges, the extra check, the commands; the
    /// result made at once.
    /// </summary>
    protected HmiStatesMappingDialogBase(Type[] types, TMappings stateMappings, Func<TMappings, Tuple<bool, string>> extraValidationMethod)
    {
      // A null type list becomes empty, which makes CheckValueIsWithinRanges accept any value.
      VariableTypes = types ?? new Type[0];
      m_VarTypePrecomputedInfos = VariableTypes.Select(type => new VarTypePrecomputedInfo(type)).ToArray();
      m_ExtraValidationMethod = extraValidationMethod;
      // Kept in a field so that the very delegate attached to a row can be detached again when
      // that row is removed.
      m_StateMappingViewPropertyChangedHandler = OnCurrentItemPropertyChanged;
      StateMappings = new ObservableCollectionImpl<TMappingView>();
      // Initial rows are attached directly, before the collection handler is registered, so
      // loading them does not rerun UpdateResult once per row.
      foreach (var view in GetStateMappingViews(stateMappings))
      {
        view.PropertyChanged += m_StateMappingViewPropertyChangedHandler;
        StateMappings.Add(view);
      }
      m_Subscription = StateMappings.AddCollectionChangedHandler(
        view => { view.PropertyChanged += m_StateMappingViewPropertyChangedHandler; UpdateResult(); },
        view => { view.PropertyChanged -= m_StateMappingViewPropertyChangedHandler; UpdateResult(); },
        () => UpdateResult());
      InitializeCommands();
      // The first Result is computed only once rows and commands exist.
      UpdateResult();
    }

    protected abstract IEnumerable<TMappingView> GetStateMappingViews(TMappings stateMappings);
    protected abstract TMappings GetStateMappings(IEnumerable<TMapping> mappings);
    protected abstract void ValidateStateMappings(TMappings stateMappings);

    public ObservableCollectionImpl<TMappingView> StateMappings { get; private set; }

    public Type[] VariableTypes { get; private set; }
    
    public TMappingView SelectedItem
    {
      get
      {
        return m_SelectedItem;
      }
      set
      {
        DoPropertyChange(ref m_SelectedItem, "SelectedItem", value);
      }
    }

    public string HintMessage
    {
      get
      {
        return m_HintMessage;
      }
      set
      {
        DoPropertyChange(ref m_HintMessage, "HintMessage", value);
      }
    }

    public string WarningMessage
    {
      get
      {
        return m_WarningMessage;
      }
      set
      {
        DoPropertyChange(ref m_WarningMessage, "WarningMessage", value);
      }
    }

    public string ErrorMessage
    {
      get
      {
        return m_ErrorMessage;
      }
      set
      {
        DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
        // Asks WPF to requery every command's CanExecute after the error text changes.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
      }
    }

    public bool TextBoxVisibility
    {
      get
      {
        return m_TextBoxVisibility;
      }
      set
      {
        DoPropertyChange(ref m_TextBoxVisibility, "TextBoxVisibility", value);
      }
    }

    protected virtual void OnCurrentItemPropertyChanged(object s, PropertyChangedEventArgs e)
    {
      UpdateResult();
    }

    protected virtual void InitializeCommands()
    {
      CommandList.AddRange(new ICommand[]
      {
        new RoutedCommandModel<object>(StatesMappingDialogCommands.MoveUp, x =>
        {
          // Selected rows are copied to a list first; the command is enabled only when at least
          // one row is selected and every selected row can move up.
          var selected = StateMappings.Where(i => i.IsSelected).ToList();
          selected.MoveUp(StateMappings);
          // Scrolls to the moved row with the lowest OrderIndex, the topmost one.
          ScrollIntoView = selected.OrderBy(i => i.OrderIndex).FirstOrDefault();
        }, x => StateMappings.Any(i => i.IsSelected) && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveUp(StateMappings))),
        new RoutedCommandModel<object>(StatesMappingDialogCommands.MoveDown, x =>
        {
          var selected = StateMappings.Where(i => i.IsSelected).ToList();
          selected.MoveDown(StateMappings);
          // Scrolls to the moved row with the highest OrderIndex, the bottom one.
          ScrollIntoView = selected.OrderByDescending(i => i.OrderIndex).FirstOrDefault();
        }, x => StateMappings.Any(i => i.IsSelected) && StateMappings.Where(i => i.IsSelected).All(i => i.CanMoveDown(StateMappings))),
      });
    }

    public Decimal NextValue
    {
      get
      {
        // Highest Value plus one, or zero for an empty list; with values 3, 7 and 5 it returns 8.
        var lastStateMapping = (from sm in StateMappings
                                orderby sm.Value descending
                                select (TMappingView)sm).FirstOrDefault();
        if (lastStateMapping != null)
          return lastStateMapping.Value + Decimal.One;
        else
          return Decimal.Zero;
      }
    }

    public object ScrollIntoView
    {
      get
      {
        return m_ScrollIntoView;
      }
      set
      {
        // A non-null value is published and then at once reset to null, so the property reads null
        // again once the setter returns; a null value only does the reset.
        if (value != null)
        {
          DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value);
        }
        DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", (object)null);
      }
    }
    private object m_ScrollIntoView;

    /// <summary>
    /// Reentrancy guard: a call made while UpdateResult is running, such as one from a row's
    /// PropertyChanged raised during conversion or validation, returns without doing anything.
    /// </summary>
    private volatile bool m_SkipUpdateResult;
    protected void UpdateResult()
    {
      if (m_SkipUpdateResult)
        return;
      m_SkipUpdateResult = true;
      try
      {
      // The edit box is shown only when exactly one row is selected.
      TextBoxVisibility = StateMappings.Where(i => i.IsSelected).Count() == 1;
      // The result follows OrderIndex order, not the rows' positions in the collection.
      var stateMappings = GetStateMappings(StateMappings.OrderBy(m => m.OrderIndex).Select(m => m.GetHmiStateMapping()));

      ErrorMessage = null;
      WarningMessage = null;
      // A row-level error takes precedence over all other checks. The reported index is the row's
      // position in StateMappings, and Result is cleared before returning.
      var erroredMapping = StateMappings.FirstOrDefault(mapping => mapping.ErrorMessage != null);
      if (erroredMapping != null)
      {
        ErrorMessage = SH.Format(GT._("Mapping with index {0}: {1}"), StateMappings.IndexOf(erroredMapping), erroredMapping.ErrorMessage);
        HasResult = false;
        Result = default(TMappings);
        return;
      }

      // Result is set before ValidateStateMappings so the subclass can reject it by clearing
      // HasResult, which also skips the extra check below.
      Result = stateMappings;
      HasResult = true;

      ValidateStateMappings(stateMappings);

      if (!HasResult)
        return;

      if (m_ExtraValidationMethod != null)
      {
        var result = m_ExtraValidationMethod(stateMappings);

        if (result != null)
        {
          if (result.Item1)
          {
            //warning
            WarningMessage = result.Item2;
          }
          else
          {
            //error
            ErrorMessage = result.Item2;
            Result = default(TMappings);
            HasResult = false;
          }
        }
      }
          }
      finally
      {
        // Cleared in finally so that an early return or an exception still lets later changes
        // recompute the result.
        m_SkipUpdateResult = false;
      }

    }

    /// <summary>
    /// A value must fit every bound type; non-integer types accept anything, and with no types
    /// every value passes.
    /// </summary>
    protected virtual Boolean CheckValueIsWithinRanges(decimal value)
    {
      return m_VarTypePrecomputedInfos.All(info => info.CheckValueIsWithinRange(value));
    }

    protected override void OnDisposing()
    {
      // Disposes the registration made in the constructor before the base cleanup runs.
      if (m_Subscription != null)
      {
        m_Subscription.Dispose();
      }
      base.OnDisposing();
    }
  }
}
