/*
 * Shared single instance of the '.' operator that joins two identifiers in a compound; it writes,
 * measures and re-reads exactly one dot.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Common implementation of compound operator used to mark two identifiers that should be in the same scope
	/// </summary>
	public class PointCompoundOperator : ICompoundOperator
	{
		private static PointCompoundOperator m_Singleton = new PointCompoundOperator();
		protected PointCompoundOperator() { }
		public static PointCompoundOperator GetOrCreate() { return m_Singleton; }

		public string Process(string inner, IdentifierRenderType type) { return inner + "."; }
		public int WriteTo(IdentifierRenderType type, Span<char> buffer) { buffer[0] = '.'; return 1; }
		public int Measure(IdentifierRenderType type) => 1;
		/// <summary>
		/// The span is advanced past the dot only on success; otherwise it is left untouched.
		/// </summary>
		public bool TryConsume(ref ReadOnlySpan<char> span)
		{
			if (span.Length >= 1 && span[0] == '.') {
				span = span.Slice(1);
				return true;
			}
			return false;
		}
	}
}
