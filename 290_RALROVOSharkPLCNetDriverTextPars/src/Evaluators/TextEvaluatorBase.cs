/*
 * Defines the evaluator contract: SelectFormula, then ProcessFormula on a reply, then GetResult
 * for each stored match, then Cleanup before the next reply.
 */
using System;

namespace RALROVO.SharkPLC.NetDriver.TextParser.Evaluators
{
    public abstract class TextEvaluatorBase
    {
        protected const int MaxMatchCount = byte.MaxValue;

        public abstract void SelectFormula(byte formulaId);

        public abstract bool ProcessFormula(ReadOnlyMemory<byte> input, byte matchCount, bool checkOverlap, out bool overlap);

        public abstract bool GetResult(byte resultIndex, byte resultSubIndex, out string result);

        public abstract void Cleanup();
    }
}
