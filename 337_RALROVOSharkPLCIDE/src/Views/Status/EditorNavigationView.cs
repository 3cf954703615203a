/*
 * Shows a navigation view in the "Status" region for whichever text view is current. A lookup
 * action registered on the "IContext" lookup runs when text views there change. It removes the
 * previous navigation view, then wraps the first text view in a new one, so the static field
 * tracks at most one shown view.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using CompositionAttributes = RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Practices.Composite.Regions;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Status
{
	public class EditorNavigationView : ModelViewModel<ITextView<TextDocument>>
	{
		#region Constructors

		public EditorNavigationView( ITextView<TextDocument> editor )
			: base( "default", editor )
		{
		}

		#endregion Constructors
	}

	static class EditorNavigationHandlers
	{
		static EditorNavigationView m_NavigationView;

		#region Automatic navigation view handling

		/// <summary>
		/// If the context holds no text view, the old view is removed and none replaces it.
		/// </summary>
		[CompositionAttributes.LookupActionAttribute( "IContext", "remove old navigation handler" )]
		static LookupAction<ITextView<TextDocument>> action42 = new LookupAction<ITextView<TextDocument>>( ( x, args ) => {
			if ( m_NavigationView != null )
			{
				GlobalContext.RegionManager.Regions["Status"].Remove( m_NavigationView );
				m_NavigationView = null;
			}

			// Only the first text view in the context gets a navigation view; any others are
			// ignored.
			if ( x.FirstOrDefault() != null )
				GlobalContext.RegionManager.Regions["Status"].Add( m_NavigationView = new EditorNavigationView( x.FirstOrDefault() ) );
		} );

		#endregion Automatic navigation view handling
	}
}
