/*
 * Adds an extension to AvalonEdit's TextDocument that attaches a handler to its Changed event
 * through TextDocumentWeakEventManager. One static binding holds the add and remove delegates for
 * every document, and the IDisposable that its Create call produces is returned to the caller.
 */
using ICSharpCode.AvalonEdit.Document;
using System;

namespace RALROVO.Core.Extensions
{
	public static class AvalonEditExtensions
	{
		static readonly Utility.EventWeakBinding<TextDocument, DocumentChangeEventArgs> m_ChangedEventWeakBinding = new Utility.EventWeakBinding<TextDocument, DocumentChangeEventArgs>(
			(td, listener) => ICSharpCode.AvalonEdit.Document.TextDocumentWeakEventManager.Changed.AddListener(td, listener), 
			(td, listener) => ICSharpCode.AvalonEdit.Document.TextDocumentWeakEventManager.Changed.RemoveListener(td, listener)
		);

		public static IDisposable AddOnContentChanged(this TextDocument @var, Action<TextDocument, DocumentChangeEventArgs> hnd)
		{
			return m_ChangedEventWeakBinding.Create(@var, hnd);
		}
	}
}
