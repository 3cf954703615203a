/*
 * Wraps an HMI element view with local commands so it can react to interaction. The constructors
 * differ in where the commands come from and in whether the element's alignment is copied.
 */
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.Windows;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers
{
  public sealed class InteractionWrapper : HmiElementViewWrapperBase,
                                           ILocallyCommandable
  {
    public HorizontalAlignment HorizontalAlignment { get; set; }
    public VerticalAlignment   VerticalAlignment   { get; set; }

    /// <summary>
    /// Does not copy alignment, so both values stay at the enum defaults, Left and Top, unless they
    /// are set afterwards.
    /// </summary>
    public InteractionWrapper(IHmiElementView element, params ICommand[] commands)
      : base(element)
    {
      CommandList.AddRange(commands);
    }

    /// <summary>
    /// A call with a single command binds here and not to the params overload, because C# prefers
    /// the non-expanded form.
    /// </summary>
    public InteractionWrapper(IHmiElementView element, ICommand command)
      : base(element)
    {
      if(element is IAlignedHmiElement alignedElement)
      {
        HorizontalAlignment = alignedElement.HorizontalAlignment;
        VerticalAlignment = alignedElement.VerticalAlignment;
      }
      CommandList.Add(command);
    }

    public InteractionWrapper(IHmiElementView view, IVariableAction action)
      : base (view)
    {
      if (view is IAlignedHmiElement alignedElement)
      {
        HorizontalAlignment = alignedElement.HorizontalAlignment;
        VerticalAlignment = alignedElement.VerticalAlignment;
      }
      // Click is enabled only while the action's CanExecute returns true, and it runs the action's
      // Execute.
      CommandList.Add((new RoutedCommandModel<object>(HmiInteractionCommands.Click, _ =>
      {
        action.Execute();
      }, _ => action.CanExecute())));
    }


  }
}
