using System;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Converters;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.ElementWrappers
{
  //  Since the InteractionWrapper can be applied to most of the HMI objects
  //  I decided to create a specialized wrapper for text inputs because a complex behavior is
  //  involved
  public sealed class TextInputWrapper : HmiElementViewWrapperBase,
                                         ILocallyCommandable
  {
    /// <summary>
    /// Text input element: a click starts editing, and OK converts and commits the typed text only
    /// when it is valid.
    /// </summary>
    private readonly ITextValueConverter m_Converter;
    private string m_Input;
    private bool m_IsEditing;
    private bool m_CanCommit;

    public TextInputWrapper(TextBlockView wrapped, ITextValueConverter converter, ITypeDefinition type)
      : base(wrapped)
    {
      m_Converter = converter;
      TextStyleSource = wrapped;

      WrappedItem = new InteractionWrapper(wrapped, new RoutedCommandModel<object>(HmiInteractionCommands.Click, _ =>
      {
      // IsEditing is set before validating, so the edit-time validation in OnPropertyChanged is
      // active from the first change.
      IsEditing = true;
      // The current input is validated right away, so CanCommit is right before anything is typed.
      ValidateInput();

      },  _=> true))

      {
        VerticalAlignment = VerticalAlignment.Stretch,
        HorizontalAlignment = HorizontalAlignment.Stretch
      };

      // Fix alignment to fill the available space so data is centered in the shape, not the baseline
      HorizontalAlignment = HorizontalAlignment.Stretch;
      VerticalAlignment = VerticalAlignment.Stretch;

      CommandList.AddRange(new ICommand[]
      {
        new RoutedCommandModel<object>(BaseCommands.Ok,  _ =>
          {
            // When OK is pressed, we cannot overlook validation checks
            //  Since validates before setting Invariant, this value should not contain an invalid value
            Value value = m_Converter.ToValue(Input).Item2;

            //set as a value
            CommitCallback?.Invoke(value);
            // The input is cleared through the field, so no change is raised and no validation
            // runs for it.
            m_Input = null;
            CanCommit = false;
            IsEditing = false;
          }, _ => CanCommit),
        new RoutedCommandModel<object>(BaseCommands.Cancel,  
          _ => IsEditing = false, _ => IsEditing)
      });
    }

    public bool IsEditing
    {
      get { return m_IsEditing; }
      set { ChangeProperty(ref m_IsEditing, value); }
    }

    public string Input
    {
      get { return m_Input; }
      set { ChangeProperty(ref m_Input, value); }
    }

    public bool CanCommit
    {
      get { return m_CanCommit; }
      set { ChangeProperty(ref m_CanCommit, value); }
    }

    public HorizontalAlignment HorizontalAlignment { get; }

    public VerticalAlignment VerticalAlignment { get; }

    // We do not inherit from InteractionWrapper because it would add too much overhead
    public TextBlockView TextStyleSource { get; }

    public Action<Value> CommitCallback { get; set; }

    /// <summary>
    /// Input is validated only while editing; changes made outside an edit do not touch CanCommit.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
      if (IsEditing)
      {
        switch (propertyName)
        {
          case nameof(Input):
            ValidateInput();
            break;
        }
      }
    }

    private void ValidateInput()
    {
      var diagnostic = m_Converter.Validate(Input);
      // Warnings do not block the commit; only errors do.
      CanCommit = !diagnostic.IsError;
    }
  }
}
