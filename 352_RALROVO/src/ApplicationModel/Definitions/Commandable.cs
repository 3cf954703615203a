/*
 * Exposes a sequence of commands through ICommandable; only code inside this assembly can assign
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Definitions
{
	class Commandable : ICommandable
	{
		#region ICommandable Members

		/// <summary>
		/// Stays null until assembly code assigns it, because no default collection is created.
		/// </summary>
		public IEnumerable<ICommand> Commands { get; internal set; }

		#endregion
	}
}
