using System;
using System.Linq;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Frontend;

namespace RALROVO.SharkPLC.Compiler
{
	/// <summary>
	/// A token source that extracts the tokens from a prepared TokenRewriteStream, as well as newly constructed
	/// tokens from a lexer.
	/// </summary>
	/// <remarks>
	/// This token source assumes that the provided TokenRewriteStream is pre-seeked to 0 and
	/// the supplied ICharStream is pre-seeked to the actual user program source code (this is required for
	/// proper behavior when skipping tokens).
	/// </remarks>
	internal class ReusingTokenSource : ITokenSource
	{
		private bool m_ChangeProcessed = false; // true when we can just devour the remaining tokens
		private CodeChange m_Change;			// the source code difference description
		private ITokenStream m_ExistingStream;	// the original tokens
		private ITokenSource m_Source;			// new tokens from the receding source

		ICharStream m_UnderlayingStream;			// we need this to "fix up" new tokens for the case when we skip original tokens
		private int  m_ExistingIndex;			// current position in the original tokens

		private IToken m_PrevToken;
		private IToken m_HeadLastToken;

		private IToken m_ChangeLastToken;
		private IToken m_ChangeFirstToken;

		private IToken m_TailFirstToken;
		private int m_TailTokenIndexOffset;
		private int m_TailIndexOffset;

		public ReusingTokenSource(ITokenStream existingStream, ITokenSource source, ICharStream underlayingStream, CodeChange change)
		{
			m_Change	  = change;
			m_ExistingStream = existingStream;
			m_Source = source;
			m_UnderlayingStream = underlayingStream; // just so we can access Line property


			// One shared sentinel stands for "no token yet", with TokenIndex -1, so the first
			// lexed token gets index Max(-1, -1) + 1 = 0.
			m_PrevToken = m_HeadLastToken = m_ChangeLastToken = new CommonToken(null, 0, 0, -1, -1);
			m_HeadLastToken.Line = 1;
			m_HeadLastToken.CharPositionInLine = -1;
			m_HeadLastToken.TokenIndex = -1;

			// the token merging code assumes that the first token is at index 0
			existingStream.Rewind();
		}

		public IToken NextToken()
		{
			// After EOF has been handed out once, every further call returns a fresh copy of that
			// EOF and drops the references to the old stream.
			if (m_PrevToken.Type == TokenTypes.EndOfFile)
			{
				m_ExistingStream = null;
				m_TailFirstToken = m_HeadLastToken = m_ChangeFirstToken = m_ChangeLastToken = null;
				m_PrevToken = new CommonToken(m_PrevToken);
				return m_PrevToken;
			}

			IToken token = null;

			// Special case: the original tokens are used up up to the last one.
			// The rest of the tokens (including EOF) is taken from the lexer.

			if (m_ExistingIndex == m_ExistingStream.Count - 1 && !m_ChangeProcessed)
			{
				token = NextTokenSource();
				m_PrevToken = token;
				return token;
			}

			// The general case is that either the token was before the change start,
			// or we can't help ourselves but lexing for more tokens:

			if (CurrentExisting().StopIndex < m_Change.Start || m_ChangeProcessed)
			{
				token = NextTokenExisting();
			}
			else
			{
				token = NextTokenSource();

				// if the source token ends after the change ends, the old and new tokens cannot be compared
				// directly; we have to look at the last changed token

				if (token.StopIndex >= (m_Change.End + m_Change.Delta))
				{
					// We know that when we have reached the end of the change, if we can find a match
					// For this new token we can just use all the remaining existing tokens unmodified
					// (except the offset but that is handled separately)

					SeekExistingToChangeEnd();
					IToken prevExisting = PrevExisting();

					// if the new token matches the existing token at the change end, the rest can be reused
					if (prevExisting != null &&
					    (token.StopIndex == prevExisting.StopIndex + m_Change.Delta) &&
					    prevExisting.Text == token.Text)
					{
						m_ChangeProcessed = true;
					}
				}
			}

			m_PrevToken = token;
			return token;
		}

		private void AdvanceExisting()
		{
			// The cursor never moves past the last token, so CurrentExisting keeps returning EOF
			// at the end.
			if (m_ExistingIndex < m_ExistingStream.Count - 1)
				m_ExistingIndex++;
		}

		private IToken CurrentExisting()
		{
			IToken existingToken = null;
			if (m_ExistingIndex >= m_ExistingStream.Count)
			{
				existingToken = m_ExistingStream.Get(m_ExistingStream.Count - 1);
			}
			else
			{
				existingToken = m_ExistingStream.Get(m_ExistingIndex);
			}
			return existingToken;
		}

