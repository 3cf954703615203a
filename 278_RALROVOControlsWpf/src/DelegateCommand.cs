using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Utility;

namespace RALROVO.Controls.Wpf.Commands;

/// <summary>
/// Command with a delegate as the body of its <see cref="Execute" />
/// and <see cref="CanExecute" /> functions.
/// </summary>
public class DelegateCommand<T> : DisposableBase, ICommand
{
    private Func<T, Task> m_Execute;
    private Func<T, Task<bool>> m_CanExecute;

    /// <summary>
    /// Use this constructor to create command that always executes.
    /// </summary>
    /// <param name="execute">Execute delegate</param>
    public DelegateCommand(Action<T> execute)
        : this(execute,x => true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegateCommand{T}" /> class.
    /// </summary>
    /// <param name="execute">Execute delegate</param>
    /// <param name="canExecute">CanExecute delegate</param>
    public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
    {
        // Wraps the synchronous action in an already completed task; if the action throws, the
        // exception escapes before any task is returned.
        m_Execute = argument =>
        {
            TaskCompletionSource<bool> task = new();
            execute.Invoke(argument);
            task.SetResult(true);
            return task.Task;
        };
        m_CanExecute = argument =>
                       {
                           TaskCompletionSource<bool> task = new();
                           task.SetResult(canExecute.Invoke(argument));
                           return task.Task;
                       };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegateCommand{T}" /> class.
    /// </summary>
    /// <param name="execute">Execute delegate</param>
    /// <param name="canExecute">CanExecute delegate</param>
    public DelegateCommand(Func<T, Task> execute, Func<T, bool> canExecute)
    {
        m_Execute = execute;
        m_CanExecute = argument =>
                       {
                           TaskCompletionSource<bool> task = new();
                           task.SetResult(canExecute.Invoke(argument));
                           return task.Task;
                       };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DelegateCommand{T}" /> class.
    /// </summary>
    /// <param name="execute">Execute delegate</param>
    /// <param name="canExecute">CanExecute delegate</param>
    public DelegateCommand(Func<T, Task> execute, Func<T, Task<bool>> canExecute)
    {
        m_Execute = execute;
        m_CanExecute = canExecute;
    }

    /// <summary>
    /// Raises the can execute changed.
    /// </summary>
    public void RaiseCanExecuteChanged()
    {
        var handler = CanExecuteChanged;
        // Without a running Application nobody is notified, for example in unit tests.
        if (handler is not null && Application.Current is not null)
        {
            // Marshalled because WPF command sources must update on the UI thread.
            Application.Current.Dispatcher.InvokeWithCheck(() => handler.Invoke(this, EventArgs.Empty));
        }
    }

    /// <summary>
    /// Is the execute routine valid.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    /// <returns>True - The routine can exeucute. False the routine cannot execute.</returns>
    public bool CanExecute(object parameter)
    {
        if (m_CanExecute is null)
        {
            return false;
        }

        if (parameter is T argument)
        {
            // .Result blocks the caller. An async predicate that resumes on a blocked UI thread
            // would deadlock here.
            return m_CanExecute.Invoke(argument).Result;
        }

        if (parameter is not null)
        {
            // Parameters from XAML are often strings, so a TypeConverter tries to turn them into
            // T, for example "5" into int.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter.CanConvertFrom(parameter.GetType()))
            {
                try
                {
                    return m_CanExecute.Invoke((T)converter.ConvertFrom(parameter)).Result;
                }
                catch
                {
                    //No Action
                }
            }
        }
            
        // Null or unconvertible parameters are checked as default(T).
        return m_CanExecute.Invoke(default).Result;
    }

    /// <summary>
    /// Event raised when the executability of this command has changed.
    /// </summary>
    public event EventHandler CanExecuteChanged;

    /// <summary>
    /// Invoke the command's code with the given parameter.
    /// </summary>
    /// <param name="parameter">The command parameter</param>
    public void Execute(object parameter)
    {
        if (m_Execute is null)
        {
            return;
        }

        if (parameter is T argument)
        {
            // The returned task is not awaited, so the caller does not wait for an async body and
            // its exceptions are not observed here.
            m_Execute.Invoke(argument);
        }
        else
        {
            if (parameter is not null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter.CanConvertFrom(parameter.GetType()))
                {
                    T converted;
                    try
                    {
                        converted = (T)converter.ConvertFrom(parameter);
                    }
                    catch
                    {
                        //No Action
                        m_Execute.Invoke(default);
                        return;
                    }
                    m_Execute.Invoke(converted);
                    return;
                }
            }
            // Null or unconvertible parameters execute with default(T).
            m_Execute.Invoke(default);
        }
    }

    /// <summary>
    /// The managed resource were disposed.
    /// </summary>
    public override void DisposeManaged()
    {
        // Cleared delegates make CanExecute return false and Execute do nothing after disposal.
        CanExecuteChanged = null;
        m_Execute = null;
        m_CanExecute = null;
        base.DisposeManaged();
    }
}
