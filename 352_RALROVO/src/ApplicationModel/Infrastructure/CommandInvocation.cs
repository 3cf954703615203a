using System;
using System.Windows.Input;
using System.Windows;
using RALROVO.Core.Nt;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Not null if the user wants to customize the action.
	/// May have its value changed by ICommand listeners (like CanExecuteChanged).
	/// </summary>
	internal class CommandInvocation
	{
		public RoutedCommand	Command;
		public ICommand			Implementation;

		// flags
		public Boolean			EmitCancel;

		public CommandContext	CommandContext;
		public Object			Parameter;
		
		/// <summary>
		/// Stores the command context produced for this command and EmitCancel, and returns the
		/// disposable the caller must dispose to close the execute context.
		/// </summary>
		public IDisposable 
		CreateExecuteContext ()
		{
			var rtuple = GlobalContext.CommandManager.CreateExecuteContext (Command, EmitCancel);
			CommandContext = rtuple.Item2;
			return rtuple.Item1;
		}

		public void
		Execute ()
		{
			// Implementation must be set before Execute or CanExecute is called.
			Implementation.Execute (Parameter);
		}

		public Boolean
		CanExecute ()
		{
			return Implementation.CanExecute (Parameter);
		}
	}
}
