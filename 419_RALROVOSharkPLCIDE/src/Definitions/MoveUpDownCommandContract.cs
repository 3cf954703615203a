using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions {
	/// <summary>
	/// Export identifier required by <see cref="MenuBaseCommands.MoveUp" /> and the source of implementations.
	/// </summary>
	public static class MoveUpDownCommandContract {
		/// <summary>
		/// The nested class delays the container query until the command arrays are first used.
		/// They are then filled once and never refreshed, so exports added to the container later
		/// are not picked up.
		/// </summary>
		private static class Implementations {
			/// <summary>
			/// These are all RoutedCommand exports registered under the move-up key. They are used
			/// as a membership set for matching attached commands.
			/// </summary>
			public static readonly RoutedCommand[] m_MoveUpCommands =
				ApplicationModel.Infrastructure.GlobalContext.Container.GetExportedValues<RoutedCommand>(MoveUpExportKey).ToArray();

			/// <summary>
			/// These are the same as the move-up commands, but registered under the move-down key.
			/// </summary>
			public static readonly RoutedCommand[] m_MoveDownCommands =
				ApplicationModel.Infrastructure.GlobalContext.Container.GetExportedValues<RoutedCommand>(MoveDownExportKey).ToArray();
		}

		/// <summary>
		/// Each implementation of the move up command must implement this export key.
		/// </summary>
		public const string MoveUpExportKey = "BaseCommands.MoveUp";

		/// <summary>
		/// Each implementation of the move down command must implement this export key.
		/// </summary>
		public const string MoveDownExportKey = "BaseCommands.MoveDown";

		/// <summary>
		/// Gets all commands implementing the <see cref="MenuBaseCommands.MoveUp" />.
		/// </summary>
		internal static IEnumerable<ICommand> GetMoveUpImplementations() {
			// The lookup entry is cast to an object sequence; elements that are not attachable,
			// not bound to a move-up command, or not ICommand are dropped. ToArray materialises
			// the result so the loop below and the caller work on one snapshot.
			var retVal =
				((IEnumerable<object>) ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["ICommandable"])
				.OfType<IRoutedCommandAttacheable>()
				.Where(r => System.Array.IndexOf(Implementations.m_MoveUpCommands, r.Command) != -1)
				.OfType<ICommand>()
				.ToArray();
			// CanExecute is called once on each implementation before returning, with null as
			// parameter. Its result is discarded, so only its side effects matter.
			foreach (var command in retVal) {
				// The command parameter is null, so implementations must tolerate a null parameter
				// here.
				command.CanExecute(null);
			}
			// An empty array is returned when no implementation matches.
			return retVal;
		}

		/// <summary>
		/// Gets all commands implementing the <see cref="MenuBaseCommands.MoveDown" />.
		/// </summary>
		internal static IEnumerable<ICommand> GetMoveDownImplementations() {
			// Unlike move up this returns a lazy sequence without calling CanExecute. The global
			// lookup is read again each time the result is enumerated.
			return ((IEnumerable<object>) ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["ICommandable"])
				.OfType<IRoutedCommandAttacheable>()
				.Where(r => System.Array.IndexOf(Implementations.m_MoveDownCommands, r.Command) != -1)
				.OfType<ICommand>();
		}
	}
}
