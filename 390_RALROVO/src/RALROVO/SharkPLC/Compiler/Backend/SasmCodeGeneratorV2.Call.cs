using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// The call translation of the sasm generator and the ENO store of the built-in functions,
    /// which never came. Written from their callers (Translate's Operation.Call,
    /// GenConditionalEval), from the callee side CGGenerateCallableCode emits (parameters in
    /// prototype order: ENO and EN first; by-value inputs as values, outputs, in-outs and
    /// structured or string inputs as addresses, NULL when left out; a method reads its object
    /// from its "this"; a function block's body is its main method and its parameters are its
    /// members) and from the helpers only a call uses (PushArgumentsSkipEnEnoReverse, the
    /// write-this and dyn_met/dyn_obj cache helpers). Arguments are pushed last to first, so the
    /// callee finds its first parameter on top, as PushArgumentsSkipEnEnoReverse does for the
    /// base-library routines.
    /// </summary>
    public partial class SasmCodeGeneratorV2
    {
        /// <summary>
        /// Writes TRUE or FALSE to the variable wired to a built-in call's ENO (argument 0, an
        /// address, since ENO is an output). The result below stays untouched.
        /// </summary>
        private void GenerateEnoSet(bool value)
        {
            AppendInstr("LUB", value ? "1" : "0");
            PushArgument(0);
            GenerateStore(ElementaryType.Bool);
        }

        private void GenerateCall(FunctionInvocationDesc invocation)
        {
            ICallable call = invocation.Call;

            if (call is Function bif && bif.IsBif)
            {
                if (m_BifGensMap.TryGetValue(bif.BifClassName, out var gen))
                    gen(bif, invocation);
                else
                    SemanticMessage.EmitError(invocation.ExpressionNode, CompilerMessageCode.SasmDoesNotSupport,
                        GT._("built-in function {0} has no code generator"), bif.BifClassName);
                return;
            }

            switch (call)
            {
                case FunctionBlockType fbt:
                    GenerateFbCall(fbt);
                    break;
                case Method mt when mt.ParentElement is Program:
                    // a program's method is a "prog" without parameters: its variables are globals
                    GenerateGlobalsCall(mt, mt.Prototype);
                    break;
                case Method mt:
                    PushAllArgumentsReverse();
                    TranslateBlock(m_Target);
                    GenerateMethodInvoke(mt, mt.Virtual || mt.ParentElement is InterfaceType);
                    break;
                case Program prog:
                    GenerateGlobalsCall(prog, prog.Prototype);
                    break;
                case Function fn:
                    PushAllArgumentsReverse();
                    AppendInstr("CALL", "address(" + GetFullSasmName(fn) + ")");
                    break;
            }
        }

        /// <summary>
        /// Pushes every argument, ENO and EN included, from the last to the first.
        /// </summary>
        private void PushAllArgumentsReverse()
        {
            for (int k = m_Arguments.Count - 1; k >= 0; k--)
            {
                PushArgument(m_Arguments[k]);
            }
        }

        /// <summary>
        /// The object address is on top. A direct call stores it in the callee's "this"; a virtual
        /// one hands it with the method's VMT offset to the binder, which resolves the method,
        /// caches it in the caller's dyn_met/dyn_obj and calls it.
        /// </summary>
        private void GenerateMethodInvoke(Method method, bool virtualCall)
        {
            if (virtualCall)
            {
                GenerateCacheTargetAddress(method, true);
            }
            else
            {
                GenerateWriteThisAddress(method);
                AppendInstr("CALL", "address(" + GetFullSasmName(method) + ")");
            }
        }

        /// <summary>
        /// A function block call: the given inputs (and EN, TRUE when left out) are written to the
        /// instance's members, the block's main method runs on the instance, then the members
        /// wired to outputs are read back into their targets. The instance address stays below
        /// while this runs and is dropped at the end.
        /// </summary>
        private void GenerateFbCall(FunctionBlockType fbt)
        {
            var vars = fbt.Prototype.Variables;

            TranslateBlock(m_Target);

            foreach (int i in fbt.Prototype.Inputs)
            {
                if (i >= m_Arguments.Count) continue;
                // inputs left out keep their last value; EN is always written (its default is TRUE)
                if (m_Arguments[i].IsEmpty && !vars[i].IsEnEno) continue;
                if (m_Arguments[i].IsEmpty)
                    AppendInstr("LUB", "1");
                else
                    PushArgument(i);
                AppendInstr("CPY", "1");
                GenerateFieldAcc(vars[i]);
                if (vars[i].VarKind == Variable.Kind.Inout)
                    AppendInstr("WRA");
                else
                    GenerateStore(vars[i].Type);
            }

            if (fbt.HasMethod(MethodType.Main))
            {
                Method main = fbt.Main;
                AppendInstr("DUP");
                GenerateMethodInvoke(main, main.Virtual);
            }

            foreach (int i in fbt.Prototype.Outputs)
            {
                if (i >= m_Arguments.Count || vars[i].VarKind != Variable.Kind.Out) continue;
                if (m_Arguments[i].IsEmpty) continue;
                AppendInstr("DUP");
                GenerateFieldAcc(vars[i]);
                GenerateLoad(vars[i].Type);
                PushArgument(i);
                GenerateStore(vars[i].Type);
            }

            AppendInstr("POP");
        }

        /// <summary>
        /// A program (or a program's method) keeps its variables as globals: the given inputs are
        /// stored into them, the program is called, and the outputs wired are read back.
        /// </summary>
        private void GenerateGlobalsCall(LibraryElement callee, FunctionPrototype proto)
        {
            var vars = proto.Variables;

            foreach (int i in proto.Inputs)
            {
                if (i >= m_Arguments.Count || m_Arguments[i].IsEmpty) continue;
                PushArgument(i);
                AppendInstr("LA", "address(" + GetFullSasmName(vars[i]) + ")");
                if (vars[i].VarKind == Variable.Kind.Inout)
                    AppendInstr("WRA");
                else
                    GenerateStore(vars[i].Type);
            }

            AppendInstr("CALL", "address(" + GetFullSasmName(callee) + ")");

            foreach (int i in proto.Outputs)
            {
                if (i >= m_Arguments.Count || vars[i].VarKind != Variable.Kind.Out) continue;
                if (m_Arguments[i].IsEmpty) continue;
                AppendInstr("LA", "address(" + GetFullSasmName(vars[i]) + ")");
                GenerateLoad(vars[i].Type);
                PushArgument(i);
                GenerateStore(vars[i].Type);
            }
        }
    }
}
