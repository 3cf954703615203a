/*
 * Feeds an ANTLR lexer from a string while reporting every character in lower case, so the grammar
 * matches text regardless of case, while Substring and ToString return the original text. Consume
 * tracks position, line and column. Mark, Rewind and Release keep a stack of saved states for
 * backtracking, and Seek replays Consume when moving forward so line numbers stay correct.
 */
using Antlr.Runtime;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler
{
    class CaseInsensitiveStringStream : ICharStream
    {
        readonly string m_Input;
        readonly int m_InputLength;
        readonly int m_IndexLow;

        public int Index
        {
            get;
            private set;
        }

        public int Line { get; set; }

        int charPositionInLine;

        public int CharPositionInLine
        {
            get { return charPositionInLine; }
            set { charPositionInLine = value; }
        }

        public string SourceName { get; private set; }

        /// <summary>
        /// A non-zero offset starts lexing part way into the input. The constructor consumes up to
        /// it, so Line and CharPositionInLine count from the start of the whole string. A null
        /// input is treated as having length zero.
        /// </summary>
        public CaseInsensitiveStringStream(string input, string sourceName = null, int offset = 0)
        {
            m_Input = input;
            m_InputLength = (input == null ? 0 : input.Length);
            SourceName = sourceName;

            Line = 1;
            Index = 0;

            m_IndexLow = offset;
            Seek(m_IndexLow);
        }

        public void Reset()
        {
            Index = 0;
            Line = 1;
            charPositionInLine = 0;
            markDepth = 0;
            /* wind it back to the start of the string even for ANTLR RESET */
            Seek(m_IndexLow);
        }

        public void Consume()
        {
            // At the end of input Consume does nothing, so Index never passes the input length.
            if (Index < m_InputLength)
            {
                charPositionInLine++;
                if (m_Input[Index] == '\n')
                {
                    Line++;
                    charPositionInLine = 0;
                }
                Index++;
            }
        }

        /// <summary>
        /// LA(1) is the current character and LA(2) the next. Negative values look back: with Index
        /// 5, LA(-1) becomes i 0 and reads position 4. Positions at or past the end give EndOfFile.
        /// </summary>
        public int LA(int i)
        {
            if (i == 0)
            {
                return 0; // undefined
            }
            if (i < 0)
            {
                i++; // e.g., translate LA(-1) to use offset 0
            }
            if ((Index + i - 1) >= m_InputLength)
            {
                return (int)CharStreamConstants.EndOfFile;
            }
            // make the stream case insensitive
            return char.ToLowerInvariant(m_Input[Index + i - 1]);
        }

        public int LT(int i)
        {
            return LA(i);
        }

        public int Count
        {
            get
            {
                return m_InputLength;
            }
        }

        int markDepth;
        IList<CharStreamState> markers;
        int lastMarker;

        /// <summary>
        /// Slot 0 stays empty, and state objects at each depth are reused and overwritten by later
        /// marks. The returned depth is the handle for Rewind and Release.
        /// </summary>
        public int Mark()
        {
            if (this.markers == null)
            {
                this.markers = new List<CharStreamState>();
                this.markers.Add(null);          // depth 0 means no backtracking, leave blank
            }
            this.markDepth++;
            CharStreamState state = null;
            if (this.markDepth >= this.markers.Count)
            {
                state = new CharStreamState();
                this.markers.Add(state);
            }
            else
            {
                state = this.markers[this.markDepth];
            }
            state.p = this.Index;
            state.line = this.Line;
            state.charPositionInLine = this.charPositionInLine;
            this.lastMarker = this.markDepth;
            return this.markDepth;
        }

        public void Rewind(int m)
        {
            if (m < 0) throw new ArgumentOutOfRangeException();
            CharStreamState state = this.markers[m];
            // restore stream state
            this.Seek(state.p);
            this.Line = state.line;
            this.charPositionInLine = state.charPositionInLine;
            // Releasing after restoring drops this marker and any made after it, leaving the depth
            // at m minus 1.
            this.Release(m);
        }

        public void Rewind()
        {
            Rewind(this.lastMarker);
        }

        public void Release(int marker)
        {
            // unwind any other Markers made after m and release m
            this.markDepth = marker;
            // release this marker
            this.markDepth--;
        }

        public void Seek(int index)
        {
            // A backward jump leaves Line and CharPositionInLine stale. Rewind restores them
            // itself after seeking, and Reset sets Index to 0 first so its seek runs forward
            // through Consume.
            if (index <= Index)
            {
                Index = index; // just jump; don't update stream state (line, ...)
                return;
            }
            // seek forward, consume until p hits index
            while (Index < index)
            {
                Consume();
            }

        }

        public string Substring(int start, int length)
        {
            if (start < 0) throw new ArgumentOutOfRangeException();
            if (length < 0) throw new ArgumentOutOfRangeException();
            if (start + length > m_Input.Length) throw new ArgumentException();
            if (length == 0) return string.Empty;
            return m_Input.Substring(start, length);
        }

        public override string ToString()
        {
            return m_Input;
        }
    }
}