		private IToken PrevExisting()
		{
			IToken existingToken = null;
			if (m_ExistingIndex - 1 >= 0)
			{
				existingToken = m_ExistingStream.Get(m_ExistingIndex - 1);
			}
			return existingToken;
		}

		// Returns the next original token and moves the existing index forward,
		// fixing status tokens by adding to their line numbers and locations.
		// This is only called when it has been determined that no lexing is necessary.
		private IToken NextTokenExisting()
		{
			IToken token = CurrentExisting();
			AdvanceExisting();

			// Head tokens come before the edit and keep their original indices and positions.
			if (token.StopIndex < m_Change.Start)
			{
				m_HeadLastToken = token;
				return token;
			}

			// token is the first one after the change

			if (m_TailFirstToken == null)
			{
				m_TailFirstToken = token;
				// Computed once from the first tail token. For example, if the last lexed token
				// has index 10 and the first reused token had index 8, each later tail token gets
				// +3.
				m_TailTokenIndexOffset = (m_ChangeLastToken.TokenIndex - m_TailFirstToken.TokenIndex) + 1;
				m_TailIndexOffset = m_Change.Delta;
			}

			CommonToken adjusted = new CommonToken(token);
			adjusted.TokenIndex += m_TailTokenIndexOffset;
			adjusted.StartIndex += m_TailIndexOffset;
			adjusted.StopIndex += m_TailIndexOffset;

			adjusted.InputStream = m_UnderlayingStream;

			// Line and column cannot be shifted by a constant once the edit adds or removes
			// newlines, so they are read again from the new char stream. This moves that stream's
			// position.
			m_UnderlayingStream.Seek(adjusted.StartIndex); // fix up token line/charposinline offset
			adjusted.CharPositionInLine = m_UnderlayingStream.CharPositionInLine;
			adjusted.Line = m_UnderlayingStream.Line;
			return adjusted;
		}

		// Sets the token line and charpositioninline and returns the new token
		private IToken NextTokenSource()
		{
			IToken token = m_Source.NextToken();
			// Lexed tokens are numbered right after whichever came last, the head or the changed
			// run, which keeps the indices contiguous.
			token.TokenIndex = System.Math.Max(m_ChangeLastToken.TokenIndex, m_HeadLastToken.TokenIndex) + 1;
			m_ChangeLastToken = token;

			if (m_ChangeFirstToken == null)
			{
				m_ChangeFirstToken = token;
			}
			return token;
		}

		// Returns the number of newlines in the token
		private int GetNewlineCount(IToken token)
		{
			int count = 0;
			if (token.Channel == TokenChannels.Hidden)
			{
				int index = -1;
				while (index < token.Text.Length - 1 && (index = token.Text.IndexOf('\n', index + 1)) >= 0)
				{
					count++;
				}
			}
			return count;
		}

		// Gets the char position in line for the new token, using the ICharStream
		// associated with the existing tokens but without modifying the actual position.
		private int GetCharPositionInLine(IToken prev, IToken token)
		{
			int tokenStart = prev.StartIndex;

			ICharStream stream = token.InputStream;

			int savePos = stream.Mark(); // make a new mark
			stream.Seek(token.StartIndex);

			int c = 0;
			int i = -2;
			// Walks backwards until it finds a newline or reaches the start of prev. A newline
			// gives the column directly, otherwise the column continues on from prev's column.
			while ((token.StartIndex + i) + 1 > tokenStart)
			{
				c = stream.LA(i);

				if (c == '\n')
					break;

				i--;
			}

			stream.Rewind(savePos);

			if (c != '\n')
			{
				return prev.CharPositionInLine + token.StartIndex - tokenStart;
			}
			else
			{
				return -i - 2;
			}
		}

		private void SeekExistingToChangeEnd()
		{
			// Change end mapped back to original offsets; the cursor moves to the first original
			// token that starts after it.
			int adjust = this.m_ChangeLastToken.StopIndex - this.m_Change.Delta;
			IToken current = CurrentExisting();
			while (this.m_ExistingIndex < this.m_ExistingStream.Count - 1)
			{
				if (current.StartIndex > adjust)
					break;
				AdvanceExisting();
				current = CurrentExisting();
			}
		}

		/// <see cref="Antlr.Runtime.ITokenSource.SourceName"/>
		public string SourceName
		{
			get
			{
				return m_Source.SourceName;
			}
		}

		/// <see cref="Antlr.Runtime.ITokenSource.TokenNames"/>
		public string[] TokenNames
		{
			get
			{
				return m_Source.TokenNames;
			}
		}
	}
}
