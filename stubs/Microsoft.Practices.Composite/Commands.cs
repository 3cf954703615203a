// Stand-in for Prism v2's commands (Microsoft.Practices.Composite.Presentation.Commands):
// DelegateCommand<T> and CompositeCommand with active-awareness.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand, IActiveAware
    {
        private readonly Action<T> m_ExecuteMethod;
        private readonly Func<T, bool> m_CanExecuteMethod;
        private bool m_IsActive;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null && canExecuteMethod == null)
                throw new ArgumentNullException("executeMethod");
            m_ExecuteMethod = executeMethod;
            m_CanExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(T parameter) { return m_CanExecuteMethod == null || m_CanExecuteMethod(parameter); }
        public void Execute(T parameter) { if (m_ExecuteMethod != null) m_ExecuteMethod(parameter); }
        bool ICommand.CanExecute(object parameter) { return CanExecute((T)parameter); }
        void ICommand.Execute(object parameter) { Execute((T)parameter); }

        /// <summary>
        /// Handlers are held strongly here, so a subscriber stays reachable as long as the command
        /// does; Prism's DelegateCommand keeps its CanExecuteChanged handlers through weak
        /// references.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public void RaiseCanExecuteChanged() { OnCanExecuteChanged(); }
        protected virtual void OnCanExecuteChanged()
        {
            var h = CanExecuteChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        public bool IsActive
        {
            get { return m_IsActive; }
            set
            {
                if (m_IsActive == value) return;
                m_IsActive = value;
                var h = IsActiveChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
        }
        public event EventHandler IsActiveChanged;
    }

    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> m_RegisteredCommands = new List<ICommand>();
        private readonly bool m_MonitorCommandActivity;

        public CompositeCommand() { }
        public CompositeCommand(bool monitorCommandActivity) { m_MonitorCommandActivity = monitorCommandActivity; }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("Cannot register a CompositeCommand in itself.");
            lock (m_RegisteredCommands)
            {
                if (m_RegisteredCommands.Contains(command)) throw new InvalidOperationException("Cannot register the same command twice.");
                m_RegisteredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
            var aware = command as IActiveAware;
            if (m_MonitorCommandActivity && aware != null) aware.IsActiveChanged += OnRegisteredCommandIsActiveChanged;
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (m_RegisteredCommands) removed = m_RegisteredCommands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            var aware = command as IActiveAware;
            if (m_MonitorCommandActivity && aware != null) aware.IsActiveChanged -= OnRegisteredCommandIsActiveChanged;
            OnCanExecuteChanged();
        }

        public IList<ICommand> RegisteredCommands
        {
            get { lock (m_RegisteredCommands) return m_RegisteredCommands.ToList(); }
        }

        public virtual bool CanExecute(object parameter)
        {
            bool hasEnabled = false;
            foreach (var command in RegisteredCommands)
            {
                if (!ShouldExecute(command)) continue;
                if (!command.CanExecute(parameter)) return false;
                hasEnabled = true;
            }
            return hasEnabled;
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands.Where(ShouldExecute))
                command.Execute(parameter);
        }

        protected virtual bool ShouldExecute(ICommand command)
        {
            var aware = command as IActiveAware;
            return !m_MonitorCommandActivity || aware == null || aware.IsActive;
        }

        /// <summary>
        /// Held strongly here as well, unlike Prism's CompositeCommand, which keeps these handlers
        /// weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        protected virtual void OnCanExecuteChanged()
        {
            var h = CanExecuteChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) { OnCanExecuteChanged(); }
        private void OnRegisteredCommandIsActiveChanged(object sender, EventArgs e) { OnCanExecuteChanged(); }
    }
}
