/*
 * Subclasses the AvalonEdit editor and installs a fresh default input handler without its Undo and
 * Redo bindings. A static subscription to the theme-changed event looks for an embedded .xshd
 * highlighting definition whose resource name ends with the theme name. It loads that definition
 * and assigns it to each registered editor whose view model is a CodeEditorView.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using ICSharpCode.AvalonEdit.Search;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Controls
{
	/// <summary>
	/// Extended version of the AvalonEdit TextEditor control.
	/// This removes the default bindings for Undo/Redo, since the application uses its own.
	/// </summary>
	public class TextEditor : ICSharpCode.AvalonEdit.TextEditor
	{
		public TextEditor()
		{
			// This new handler replaces the text area's active handler at the end of the
			// constructor.
			var h = new TextAreaDefaultInputHandler(TextArea);

			// Remove undo/redo command bindings so that the application's bindings apply
			foreach (var v in h.CommandBindings.Where(cb => cb.Command == ApplicationCommands.Undo || cb.Command == ApplicationCommands.Redo).ToArray())
				h.CommandBindings.Remove(v);

			TextArea.ActiveInputHandler = h;
		}

		public static string GetSchemaResourceName(string themeName)
		{
			// Returns null when no resource matches; the suffix test ignores case, so theme "Dark"
			// also finds a resource whose name ends in ".dark.xshd".
			return Assembly.GetExecutingAssembly().GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(String.Format("{0}.xshd", themeName), StringComparison.InvariantCultureIgnoreCase));
		}

		// Event subscription required to implement color scheme support
		[EventSubscription]
		static readonly IDisposable ThemeChanged = SolutionEvents.ThemeChangedEvent.Subscribe((x) =>
		{
			string syntaxResource = GetSchemaResourceName(x);

			// An unknown theme leaves every editor's highlighting unchanged.
			if (syntaxResource != null)
			{
				IHighlightingDefinition syntax = null;

				// The reader is disposed once HighlightingLoader.Load has built the definition.
				using (XmlReader reader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(syntaxResource)))
					syntax = HighlightingLoader.Load(reader, HighlightingManager.Instance);

				if (syntax != null)
					foreach (RALROVO.ApplicationModel.Infrastructure.Editor ide in GlobalContext.LookupManager.GlobalLookup["editor"].Where(e => (e as RALROVO.ApplicationModel.Infrastructure.Editor).ViewModel is CodeEditorView))
						(ide.ViewModel as CodeEditorView).HighlightingDefinition = syntax;
			}
		}); // EventSubscription
	}
}
