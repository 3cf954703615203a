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
        protected CommandModel(ICommandable model)
        {
            Model = model;
        }

        /// <summary>The view model the command was made for (none for shared commands).</summary>
        public ICommandable Model { get; private set; }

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
            var call = new TargetCall(this, target);
            return new CommandBinding(Command, call.Execute, call.CanExecute);
        }

        /// <summary>The model and its target behind a binding's handlers; it holds no WPF-typed field,
        /// so the library's types load where WPF is missing (Mono).</summary>
        private sealed class TargetCall
        {
            private readonly CommandModel m_Model;
            private readonly ICommandable m_Target;

            public TargetCall(CommandModel model, ICommandable target)
            {
                m_Model = model;
                m_Target = target;
            }

            public void Execute(object sender, ExecutedRoutedEventArgs e) { m_Model.OnExecute(sender, e, m_Target); }

            public void CanExecute(object sender, CanExecuteRoutedEventArgs e) { m_Model.OnCanExecute(sender, e, m_Target); }
        }

        /// <summary>Replaces the element's bindings of the target's commands with new ones.</summary>
        public static void AttachCommands(UIElement element, ICommandable target)
        {
            if (element == null || target == null || target.Commands == null) return;
            foreach (var model in target.Commands.Where(x => x != null))
            {
                for (int i = element.CommandBindings.Count - 1; i >= 0; i--)
                    if (element.CommandBindings[i].Command == model.Command)
                        element.CommandBindings.RemoveAt(i);
                element.CommandBindings.Add(model.CreateCommandBinding(target));
            }
        }
    }
}
