using System;
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	/// <summary>Representing a code change - some code was removed. It has a start
	/// and end offset and a delta value (in chars) representing the shift/change
	/// value of the code after in the actual source code.
	/// 
	/// There are two predefined Code-Change's: Full and Empty:
	/// Empty is a code change where no previous code position was changed -
	/// like adding a comment or a space. The value {2147483647, 2147483646, 0}
	/// was chosen, therefore.
	/// Full is a CC representing a full parse.
	///</summary>
	public class CodeChange 
	{
		private const string CODECHG_KEY = "codechange";

		private CodeChange() {}

		/// <summary>The start code char offset.</summary>
		public int Start { get; private set; }

		/// <summary>The end code char offset.</summary>
		public int End { get; private set; }

		/// <summary>The code change delta value.</summary>
		public int Delta { get; private set; }

		/// <summary>Computes a randomized CC suited for testing.</summary>
		public static CodeChange ComputeRandom( int extent )
		{
			CodeChange cc = new CodeChange();
			cc.Start = m_Rnd.Next(-1, extent);
			cc.End = m_Rnd.Next(cc.Start, extent);
			cc.Delta = 0;
			return cc;
		}

		/// <summary>Moves start/end to fit the enclosing token.</summary>
		/// <remarks>Assumes an already complete (Lexer&amp;Parser) run which contains enough
		/// information to align the CC with the enclosing token start/end offsets.
		/// Returns the passed CC if already aligned (start>end).</remarks>
		public static CodeChange ComputeAligned( ITokenStream s, CodeChange cc )
		{
			// Empty has Start above End and zero delta, so it comes back unchanged.
			if(cc.Start > cc.End && cc.Delta == 0)
				return cc;

			int BUFFER_TOKEN_AMOUNT = 3;
			s.Rewind();
			IToken tk = s.Get(0);
			int ci = 1;
			CodeChange result = new CodeChange();
		
			// Stops at the first token whose stop index reaches Start; ci is then one past that
			// token.
			for( ; tk.StopIndex < cc.Start && ci < s.Count; tk = s.Get(ci++) );
			// Backs up three tokens from the matching one, clamped at the first token, so the
			// reparse starts a little early.
			result.Start = s.Get(Math.Max(ci-1-BUFFER_TOKEN_AMOUNT, 0)).StartIndex;

			for( ; tk.StopIndex < cc.End && ci < s.Count; tk = s.Get(ci++) );
			// Goes up to two tokens past the one reaching End, clamped at the last token.
			result.End = s.Get(Math.Min(ci+BUFFER_TOKEN_AMOUNT-1, s.Count-1)).StopIndex;

			result.Delta = cc.Delta;
			return result;
		}

		/// <summary>computes and memoizes the code changes.</summary>
		public static CodeChange Compute( CompilationResults results, CompilationUnit newcunit )
		{
			// Results are memoized per pair of new and old unit, so an edit is diffed only once.
			var oldcunit = results.GetOldCompilationUnit(newcunit);
			var key = Tuple.Create(newcunit, oldcunit);
			CodeChange cc = results.GetPassMetadata<CodeChange>(CODECHG_KEY, key);

			if(cc == null){
				if(oldcunit != null)
					cc = ComputeInternal(newcunit, oldcunit);
				else if(newcunit.Parser != null)
					// no ccs, but a full parsed tree is available - result is Empty.
					cc = Empty;
				else
					// no old cunit and no parsed tree - result is Full.
					cc = Full;
					
				results.StorePassMetadata(CODECHG_KEY, key, cc);
			}
		
			return cc;
		}

		private static CodeChange ComputeInternal( CompilationUnit cunit, CompilationUnit oldcunit )
		{
			// Start and End begin as the bounds of the old code.
			CodeChange cc = new CodeChange(){Start=0, End=oldcunit.Code.Length-1};
			int i = 0;

			// Scans the common prefix forward. For old "abcd" and new "abXcd", Start stops at 2.
			for(i = 0; i < cunit.Code.Length; ++i)
				if(!(cc.Start <= cc.End) || cunit.Code[i] != oldcunit.Code[cc.Start])
					break;
				else
					cc.Start += 1;

			// Scans the common suffix backward without passing Start. For that example, End ends
			// at 1, below Start, and Delta is 1.
			for(i = cunit.Code.Length-1; i >= cc.Start; i--)
				if(!(cc.Start <= cc.End) || cunit.Code[i] != oldcunit.Code[cc.End])
					break;
				else
					cc.End -= 1;

			cc.Delta = cunit.Code.Length - oldcunit.Code.Length;
			return cc;
		}

		private static readonly Random m_Rnd = new Random();
		public static readonly CodeChange Empty = new CodeChange(){Start=Int32.MaxValue, End=Int32.MaxValue-1, Delta=0};
		public static readonly CodeChange Full = new CodeChange(){Start=0, End=Int32.MaxValue, Delta=0};
	}

}
