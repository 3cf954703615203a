using System;
using System.Text;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// The line writers of the sasm generator, which never came; written from their
    /// callers. <c>m_Code</c> is the unit's output, where the declarations are written; the lines of a
    /// body go to the code fragment PushCodeBuilder opens, and PopCodeBuilder closes it and returns its
    /// text (which the caller writes on, e.g. <c>m_Code.Append(PopCodeBuilder())</c>, or keeps, as a
    /// block's "code" or a comparison helper's instruction). With no fragment open they go to the output.
    /// </summary>
    public partial class SasmCodeGeneratorV2
    {
        private StringBuilder Current => m_BuilderStack.Count > 0 ? m_BuilderStack.Peek() : m_Code;

        private void AppendInstr(string instr)
        {
            Current.Append('\t').AppendLine(instr);
        }

        private void AppendInstr(string instr, string args)
        {
            Current.Append('\t').Append(instr).Append(' ').AppendLine(args);
        }

        private void AppendInstrC(string instr, string comment)
        {
            Current.Append('\t').Append(instr).Append(" // ").AppendLine(comment);
        }

        private void AppendInstrC(string instr, string args, string comment)
        {
            Current.Append('\t').Append(instr).Append(' ').Append(args).Append(" // ").AppendLine(comment);
        }

        private void AppendInstrF(string instr, string argsFormat, params object[] args)
        {
            AppendInstr(instr, string.Format(argsFormat, args));
        }

        /// <summary>
        /// Code as it is: a block of lines (a translated body, a "##" line marker) keeps its own line
        /// ends; a single instruction is written as an instruction line.
        /// </summary>
        private void AppendCode(string code)
        {
            if (code.EndsWith("\n"))
                Current.Append(code);
            else
                AppendInstr(code);
        }

        private void AppendComment(string comment)
        {
            Current.Append("\t// ").AppendLine(comment);
        }

        private void AppendLabel(string label)
        {
            Current.Append(label).AppendLine(":");
        }

        private void AppendLabel(string label, string comment)
        {
            Current.Append(label).Append(": // ").AppendLine(comment);
        }

        public void AppendJump(string instr, string label)
        {
            AppendInstr(instr, label);
        }

        public void AppendJump(string instr, string label, string comment)
        {
            AppendInstrC(instr, label, comment);
        }

        private void PushCodeBuilder()
        {
            m_BuilderStack.Push(new StringBuilder());
        }

        private string PopCodeBuilder()
        {
            return m_BuilderStack.Pop().ToString();
        }
        // The built-in function table (m_BifGensMap) holds (call, desc) generators; these wrap a
        // body generator into the EN/ENO frame of GenConditionalEval. A body that returns no
        // EpilogDesc gets the plain (Empty) epilogue.
        private Action<Function, FunctionInvocationDesc> Compose(BifComposableBodyGenerator body)
        {
            return (call, desc) => GenConditionalEval(call, desc, (c, d, enOrEno, errlabel) =>
            {
                body(c, d, enOrEno, errlabel);
                return new EpilogDesc();
            });
        }

        private Action<Function, FunctionInvocationDesc> ComposeDesc(BifComposableBodyGeneratorDesc body)
        {
            return (call, desc) => GenConditionalEval(call, desc, body);
        }
        // A block starts with no end label; GenerateRetval makes one on the first RETURN in the
        // block, and the block's visitor places it after the block's code.
        private void PushBlockEndLabelTracker()
        {
            m_BlockEndLabelTrackerStack.Push(null);
        }

        private string PopBlockEndLabelTracker()
        {
            return m_BlockEndLabelTrackerStack.Pop();
        }
    }
}
