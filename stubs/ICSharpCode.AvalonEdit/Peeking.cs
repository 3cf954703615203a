// Stand-in pieces of the modified AvalonEdit the SharkPLC IDE's template editors (424, 315) use, written from
// their callers: a document's text handed to a callback in buffers without building a string (PeekBuffers; this
// document holds its text in one buffer, so it is one call), the peekers that measure and copy it, and a rope built
// from a span (a plain list of the characters here, not AvalonEdit's tree).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ICSharpCode.AvalonEdit.Document
{
	/// <summary>Receives a part of the document's text: buffer[offset..offset+count).</summary>
	public delegate void BufferPeeker(char[] buffer, int offset, int count, object state);

	public sealed partial class TextDocument
	{
		/// <summary>Hands the document's text to the peeker, in order.</summary>
		public void PeekBuffers(BufferPeeker peeker, object state)
		{
			var buffer = Text.ToCharArray();
			peeker(buffer, 0, buffer.Length, state);
		}
	}

	public static class TextDocumentPeekers
	{
		/// <summary>TextBuffer null measures only; MaxCopyLength -1 copies everything, else at most that many chars.</summary>
		public class MeasureCopyState
		{
			public char[] TextBuffer;
			public int TextOffset;
			public int ByteLength;
			public int MaxCopyLength = -1;
		}

		/// <summary>Copies (up to the cap) and adds the UTF-8 size of every part to ByteLength.</summary>
		public static void MeasureAndCopy(char[] buffer, int offset, int count, object state)
		{
			Copy(buffer, offset, count, state);
			((MeasureCopyState)state).ByteLength += Encoding.UTF8.GetByteCount(buffer, offset, count);
		}

		/// <summary>Copies the part after what was copied so far, up to MaxCopyLength.</summary>
		public static void Copy(char[] buffer, int offset, int count, object state)
		{
			var copyState = (MeasureCopyState)state;
			if (copyState.TextBuffer == null)
				return;
			var length = copyState.MaxCopyLength == -1 ? count : Math.Max(0, Math.Min(count, copyState.MaxCopyLength - copyState.TextOffset));
			Array.Copy(buffer, offset, copyState.TextBuffer, copyState.TextOffset, length);
			copyState.TextOffset += length;
		}
	}
}

namespace ICSharpCode.AvalonEdit.Utils
{
	/// <summary>A sequence of elements built from a span (a document's initial text).</summary>
	public sealed class Rope<T> : IEnumerable<T>
	{
		readonly List<T> items;

		public Rope(ReadOnlySpan<T> initial)
		{
			items = new List<T>(initial.ToArray());
		}

		public int Length => items.Count;

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
