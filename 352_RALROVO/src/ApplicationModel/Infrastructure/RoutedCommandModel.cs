/*
 * Extends the library's delegate command with the routed command it answers to and with optional
 * before and after hooks exposed through BeforeExecute and AfterExecute. Both hooks convert the
 * untyped parameter to T, falling back to default(T) when it is not a T, so a null or wrong-typed
 * parameter reaches the hook as the default.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using CommonServiceLocator;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Standard command implementation.
	/// </summary>
	[TypeConverter(typeof(TypeConverter))]
	public class RoutedCommandModel<T> : DelegateCommand<T>, IRoutedCommandAttacheable, IGuardedCommand
	{
		public RoutedCommand Command
		{ get; private set; }

		public CategoryDefinition[] Categories
		{ get; private set; }

		private Func<T, Boolean> m_BeforeExecute;
		private Action<T> m_AfterExecute;

		public RoutedCommandModel(RoutedCommand command, Action<T> executeHandler, Func<T, Boolean> canExecuteHandler = null)
			: base(executeHandler, canExecuteHandler)
		{
			this.Command = command;
		}

		protected internal RoutedCommandModel(RoutedCommand command, Action<T> executeHandler, Action<T> afterExecuteHandler, Func<T, Boolean> canExecuteHandler, Func<T, Boolean> beforeExecuteHandler)
			: base(executeHandler, canExecuteHandler)
		{
			this.Command = command;
			this.m_BeforeExecute = beforeExecuteHandler;
			this.m_AfterExecute = afterExecuteHandler;
		}

		/// <summary>
		/// Without a before-hook the answer is true, so callers proceed; for example, an int
		/// command given the string "5" passes 0 to the hook.
		/// </summary>
		public virtual Boolean BeforeExecute(Object parameter)
		{
			if (m_BeforeExecute != null)
			{
				T target = (parameter is T) ? (T)parameter : default(T);
				return m_BeforeExecute(target);
			}
			else return true;
		}

		public virtual void AfterExecute(Object parameter)
		{
			if (m_AfterExecute != null)
			{
				T target = (parameter is T) ? (T)parameter : default(T);
				m_AfterExecute(target);
			}
		}

		public override string ToString()
		{
			return	"CImpl[" + Command.Name + "]";
		}
	}
}
