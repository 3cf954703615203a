/*
 * Shows a DocumentationsWindow that the command creates once and keeps; the command is always
 * enabled.
 */
namespace WpfSetup.Commands
{

    using System;
    using System.Windows.Input;
    using WpfSetup.View.Application;

    public class ShowDocumentationWindowCommand : ICommand
    {

        private DocumentationsWindow _instance;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public ShowDocumentationWindowCommand()
        {

        }


        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (_instance == null)
                _instance = new DocumentationsWindow();

            // Each execution assigns a new Documentation model, so the bindings start from fresh
            // state while the window object stays the same.
            _instance.DataContext = new Documentation();
            _instance.Show();
        }
    }
}
