/*
 * Builds an editable property-grid wrapper for an array of timers. It supplies the wrapper with a
 * per-element clone function and a subscription that forwards any timer's property change to one
 * callback.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
	public static class PiranhaTimersPropertyView
	{
		public static EditablePropertyViewWrapper<PiranhaTimer[]> Create( SimplePropertyView<PiranhaTimer[]> view ) {
			return new EditablePropertyViewWrapper<PiranhaTimer[]>( view, Clone, Subscribe );
		}
		
		private static PiranhaTimer[] Clone( PiranhaTimer[] timers ) => timers.Select( t => (PiranhaTimer)t.Clone() ).ToArray();
		
		/// <summary>
		/// Registers one handler per timer and merges the registrations into a single IDisposable
		/// returned to the wrapper.
		/// </summary>
		private static IDisposable Subscribe( PiranhaTimer[] timers, Action reportChangeCallback ) => timers.Select(
			timer => timer.AddPropertyChangedHandler(
				_ => reportChangeCallback(),
				string.Empty
			)
		).ToArray().ToDisposable();
	}
}
