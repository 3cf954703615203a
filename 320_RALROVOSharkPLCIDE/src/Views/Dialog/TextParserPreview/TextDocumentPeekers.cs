using RALROVO.Core.JPath.Utility;
using System;
using System.Buffers;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;

public static class TextDocumentPeekers
{
	/// <summary>
	/// TextBuffer null means measure only. MaxCopyLength -1 means no cap; otherwise it is the total
	/// number of chars allowed in TextBuffer.
	/// </summary>
	public class MeasureCopyState
	{
		public char[] TextBuffer;
		public int TextOffset;
		public int ByteLength = 0;

		public int MaxCopyLength = -1;

		public MeasureCopyState()
		{
		}
	}

    /// <summary>
    /// Callback for each chunk. ByteLength adds up the UTF-8 size of every chunk, even after the
    /// copy cap is reached, so the full encoded size is still known.
    /// </summary>
    public static void MeasureAndCopy(char[] documentBuffer, int offset, int count, object state)
    {
        var span = documentBuffer.AsSpan(offset, count);
        var copyState = (MeasureCopyState)state;

        var byteLength = UTF8Helpers.GetUTF8ByteCount(span);

        if (copyState.TextBuffer != null)
        {
            var spanInsertionSpot = copyState.TextBuffer.AsSpan(copyState.TextOffset);

            // spanInsertion can potentially be 'span', this needs to check.
			ReadOnlySpan<char> spanInsertion;
			if (copyState.MaxCopyLength == -1)
            {
                spanInsertion = span;
            }
            else
            {
                // Don't copy more than this. 
                // NOTE: We can't quit from the txn early because the copy state is responsable to calculate the ByteLength for us to use outside of the copy statement.
                int headroom = copyState.MaxCopyLength - copyState.TextOffset;
                // Example: a cap of 100 with 95 chars already copied takes only 5 of a 20-char
                // chunk.
                if (headroom > 0)
                {
                    spanInsertion = span.Slice(0, Math.Min(headroom, count));
                }
                else
                {
                    spanInsertion = ReadOnlySpan<char>.Empty;
                }
            }
            // TextBuffer must have room from TextOffset onward for the copied chars, or CopyTo
            // throws.
            spanInsertion.CopyTo(spanInsertionSpot);
            copyState.TextOffset += spanInsertion.Length;
        }

        copyState.ByteLength += byteLength;
    }

    /// <summary>
    /// Same as MeasureAndCopy but without touching ByteLength.
    /// </summary>
    public static void Copy(char[] documentBuffer, int offset, int count, object state)
    {
        var span = documentBuffer.AsSpan(offset, count);
        var copyState = (MeasureCopyState)state;

        if (copyState.TextBuffer != null)
        {
            var spanInsertionSpot = copyState.TextBuffer.AsSpan(copyState.TextOffset);

            // spanInsertion can potentially be 'span', this needs to check.
			ReadOnlySpan<char> spanInsertion;
            if (copyState.MaxCopyLength == -1)
            {
                spanInsertion = span;
            }
            else
            {
                // Don't copy more than this. 
				int headroom = copyState.MaxCopyLength - copyState.TextOffset;
                if (headroom > 0)
                {
                    spanInsertion = span.Slice(0, Math.Min(headroom, count));
                }
                else
                {
                    spanInsertion = ReadOnlySpan<char>.Empty;
                }
            }

            spanInsertion.CopyTo(spanInsertionSpot);
            copyState.TextOffset += spanInsertion.Length;
        }
    }
}
