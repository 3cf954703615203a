using System;
using System.Text;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// The line writers of the sasm generator, which never came (issue 16); written from their
    /// callers. Every line goes to the current builder <c>m_Code</c>; PushCodeBuilder starts a fresh
    /// one and PopCodeBuilder returns what was written to it and goes back to the outer one (the
    /// comparison helpers build a code fragment that their caller then writes with AppendInstr).
    /// </summary>
    public partial class SasmCodeGeneratorV2
    {
        private void AppendInstr(string instr)
        {
            m_Code.Append('\t').AppendLine(instr);
        }

        private void AppendInstr(string instr, string args)
        {
            m_Code.Append('\t').Append(instr).Append(' ').AppendLine(args);
        }

        private void AppendInstrC(string instr, string comment)
        {
            m_Code.Append('\t').Append(instr).Append(" // ").AppendLine(comment);
        }

        private void AppendInstrC(string instr, string args, string comment)
        {
            m_Code.Append('\t').Append(instr).Append(' ').Append(args).Append(" // ").AppendLine(comment);
        }

        private void AppendInstrF(string instr, string argsFormat, params object[] args)
        {
            AppendInstr(instr, string.Format(argsFormat, args));
        }

        private void AppendCode(string code)
        {
            AppendInstr(code);
        }

        private void AppendComment(string comment)
        {
            m_Code.Append("\t// ").AppendLine(comment);
        }

        private void AppendLabel(string label)
        {
            m_Code.Append(label).AppendLine(":");
        }

        private void AppendLabel(string label, string comment)
        {
            m_Code.Append(label).Append(": // ").AppendLine(comment);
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
            m_BuilderStack.Push(m_Code);
            m_Code = new StringBuilder();
        }

        private string PopCodeBuilder()
        {
            string code = m_Code.ToString();
            m_Code = m_BuilderStack.Pop();
            return code;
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
