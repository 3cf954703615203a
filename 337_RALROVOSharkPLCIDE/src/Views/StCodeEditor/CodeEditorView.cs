/*
 * Presents a structured-text document in an editor and keeps the editor's state in step with it:
 * caret position, the current debug line, breakpoints, lock state and the lookup contexts. The
 * constructor first captures the code unit's lock object, then gathers every subscription into one
 * disposable: property changes, breakpoint changes, editing-mode changes and text edits. It then
 * registers the commands and the composite lookup, and finally reads the debug scope. Each
 * breakpoint created here carries a transient text anchor, so after edits it can be moved to the
 * anchor's new line or removed when the anchor is gone. Dispose drops the subscriptions and
 * detaches the lookup from the UI context.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
	using _ = GT;

	public class CodeEditorView : ModelViewModel<StDocument>, ITextView<TextDocument>
	{
		#region Private Data

		/// <summary>
		/// Transient breakpoint property that holds the text anchor set by InsertBreakpoint or by
		/// the content-change handler; the handler reads it back to find where the breakpoint's
		/// line has moved.
		/// </summary>
		static PropertyDefinitionBase<TextAnchor> m_BreakpointAnchor = PropertyDefinitions.DefineSimple<TextAnchor>( "851D9080-2631-44D1-AF07-A73FE79B700B", null, null, PropertyFlags.Transient );

		/// <summary>
		/// Set in InitializeLookup, read in OnFocused and swapped to null in Dispose; it is
		/// volatile so those readers see the latest value.
		/// </summary>
		volatile LookupBase		m_Lookup;
		DebugScope				m_DebugScope;
		IDisposable				m_Subscriptions;
		int						m_Line;
		int						m_Column;
		int						m_Offset;
		IHighlightingDefinition	m_HighlightingDefinition;
		IEnumerable<ISearchResult> m_CurrentSearchResults;
		LockingObject			m_CodeUnitLock;

		#endregion Private Data

		#region Constructors

		public CodeEditorView( StDocument doc )
			: base( "editor", doc )
		{
			// Lines and columns start at 1, matching AvalonEdit line numbers; Offset keeps its
			// default of 0.
			Line = Column = 1;

			//NOTE: we must save the reference to the item, because when it
			// finally gets removed, the Item gets reset, along with all
			// properties.
			m_CodeUnitLock = CodeUnitProperties.LockingObjectProperty.Get( doc.Parent );

			// subscribe to weak and non-weak items
			m_Subscriptions = new IDisposable[]
			{
				this.AddPropertyChangedHandler( _ => {
					// The cached scope is refreshed before CurrentDebugLine is raised, because
					// that getter reads m_DebugScope and not the document.
					UpdateDebugScope();
					RaisePropertyChanged( "CurrentDebugLine" );
					RaisePropertyChanged( "CurrentBreakpoints" );
				},
				WatchingProperties.DebugScopeProperty.Name ),
				((INotifyPropertyChanged)WrappedItem.Parent).AddPropertyChangedHandler(
					_ => RaisePropertyChanged( "Name" ),
					"Name" ),
				GlobalContext.LookupManager.GlobalLookup.Subscribe<Breakpoint>( "breakpoints",
					( x, args ) => RaisePropertyChanged( "CurrentBreakpoints" ) ),
				ApplicationEvents.EditingModeChangedEvent.Subscribe(
					(mode) =>
					{
						RaisePropertyChanged( "IsLocked" );
						RaisePropertyChanged( "CurrentBreakpoints" );
						RaisePropertyChanged( "CurrentDebugLine" );
					} ),
				Document.AddOnContentChanged( ( td, args ) =>
				{
					// All removals and re-creations caused by one edit run inside a single
					// transaction on the global lookup.
					using ( new LookupTransactionContext( GlobalContext.LookupManager.GlobalLookup ) )
					{
						// The breakpoints are copied into an array first, because Remove and
						// GetCreate change the set being iterated.
						foreach (var bp in CurrentBreakpoints.ToArray())
						{
							var anchor = bp.Get( m_BreakpointAnchor );

							//Several InputCompleted going one after another may result in one anchor being completely destroyed
							//and in this case the breakpoint has to be removed.
							if (anchor == null || anchor.IsDeleted)
							{
								BreakpointManager.Current.Remove( bp );
							}
							//And actually it may have ceased to be the same line
							else if (anchor.Line != bp.Line)
							{
								BreakpointManager.Current.Remove( bp );

								BreakpointManager.Current
									.GetCreate( bp.ControllerRef, bp.CodeUnitRef, anchor.Line )
									.Item1.Set( m_BreakpointAnchor, anchor );
							}
						}
					}
				} ),
				m_CodeUnitLock.AddPropertyChangedHandler( x => RaisePropertyChanged( "IsLocked" ), "IsLocked" )
			}.ToDisposable();

			// Commands are added before the lookup; UpdateDebugScope runs last so m_DebugScope is
			// filled before any getter reads it.
			InitializeCommands();
			InitializeLookup();

			// update
			UpdateDebugScope();
		}

		#endregion Constructors

		#region Public Properties

		public bool IsLocked
		{
			// True only when the editing mode is not Default and the code unit's lock object
			// reports not locked; both sources raise IsLocked through the constructor's
			// subscriptions.
			get { return !EditingModes.Default.IsCurrent() && !m_CodeUnitLock.IsLocked; }
		}

		public string Name
		{
			get
			{
				var v = CodeUnitProperties.VersionProperty.Get( WrappedItem.Parent );
				// The version is appended in parentheses only when it exists, is not None and
				// differs from Zero; otherwise the plain item name is shown.
				if ( v != null && !v.IsNone && ( v != CodeVersion.Zero ) )
					return SH.Format( _._("{0} ({1})"),
						ItemProperties.NameProperty.Get( WrappedItem.Parent ),
						v.ToString() );
				else
					return ItemProperties.NameProperty.Get( WrappedItem.Parent );
			}
		}

		public BitmapSource Icon
		{
			get { return BitmapCache.GetCreate( "pack://application:,,,/RALROVO.SharkPLC.IDE.TextEditor;component/Resources/Images/file_16_enabled.png" ); }
		}

		public TextDocument Document
		{
			get { return WrappedItem.Document; }
		}

		public int Column
		{
			get { return m_Column; }
			set { DoPropertyChange( ref m_Column, "Column", value ); }
		}

		public int Line
		{
			get { return m_Line; }
			set { DoPropertyChange( ref m_Line, "Line", value ); }
		}

		public int Offset
		{
			get { return m_Offset; }
			set { DoPropertyChange( ref m_Offset, "Offset", value ); }
		}

		public bool IsDebugScopeValid
		{
			// Reads the scope fresh from the document instead of the cached m_DebugScope.
			get { return WrappedItem.GetDebugScope().GetIsValid(); }
		}

		public int? CurrentDebugLine
		{
			get
			{
				// Null means no debug scope is cached, so no debug line is highlighted.
				if ( m_DebugScope != null )
					return m_DebugScope.Line;
				else
					return null;
			}
		}

		public IEnumerable<Breakpoint> CurrentBreakpoints
		{
			get { return WrappedItem.GetCurrentBreakpoints(); }
		}

		public bool HasChange
		{
			get { return WrappedItem.HasChange; }
		}

		public IHighlightingDefinition HighlightingDefinition
		{
			get { return m_HighlightingDefinition; }
			set { DoPropertyChange( ref m_HighlightingDefinition, "HighlightingDefinition", value ); }
		}

		public IEnumerable<ISearchResult> CurrentGlobalSearchResults
		{
			get { return m_CurrentSearchResults; }
			set { DoPropertyChange( ref m_CurrentSearchResults, "CurrentGlobalSearchResults", value ); }
		}
		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Stores the caret position, then finds the code element under the offset. If an element
		/// is found, its reference replaces any DeferredReference entries in ContextsList; if it is
		/// already listed, nothing changes. If no element is found, the deferred reference is
		/// dropped.
		/// </summary>
		public void UpdatePosition( int absOffset, int line, int column )
		{
			Line = line;
			Column = column;
			Offset = absOffset;

			var elem = WrappedItem.GetContextAt( absOffset );
			if ( elem != null )
			{
				var leref = LibraryElementReference.Create(elem);
				if (ContextsList.Contains(leref))
					return;

				using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
				{
					// Decrementing i after RemoveAt makes up for the shifted indices, so
					// neighbouring entries are not skipped.
					for (int i = 0; i < ContextsList.Count; ++i)
						if (ContextsList[i] is DeferredReference)
							ContextsList.RemoveAt(i--);
					ContextsList.Add(leref);
				}
			}
			else
			{
				// Only the first DeferredReference found is removed, because of the break.
				for ( int i = 0; i < ContextsList.Count; ++i )
				{
					if ( ContextsList[i] is DeferredReference )
					{
						using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
						{
							ContextsList.RemoveAt(i--);
						break;
						}
					}
				}
			}
		}

		#endregion Public Methods

		#region Protected Methods

		protected override void OnWrappedItemPropertyChanged( string propertyName )
		{
			RaisePropertyChanged( propertyName );
		}

		#endregion Protected Methods

		#region Private Methods

		void InitializeCommands()
		{
			// An int command parameter is taken as the line number; any other parameter falls back
			// to the caret's Line.
			Func<object, int> getLine = x => x is int ? (int)x : Line;

			CommandList.AddRange( new ICommand[]
			{
				new RoutedCommandModel<TextAnchor>(
					StEditorCommands.GoTo,
					x => {
						if ( x.IsDeleted )
							return;

						UpdatePosition( x.Offset, x.Line, x.Column );
					},
					x => x.Document == Document
				),
				new RoutedCommandModel<object>(	DebugCommands.InsertBreakpoint,
					x => InsertBreakpoint( getLine.Invoke( x ) ),
					x => !IsBreakpointSet( getLine.Invoke( x ) ) ),
				new RoutedCommandModel<object>(	DebugCommands.DeleteBreakpoint,
					x => DeleteBreakpoint( getLine.Invoke( x ) ),
					x => IsBreakpointSet( getLine.Invoke( x ) ) ),
				new RoutedCommandModel<object>(	DebugCommands.ToggleBreakpoint,
					x => {
						if ( IsBreakpointSet( getLine.Invoke( x ) ) )
							DeleteBreakpoint( getLine.Invoke( x ) );
						else
							InsertBreakpoint( getLine.Invoke( x ) );
					},
					x => true ),
			} );

			// The commands assigned to the document's definition are appended after the built-in
			// editor and breakpoint commands.
			var cmds = DefinitionManager.Current.GetDefinition( WrappedItem ).AssignedCommands;
			CommandList.AddRange( cmds.Select( c => c.GetCommandInstance( WrappedItem ) ) );
		}
		bool IsBreakpointSet( int line )
		{
			return CurrentBreakpoints.Any( b => b.Line == line );
		}
		void InsertBreakpoint( int line )
		{
			while (WrappedItem.Document.LineCount > line && WrappedItem.Document.GetLineByNumber(line).Length == 0)
				line++;

			var offset = WrappedItem.Document.GetOffset(line, 0);
			// An anchor at the start of the line follows that line through later edits.
			var anchor = WrappedItem.Document.CreateAnchor(offset);

			// only the controller has the information about breakpoints
			if ( !EditingModes.RemoteDebug.IsCurrent() || !IsDebugScopeValid )
			{
				// When not remote debugging, or when the debug scope is invalid, one breakpoint is
				// created for each controller among the solution items, all sharing the same
				// anchor.
				var controllers = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("controller");
				var projectRef = WrappedItem.Parent.GetRef();
				foreach (var controller in controllers)
				{
					BreakpointManager.Current
						.GetCreate( controller.GetRef(), projectRef, line )
						.Item1.Set( m_BreakpointAnchor, anchor );
				}
			}
			else
			{
				// While remote debugging with a valid scope, only the scope's controller gets the
				// breakpoint.
				BreakpointManager.Current
					.GetCreate( m_DebugScope.ControllerRef, WrappedItem.Parent.GetRef(), line )
					.Item1.Set( m_BreakpointAnchor, anchor );
			}
		}
		void DeleteBreakpoint( int line )
		{
			// Removes every breakpoint on the line, whichever controller it belongs to.
			BreakpointManager.Current.RemoveRange(
				CurrentBreakpoints.Where( b => b.Line == line ).ToArray());
		}
		void UpdateDebugScope()
		{
			m_DebugScope = WrappedItem.GetDebugScope();
		}
		#endregion Private Methods

		#region Handling of Relations

		void InitializeLookup()
		{
			// These two entries stay first; UpdatePosition only adds or removes element references
			// after them.
			ContextsList.Add( this );
			ContextsList.Add( WrappedItem );

			// The lookup is fetched or created for this view; it publishes the active document and
			// the selectable objects, which are the view and the code unit.
			m_Lookup = GlobalContext.LookupManager.GetLookup<CodeEditorView, CompositeLookup>( this, x => new CompositeLookup(), true );
			m_Lookup.SetValue(	"ActiveDocument",				WrappedItem );
			m_Lookup.SetValue(	"ISelectable",	new object[] { this, WrappedItem.Parent } );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			// A local copy is read, so that a Dispose running meanwhile cannot null the field
			// between the check and the use.
			var lkup = m_Lookup;
			if ( lkup != null )
				GlobalContext.LookupManager.UIContextLookup.AddChild( lkup );
		}

		void ITextView<TextDocument>.UpdateText( TextChangedEventArgs args )
		{
			// Text reaches the editor only through Document, so this interface method always
			// throws.
			throw new NotSupportedException();
		}
		#endregion Handling of Relations

		#region IDisposable Members

		public void Dispose()
		{
			if ( m_Subscriptions != null )
				m_Subscriptions.Dispose();

			// The lookup is swapped out and set to null in one step, so a repeated Dispose finds
			// null and skips RemoveChild.
			var lkup = Interlocked.CompareExchange( ref m_Lookup, null, m_Lookup );
			if ( lkup != null )
				GlobalContext.LookupManager.UIContextLookup.RemoveChild( lkup );

			m_Subscriptions = null;
		}

		#endregion IDisposable Members
	}
}
