/*
 * Generates SASM assembly text for functions, function block methods and programs, and supplies
 * the visitor callbacks that trigger that generation while the AST is walked. Visiting an
 * executable block first translates its body into a code string, which is stored as node metadata.
 * Visiting the block's declaration node then passes that string to CGGenerateCode, which reaches
 * the callable emitters here. Headers are written straight to m_Code, while bodies are collected
 * in a pushed code builder and appended afterwards. A scope stack, pushed on entry to namespaces
 * and POUs and popped on exit, is shared by all the callbacks. A pair of invocation and argument
 * stacks tracks the call whose arguments are being pushed.
 */
using RALROVO.Core.Extensions;
using Antlr.Runtime;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    public partial class SasmCodeGeneratorV2 : VisitorBase
    {
        /// <summary>
        /// Writes a whole callable: its parameter header, metadata, a code block made of prologue,
        /// body, epilogue and return, and then the variable declarations that back its parameters
        /// and locals.
        /// </summary>
        public void CGGenerateCallableCode(LibraryElement declelem, FunctionPrototype st, string code)
        {
            bool startInputs = true;
            bool isFunctionblockMethod = declelem.ParentElement is FunctionBlockType;
            // isFunction below is built from the same test, so both flags are true for a Function
            // and for any method of a function block.
            bool isFunctionOrFunctionblockMethod = declelem is Function || isFunctionblockMethod;
            bool isFunction = declelem is Function || isFunctionblockMethod;
            // isFreeFunction is only true when declelem is neither a Function nor a method of a
            // function block, and this picks the declaration style used at the end.
            bool isFreeFunction = !isFunction;
            bool isProgUserDefined = isFunctionblockMethod 
                                    && (declelem as Method).MethodType == MethodType.Main;
            // The hidden instance pointer of a method is addressed as "<callable>.this"; it is
            // only used on the Main-method path.
            string objectVarName = GetFullSasmName(declelem) + ".this";
            // Reached by the EN test in the prologue, so a disabled call skips the body but still
            // runs the epilogue and the return.
            string epilogueLabel = GetNewLabel();
            var children = declelem.Children;

            if (isFunction)
            {
                // Each parameter goes on its own line as "name: type flags init", and every one
                // after the first is preceded by a comma and a newline.
                m_Code.AppendLine("(");
                foreach (Variable var in st.Variables)
                {
                    m_Code.Append(string.Format(startInputs
                        ? "\t{0}: {1} {2} {3}"
                        : "," + Environment.NewLine + "\t{0}: {1} {2} {3}",
                        GetSasmName(var.NameIdentifier),
                        GetFullSasmName(var.Type),
                        GetVariableSasmFlags(var),
                        CGGenerateInitVal(var.Type, var.InitialValue)));
                    startInputs = false;
                }
                m_Code.AppendLine(Environment.NewLine + ")");
                
                if (st.HasReturnValue)
                {
                    m_Code.AppendLine(String.Format(":{0} RETVAL {1}",
                        GetFullSasmName(st.ReturnType),
                        GetSasmName(declelem.NameIdentifier)));
                }
                if (isFunctionblockMethod)
                {
                    m_Code.AppendLine("THIS this");
                }
            }
            else
            {
                // A callable that takes the else branch gets an empty parameter list.
                m_Code.AppendLine(Environment.NewLine + "()");
            }
            
            m_Code.AppendLine(GetMetadata(declelem));
            m_Code.AppendLine("code");

            // The body goes into a separate builder so that it can be appended as one piece
            // between "code" and "end code".
            PushCodeBuilder();

            if (isFunctionOrFunctionblockMethod)
            {
                AppendComment("prologue");

                // Copy-in: an input that is not a plain elementary IN, or that is structured or a
                // string, is reached through an address held in the parameter and works on a local
                // "._value" copy.
                foreach(var iIndex in st.Inputs)
                {
                    Variable inputVar = st.Variables[iIndex];
                    if (inputVar.VarKind != Variable.Kind.In ||
                        BackendHelpers.IsStructured(inputVar.Type) ||
                        BackendHelpers.IsString(inputVar.Type))
                    {
                        // IN and IN_OUT copies are reset first, so they start from a defined value
                        // if the caller passed NULL and the copy below is skipped.
                        if (inputVar.VarKind == Variable.Kind.Inout 
                                || inputVar.VarKind == Variable.Kind.In)
                        {
                            AppendInstr("LA", "address(" + GetFullSasmName(inputVar) + "._value)");
                            AppendInstr("RSTV");
                        }

                        if(BackendHelpers.IsString(inputVar.Type))
                        {
                            AppendComment("-- string dereference");
                        }

                        // If the address stored in the parameter is NULL the copy is jumped over;
                        // otherwise the pointed-to data, with the stored address as source, is
                        // copied into "._value".
                        string label110 = GetNewLabel();
                        AppendInstr("LA", "address(" + GetFullSasmName(inputVar) + ")");
                        AppendInstr("RDA");
                        AppendInstr("LA", "NULL");
                        AppendJump("JEQ", label110);
                        AppendInstr("LA", "address(" + GetFullSasmName(inputVar) + ")");
                        AppendInstr("RDA");
                        AppendInstr("LA", "address(" + GetFullSasmName(inputVar) + "._value)");
                        GenerateCopy(inputVar.Type);
                        AppendLabel(label110);
                    }
                }

                // Outputs that are not EN/ENO are reset on every call, so an output holds no value
                // from an earlier call.
                AppendComment("outputs reset");
                foreach (var child in children)
                {
                    if (child is Variable
                        && (child as Variable).VarKind == Variable.Kind.Out
                        && !(child as Variable).IsEnEno
                        && (child as Variable).VarKind != Variable.Kind.Inout)
                    {
                        var vari = (child as Variable);
                        AppendInstr("LA", "address(" + GetFullSasmName(vari) + "._value)");
                        AppendInstr("RSTV");
                    }
                }

                // Locals are reset too, which means they keep no state between calls.
                AppendComment("locals reset");
                foreach (var child in children)
                {
                    if (child is Variable && (child as Variable).VarKind == Variable.Kind.Local)
                    {
                        var vari = (child as Variable);
                        AppendInstr("LA", "address(" + GetFullSasmName(vari) + ")");
                        AppendInstr("RSTV");
                    }
                }

                // enable handling
                if (isProgUserDefined)
                {
                    // For a Main method, EN and ENO live in the instance: the this pointer plus
                    // the field offset gives each address. DUP keeps the EN address so its value
                    // can be tested after EN has been copied into ENO.
                    AppendInstr("LA", "address(" + objectVarName + ")");
                    AppendInstr("RDA_ADD",
                        "offset(" + GetFullSasmName(declelem.ParentElement) + ".$en$)");
                    AppendInstr("DUP");
                    AppendInstr("LA", "address(" + objectVarName + ")");
                    AppendInstr("RDA_ADD",
                        "offset(" + GetFullSasmName(declelem.ParentElement) + ".$eno$)");
                    GenerateCopy(ElementaryType.Bool);
                }
                else
                {
                    // For other callables, EN is the callable's own "en" variable and ENO is the
                    // "._value" copy of "$eno$". The same DUP, copy and test sequence is used.
                    AppendInstr("LA", "address(" + GetFullSasmName(declelem) + ".en)");
                    AppendInstr("DUP");
                    AppendInstr("LA", "address(" + GetFullSasmName(declelem) + ".$eno$._value)");
                    GenerateCopy(ElementaryType.Bool);
                }

                // Loads EN through the address left by DUP; a zero value jumps past the body
                // straight to the epilogue.
                GenerateLoad(ElementaryType.Bool);
                AppendJump("JZ", epilogueLabel);
                AppendComment("prologue end");
            }

            
            // Methods of a special kind other than None and Main go through
            // CGGenerateSpecialExecBlock, which adds the calls for the superblock and the members
            // before the body. All other callables emit the body unchanged.
            if(declelem is Method && (declelem as Method).MethodType != MethodType.None
                && (declelem as Method).MethodType!=MethodType.Main)
            {
                CGGenerateSpecialExecBlock(declelem.ParentElement,
                                            code, GetSasmName(declelem),
                                            (declelem as Method).MethodType);
            }
            else
            {
                AppendCode(code);
            }

            if (isFunctionOrFunctionblockMethod)
            {
                AppendComment("epilogue");
                AppendLabel(epilogueLabel);
                // Copy-back: for each output that is not IN, the local "._value" is copied to the
                // address stored in the parameter. A NULL address skips the copy, which is what an
                // omitted OUT or IN_OUT argument supplies (see PushArgument).
                foreach(var oi in st.Outputs)
                {
                    Variable output = st.Variables[oi];
                    if(output.VarKind != Variable.Kind.In)
                    {                        
                        string label500 = GetNewLabel();
                        AppendInstr("LA", "address(" + GetFullSasmName(output) + ")");
                        AppendInstr("RDA");
                        AppendInstr("LA", "NULL");
                        AppendJump("JEQ", label500);
                        AppendInstr("LA", "address(" + GetFullSasmName(output)+ "._value)");
                        AppendInstr("LA", "address(" + GetFullSasmName(output) + ")");
                        AppendInstr("RDA");
                        GenerateCopy(output.Type);
                        AppendLabel(label500);
                    }
                }

               
                AppendComment("epilogue end");
            }
            
            // The return value is read from the variable named after the callable itself and
            // returned with RETS; without one, a plain RET is used.
            if (st.HasReturnValue)
            {
                AppendInstr("LA", "address(" + GetFullSasmName(declelem) +
                                        "." + GetSasmName(declelem) + "._value)");
                GenerateLoad(st.ReturnType);
                AppendInstr("RETS");
            }
            else
            {
                AppendInstr("RET");
            }

            // The collected body is appended only after the header and the "code" line are already
            // in m_Code.
            m_Code.Append(PopCodeBuilder());
            m_Code.AppendLine("end code");
            

            // Two TLS address slots, dyn_met and dyn_obj, are declared for every callable; they
            // carry the same META constant as the generated copy method.
            m_Code.AppendLine(string.Format("var {0}.dyn_met: addr, TLS META({1})",
                                    GetFullSasmName(declelem),
                                    2147483648u));
            m_Code.AppendLine(string.Format("var {0}.dyn_obj: addr, TLS META({1})",
                                    GetFullSasmName(declelem),
                                    2147483648u));
            m_Code.AppendLine();

            // For this kind of callable, every Variable child is declared with the flag values
            // false and true.
            if (isFreeFunction)
            {
                foreach (Variable child in children.OfType<Variable>())
                {
                    CGGenerateCode(child, false, true);
                }
            }
            else
            {
                foreach (Variable child in children.OfType<Variable>())
                {
                    // Locals and temps become TLS variables and keep their initial values.
                    if (child.VarKind == Variable.Kind.Local || child.VarKind == Variable.Kind.Temp)
                    {
                        CGGenerateCode(child, skipInitialValue: false, global: false, overrideVarKind: null, otherAttrs: "TLS ");
                    }
                    else
                    if (child.VarKind == Variable.Kind.Out || child.VarKind == Variable.Kind.Inout
                        || BackendHelpers.IsStructured(child.Type)
                        || BackendHelpers.IsString(child.Type))
                    {
                        // Outputs, in-outs and structured or string parameters get a TLS backing
                        // variable declared as Local and without an initial value. Plain
                        // elementary IN parameters get no declaration here.
                        CGGenerateCode(child, skipInitialValue: true, global: false, overrideVarKind: Variable.Kind.Local, otherAttrs: "TLS ");
                    }
                }
            }



        }

        /// <summary>
        /// Builds the one-line signature "(a: T flags init, b: ...):Ret" as a string and returns it
        /// without writing to m_Code. Unlike the full callable header it passes true to
        /// GetVariableSasmFlags and names no RETVAL.
        /// </summary>
        public string CGGenerateMethodHeader(LibraryElement declelem, 
                                                    FunctionPrototype st)
        {
            bool startInputs = true;
            StringBuilder sb = new StringBuilder();

            sb.Append("(");
            foreach (Variable var in st.Variables)
            {
                sb.Append(string.Format(startInputs ? "{0}: {1} {2} {3}"
                                                  : ", {0}: {1} {2} {3}",
                                        GetSasmName(var.NameIdentifier),
                                        GetFullSasmName(var.Type),
                                        GetVariableSasmFlags(var, true),
                                        CGGenerateInitVal(var.Type, var.InitialValue)));
                startInputs = false;
            }
            sb.Append(")");

            if (st.HasReturnValue)
            {
                sb.Append(String.Format(":{0}", GetFullSasmName(st.ReturnType)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits the body of a special method of kind specBlockKind. It first calls the same kind
        /// of method on the superblock, then on every member of function block type, then on every
        /// element of arrays of function blocks, and finally appends customCode.
        /// </summary>
        public void CGGenerateSpecialExecBlock(LibraryElement parent, 
                                                string customCode,
                                                string blockName, MethodType specBlockKind)
        {
            // parent is expected to be a function block or a Program. Function block members are
            // reached through this plus offset, and Program members by their own address.
            bool isMethod = parent is FunctionBlockType;

            FunctionBlockType fbMethodParent = parent as FunctionBlockType;
            Program programMethodParent = parent as Program;

            var elements = isMethod
                            ? fbMethodParent.Variables : programMethodParent.Variables;

            // The hidden instance pointer of the generated method itself,
            // "<parent>.<blockName>.this".
            string thisName = GetFullSasmName(parent) + "." + blockName;

            PushCodeBuilder();

            // The superblock call comes first, so inherited parts are handled before this block's
            // own members.
            if (isMethod && fbMethodParent.SuperBlock != null)
            {
                Method superMethod = fbMethodParent.SuperBlock.GetMethod(specBlockKind);
                if (superMethod != null)
                {
                    AppendComment("spec block call for superblock " 
                            + fbMethodParent.SuperBlock.ToString("p", null));
                    // Every call here pushes the same two leading arguments, the constant 1 and
                    // NULL, before the object address.
                    AppendInstr("LUB", "1");
                    AppendInstr("LA", "NULL");
                    AppendInstr("LA", "address(" + thisName + ".this)");
                    AppendInstr("RDA");
                    AppendInstr("CALL", "address(" + GetFullSasmName(superMethod) + ")");
                    AppendInstr("");
                }
            }

            // Only direct function-block members and arrays whose element type is a function block
            // are visited; members of other types get no call.
            foreach (Variable element in elements)
            {
                if (element.Type is FunctionBlockType)
                {
                    Method elementMethd =
                        (element.Type as FunctionBlockType).GetMethod(specBlockKind);

                    if (elementMethd != null)
                    {
                        AppendComment("spec block call for member variable "
                                        + element.ToString("p",null));
                        AppendInstr("LUB", "1");
                        AppendInstr("LA", "NULL");
                        // In a method, the member's address is formed from the this pointer and
                        // the member offset; in a program, the member's own address is used.
                        if (isMethod)
                        {
                            AppendInstr("LA", "address(" + thisName + ".this)");
                            AppendInstr("RDA_ADD", "offset(" + GetFullSasmName(element) + ")");
                        }
                        else
                        {
                            AppendInstr("LA", "address(" + GetFullSasmName(element) + ")");
                        }


                        AppendInstr("CALL",
                            "address(" + GetFullSasmName(elementMethd) + ")");
                        AppendInstr("");
                    }
                }
                else if (element.Type is ArrayType
                            && (element.Type as ArrayType).ElementType is FunctionBlockType)
                {
                    // Array case: the calls run in a loop over all elements, using the base
                    // address and a running byte offset kept on the stack.
                    ArrayType arrayType = element.Type as ArrayType;
                    FunctionBlockType fb = arrayType.ElementType as FunctionBlockType;
                    Method elementMethd = fb.GetMethod(specBlockKind);

                    if (elementMethd != null)
                    {
                        AppendComment(String.Format("spec block call for member variable {0:p} (array)",
                                                    element));

                        string label120 = GetNewLabel();
                        if (isMethod)
                        {
                            AppendInstr("LA", "address(" + thisName + ".this)");
                            AppendInstr("RDA_ADD", "offset(" + GetFullSasmName(element) + ")");
                        }
                        else
                        {
                            AppendInstr("LA", "address(" + GetFullSasmName(element) + ")");
                        }
                        // The offset starts at the last element, so elements are visited from last
                        // to first. Example: 3 elements of size 8 give offsets 16, 8 and 0.
                        AppendInstr("LSD", GetSasmStringValue(arrayType.OverallElementCount - 1) +
                                                " * sizeof(" + GetFullSasmName(fb) + ")");
                        AppendLabel(label120);
                        // Inside the loop, the two CPY instructions fetch the base and the running
                        // offset from beneath the two pushed arguments, and ADD turns them into
                        // the element address.
                        AppendInstr("LUB", "1");
                        AppendInstr("LA", "NULL");
                        AppendInstr("CPY", "2");
                        AppendInstr("CPY", "4");
                        AppendInstr("ADD");
                        AppendInstr("CALL", "address(" + GetFullSasmName(elementMethd) + ")");
                        // After each call one element size is subtracted and the result is
                        // duplicated, so JPLZ can test it while the offset stays on the stack.
                        // With the example above, 0 becomes -8.
                        AppendInstr("LUD", "sizeof(" + GetFullSasmName(fb) + ")");
                        AppendInstr("SUB");
                        AppendInstr("DUP");
                        AppendJump("JPLZ", label120);
                        // Drops the leftover offset and the base address once the loop ends.
                        AppendInstr("POP");
                        AppendInstr("POP");
                    }
                }
            }

            // A null customCode, as passed for Init/Finish methods that have no source body, emits
            // only the generated calls.
            if (customCode != null)
            {
                AppendComment("custom spec block body");
                AppendCode(customCode);
            }

            // The whole block is built in its own builder and then appended to m_Code in one step.
            var code = PopCodeBuilder();
            m_Code.Append(code);
        }

        /// <summary>
        /// Emits a "copy" method for a function block that copies an instance member by member from
        /// the address in "source" to this.
        /// </summary>
        public void CGGenerateCopyBlock(FunctionBlockType fb)
        {
            string thisName = GetFullSasmName(fb) + ".copy";

            PushCodeBuilder();

            // The superblock's copy method is called first with the same source and this, so
            // inherited members are copied by the ancestor's own method.
            if (fb.SuperBlock != null)
            {
                AppendComment("super copy ..");
                AppendInstr("LA", "address(" + thisName + ".source)");
                AppendInstr("RDA");
                AppendInstr("LA", "address(" + thisName + ".this)");
                AppendInstr("RDA");
                AppendInstr("CALL",
                    "address(" + GetFullSasmName(fb.SuperBlock) + ".copy)");
                AppendInstr("");
            }

            // Each member is copied with MEMCPY: source plus offset to this plus offset, over
            // sizeof of the member type.
            foreach (Variable element in fb.Variables)
            {
                AppendComment("member variable copy ..");
                AppendInstr("LA", "address(" + thisName + ".source)");
                AppendInstr("RDA_ADD", "offset(" + GetFullSasmName(element) + ")");
                AppendInstr("LA", "address(" + thisName + ".this)");
                AppendInstr("RDA_ADD", "offset(" + GetFullSasmName(element) + ")");               
                AppendInstr("LUD", "sizeof(" + GetFullSasmName(element.Type) + ")");
                AppendInstr("MEMCPY");
                AppendInstr("");
            }

            AppendInstr("RET");

            var code = PopCodeBuilder();


            // The body is built first, so the header comment and method declaration below still
            // come before it in m_Code.
            CGGenerateCodeHeader("COPY METHOD for " 
                                    + fb.FullNameIdentifier.OptEscapedValue);
            m_Code.AppendLine("meth " + thisName + "(source: addr IN)");
            m_Code.AppendLine("THIS this");
            m_Code.AppendLine(string.Format("META({0})", 2147483648u));
            m_Code.AppendLine("code");
            m_Code.Append(code);
            m_Code.AppendLine("end code");
        }

        /// <summary>
        /// Writes a C-style block comment whose single line is the given header text.
        /// </summary>
        public void CGGenerateCodeHeader(string header)
        {
            m_Code.AppendLine("/*");
            m_Code.AppendLine(" *\t" + header);
            m_Code.AppendLine(" */");
        }

        /// <summary>
        /// Pushes the namespace metadata of a using directive onto the scope stack.
        /// </summary>
        public void OnVisited(UsingNode node)
        {
            m_ScopesStack.Push(node.Metadata as Namespace);
        }
        /// <summary>
        /// Entering a namespace makes it the innermost scope; OnVisited(NamespaceNode) pops it
        /// again.
        /// </summary>
        public bool OnVisiting(NamespaceNode node)
        {
            m_ScopesStack.Push(node.Metadata as Namespace);
            return true;
        }
        public void OnVisited(NamespaceNode node)
        {
            m_ScopesStack.Pop();
        }

        /// <summary>
        /// Makes the function block the innermost scope while its children are visited.
        /// </summary>
        public bool OnVisiting(FunctionBlockLED node)
        {
            FunctionBlockType fbd = node.Metadata as FunctionBlockType;
            m_ScopesStack.Push(fbd);
            return true;
        }

        /// <summary>
        /// The body is translated before the scope is popped, so the translation still sees the
        /// function block scope.
        /// </summary>
        public void OnVisited(FunctionBlockLED node)
        {
            OnVisiting((ExecutableBlockNode)node);
            m_ScopesStack.Pop();

            CGGenerateCode(node);


            // Init and Finish methods declared on this block that have no method node in the
            // source are still generated with a null body, so their member and superblock calls
            // are emitted.
            Method initMethod = (node.Metadata as FunctionBlockType).GetLocalMethod(MethodType.Init);
            if (initMethod != null 
                    && !node.Methods.Any(m => (m.Metadata == initMethod)))
            {
                CGGenerateCode(initMethod, null);
            }

            Method finishMethod = (node.Metadata as FunctionBlockType).GetLocalMethod(MethodType.Finish);
            if (finishMethod != null
                    && !node.Methods.Any(m => (m.Metadata == finishMethod)))
            {
                CGGenerateCode(finishMethod, null);
            }


        }

        /// <summary>
        /// Makes the function the innermost scope while its children are visited.
        /// </summary>
        public bool OnVisiting(FunctionLED node)
        {
            Function fnd = node.Metadata as Function;
            m_ScopesStack.Push(fnd);
            return true;
        }

        /// <summary>
        /// Translates the body into the "code" metadata while the function scope is still pushed,
        /// then generates the function from that string.
        /// </summary>
        public void OnVisited(FunctionLED node)
        {
            OnVisiting((ExecutableBlockNode)node);
            m_ScopesStack.Pop();

                CGGenerateCode(node.Metadata as Function,
                        node.TryGetMetadata<string>("code"));
        }


        /// <summary>
        /// Makes the program the innermost scope while its children are visited.
        /// </summary>
        public bool OnVisiting(ProgramLED node)
        {
            Program pmd = node.Metadata as Program;
            m_ScopesStack.Push(pmd);
            return true;
        }

        public void OnVisited(ProgramLED node)
        {
            OnVisiting((ExecutableBlockNode)node);
            m_ScopesStack.Pop();

            CGGenerateCode(node);

            // Same rule as for function blocks, but with GetMethod and the program's SubBlocks in
            // place of GetLocalMethod and Methods.
            Method initMethod = (node.Metadata as Program).GetMethod(MethodType.Init);
            if(initMethod!=null 
                && !node.SubBlocks.Any(m => (m.Metadata == initMethod)))
            {
                CGGenerateCode(initMethod, null);
            }

            Method finishMethod = (node.Metadata as Program).GetMethod(MethodType.Finish);
            if (finishMethod != null
                && !node.SubBlocks.Any(m => (m.Metadata == finishMethod)))
            {
                CGGenerateCode(finishMethod, null);
            }


        }

        /// <summary>
        /// Interface declarations are generated only after their children have been visited.
        /// </summary>
        public void OnVisited(InterfaceLED node)
        {
            CGGenerateCode(node, (node.Metadata as InterfaceType));
        }

        /// <summary>
        /// Makes the method the innermost scope while its children are visited.
        /// </summary>
        public bool OnVisiting(MethodNode node)
        {
            Method md = node.Metadata as Method;
            m_ScopesStack.Push(md);
            return true;
        }

        public void OnVisited(MethodNode node)
        {
            OnVisiting((ExecutableBlockNode)node);
            m_ScopesStack.Pop();

            // The body is still translated before this check, but the result is not used for
            // methods inside an interface.
            if (node.Parent is InterfaceLED)
            {
                // interface methodsare emitted by their declaration codegen
                return;
            }

            CGGenerateCode(node.Metadata as Method, 
                        node.TryGetMetadata<string>("code"));
        }

        

        /// <summary>
        /// Only declarations whose innermost scope is a namespace are emitted here; their metadata
        /// holds a List&lt;Variable&gt;.
        /// </summary>
        public void OnVisited(VarDeclNode node)
        {
            //if global, generate variable code.
            // pous generate their vars in CGGenerateCode
            if (m_ScopesStack.Peek() is Namespace)
            {
                if (node.Metadata != null)
                {
                    foreach (Variable var in (node.Metadata as List<Variable>))
                    {
                        CGGenerateCode(var,
                            skipInitialValue: false, global: false);
                    }
                }
            }
        }

        /// <summary>
        /// Each type-spec handler below emits its type only when EmitsType() says so. Returning
        /// false stops the visit from descending into the spec.
        /// </summary>
        public bool OnVisiting(SubrangeTypeSpecNode node)
        {
            SubrangeType subrangeType = node.Metadata as SubrangeType;
            if (node.EmitsType())
            {
                CGGenerateCode(subrangeType);
            }
            return false;
        }   

        /// <summary>
        /// Handled on leaving rather than entering, so the children of a structure are visited
        /// before the structure is emitted.
        /// </summary>
        public void OnVisited(StructureTypeSpecNode node)
        {
            StructureType structType = node.Metadata as StructureType;
            if (node.EmitsType())
            {
                CGGenerateCode(structType);
            }
            

        }

        public bool OnVisiting(ArrayTypeSpecNode node)
        {
            ArrayType arrayType = node.Metadata as ArrayType;

            if (node.EmitsType())
            {
                CGGenerateCode(arrayType);
            }
            return false;
        }

        public bool OnVisiting(EnumeratedTypeSpecNode node)
        {
            
            EnumeratedType enumType = node.Metadata as EnumeratedType;

            if (node.EmitsType())
            {
                CGGenerateCode(enumType);
            }
            return false;
        }

        /// <summary>
        /// Derived types are emitted only when the spec sits directly under a TypeLED.
        /// </summary>
        public bool OnVisiting(DerivedTypeSpecNode node)
        {
            if (node.Parent is TypeLED)
            {
                DerivedType dtype = node.Metadata as DerivedType;
                if (node.EmitsType())
                {
                    CGGenerateCode(dtype);
                }
            }
            return false;
        }

        public bool OnVisiting(PointerTypeSpecNode node)
        {
            PointerType ptrType = node.Metadata as PointerType;
            if (node.EmitsType())
            {
                CGGenerateCode(ptrType);
            }
            return false;
        }

        public bool OnVisiting(ReferenceTypeSpecNode node)
        {
            ReferenceType refType = node.Metadata as ReferenceType;
            if (node.EmitsType())
            {
                CGGenerateCode(refType);
            }
            return false;
        }

        public bool OnVisiting(StringTypeSpecNode node)
        {
            StringType stringType = node.Metadata as StringType;
            if (node.EmitsType())
            {
                CGGenerateCode(stringType);
            }
            return false;
        }

        /// <summary>
        /// Translates an executable block into SASM text without writing it out, and stores the
        /// text as "code" metadata for the declaration callbacks. Returns false so the visitor does
        /// not descend into the block.
        /// </summary>
        public bool OnVisiting(ExecutableBlockNode node)
        {
            PushCodeBuilder();
            PushBlockEndLabelTracker();

            // The end-label tracker is pushed first so that jumps to the block end inside the body
            // get one shared label. That label is emitted after the body only if one was
            // requested.
            BlockIF bi = node.TryGetMetadata<BlockIF>();
            TranslateBlock(bi);

            string uniqueEndLabel = PopBlockEndLabelTracker();
            if (uniqueEndLabel != null) AppendLabel(uniqueEndLabel);

            node.SetMetadata("code", PopCodeBuilder());
            return false;
        }

        /// <summary>
        /// Argument list of the innermost invocation, or null when no invocation is being
        /// translated.
        /// </summary>
        private IList<ArgumentBlock> m_Arguments
        {
            get
            {
                if (m_ArgStack.Count == 0) return null;
                return m_ArgStack.Peek();
            }
        }

        /// <summary>
        /// The innermost invocation if it is a call; null when the stack is empty or the top is
        /// another kind, such as an array access.
        /// </summary>
        private CallIF m_Call
        {
            get
            {
                if (m_InvocationStack.Count == 0) return null;
                return m_InvocationStack.Peek() as CallIF;
            }
        }

        /// <summary>
        /// The innermost invocation if it is an array access; otherwise null.
        /// </summary>
        private ArrayAccessIF m_ArrayAccess
        {
            get
            {
                if (m_InvocationStack.Count == 0) return null;
                return m_InvocationStack.Peek() as ArrayAccessIF;
            }
        }

        /// <summary>
        /// Target of the innermost invocation of any kind, or null when no invocation is active.
        /// </summary>
        private IF m_Target
        {
            get
            {
                if (m_InvocationStack.Count == 0) return null;
                return m_InvocationStack.Peek().Target;
            }
        }
       
        /// <summary>
        /// The two stacks are always pushed together. The argument list is copied into a new List,
        /// so the peeked list is separate from ap.Arguments.
        /// </summary>
        private void Push(ArgumentProvidedIF ap)
        {
            m_InvocationStack.Push(ap);
            m_ArgStack.Push(new List<ArgumentBlock>(ap.Arguments));
        }

        /// <summary>
        /// Enforces strict nesting: popping anything other than the innermost invocation throws an
        /// ApplicationException before the argument stack is touched.
        /// </summary>
        private void Pop(ArgumentProvidedIF ap)
        {
            if (m_InvocationStack.Pop() != ap) throw new ApplicationException();
            m_ArgStack.Pop();
        }

        /// <summary>
        /// A BlockIF is translated one inner statement at a time; any other node is translated as a
        /// single statement.
        /// </summary>
        private void TranslateBlock(IF _ifs)
        {
            BlockIF _ifb = _ifs as BlockIF;
            if (_ifb != null)
            {
                foreach (IF _bif in _ifb.InnerList) Translate(_bif);
            }
            else
                Translate(_ifs);            
        }
        
        /// <summary>
        /// Skips arguments by their Index property, so arguments with Index 0 or 1, which are EN
        /// and ENO, are never pushed, wherever they appear in the list.
        /// </summary>
        private void PushArgumentsSkipEnEno()
        {
            foreach (ArgumentBlock arg in m_Arguments)
            {
                if (arg.Index == 0 || arg.Index == 1) continue;
                PushArgument(arg);
            }
        }

        /// <summary>
        /// Skips by position instead: from the last argument down to position 2, so with 5
        /// arguments the positions pushed are 4, 3 and 2.
        /// </summary>
        private void PushArgumentsSkipEnEnoReverse()
        {
            for (int k = m_Arguments.Count - 1; k > 1; k--)
            {
                PushArgument(m_Arguments[k]);
            }
        }

        private void PushArgument(ArgumentBlock argument)
        {
            if (argument.IsEmpty)
            {
                Variable var = m_Call.Invocation.Call.Prototype.Variables[argument.Index];
                STLib.Type inferredArgType = m_Call.Invocation.GetInferredType(argument.Index);
                // An omitted OUT or IN_OUT argument is passed as NULL; the callee's prologue and
                // epilogue test for NULL and skip the copy.
                if (var.VarKind == Variable.Kind.Out || var.VarKind == Variable.Kind.Inout)
                {
                    AppendInstr("LA", "NULL");
                }
                else
                {
                    // An omitted input of any other kind gets the initial value of the type
                    // inferred for that argument.
                    GenerateInitialValue(inferredArgType);
                }
                    
            }
            else
            {
                // A present argument is pushed by translating each of its inner nodes in order.
                foreach (IF _if in argument.InnerList) Translate(_if);
            }

        }

        /// <summary>
        /// Selects by position in the current argument list, not by the argument's Index.
        /// </summary>
        private void PushArgument(int i)
        {
            PushArgument(m_Arguments[i]);
        }

    }
}
