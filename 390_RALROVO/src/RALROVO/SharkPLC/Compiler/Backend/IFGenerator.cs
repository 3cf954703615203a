/*
 * Lowers an analysed structured-text syntax tree into nested intermediate-form blocks: each
 * BlockIF holds an instruction list of loads, stores, calls, labels and jumps. A stack of open
 * blocks decides where each emitted instruction goes. Nested visits push a block, run a fresh
 * traverser over a subtree, then pop it so the caller can place the finished block wherever the
 * layout needs it. OnVisiting handlers that return false emit their node's code themselves and
 * keep the traverser out of its children, while OnVisited handlers emit after the children. Exit
 * and return labels are kept as node metadata so nested EXIT and RETURN statements can find them
 * through their parents.
 */
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// The constructor is private, so instances come only from GenerateIF, and the nested
    /// traversers it starts all call back into this same instance.
    /// </summary>
    public class IFGenerator : VisitorBase
    {
        /// <summary>
        /// Both fields are read only by GenerateDebugInfo, to look up the token stream and source
        /// name for this unit.
        /// </summary>
        CompilationUnitNode m_Ast;
        CompilationResults m_Results;

        /// <summary>
        /// The instruction list of the block on top of the stack. Stack.Peek throws when the stack
        /// is empty, so emitting code outside any open block fails unless it is guarded, as
        /// GenerateConstant is.
        /// </summary>
        IFList m_Current
        {
            get
            {
                return m_CurrentIFList.Peek().InnerList;
            }
        }
        /// <summary>
        /// Blocks are pushed by ExecutableBlockNode and by the Visit helpers, and each push is
        /// matched by exactly one pop, so the stack is balanced again when a visit returns.
        /// </summary>
        Stack<BlockIF> m_CurrentIFList = new Stack<BlockIF>();

        private IFGenerator() : base(true) { }

        /// <summary>
        /// Forwards to the typed overload. Any other node type returns true, so the traverser
        /// descends into its children without emitting anything for the node itself.
        /// </summary>
        public override bool OnVisiting(object o)
        {
            if (o is IndexOperNode oan1)
                return OnVisiting(oan1);
            else if (o is FunctionInvocationNode oan2)
                return OnVisiting(oan2);
            else if (o is ForStatementNode an4)
                return OnVisiting(an4);
            else if (o is WhileStatementNode an5)
                return OnVisiting(an5);
            else if (o is RepeatStatementNode an6)
                return OnVisiting(an6);
            else if (o is PrefixExpressionNode oan3)
                return OnVisiting(oan3);
            else if (o is IfStatementNode an1)
                return OnVisiting(an1);
            else if (o is CaseNode oan7)
                return OnVisiting(oan7);
            else if (o is AssignmentStatementNode oan4)
                return OnVisiting(oan4);
            else if (o is ExpressionStatementNode oan5)
                return OnVisiting(oan5);
            else if (o is IfElseStatementNode an2)
                return OnVisiting(an2);
            else if (o is CaseStatementNode an3)
                return OnVisiting(an3);
            else if (o is NaryExpressionNode oan6)
                return OnVisiting(oan6);
            else if (o is VarDeclGroupNode oan)
                return OnVisiting(oan);
            else if (o is ExecutableBlockNode oan8)
                return OnVisiting(oan8);
            else return true;
        }

        /// <summary>
        /// Called after a node's children have been visited. Node types not matched here emit
        /// nothing on the way out.
        /// </summary>
        public override void OnVisited(object o)
        {
            if (o is DerefOperNode oan1)
                OnVisited(oan1);
            else if (o is FieldAccOperNode oan2)
                OnVisited(oan2);
            else if (o is ExpressionStatementNode oan3)
                OnVisited(oan3);
            else if (o is IfElseStatementNode oan4)
                OnVisited(oan4);
            else if (o is ExitStatementNode oan5)
                OnVisited(oan5);
            else if (o is ReturnStatementNode oan6)
                OnVisited(oan6);
            else if (o is ConstantNode oan7)
                OnVisited(oan7);
            else if (o is ObjectAccessNode oan8)
                OnVisited(oan8);
            else if (o is ExecutableBlockNode oan)
                OnVisited(oan);
        }

        #region SimpleTraverser creation
        /// <summary>
        /// Each traverser runs in the IF phase and calls back into the given generator, so a nested
        /// traversal shares its block stack.
        /// </summary>
        static SimpleTraverser CreateTraverser(IFGenerator decls)
        {
            return new SimpleTraverser(decls, CompilationPhases.IF);
        }
        #endregion

        /// <summary>
        /// Returns nothing: each ExecutableBlockNode gets its finished BlockIF attached as metadata
        /// in OnVisited(ExecutableBlockNode).
        /// </summary>
        public static void GenerateIF(CompilationResults results, CompilationUnitNode ast)
        {
            CreateTraverser(
                new IFGenerator() { m_Ast = ast, m_Results = results }
                    ).RunVisitorOn(ast);
        }

        #region private VisitXXX

        /// <summary>
        /// Pushes either the given block or a new one, traverses the subtree, then pops. Passing
        /// m_CurrentIFList.Peek() as enclosingBlock makes the subtree's code appear inline in the
        /// current block instead of in a separate block.
        /// </summary>
        BlockIF Visit(STNode node, BlockIF enclosingBlock = null)
        {
            BlockIF newBlock = enclosingBlock ?? new BlockIF();
            m_CurrentIFList.Push(newBlock);
            CreateTraverser(this).RunVisitorOn(node);
            return m_CurrentIFList.Pop();
        }

        /// <summary>
        /// Same as Visit, but also adds the dereference and cast from the node's metadata, so the
        /// block leaves a value of the expression's type rather than an address.
        /// </summary>
        BlockIF VisitRValue(STNode node, BlockIF enclosingBlock = null)
        {
            BlockIF newBlock = enclosingBlock ?? new BlockIF();
            m_CurrentIFList.Push(newBlock);
            CreateTraverser(this).RunVisitorOn(node);
            ExpressionMetadata nodemd = node.TryGetMetadata<ExpressionMetadata>();
            GenerateDereferenceAndCast(nodemd, newBlock);
            return m_CurrentIFList.Pop();
        }

        /// <summary>
        /// Emits no subtree. Instead it generates a call whose metadata was stored on the node
        /// under callKey, such as the for-loop's "test" or "updatectrlvar".
        /// </summary>
        BlockIF VisitCall(STNode node, string callKey, BlockIF enclosingBlock = null)
        {
            BlockIF newBlock = enclosingBlock ?? new BlockIF();
            m_CurrentIFList.Push(newBlock);
            GenerateCall(node, callKey);
            return m_CurrentIFList.Pop();
        }

        /// <summary>
        /// One traverser is reused for every node, and all of their code is appended, in order,
        /// into the single block that is returned.
        /// </summary>
        BlockIF Visit(IEnumerable<STNode> nodes, BlockIF enclosingBlock = null)
        {
            BlockIF newBlock = enclosingBlock ?? new BlockIF();
            m_CurrentIFList.Push(newBlock);
            SimpleTraverser trav = CreateTraverser(this);
            foreach (STNode node in nodes)
            {
                trav.RunVisitorOn(node);
            }
            return m_CurrentIFList.Pop();
        }

        #endregion

        #region Expressions
        /// <summary>
        /// Declarations produce no code here; returning false keeps their children, including any
        /// initial-value constants, from being emitted.
        /// </summary>
        public bool OnVisiting(VarDeclGroupNode node)
        {
            return false;
        }

        /// <summary>
        /// Opens the block that collects this executable block's code. The matching pop is in
        /// OnVisited(ExecutableBlockNode).
        /// </summary>
        public bool OnVisiting(ExecutableBlockNode node)
        {
            m_CurrentIFList.Push(new BlockIF());
            return true;
        }

        /// <summary>
        /// The value is emitted before the target's address, and StoreIF consumes both. Returning
        /// false stops the traverser from visiting either side a second time.
        /// </summary>
        public bool OnVisiting(AssignmentStatementNode oan)
        {
            ExpressionMetadata md = oan.Expression.TryGetMetadata<ExpressionMetadata>();
            ExpressionMetadata lhsmd = oan.LValueExpression.TryGetMetadata<ExpressionMetadata>();
            GenerateDebugInfo(oan);
            switch (oan.AssignmentKind)
            {
                case AssignmentStatementNode.Kind.Normal:
                case AssignmentStatementNode.Kind.Ref:
                    Visit(oan.Expression, m_CurrentIFList.Peek());
                    // Turns the right-hand side into a value of its own expression type before the
                    // address of the left-hand side is pushed.
                    GenerateDereferenceAndCast(md);
                    Visit(oan.LValueExpression, m_CurrentIFList.Peek());
                    m_Current.Add(new StoreIF(lhsmd.ExpressionType));
                    break;
                // The "compare" call stored on the node is evaluated first. Depending on its
                // result, the conditional jump to nosetlabel skips both the evaluation of the
                // value and the store.
                case AssignmentStatementNode.Kind.Set:
                case AssignmentStatementNode.Kind.Reset:
                    LabelIF nosetlabel = new LabelIF();
                    GenerateCall(oan, "compare");
                    m_Current.Add(new JumpIF(nosetlabel, true, false));
                    Visit(oan.Expression, m_CurrentIFList.Peek());
                    GenerateDereferenceAndCast(md);
                    Visit(oan.LValueExpression, m_CurrentIFList.Peek());
                    m_Current.Add(new StoreIF(lhsmd.ExpressionType));
                    m_Current.Add(nosetlabel);
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only the line info is emitted here; the children produce the expression, and
        /// OnVisited(ExpressionStatementNode) discards its result.
        /// </summary>
        public bool OnVisiting(ExpressionStatementNode oan)
        {
            GenerateDebugInfo(oan);
            return true;
        }

        /// <summary>
        /// N-ary expressions are lowered to the call described in their FunctionInvocationDesc
        /// metadata, which visits the operands itself.
        /// </summary>
        public bool OnVisiting(NaryExpressionNode oan)
        {
            GenerateCall(oan);
            return false;
        }

        /// <summary>
        /// Minus, Not and Ref are lowered as calls. Any other prefix operator emits only its
        /// operand, inline.
        /// </summary>
        public bool OnVisiting(PrefixExpressionNode oan)
        {
            switch (oan.OperKind)
            {
                case PrefixExpressionNode.Oper.Minus:
                    GenerateCall(oan);
                    break;
                case PrefixExpressionNode.Oper.Not:
                    GenerateCall(oan);
                    break;
                case PrefixExpressionNode.Oper.Ref:
                    GenerateCall(oan);
                    break;
                default:
                    Visit(oan.PrimaryExpression, m_CurrentIFList.Peek());
                    break;
            }
            return false;
        }
        /// <summary>
        /// Runs after the operand's code, and adds a load only when the metadata marks this result
        /// for dereference.
        /// </summary>
        public void OnVisited(DerefOperNode oan)
        {
            ExpressionMetadata emd = oan.TryGetMetadata<ExpressionMetadata>();
            if (emd.Dereference)
                m_Current.Add(new DerefIF(emd.OriginalExpressionType));
        }

        public void OnVisited(ConstantNode node)
        {
            GenerateConstant(node);
        }

        /// <summary>
        /// For an array, each index becomes an ArgumentBlock numbered from 0 and holding a value,
        /// followed by the array's own block as the last entry. For example, a[i, j] gives argument
        /// 0 for i, argument 1 for j, then the code for a. Any other indexed type is lowered as a
        /// call.
        /// </summary>
        public bool OnVisiting(IndexOperNode oan)
        {
            ExpressionMetadata pemd = oan.PrimaryExpression.TryGetMetadata<ExpressionMetadata>();
            ExpressionMetadata emd = oan.TryGetMetadata<ExpressionMetadata>();
            if (pemd.ExpressionType is ArrayType)
            {
                ArrayAccessIF aif = new ArrayAccessIF((ArrayType)pemd.ExpressionType);
                int i = 0;
                foreach (ExpressionNode expn in oan.Indexes)
                {
                    ExpressionMetadata expemd = expn.TryGetMetadata<ExpressionMetadata>();
                    ArgumentBlock arg = new ArgumentBlock(i++, expemd.ExpressionType, aif);
                    Visit(expn, arg);
                    GenerateDereferenceAndCast(expemd, arg);
                    aif.InnerList.Add(arg);
                }
                aif.InnerList.Add(Visit(oan.PrimaryExpression));
                m_Current.Add(aif);
                if (emd.Dereference)
                    m_Current.Add(new DerefIF(emd.OriginalExpressionType));
            }
            else
            {
                GenerateCall(oan);
            }
            return false;
        }

        public bool OnVisiting(FunctionInvocationNode oan)
        {
            GenerateCall(oan);
            return false;
        }

        /// <summary>
        /// A folded constant replaces the access. Otherwise the field's address is loaded; for a
        /// member of a function block whose primary expression has no type, ThisIF supplies the
        /// instance first. When ExpressionType is null, nothing is emitted.
        /// </summary>
        public void OnVisited(FieldAccOperNode oan)
        {
            ExpressionMetadata emd = oan.TryGetMetadata<ExpressionMetadata>();
            if (emd.ConstantValue != null)
            {
                GenerateConstant(oan);
            }
            else if (emd.ExpressionType != null)
            {
                if (emd.ExpressionObject.ParentElement is FunctionBlockType &&
                    oan.PrimaryExpression.TryGetMetadata<ExpressionMetadata>().ExpressionType == null)
                {
                    m_Current.Add(new ThisIF(emd.CallScope));
                }
                m_Current.Add(new LoadAddressIF(emd.ExpressionObject));
                if (emd.Dereference)
                    m_Current.Add(new DerefIF(emd.OriginalExpressionType));
            }
        }

        /// <summary>
        /// "this" and "super" emit only ThisIF. A variable emits its address, preceded by ThisIF
        /// when it belongs to a function block. Other objects emit nothing here.
        /// </summary>
        public void OnVisited(ObjectAccessNode oan)
        {
            ExpressionMetadata emd = oan.TryGetMetadata<ExpressionMetadata>();
            if (emd.ConstantValue != null)
            {
                GenerateConstant(oan);
                return;
            }
            bool thisexpr = oan.ObjectName == "this" || oan.ObjectName == "super";
            if (emd.ExpressionObject is Variable || thisexpr)
            {
                if (thisexpr)
                {
                    m_Current.Add(new ThisIF(emd.CallScope));
                }
                else
                {
                    if (emd.ExpressionObject.ParentElement is FunctionBlockType)
                    {
                        m_Current.Add(new ThisIF(emd.CallScope));
                    }
                    m_Current.Add(new LoadAddressIF(emd.ExpressionObject));
                }
                if (emd.Dereference)
                    m_Current.Add(new DerefIF(emd.OriginalExpressionType));
            }
        }

        /// <summary>
        /// Creates the label that marks the end of the whole IF/ELSIF/ELSE chain. Child branches
        /// jump to it, and OnVisited places it after all of them.
        /// </summary>
        public bool OnVisiting(IfElseStatementNode oan)
        {
            LabelIF nosetlabel = new LabelIF();
            oan.SetMetadata(nosetlabel);
            return true;
        }

        public void OnVisited(IfElseStatementNode oan)
        {
            LabelIF nosetlabel = oan.TryGetMetadata<LabelIF>();
            m_Current.Add(nosetlabel);
        }


        /// <summary>
        /// The body is built first as a separate block and placed after the condition. If the
        /// condition fails, the jump to condLabel skips the body. Every branch except the last then
        /// jumps to the chain's end label; the last branch simply falls through to it. A branch
        /// with no condition (ELSE) is only its body. The cast assumes the parent is an
        /// IfElseStatementNode.
        /// </summary>
        public bool OnVisiting(IfStatementNode oan)
        {
            BlockIF sb = Visit(oan.Statements);
            if (oan.Condition != null)
            {
                GenerateDebugInfo(oan.Condition);
                BlockIF cond = VisitRValue(oan.Condition);
                LabelIF condLabel = new LabelIF();
                LabelIF exitLabel = ((IfElseStatementNode)oan.Parent).TryGetMetadata<LabelIF>();
                m_Current.Add(cond);
                m_Current.Add(new JumpIF(condLabel, true, true));
                m_Current.Add(sb);
                if (oan.ChildIndex < oan.Parent.ChildCount - 1)
                    m_Current.Add(new JumpIF(exitLabel, false, false));
                m_Current.Add(condLabel);
            }
            else
            {
                m_Current.Add(sb);
            }
            return false;
        }

        /// <summary>
        /// The control value stays on the stack while the case bodies run, because each test
        /// duplicates it, so every way out discards it first. A normal end goes through
        /// statexitlabel. EXIT goes through exitlabel and then jumps on to the enclosing exit
        /// label. RETURN goes through returnlabel and then jumps on to an outer return label, or
        /// returns.
        /// </summary>
        public bool OnVisiting(CaseStatementNode oan)
        {
            LabelIF caseExitLabel = new LabelIF();
            LabelIF returnlabel = new LabelIF();
            LabelIF statexitlabel = new LabelIF();
            oan.SetMetadata("statexitlabel", statexitlabel);
            oan.SetMetadata("exitlabel", caseExitLabel);
            oan.SetMetadata("returnlabel", returnlabel);

            BlockIF test = VisitRValue(oan.ControlValue);
            // Visiting the cases emits their tests into this block and stores each case body as
            // metadata. If no test matches, the closing jump goes to the statement's end.
            BlockIF cases = Visit(oan.Cases);
            cases.InnerList.Add(new JumpIF(statexitlabel, false, false));

            GenerateDebugInfo(oan);
            m_Current.Add(test);
            m_Current.Add(cases);
            // Bodies are placed after all the tests, in case order; each body ends with a jump to
            // statexitlabel.
            foreach (CaseNode currCase in oan.Cases)
            {
                m_Current.Add(currCase.TryGetMetadata<BlockIF>());
            }

            LabelIF outerexitlabel = oan.TryGetParentMetadata<StatementNode, LabelIF>("exitlabel");
            m_Current.Add(caseExitLabel);
            m_Current.Add(new DiscardIF());
            if (outerexitlabel != null)
                m_Current.Add(new JumpIF(outerexitlabel, false, false));

            LabelIF outerreturnlabel = oan.TryGetParentMetadata<StatementNode, LabelIF>("returnlabel");
            m_Current.Add(returnlabel);
            m_Current.Add(new DiscardIF());
            if (outerreturnlabel != null)
                m_Current.Add(new JumpIF(outerreturnlabel, false, false));
            else
                m_Current.Add(new ReturnIF());

            m_Current.Add(statexitlabel);
            m_Current.Add(new DiscardIF());

            return false;
        }

        /// <summary>
        /// The tests go into the current block, which is the parent's cases block, and each test
        /// jumps to this case's label. The body block starts with that label, ends with a jump to
        /// the statement's end, and is stored for the parent to place. For example, "1, 3..5:"
        /// emits two tests that share one label. A case with no labels is an unconditional jump.
        /// </summary>
        public bool OnVisiting(CaseNode oan)
        {
            LabelIF caseExitLabel = ((CaseStatementNode)oan.Parent).TryGetMetadata<LabelIF>("statexitlabel");
            LabelIF testLabel = new LabelIF();
            BlockIF block = new BlockIF();
            LabelIF caseLabelIF = new LabelIF();
            block.InnerList.Add(caseLabelIF);
            Visit(oan.Statements, block);
            oan.SetMetadata<BlockIF>(block);

            bool defaultCase = true;
            foreach (STNode caseExpr in oan.Cases)
            {
                defaultCase = false;
                if (caseExpr is ConstantNode cn)
                {
                    GenerateDebugInfo(oan);
                    m_Current.Add(new DuplicateIF());
                    m_Current.Add(new ConstantIF(cn.TryGetMetadata<ExpressionMetadata>()));
                    m_Current.Add(new TestIF());
                    m_Current.Add(new JumpIF(caseLabelIF, true, false));
                }
                else
                {
                    // Any label that is not a constant is treated as a subrange and tested against
                    // its low and high constants.
                    SubrangeNode sn = caseExpr as SubrangeNode;
                    GenerateDebugInfo(oan);
                    m_Current.Add(new DuplicateIF());
                    m_Current.Add(new ConstantIF(sn.LowIndex.TryGetMetadata<ExpressionMetadata>()));
                    m_Current.Add(new ConstantIF(sn.HighIndex.TryGetMetadata<ExpressionMetadata>()));
                    m_Current.Add(new TestRangeIF());
                    m_Current.Add(new JumpIF(caseLabelIF, true, false));
                }
            }
            if (defaultCase)
            {
                m_Current.Add(new JumpIF(caseLabelIF, false, false));
            }
            block.InnerList.Add(new JumpIF(caseExitLabel, false, false));
            return false;
        }

        /// <summary>
        /// An expression with a type leaves a value on the stack that nothing uses, so it is
        /// discarded. Calls without a result type leave nothing.
        /// </summary>
        public void OnVisited(ExpressionStatementNode oan)
        {
            ExpressionMetadata md = oan.Expression.TryGetMetadata<ExpressionMetadata>();
            if (md != null && md.ExpressionType != null)
                m_Current.Add(new DiscardIF());
        }

        /// <summary>
        /// Layout: init, store into the control variable, jump to the condition, then the body, the
        /// optional test2 exit check, the increment and store, the condition, and a jump back to
        /// reenterLabel, then exitLabel. The same forctrlvar block object is added twice, once for
        /// each store.
        /// </summary>
        public bool OnVisiting(ForStatementNode oan)
        {
            LabelIF condLabel = new LabelIF();
            LabelIF exitLabel = new LabelIF();
            LabelIF reenterLabel = new LabelIF();
            oan.SetMetadata("exitlabel", exitLabel);
            BlockIF forinit = VisitRValue(oan.ControlInit);
            if (oan.ControlStep != null)
                VisitRValue(oan.ControlStep);
            BlockIF forctrlvar = Visit(oan.ControlVar);
            BlockIF stmts = Visit(oan.Statements);
            BlockIF forcomparison = VisitCall(oan, "test");
            BlockIF incr = VisitCall(oan, "updatectrlvar");
            // test2 exists only when that metadata was set. It is checked after the body and
            // before the increment, and leaves the loop through exitLabel.
            BlockIF incraftercomparison = oan.HasMetadata("test2") ? VisitCall(oan, "test2") : null;
            // The backward jump after the condition lands here, at the start of the body, not
            // before the initialisation.
            stmts.InnerList.Statements.Insert(0, reenterLabel);
            GenerateDebugInfo(oan);
            m_Current.Add(forinit);
            m_Current.Add(forctrlvar);
            m_Current.Add(new StoreIF(oan.ControlVar.TryGetMetadata<ExpressionMetadata>().DereferencedExpressionType));
            m_Current.Add(new JumpIF(condLabel, false, false));
            m_Current.Add(stmts);
            GenerateDebugInfo(oan);
            if (incraftercomparison != null)
            {
                m_Current.Add(incraftercomparison);
                m_Current.Add(new JumpIF(exitLabel, true, true));
            }
            m_Current.Add(incr);
            m_Current.Add(forctrlvar);
            m_Current.Add(new StoreIF(oan.ControlVar.TryGetMetadata<ExpressionMetadata>().DereferencedExpressionType));
            GenerateDebugInfo(oan);
            m_Current.Add(condLabel);
            m_Current.Add(forcomparison);
            m_Current.Add(new JumpIF(reenterLabel, true, false));
            m_Current.Add(exitLabel);
            return false;
        }

        /// <summary>
        /// The condition is tested at the top and jumps to the exit when it fails. The body ends
        /// with an unconditional jump back to condLabel.
        /// </summary>
        public bool OnVisiting(WhileStatementNode oan)
        {
            LabelIF condLabel = new LabelIF();
            LabelIF exitLabel = new LabelIF();
            oan.SetMetadata("exitlabel", exitLabel);
            BlockIF cond = VisitRValue(oan.Condition);
            BlockIF stmts = Visit(oan.Statements);
            stmts.InnerList.Add(new JumpIF(condLabel, false, false));

            m_Current.Add(condLabel);
            GenerateDebugInfo(oan);
            m_Current.Add(cond);
            m_Current.Add(new JumpIF(exitLabel, true, true));
            m_Current.Add(stmts);
            m_Current.Add(exitLabel);
            return false;
        }

        /// <summary>
        /// The body runs first and the condition follows it; the conditional jump goes back to
        /// condLabel. exitLabel exists only for EXIT statements inside the loop.
        /// </summary>
        public bool OnVisiting(RepeatStatementNode oan)
        {
            LabelIF condLabel = new LabelIF();
            LabelIF exitLabel = new LabelIF();
            oan.SetMetadata("exitlabel", exitLabel);
            BlockIF cond = VisitRValue(oan.Condition);
            BlockIF stmts = Visit(oan.Statements);

            m_Current.Add(condLabel);
            m_Current.Add(stmts);
            GenerateDebugInfo(oan);
            m_Current.Add(cond);
            m_Current.Add(new JumpIF(condLabel, true, true));
            m_Current.Add(exitLabel);
            return false;
        }

        /// <summary>
        /// Adds line info taken from the block's stop token, then pops the block pushed in
        /// OnVisiting(ExecutableBlockNode) and attaches it to the node.
        /// </summary>
        public void OnVisited(ExecutableBlockNode node)
        {
            GenerateDebugInfo(node, false);
            node.SetMetadata(m_CurrentIFList.Pop());
        }

        /// <summary>
        /// Jumps to the nearest enclosing statement that has an "exitlabel": a FOR, WHILE or REPEAT
        /// loop, or a CASE statement.
        /// </summary>
        public void OnVisited(ExitStatementNode oan)
        {
            GenerateDebugInfo(oan);
            LabelIF outerexitlabel = oan.TryGetParentMetadata<StatementNode, LabelIF>("exitlabel");
            m_Current.Add(new JumpIF(outerexitlabel, false, false));
        }

        /// <summary>
        /// Inside a CASE statement, RETURN goes through the case's returnlabel so the control value
        /// is discarded first. Elsewhere it emits ReturnIF directly.
        /// </summary>
        public void OnVisited(ReturnStatementNode oan)
        {
            GenerateDebugInfo(oan);
            LabelIF outerreturnlabel = oan.TryGetParentMetadata<StatementNode, LabelIF>("returnlabel");
            if (outerreturnlabel != null)
                m_Current.Add(new JumpIF(outerreturnlabel, false, false));
            else
                m_Current.Add(new ReturnIF());
        }

        /// <summary>
        /// Walks up through the parents until a node has a non-negative token index, then records
        /// the source name and that token's line. When no node has an index, nothing is emitted.
        /// </summary>
        void GenerateDebugInfo(STNode oan, bool atStartToken = true)
        {
            int startToken = -1;
            STNode node = oan;
            while (startToken < 0 && node != null)
            {
                startToken = atStartToken ? node.TokenStartIndex : node.TokenStopIndex;
                node = node.Parent as STNode;
            }
            if (startToken >= 0)
            {
                IToken token = m_Results.GetTokenStreamFor(m_Ast).Get(startToken);
                m_Current.Add(new DebugInfoIF(((IIntStream)m_Results.GetInputStreamFor(m_Ast)).SourceName, token.Line));
            }
        }

        /// <summary>
        /// Constants can be visited while no block is open, so the stack count is checked before
        /// m_Current is touched.
        /// </summary>
        public void GenerateConstant(STNode node)
        {
            if (m_CurrentIFList.Count > 0)
                m_Current.Add(new ConstantIF(node.TryGetMetadata<ExpressionMetadata>()));
        }

        void GenerateDereferenceAndCast(STNode oan, BlockIF block = null)
        {
            ExpressionMetadata md = oan.TryGetMetadata<ExpressionMetadata>();
            GenerateDereferenceAndCast(md, block);
        }
        /// <summary>
        /// A non-zero L_Value means the code so far leaves an address, so DerefIF loads the value
        /// first. A cast follows only when the dereferenced type differs from the expression type.
        /// With L_Value 0 and equal types, nothing is added.
        /// </summary>
        void GenerateDereferenceAndCast(ExpressionMetadata md, BlockIF block = null)
        {
            block = block ?? m_CurrentIFList.Peek();
            if (!BackendHelpers.IsEqual(md.DereferencedExpressionType, md.ExpressionType))
            {
                if (md.L_Value != 0)
                    block.InnerList.Add(new DerefIF(md.DereferencedExpressionType));
                block.InnerList.Add(new CastIF(md.DereferencedExpressionType, md.ExpressionType));
            }
            else
            {
                if (md.L_Value != 0)
                    block.InnerList.Add(new DerefIF(md.DereferencedExpressionType));
            }
        }

        void GenerateCall(STNode oan)
        {
            var invocation = oan.TryGetMetadata<FunctionInvocationDesc>();
            var metadata = oan.TryGetMetadata<ExpressionMetadata>();
            GenerateCall(oan, invocation, metadata);
        }
        /// <summary>
        /// Used for calls the analysis stored as a tuple under a key, such as "compare" or "test",
        /// rather than as the node's own metadata.
        /// </summary>
        void GenerateCall(STNode oan, string metadatakey)
        {
            var pair = oan.TryGetMetadata<Tuple<ExpressionMetadata, FunctionInvocationDesc>>(metadatakey);
            GenerateCall(oan, pair.Item2, pair.Item1);
        }
        /// <summary>
        /// A folded constant short-circuits the whole call. One ArgumentBlock is made for each
        /// index below GetHighestArgumentIndex; a missing argument gives an empty block with a null
        /// type. Only In parameters, and indexes beyond the prototype's variables, get a value;
        /// other parameter kinds keep the address. The instance, either ThisIF or the target's
        /// block, goes last.
        /// </summary>
        void GenerateCall(STNode oan, FunctionInvocationDesc invocation, ExpressionMetadata metadata)
        {
            if (metadata.ConstantValue != null)
            {
                m_Current.Add(new ConstantIF(metadata));
                return;
            }
            CallIF cif = new CallIF(invocation);
            for (int i = 0; i < invocation.GetHighestArgumentIndex(); ++i)
            {
                FunctionInvocationParam? argdesc = invocation.GetIth(i);
                bool defaultParam = i >= invocation.Call.Prototype.Variables.Count;
                ArgumentBlock currarg = new ArgumentBlock(i, argdesc.HasValue ? argdesc.Value.Expression.ExpressionType : null, cif);
                if (argdesc.HasValue)
                {
                    Visit(argdesc.Value.ExpressionNode, currarg);
                    if (defaultParam || invocation.Call.Prototype.Variables[i].VarKind == Variable.Kind.In)
                        GenerateDereferenceAndCast(argdesc.Value.Expression, currarg);
                }
                cif.InnerList.Add(currarg);
            }
            if (metadata.This)
            {
                cif.InnerList.Add(new ThisIF(metadata.CallScope));
            }
            else if (invocation.Target != null)
            {
                cif.InnerList.Add(Visit(invocation.Target));
            }
            m_Current.Add(cif);
            if (metadata.ExpressionType != null && metadata.Dereference)
                m_Current.Add(new DerefIF(metadata.OriginalExpressionType));
        }
        #endregion
    }
}
