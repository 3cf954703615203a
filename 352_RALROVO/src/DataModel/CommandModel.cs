using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.DataModel
{
    /// <summary>
    /// A command of a view model: the routed command it answers and what it does for the
    /// commandable target; CommandModel.AttachCommands binds a commandable's commands to an element.
    /// </summary>
    public abstract class CommandModel
    {
        protected CommandModel(IViewModel model)
        {
            Model = model;
        }

        /// <summary>The view model the command was made for (none for shared commands).</summary>
        public IViewModel Model { get; private set; }

        public abstract RoutedCommand Command { get; }

        public virtual void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
        {
            e.CanExecute = true;
        }

        public virtual void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
        {
        }

        /// <summary>A binding of the routed command that runs this model for the target.</summary>
        public CommandBinding CreateCommandBinding(ICommandable target)
        {
            return new CommandBinding(Command,
                (s, e) => OnExecute(s, e, target),
                (s, e) => OnCanExecute(s, e, target));
        }

        /// <summary>Replaces the element's bindings of the target's commands with new ones.</summary>
        public static void AttachCommands(UIElement element, ICommandable target)
        {
            if (element == null || target == null || target.Commands == null) return;
            foreach (var model in target.Commands.Where(x => x != null))
            {
                foreach (var old in element.CommandBindings.OfType<CommandBinding>().Where(b => b.Command == model.Command).ToList())
                    element.CommandBindings.Remove(old);
                element.CommandBindings.Add(model.CreateCommandBinding(target));
            }
        }
    }
}
