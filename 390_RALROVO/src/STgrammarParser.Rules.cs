// The parser rules the generated code calls but which never came: statement (with the
// ifStatement/caseStatement rules it names and their sub-statements), mulExpression, powerExpression,
// unaryExpression, objectAccess, indexAccess, assignmentStatementOper, typeSpecification,
// derivedTypeSpecification, arrayFieldInitialValue, realLiteral and bitstringLiteral.
// Written in the plain shape the ANTLR 3 C# target emits. The grammar never shipped: each rule's elements
// and their order are those its Follow sets name (Follow._X_in_rule...), the trees are the AST node
// classes the later phases read, and each decision is the token test the elements' first tokens give
// (the sets the neighbouring rules test), or the (empty) DFA the generated constructor builds for it.
#pragma warning disable 168, 219, 162
using System.Collections.Generic;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>The first tokens of an expression (the set after Special_COMMA in indexAccess).</summary>
    private static bool IsExpressionStart(int la)
    {
        // Accepts every token that can begin a postfix operand, plus the two prefix keywords ADR
        // and NOT, which IsPostfixOperExpressionStart rejects. For example, Keyword_NOT fails the
        // first test and passes the second, while IDENTIFIER passes the first. The signs '-' and
        // '+' need no extra test here because the postfix set already contains them.
        return IsPostfixOperExpressionStart(la) || la == Keyword_ADR || la == Keyword_NOT;
    }

    /// <summary>The first tokens of postfixOperExpression (the set after unaryExpressionType in unaryExpression).</summary>
    private static bool IsPostfixOperExpressionStart(int la)
    {
        // A pure membership test on one token type, with no further lookahead. It lists
        // identifiers, literals, '(', the signs, THIS and SUPER. It also lists AND, OR, XOR and
        // MOD, which objectAccess accepts as names. The type keywords are here because typed
        // literals begin with them: BOOL to LWORD start bitstringLiteral, and REAL or LREAL start
        // realLiteral. TRUE and FALSE start bitstringLiteral.
        switch (la)
        {
            case IDENTIFIER: case Keyword_AND: case Keyword_BOOL: case Keyword_BYTE: case Keyword_DINT:
            case Keyword_DWORD: case Keyword_FALSE: case Keyword_INT: case Keyword_LINT: case Keyword_LREAL:
            case Keyword_LWORD: case Keyword_MOD: case Keyword_OR: case Keyword_REAL: case Keyword_SINT:
            case Keyword_SUPER: case Keyword_THIS: case Keyword_TRUE: case Keyword_UDINT: case Keyword_UINT:
            case Keyword_ULINT: case Keyword_USINT: case Keyword_WORD: case Keyword_XOR:
            case Literal_BININTEGER: case Literal_CHARACTER_STRING: case Literal_DATE: case Literal_DATE_AND_TIME:
            case Literal_DURATION: case Literal_HEXINTEGER: case Literal_INTEGER: case Literal_LDATE:
            case Literal_LDATE_AND_TIME: case Literal_LDURATION: case Literal_LTIME_OF_DAY: case Literal_OCTINTEGER:
            case Literal_REAL: case Literal_TIME_OF_DAY: case Special_L_PAREN: case Special_MINUS: case Special_PLUS:
                return true;
        }
        // Every other token ends up here, including Keyword_NOT, Keyword_ADR and the time and date
        // type keywords. The statement rule and unaryExpression therefore never choose their
        // postfix alternative for those tokens.
        return false;
    }

    // $ANTLR start "statement"
    // statement : Special_SEMICOLON | assignmentStatement Special_SEMICOLON | ifStatement Special_SEMICOLON
    //   | caseStatement Special_SEMICOLON | forStatement Special_SEMICOLON | whileStatement Special_SEMICOLON
    //   | repeatStatement Special_SEMICOLON | exitStatement Special_SEMICOLON | returnStatement Special_SEMICOLON ;
    [GrammarRule("statement")]
    private AstParserRuleReturnScope<object, IToken> statement()
    {
        // Chooses an alternative from the single next token. It parses that construct and then
        // requires a closing ';'. The returned tree holds only the sub-rule's tree and never the
        // semicolon. If no alternative fits, the rule either flags failure, when backtracking, or
        // reports the error and returns an error node.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> sub = null;
        try
        {
            int alt = 0;
            // A keyword picks its statement directly. Any token that can start an expression is
            // taken as the start of an assignment. A line starting with a literal such as TRUE
            // therefore reaches assignmentStatement and fails there, not in this rule.
            int LA_0 = input.LA(1);
            switch (LA_0)
            {
                case Special_SEMICOLON: alt = 1; break;
                case Keyword_IF: alt = 3; break;
                case Keyword_CASE: alt = 4; break;
                case Keyword_FOR: alt = 5; break;
                case Keyword_WHILE: alt = 6; break;
                case Keyword_REPEAT: alt = 7; break;
                case Keyword_EXIT: alt = 8; break;
                case Keyword_RETURN: alt = 9; break;
                default:
                    // The assignment case is tested last, after the keyword cases. The keyword
                    // tokens tested above are not in the postfix set, so the order of these tests
                    // does not change which alternative is chosen.
                    if (IsPostfixOperExpressionStart(LA_0)) alt = 2;
                    break;
            }
            // An alt of zero means neither the keyword switch nor the postfix test matched the
            // token.
            if (alt == 0)
            {
                // While backtracking, the rule signals failure through state.failed and returns
                // without consuming input or building a tree, so the enclosing speculative parse
                // can try another path. Otherwise the exception goes to the catch block below.
                if (state.backtracking > 0) { state.failed = true; return retval; }
                throw new NoViableAltException("", 0, 0, input);
            }

            // Every alternative adds at most one child to this nil root. RulePostProcessing later
            // turns a nil root with a single child into that child, so callers receive the
            // sub-statement's tree directly.
            root_0 = (object)adaptor.Nil();
            switch (alt)
            {
                case 1:
                    // The empty statement ';' adds no child at all, so it contributes no node to
                    // the statement list's tree.
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5379); if (state.failed) return retval;
                    break;
                case 2:
                    // PushFollow records what may follow the sub-rule, which error recovery uses
                    // to resynchronise. PopFollow must come right after the call so the follow
                    // stack stays balanced. The same pairing appears around every sub-rule call in
                    // this file.
                    PushFollow(Follow._assignmentStatement_in_statement5383); sub = assignmentStatement(); PopFollow();
                    if (state.failed) return retval;
                    // Trees are built only when not backtracking, because during speculative
                    // parsing sub.Tree is not filled in. The same guard protects every AddChild
                    // and stream Add in this file.
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    // The terminating ';' is matched but its token is dropped. Leaving it out
                    // makes the statement fail with a mismatched-token error that the catch block
                    // reports.
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5386); if (state.failed) return retval;
                    break;
                case 3:
                    // Structured statements also need the ';' after their closing keyword. For
                    // example, IF c THEN x; END_IF; ends with two semicolons: one for the inner
                    // statement and one for the IF statement itself.
                    PushFollow(Follow._ifStatement_in_statement5394); sub = ifStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5396); if (state.failed) return retval;
                    break;
                case 4:
                    PushFollow(Follow._caseStatement_in_statement5402); sub = caseStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5404); if (state.failed) return retval;
                    break;
                case 5:
                    PushFollow(Follow._forStatement_in_statement5409); sub = forStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5411); if (state.failed) return retval;
                    break;
                case 6:
                    PushFollow(Follow._whileStatement_in_statement5416); sub = whileStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5418); if (state.failed) return retval;
                    break;
                case 7:
                    PushFollow(Follow._repeatStatement_in_statement5423); sub = repeatStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5425); if (state.failed) return retval;
                    break;
                case 8:
                    PushFollow(Follow._exitStatement_in_statement5430); sub = exitStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5432); if (state.failed) return retval;
                    break;
                case 9:
                    PushFollow(Follow._returnStatement_in_statement5437); sub = returnStatement(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);
                    Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_statement5439); if (state.failed) return retval;
                    break;
            }

            // LT(-1) is the last token consumed, so Start and Stop together bracket everything
            // this rule matched.
            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                // SetTokenBoundaries stores the Start–Stop token range on the finished tree, so
                // each node keeps the span of source it came from.
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            // Recovery reports the error and skips input to a resynchronisation point. It then
            // replaces the tree with an error node spanning Start to the last consumed token, so
            // the caller still gets a tree and parsing goes on.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "statement"

    // $ANTLR start "elseifSubStatement"
    // elseifSubStatement : Keyword_ELSIF orExpression Keyword_THEN statementList -> ^( IFSTAT orExpression statementList ) ;
    [GrammarRule("elseifSubStatement")]
    private AstParserRuleReturnScope<object, IToken> elseifSubStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> orExpression1 = null;
        AstParserRuleReturnScope<object, IToken> statementList1 = null;
        // The rewrite streams collect the matched tokens and sub-trees while parsing. The rewrite
        // block then takes them back out, in its own order, to assemble the result tree.
        RewriteRuleTokenStream stream_Keyword_ELSIF = new RewriteRuleTokenStream(adaptor, "token Keyword_ELSIF");
        RewriteRuleTokenStream stream_Keyword_THEN = new RewriteRuleTokenStream(adaptor, "token Keyword_THEN");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor, "rule orExpression");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor, "rule statementList");
        try
        {
            // This rule is entered only when ifStatement has already seen Keyword_ELSIF, so this
            // Match consumes that token.
            IToken Keyword_ELSIF1 = (IToken)Match(input, Keyword_ELSIF, Follow._Keyword_ELSIF_in_elseifSubStatement5715); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_ELSIF.Add(Keyword_ELSIF1);
            PushFollow(Follow._orExpression_in_elseifSubStatement5717); orExpression1 = orExpression(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_orExpression.Add(orExpression1.Tree);
            IToken Keyword_THEN1 = (IToken)Match(input, Keyword_THEN, Follow._Keyword_THEN_in_elseifSubStatement5719); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_THEN.Add(Keyword_THEN1);
            // The branch body is a statementList. Its statements each end with their own ';',
            // which the statement rule matches.
            PushFollow(Follow._statementList_in_elseifSubStatement5721); statementList1 = statementList(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_statementList.Add(statementList1.Tree);

            // AST REWRITE: -> ^( IFSTAT orExpression statementList )
            if (state.backtracking == 0)
            {
                // The rewrite starts from a fresh nil root. The IFSTAT node is made the root of
                // root_1, and the condition and body are attached to it in that order.
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // The ELSIF branch gets the same node type as the ELSE branch in elseSubStatement.
                // The two differ only in children: an ELSIF branch has two (condition, body),
                // while an ELSE branch has one (body).
                root_1 = (object)adaptor.BecomeRoot(new IfStatementNode(IFSTAT), root_1);
                adaptor.AddChild(root_1, stream_orExpression.NextTree());
                adaptor.AddChild(root_1, stream_statementList.NextTree());
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "elseifSubStatement"

    // $ANTLR start "elseSubStatement"
    // elseSubStatement : Keyword_ELSE statementList -> ^( IFSTAT statementList ) ;
    [GrammarRule("elseSubStatement")]
    private AstParserRuleReturnScope<object, IToken> elseSubStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> statementList1 = null;
        RewriteRuleTokenStream stream_Keyword_ELSE = new RewriteRuleTokenStream(adaptor, "token Keyword_ELSE");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor, "rule statementList");
        try
        {
            // ifStatement calls this rule only after seeing Keyword_ELSE as the next token.
            IToken Keyword_ELSE1 = (IToken)Match(input, Keyword_ELSE, Follow._Keyword_ELSE_in_elseSubStatement5746); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_ELSE.Add(Keyword_ELSE1);
            PushFollow(Follow._statementList_in_elseSubStatement5748); statementList1 = statementList(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_statementList.Add(statementList1.Tree);

            // AST REWRITE: -> ^( IFSTAT statementList )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // An IfStatementNode with a single statementList child and no condition. This
                // child count is what tells the ELSE branch apart from an ELSIF branch.
                root_1 = (object)adaptor.BecomeRoot(new IfStatementNode(IFSTAT), root_1);
                adaptor.AddChild(root_1, stream_statementList.NextTree());
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "elseSubStatement"

    // $ANTLR start "ifStatement"
    // ifStatement : ifSubStatement ( elseifSubStatement )* ( elseSubStatement )? Keyword_END_IF
    //   -> ^( IFELSESTAT ifSubStatement ( elseifSubStatement )* ( elseSubStatement )? ) ;
    [GrammarRule("ifStatement")]
    private AstParserRuleReturnScope<object, IToken> ifStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> sub = null;
        RewriteRuleTokenStream stream_Keyword_END_IF = new RewriteRuleTokenStream(adaptor, "token Keyword_END_IF");
        RewriteRuleSubtreeStream stream_ifSubStatement = new RewriteRuleSubtreeStream(adaptor, "rule ifSubStatement");
        RewriteRuleSubtreeStream stream_elseifSubStatement = new RewriteRuleSubtreeStream(adaptor, "rule elseifSubStatement");
        RewriteRuleSubtreeStream stream_elseSubStatement = new RewriteRuleSubtreeStream(adaptor, "rule elseSubStatement");
        try
        {
            // The opening IF branch is parsed by ifSubStatement. Its tree always becomes the first
            // child of the IFELSESTAT node.
            PushFollow(Follow._ifSubStatement_in_ifStatement5780); sub = ifSubStatement(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_ifSubStatement.Add(sub.Tree);

            // ( elseifSubStatement )*
            while (input.LA(1) == Keyword_ELSIF)
            {
                // Each ELSIF is parsed in source order and appended to the stream. The loop stops
                // at the first token that is not ELSIF, so any number of ELSIF branches, including
                // none, is accepted.
                PushFollow(Follow._elseifSubStatement_in_ifStatement5782); sub = elseifSubStatement(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_elseifSubStatement.Add(sub.Tree);
            }

            // ( elseSubStatement )?
            if (input.LA(1) == Keyword_ELSE)
            {
                // At most one ELSE branch is taken. A second ELSE, or an ELSIF after ELSE, is left
                // in the input and makes the END_IF match below fail.
                PushFollow(Follow._elseSubStatement_in_ifStatement5785); sub = elseSubStatement(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_elseSubStatement.Add(sub.Tree);
            }

            // END_IF is required. A missing END_IF raises a mismatched-token error, which ends up
            // in the catch block.
            IToken Keyword_END_IF1 = (IToken)Match(input, Keyword_END_IF, Follow._Keyword_END_IF_in_ifStatement5788); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_END_IF.Add(Keyword_END_IF1);

            // AST REWRITE: -> ^( IFELSESTAT ifSubStatement ( elseifSubStatement )* ( elseSubStatement )? )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // Children are the IF branch, then the ELSIF branches in order, then the optional
                // ELSE. For example, IF a THEN x; ELSIF b THEN y; ELSE z; END_IF gives IFELSESTAT
                // with three IFSTAT children: (a, x), (b, y) and (z).
                root_1 = (object)adaptor.BecomeRoot(new IfElseStatementNode(IFELSESTAT), root_1);
                adaptor.AddChild(root_1, stream_ifSubStatement.NextTree());
                while (stream_elseifSubStatement.HasNext)
                {
                    adaptor.AddChild(root_1, stream_elseifSubStatement.NextTree());
                }
                // Reset rewinds the stream's cursor after the loop has read every element. It is
                // done after each repeated or optional element, in the same pattern the rewrite
                // uses throughout this file.
                stream_elseifSubStatement.Reset();
                if (stream_elseSubStatement.HasNext)
                {
                    adaptor.AddChild(root_1, stream_elseSubStatement.NextTree());
                }
                stream_elseSubStatement.Reset();
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "ifStatement"

    // $ANTLR start "defcaseSubStatement"
    // defcaseSubStatement : Keyword_ELSE statementList -> ^( CASENODE statementList ) ;
    [GrammarRule("defcaseSubStatement")]
    private AstParserRuleReturnScope<object, IToken> defcaseSubStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> statementList1 = null;
        RewriteRuleTokenStream stream_Keyword_ELSE = new RewriteRuleTokenStream(adaptor, "token Keyword_ELSE");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor, "rule statementList");
        try
        {
            // The default branch of a CASE starts with ELSE, which caseStatement tests before
            // calling this rule.
            IToken Keyword_ELSE1 = (IToken)Match(input, Keyword_ELSE, Follow._Keyword_ELSE_in_defcaseSubStatement5817); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_ELSE.Add(Keyword_ELSE1);
            PushFollow(Follow._statementList_in_defcaseSubStatement5819); statementList1 = statementList(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_statementList.Add(statementList1.Tree);

            // AST REWRITE: -> ^( CASENODE statementList )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // A CaseNode holding only the statement list. The missing case-label child is what
                // separates the default branch from a labelled branch built in caseSubStatement.
                root_1 = (object)adaptor.BecomeRoot(new CaseNode(CASENODE), root_1);
                adaptor.AddChild(root_1, stream_statementList.NextTree());
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "defcaseSubStatement"

    // $ANTLR start "caseSubStatement"
    // caseSubStatement : caseList Special_COLON statementList -> ^( CASENODE caseList statementList ) ;
    [GrammarRule("caseSubStatement")]
    private AstParserRuleReturnScope<object, IToken> caseSubStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> caseList1 = null;
        AstParserRuleReturnScope<object, IToken> statementList1 = null;
        RewriteRuleTokenStream stream_Special_COLON = new RewriteRuleTokenStream(adaptor, "token Special_COLON");
        RewriteRuleSubtreeStream stream_caseList = new RewriteRuleSubtreeStream(adaptor, "rule caseList");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor, "rule statementList");
        try
        {
            // The labels come first and are followed by ':'. The caseList tree becomes the first
            // child of the CaseNode.
            PushFollow(Follow._caseList_in_caseSubStatement5842); caseList1 = caseList(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_caseList.Add(caseList1.Tree);
            // The colon separates the labels from the body. It is matched but not kept in the
            // tree.
            IToken Special_COLON1 = (IToken)Match(input, Special_COLON, Follow._Special_COLON_in_caseSubStatement5844); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Special_COLON.Add(Special_COLON1);
            PushFollow(Follow._statementList_in_caseSubStatement5846); statementList1 = statementList(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_statementList.Add(statementList1.Tree);

            // AST REWRITE: -> ^( CASENODE caseList statementList )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // A labelled branch has two children, caseList then statementList. The default
                // branch has one child, the statement list alone.
                root_1 = (object)adaptor.BecomeRoot(new CaseNode(CASENODE), root_1);
                adaptor.AddChild(root_1, stream_caseList.NextTree());
                adaptor.AddChild(root_1, stream_statementList.NextTree());
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "caseSubStatement"

    // $ANTLR start "caseStatement"
    // caseStatement : Keyword_CASE orExpression Keyword_OF ( caseSubStatement )* ( defcaseSubStatement )? Keyword_END_CASE
    //   -> ^( CASESTAT orExpression ( caseSubStatement )* ( defcaseSubStatement )? ) ;
    [GrammarRule("caseStatement")]
    private AstParserRuleReturnScope<object, IToken> caseStatement()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> sub = null;
        RewriteRuleTokenStream stream_Keyword_CASE = new RewriteRuleTokenStream(adaptor, "token Keyword_CASE");
        RewriteRuleTokenStream stream_Keyword_OF = new RewriteRuleTokenStream(adaptor, "token Keyword_OF");
        RewriteRuleTokenStream stream_Keyword_END_CASE = new RewriteRuleTokenStream(adaptor, "token Keyword_END_CASE");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor, "rule orExpression");
        RewriteRuleSubtreeStream stream_caseSubStatement = new RewriteRuleSubtreeStream(adaptor, "rule caseSubStatement");
        RewriteRuleSubtreeStream stream_defcaseSubStatement = new RewriteRuleSubtreeStream(adaptor, "rule defcaseSubStatement");
        try
        {
            // The rule is entered only when statement has seen Keyword_CASE.
            IToken Keyword_CASE1 = (IToken)Match(input, Keyword_CASE, Follow._Keyword_CASE_in_caseStatement5882); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_CASE.Add(Keyword_CASE1);
            // The selector is a full orExpression, and its tree becomes the first child of
            // CASESTAT.
            PushFollow(Follow._orExpression_in_caseStatement5884); sub = orExpression(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_orExpression.Add(sub.Tree);
            IToken Keyword_OF1 = (IToken)Match(input, Keyword_OF, Follow._Keyword_OF_in_caseStatement5886); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_OF.Add(Keyword_OF1);

            // ( caseSubStatement )*: a case list starts with IDENTIFIER, Literal_INTEGER, '+' or '-'
            while (true)
            {
                // A labelled branch is recognised by its first token alone: IDENTIFIER,
                // Literal_INTEGER, '+' or '-'. A label starting with any other token ends the
                // loop, and END_CASE is then expected.
                int LA_0 = input.LA(1);
                // Zero branches are allowed. CASE x OF END_CASE yields a CASESTAT whose only child
                // is the selector.
                if (!(LA_0 == IDENTIFIER || LA_0 == Literal_INTEGER || LA_0 == Special_MINUS || LA_0 == Special_PLUS)) break;
                PushFollow(Follow._caseSubStatement_in_caseStatement5888); sub = caseSubStatement(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_caseSubStatement.Add(sub.Tree);
            }

            // ( defcaseSubStatement )?
            if (input.LA(1) == Keyword_ELSE)
            {
                // ELSE after the labelled branches introduces the single default branch. A second
                // ELSE makes the END_CASE match fail.
                PushFollow(Follow._defcaseSubStatement_in_caseStatement5891); sub = defcaseSubStatement(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_defcaseSubStatement.Add(sub.Tree);
            }

            // END_CASE is required. If it is missing, the error is reported and recovered from in
            // the catch block.
            IToken Keyword_END_CASE1 = (IToken)Match(input, Keyword_END_CASE, Follow._Keyword_END_CASE_in_caseStatement5894); if (state.failed) return retval;
            if (state.backtracking == 0) stream_Keyword_END_CASE.Add(Keyword_END_CASE1);

            // AST REWRITE: -> ^( CASESTAT orExpression ( caseSubStatement )* ( defcaseSubStatement )? )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // The selector comes first, then the labelled branches in source order, then the
                // default. For example, CASE x OF 1: a; -2: b; ELSE c; END_CASE gives CASESTAT(x,
                // CASENODE(1-list, a), CASENODE(-2-list, b), CASENODE(c)).
                root_1 = (object)adaptor.BecomeRoot(new CaseStatementNode(CASESTAT), root_1);
                adaptor.AddChild(root_1, stream_orExpression.NextTree());
                while (stream_caseSubStatement.HasNext)
                {
                    adaptor.AddChild(root_1, stream_caseSubStatement.NextTree());
                }
                stream_caseSubStatement.Reset();
                if (stream_defcaseSubStatement.HasNext)
                {
                    adaptor.AddChild(root_1, stream_defcaseSubStatement.NextTree());
                }
                stream_defcaseSubStatement.Reset();
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "caseStatement"

    // $ANTLR start "assignmentStatementOper"
    // assignmentStatementOper returns [AssignmentStatementNode.Kind kind] : Special_ASSIGN | Special_SET_ASSIGN | Special_RESET_ASSIGN ;
    [GrammarRule("assignmentStatementOper")]
    private STgrammarParser.assignmentStatementOper_return assignmentStatementOper()
    {
        // Returns both a tree and a Kind. The tree is the operator token, and kind is Normal, Set
        // or Reset depending on whether the token is Special_ASSIGN, Special_SET_ASSIGN or
        // Special_RESET_ASSIGN.
        STgrammarParser.assignmentStatementOper_return retval = new STgrammarParser.assignmentStatementOper_return();
        retval.Start = input.LT(1);
        object root_0 = null;
        try
        {
            int alt = 0;
            // The decision is made on one token before anything is consumed, so an unknown token
            // fails without moving the input.
            switch (input.LA(1))
            {
                case Special_ASSIGN: alt = 1; break;
                case Special_SET_ASSIGN: alt = 2; break;
                case Special_RESET_ASSIGN: alt = 3; break;
                default:
                    // When backtracking, failure is signalled without an exception. When not
                    // backtracking, NoViableAltException goes to the catch block, which reports it
                    // and returns an error node.
                    if (state.backtracking > 0) { state.failed = true; return retval; }
                    throw new NoViableAltException("", 0, 0, input);
            }

            root_0 = (object)adaptor.Nil();
            IToken oper = null;
            switch (alt)
            {
                case 1:
                    oper = (IToken)Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_assignmentStatementOper5464); if (state.failed) return retval;
                    // kind is set only when not backtracking. During speculative parsing it keeps
                    // its default, so a caller must read it only on a real parse.
                    if (state.backtracking == 0) retval.kind = AssignmentStatementNode.Kind.Normal;
                    break;
                case 2:
                    oper = (IToken)Match(input, Special_SET_ASSIGN, Follow._Special_SET_ASSIGN_in_assignmentStatementOper5471); if (state.failed) return retval;
                    if (state.backtracking == 0) retval.kind = AssignmentStatementNode.Kind.Set;
                    break;
                case 3:
                    oper = (IToken)Match(input, Special_RESET_ASSIGN, Follow._Special_RESET_ASSIGN_in_assignmentStatementOper5478); if (state.failed) return retval;
                    if (state.backtracking == 0) retval.kind = AssignmentStatementNode.Kind.Reset;
                    break;
            }
            // The matched operator token becomes the only child. RulePostProcessing then returns
            // that token node itself as the rule's tree.
            if (state.backtracking == 0) adaptor.AddChild(root_0, adaptor.Create(oper));

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "assignmentStatementOper"

    // $ANTLR start "mulExpression"
    // mulExpression : powerExpression ( mulExpressionType powerExpression )* ;
    // (the rewrites as in addExpression: -> $a, then -> ^( EXPMUL[$mulExpression.start] $mulExpression $b ))
    [GrammarRule("mulExpression")]
    private AstParserRuleReturnScope<object, IToken> mulExpression()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> a = null;
        AstParserRuleReturnScope<object, IToken> b = null;
        STgrammarParser.mulExpressionType_return mulExpressionType1 = null;
        try
        {
            // The first operand is parsed before the loop. If no operator follows, the rule's tree
            // is just this operand, with no EXPMUL node.
            PushFollow(Follow._powerExpression_in_mulExpression4956); a = powerExpression(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0)
            {
                // The first operand's tree is moved under a fresh nil root and also stored in
                // retval.Tree. The loop below reads retval.Tree as the left operand for the first
                // fold.
                RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", a != null ? a.Tree : null);
                root_0 = (object)adaptor.Nil();
                adaptor.AddChild(root_0, stream_a.NextTree());
                retval.Tree = root_0;
            }

            // ( mulExpressionType powerExpression )*
            while (true)
            {
                // The generated DFA decides whether another operator and operand follow. A
                // prediction of 1 continues the loop, and any other value ends it, leaving the
                // tree built so far.
                int alt96 = dfa96.Predict(input);
                if (alt96 != 1) break;

                // Only the operator kind from mulExpressionType is used. Its own tree is never
                // added, because the operator is stored inside the NaryExpressionNode.
                PushFollow(Follow._mulExpressionType_in_mulExpression4969); mulExpressionType1 = mulExpressionType(); PopFollow();
                if (state.failed) return retval;
                PushFollow(Follow._powerExpression_in_mulExpression4973); b = powerExpression(); PopFollow();
                if (state.failed) return retval;

                // AST REWRITE: -> ^( EXPMUL[$mulExpression.start] $mulExpression $b )
                if (state.backtracking == 0)
                {
                    // retval.Tree must hold the accumulated tree before stream_retval is created
                    // from it and before root_0 is replaced. Otherwise the new node would wrap an
                    // older tree.
                    retval.Tree = root_0;
                    RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", b != null ? b.Tree : null);
                    RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);
                    root_0 = (object)adaptor.Nil();
                    object root_1 = (object)adaptor.Nil();
                    // Each pass wraps the tree so far as the left child and the new operand as the
                    // right child, which makes the operators left-associative. For example, a * b
                    // / c gives EXPMUL(EXPMUL(a, b), c), and every node carries the expression's
                    // first token.
                    root_1 = (object)adaptor.BecomeRoot(new NaryExpressionNode(EXPMUL, retval.Start, mulExpressionType1 != null ? mulExpressionType1.oper : default(NaryExpressionNode.Oper)), root_1);
                    adaptor.AddChild(root_1, stream_retval.NextTree());
                    adaptor.AddChild(root_1, stream_b.NextTree());
                    adaptor.AddChild(root_0, root_1);
                    retval.Tree = root_0;
                }
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "mulExpression"

    // $ANTLR start "powerExpression"
    // powerExpression : unaryExpression ( Special_POWER unaryExpression )* ;
    // (-> $a, then -> ^( EXPPOW[$powerExpression.start] $powerExpression $b ))
    [GrammarRule("powerExpression")]
    private AstParserRuleReturnScope<object, IToken> powerExpression()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> a = null;
        AstParserRuleReturnScope<object, IToken> b = null;
        try
        {
            // Powers are built from unaryExpression operands, so a prefix binds tighter than the
            // power operator. For example, -a ** 2 parses as EXPPOW(EXPPREFIX(a), 2).
            PushFollow(Follow._unaryExpression_in_powerExpression5004); a = unaryExpression(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0)
            {
                RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", a != null ? a.Tree : null);
                root_0 = (object)adaptor.Nil();
                adaptor.AddChild(root_0, stream_a.NextTree());
                retval.Tree = root_0;
            }

            // ( Special_POWER unaryExpression )*
            while (input.LA(1) == Special_POWER)
            {
                // The loop continues on a single token test for Special_POWER, with no DFA. The
                // operator token is matched and then dropped.
                Match(input, Special_POWER, Follow._Special_POWER_in_powerExpression5016); if (state.failed) return retval;
                PushFollow(Follow._unaryExpression_in_powerExpression5020); b = unaryExpression(); PopFollow();
                if (state.failed) return retval;

                // AST REWRITE: -> ^( EXPPOW[$powerExpression.start] $powerExpression $b )
                if (state.backtracking == 0)
                {
                    retval.Tree = root_0;
                    RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", b != null ? b.Tree : null);
                    RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);
                    root_0 = (object)adaptor.Nil();
                    object root_1 = (object)adaptor.Nil();
                    // The fold is left-associative in the same way as mulExpression, and the
                    // operator is always Pow. For example, a ** b ** c gives EXPPOW(EXPPOW(a, b),
                    // c).
                    root_1 = (object)adaptor.BecomeRoot(new NaryExpressionNode(EXPPOW, retval.Start, NaryExpressionNode.Oper.Pow), root_1);
                    adaptor.AddChild(root_1, stream_retval.NextTree());
                    adaptor.AddChild(root_1, stream_b.NextTree());
                    adaptor.AddChild(root_0, root_1);
                    retval.Tree = root_0;
                }
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "powerExpression"

    // $ANTLR start "unaryExpression"
    // unaryExpression : postfixOperExpression | unaryExpressionType postfixOperExpression
    //   -> ^( EXPPREFIX[$unaryExpression.start, $unaryExpressionType.oper] postfixOperExpression ) ;
    [GrammarRule("unaryExpression")]
    private AstParserRuleReturnScope<object, IToken> unaryExpression()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> postfixOperExpression1 = null;
        STgrammarParser.unaryExpressionType_return unaryExpressionType1 = null;
        RewriteRuleSubtreeStream stream_postfixOperExpression = new RewriteRuleSubtreeStream(adaptor, "rule postfixOperExpression");
        try
        {
            // The prefix alternative: the tokens unaryExpressionType matches, under its own predicates
            // (a '-' not followed by a number, an identifier 'ref').
            int alt = 0;
            int LA_0 = input.LA(1);
            // The prefix alternative is chosen for NOT, ADR, an identifier spelled ref in any
            // letter case, and a '-' whose next token is not an integer or real literal. So -x
            // goes to the prefix branch, while -5 and -2.5 stay signed literals inside
            // postfixOperExpression.
            if (LA_0 == Keyword_NOT || LA_0 == Keyword_ADR
                || (LA_0 == Special_MINUS && input.LA(2) != Literal_INTEGER && input.LA(2) != Literal_REAL)
                || (LA_0 == IDENTIFIER && input.LT(1).Text.ToLowerInvariant() == "ref"))
            {
                // The prefix test runs first, because '-' and IDENTIFIER are also in the postfix
                // set and would otherwise always take the first alternative.
                alt = 2;
            }
            else if (IsPostfixOperExpressionStart(LA_0))
            {
                // Everything else that can start an operand is taken here, including '+', which
                // the prefix test never accepts.
                alt = 1;
            }
            else
            {
                if (state.backtracking > 0) { state.failed = true; return retval; }
                throw new NoViableAltException("", 0, 0, input);
            }

            switch (alt)
            {
                case 1:
                    // The operand's tree passes through unchanged, with no EXPPREFIX node added
                    // around it.
                    root_0 = (object)adaptor.Nil();
                    PushFollow(Follow._postfixOperExpression_in_unaryExpression5048); postfixOperExpression1 = postfixOperExpression(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) adaptor.AddChild(root_0, postfixOperExpression1.Tree);
                    break;
                case 2:
                    // Only the operator returned by unaryExpressionType is kept. Its token tree is
                    // not added, because the operator is stored inside the PrefixExpressionNode.
                    PushFollow(Follow._unaryExpressionType_in_unaryExpression5060); unaryExpressionType1 = unaryExpressionType(); PopFollow();
                    if (state.failed) return retval;
                    PushFollow(Follow._postfixOperExpression_in_unaryExpression5062); postfixOperExpression1 = postfixOperExpression(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) stream_postfixOperExpression.Add(postfixOperExpression1.Tree);

                    // AST REWRITE: -> ^( EXPPREFIX[$unaryExpression.start, $unaryExpressionType.oper] postfixOperExpression )
                    if (state.backtracking == 0)
                    {
                        retval.Tree = root_0;
                        root_0 = (object)adaptor.Nil();
                        object root_1 = (object)adaptor.Nil();
                        // The prefix node starts at the prefix token itself and holds exactly one
                        // child, the operand. If the operator result is missing, the enum's
                        // default value is used.
                        root_1 = (object)adaptor.BecomeRoot(new PrefixExpressionNode(EXPPREFIX, retval.Start, unaryExpressionType1 != null ? unaryExpressionType1.oper : default(PrefixExpressionNode.Oper)), root_1);
                        adaptor.AddChild(root_1, stream_postfixOperExpression.NextTree());
                        adaptor.AddChild(root_0, root_1);
                        retval.Tree = root_0;
                    }
                    break;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "unaryExpression"

    // $ANTLR start "objectAccess"
    // objectAccess : simpleIdentifier -> OBJECTACC[$simpleIdentifier.data] | Keyword_MOD -> OBJECTACC[$Keyword_MOD.text]
    //   | Keyword_AND | Keyword_XOR | Keyword_OR (each likewise) | Keyword_THIS -> OBJECTACC["this"]
    //   | Keyword_SUPER -> OBJECTACC["super"] (the names the IF generator tests) ;
    [GrammarRule("objectAccess")]
    private AstParserRuleReturnScope<object, IToken> objectAccess()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        try
        {
            string name = null;
            // Each alternative is chosen by one token and only sets name. A single rewrite after
            // the switch then builds the node for every alternative.
            switch (input.LA(1))
            {
                case IDENTIFIER:
                    {
                        PushFollow(Follow._simpleIdentifier_in_objectAccess5283);
                        STgrammarParser.simpleIdentifier_return simpleIdentifier1 = simpleIdentifier();
                        PopFollow();
                        if (state.failed) return retval;
                        // For an identifier, the name comes from simpleIdentifier's data value
                        // rather than directly from the token text.
                        name = simpleIdentifier1 != null ? simpleIdentifier1.data : null;
                    }
                    break;
                case Keyword_MOD:
                    { IToken Keyword_MOD1 = (IToken)Match(input, Keyword_MOD, Follow._Keyword_MOD_in_objectAccess5289); if (state.failed) return retval; name = Keyword_MOD1.Text; }
                    break;
                case Keyword_AND:
                    { IToken Keyword_AND1 = (IToken)Match(input, Keyword_AND, Follow._Keyword_AND_in_objectAccess5295); if (state.failed) return retval; name = Keyword_AND1.Text; }
                    break;
                case Keyword_XOR:
                    { IToken Keyword_XOR1 = (IToken)Match(input, Keyword_XOR, Follow._Keyword_XOR_in_objectAccess5301); if (state.failed) return retval; name = Keyword_XOR1.Text; }
                    break;
                case Keyword_OR:
                    { IToken Keyword_OR1 = (IToken)Match(input, Keyword_OR, Follow._Keyword_OR_in_objectAccess5307); if (state.failed) return retval; name = Keyword_OR1.Text; }
                    break;
                case Keyword_THIS:
                    { IToken Keyword_THIS1 = (IToken)Match(input, Keyword_THIS, Follow._Keyword_THIS_in_objectAccess5313); if (state.failed) return retval; name = "this"; }
                    break;
                case Keyword_SUPER:
                    { IToken Keyword_SUPER1 = (IToken)Match(input, Keyword_SUPER, Follow._Keyword_SUPER_in_objectAccess5319); if (state.failed) return retval; name = "super"; }
                    break;
                default:
                    if (state.backtracking > 0) { state.failed = true; return retval; }
                    throw new NoViableAltException("", 0, 0, input);
            }

            // AST REWRITE: -> OBJECTACC[name]
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                // The ObjectAccessNode is attached directly under the nil root, without
                // BecomeRoot. The rule's tree is therefore that single node after post-processing.
                adaptor.AddChild(root_0, new ObjectAccessNode(OBJECTACC, name));
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "objectAccess"

    // $ANTLR start "indexAccess"
    // indexAccess : orExpression ( Special_COMMA orExpression )* -> ( orExpression )+ ;
    [GrammarRule("indexAccess")]
    private AstParserRuleReturnScope<object, IToken> indexAccess()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> orExpression1 = null;
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor, "rule orExpression");
        try
        {
            // At least one expression is required. Each further expression must be preceded by a
            // comma.
            PushFollow(Follow._orExpression_in_indexAccess5351); orExpression1 = orExpression(); PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) stream_orExpression.Add(orExpression1.Tree);

            // The loop runs while a comma follows. A trailing comma, as in [i,], makes the next
            // orExpression call fail on the closing bracket.
            while (input.LA(1) == Special_COMMA)
            {
                Match(input, Special_COMMA, Follow._Special_COMMA_in_indexAccess5354); if (state.failed) return retval;
                PushFollow(Follow._orExpression_in_indexAccess5358); orExpression1 = orExpression(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_orExpression.Add(orExpression1.Tree);
            }

            // AST REWRITE: -> ( orExpression )+
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                // The + in the rewrite needs at least one tree in the stream. The first
                // orExpression always supplies one on a non-backtracking parse.
                if (!(stream_orExpression.HasNext)) throw new RewriteEarlyExitException();
                while (stream_orExpression.HasNext)
                {
                    // The expressions are added side by side under a nil root, with no wrapping
                    // node. With two or more indices the nil root remains, so the caller receives
                    // a flat list. For example, [i, j] yields two sibling trees.
                    adaptor.AddChild(root_0, stream_orExpression.NextTree());
                }
                stream_orExpression.Reset();
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "indexAccess"

    // $ANTLR start "typeSpecification"
    // typeSpecification : stringTypeSpecification | subrangeTypeSpecification | derivedTypeSpecification
    //   | arrayTypeSpecification | structureTypeSpecification | enumeratedTypeSpecification
    //   | referenceTypeSpecification | pointerTypeSpecification ;
    [GrammarRule("typeSpecification")]
    private AstParserRuleReturnScope<object, IToken> typeSpecification()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> sub = null;
        try
        {
            // Each alternative's first tokens: a string type name followed by '[' (a string length), an
            // integer type name followed by '(' (a subrange), ARRAY, STRUCT, '(' (an enumeration),
            // REFERENCE, POINTER; any other type name is a derived type.
            int alt = 0;
            // Two tokens of lookahead separate the overlapping alternatives. STRING[20] is a
            // string type specification, while a plain STRING is a derived type. INT(0..10) is a
            // subrange, while a plain INT is a derived type.
            int LA_0 = input.LA(1);
            switch (LA_0)
            {
                case Keyword_STRING: case Keyword_WSTRING:
                    // A string type name is a string specification only when '[' follows it.
                    // Otherwise it is handled as a derived type name.
                    alt = input.LA(2) == Special_L_BRACKET ? 1 : 3;
                    break;
                case Keyword_SINT: case Keyword_INT: case Keyword_DINT: case Keyword_LINT:
                case Keyword_USINT: case Keyword_UINT: case Keyword_UDINT: case Keyword_ULINT:
                    // An integer type name begins a subrange only when '(' follows it. A bare
                    // integer type falls through to the derived alternative.
                    alt = input.LA(2) == Special_L_PAREN ? 2 : 3;
                    break;
                case IDENTIFIER:
                case Keyword_REAL: case Keyword_LREAL:
                case Keyword_BOOL: case Keyword_BYTE: case Keyword_WORD: case Keyword_DWORD: case Keyword_LWORD:
                case Keyword_TIME: case Keyword_DATE: case Keyword_TIME_OF_DAY: case Keyword_DATE_AND_TIME:
                case Keyword_LTIME: case Keyword_LDATE: case Keyword_LTIME_OF_DAY: case Keyword_LDATE_AND_TIME:
                    alt = 3;
                    break;
                case Keyword_ARRAY: alt = 4; break;
                case Keyword_STRUCT: alt = 5; break;
                // A leading '(' can only begin an enumeration, since no type name comes before it.
                case Special_L_PAREN: alt = 6; break;
                case Keyword_REFERENCE: alt = 7; break;
                case Keyword_POINTER: alt = 8; break;
                default:
                    if (state.backtracking > 0) { state.failed = true; return retval; }
                    throw new NoViableAltException("", 0, 0, input);
            }

            root_0 = (object)adaptor.Nil();
            switch (alt)
            {
                // Each alternative pushes exactly one follow set before its call. The single
                // PopFollow after the switch depends on that, so any new alternative must also
                // push exactly once.
                case 1: PushFollow(Follow._stringTypeSpecification_in_typeSpecification2792); sub = stringTypeSpecification(); break;
                case 2: PushFollow(Follow._subrangeTypeSpecification_in_typeSpecification2798); sub = subrangeTypeSpecification(); break;
                case 3: PushFollow(Follow._derivedTypeSpecification_in_typeSpecification2804); sub = derivedTypeSpecification(); break;
                case 4: PushFollow(Follow._arrayTypeSpecification_in_typeSpecification2810); sub = arrayTypeSpecification(); break;
                case 5: PushFollow(Follow._structureTypeSpecification_in_typeSpecification2816); sub = structureTypeSpecification(); break;
                case 6: PushFollow(Follow._enumeratedTypeSpecification_in_typeSpecification2821); sub = enumeratedTypeSpecification(); break;
                case 7: PushFollow(Follow._referenceTypeSpecification_in_typeSpecification2826); sub = referenceTypeSpecification(); break;
                case 8: PushFollow(Follow._pointerTypeSpecification_in_typeSpecification2831); sub = pointerTypeSpecification(); break;
            }
            // alt is always between 1 and 8 at this point, so exactly one sub-rule has run and sub
            // is set.
            PopFollow();
            if (state.failed) return retval;
            if (state.backtracking == 0) adaptor.AddChild(root_0, sub.Tree);

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "typeSpecification"

    // $ANTLR start "derivedTypeSpecification"
    // derivedTypeSpecification : nongenericTypeName ( Special_ASSIGN initialValue )?
    //   -> ^( DERIVEDSPEC[$nongenericTypeName.typename] ( initialValue )? ) ;
    [GrammarRule("derivedTypeSpecification")]
    private AstParserRuleReturnScope<object, IToken> derivedTypeSpecification()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        STgrammarParser.nongenericTypeName_return nongenericTypeName1 = null;
        AstParserRuleReturnScope<object, IToken> initialValue1 = null;
        RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
        try
        {
            // Only the typename value of nongenericTypeName is used. Its tree is not added,
            // because the name goes into the DERIVEDSPEC node.
            PushFollow(Follow._nongenericTypeName_in_derivedTypeSpecification2845); nongenericTypeName1 = nongenericTypeName(); PopFollow();
            if (state.failed) return retval;

            // An initial value is optional and is introduced only by ':='.
            if (input.LA(1) == Special_ASSIGN)
            {
                Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_derivedTypeSpecification2849); if (state.failed) return retval;
                PushFollow(Follow._initialValue_in_derivedTypeSpecification2851); initialValue1 = initialValue(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) stream_initialValue.Add(initialValue1.Tree);
            }

            // AST REWRITE: -> ^( DERIVEDSPEC[$nongenericTypeName.typename] ( initialValue )? )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // The node holds the type name and has either no children or one child, the
                // initial value. For example, INT := 5 gives a DERIVEDSPEC for INT with the tree
                // for 5 as its child.
                root_1 = (object)adaptor.BecomeRoot(new DerivedTypeSpecNode(DERIVEDSPEC, nongenericTypeName1 != null ? nongenericTypeName1.typename : null), root_1);
                if (stream_initialValue.HasNext)
                {
                    adaptor.AddChild(root_1, stream_initialValue.NextTree());
                }
                stream_initialValue.Reset();
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "derivedTypeSpecification"

    // $ANTLR start "arrayFieldInitialValue"
    // arrayFieldInitialValue : initialValue -> ^( ARRAYFIELDINITVAL[1] initialValue )
    //   | unsignedInteger Special_L_PAREN initialValue Special_R_PAREN -> ^( ARRAYFIELDINITVAL[$unsignedInteger.data] initialValue ) ;
    [GrammarRule("arrayFieldInitialValue")]
    private AstParserRuleReturnScope<object, IToken> arrayFieldInitialValue()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> initialValue1 = null;
        STgrammarParser.unsignedInteger_return unsignedInteger1 = null;
        RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
        try
        {
            // A repeat count is an integer followed by '('; a lone integer is an initial value.
            int alt = (input.LA(1) == Literal_INTEGER && input.LA(2) == Special_L_PAREN) ? 2 : 1;
            // The repeat count defaults to 1 and is changed only by the counted form.
            decimal arity = 1;
            switch (alt)
            {
                // A plain initial value, including a lone integer such as 3, gets arity 1.
                case 1:
                    PushFollow(Follow._initialValue_in_arrayFieldInitialValue2730); initialValue1 = initialValue(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) stream_initialValue.Add(initialValue1.Tree);
                    break;
                case 2:
                    PushFollow(Follow._unsignedInteger_in_arrayFieldInitialValue2753); unsignedInteger1 = unsignedInteger(); PopFollow();
                    if (state.failed) return retval;
                    Match(input, Special_L_PAREN, Follow._Special_L_PAREN_in_arrayFieldInitialValue2755); if (state.failed) return retval;
                    PushFollow(Follow._initialValue_in_arrayFieldInitialValue2757); initialValue1 = initialValue(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) stream_initialValue.Add(initialValue1.Tree);
                    Match(input, Special_R_PAREN, Follow._Special_R_PAREN_in_arrayFieldInitialValue2759); if (state.failed) return retval;
                    // The counted form 3(0) sets arity to 3 and makes 0 the child. If the
                    // unsignedInteger result is missing, arity becomes zero.
                    if (state.backtracking == 0) arity = unsignedInteger1 != null ? unsignedInteger1.data : decimal.Zero;
                    break;
            }

            // AST REWRITE: -> ^( ARRAYFIELDINITVAL[arity] initialValue )
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // Both forms produce the same node shape: the arity stored in the node and one
                // initialValue child.
                root_1 = (object)adaptor.BecomeRoot(new ArrayFieldInitalValueNode(ARRAYFIELDINITVAL, arity), root_1);
                adaptor.AddChild(root_1, stream_initialValue.NextTree());
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "arrayFieldInitialValue"

    // $ANTLR start "realLiteral"
    // realLiteral : a= real -> CONSTANT[$a.data]
    //   | realTypeName Special_HASH ( b= real | c= IDENTIFIER | Special_PLUS d= IDENTIFIER | Special_MINUS e= IDENTIFIER )
    //   -> CONSTANT[$realTypeName.typename, value] ;
    [GrammarRule("realLiteral")]
    private AstParserRuleReturnScope<object, IToken> realLiteral()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        STgrammarParser.real_return a = null;
        STgrammarParser.realTypeName_return realTypeName1 = null;
        // Pushes a description of the construct onto m_Paraphrases for the span of this rule. It
        // is popped after a successful, non-backtracking parse.
        m_Paraphrases.Push("typed real literal");
        try
        {
            double? value = null;
            int LA_0 = input.LA(1);
            // Only REAL or LREAL starts the typed form. Any other first token goes to the untyped
            // branch, where real() reports its own error.
            if (LA_0 == Keyword_REAL || LA_0 == Keyword_LREAL)
            {
                PushFollow(Follow._realTypeName_in_realLiteral2174); realTypeName1 = realTypeName(); PopFollow();
                if (state.failed) return retval;
                Match(input, Special_HASH, Follow._Special_HASH_in_realLiteral2176); if (state.failed) return retval;

                int LA_1 = input.LA(1);
                // A real literal, or a sign followed directly by a real literal, goes to real().
                // This test comes before the sign branches, so REAL#-2.5 is parsed by real() and
                // never tries to match an identifier after '-'.
                if (LA_1 == Literal_REAL || ((LA_1 == Special_PLUS || LA_1 == Special_MINUS) && input.LA(2) == Literal_REAL))
                {
                    PushFollow(Follow._real_in_realLiteral2195); a = real(); PopFollow();
                    if (state.failed) return retval;
                    if (state.backtracking == 0) value = a != null ? a.data : null;
                }
                else if (LA_1 == IDENTIFIER)
                {
                    IToken c = (IToken)Match(input, IDENTIFIER, Follow._IDENTIFIER_in_realLiteral2221); if (state.failed) return retval;
                    // After '#', an identifier's text is converted by
                    // NumericConversion.ParseDouble instead of being read as a name.
                    if (state.backtracking == 0) value = FrontendHelpers.NumericConversion.ParseDouble(this, c.Text, null);
                }
                else if (LA_1 == Special_PLUS)
                {
                    Match(input, Special_PLUS, Follow._Special_PLUS_in_realLiteral2239); if (state.failed) return retval;
                    IToken d = (IToken)Match(input, IDENTIFIER, Follow._IDENTIFIER_in_realLiteral2242); if (state.failed) return retval;
                    if (state.backtracking == 0) value = FrontendHelpers.NumericConversion.ParseDouble(this, d.Text, null);
                }
                else if (LA_1 == Special_MINUS)
                {
                    Match(input, Special_MINUS, Follow._Special_MINUS_in_realLiteral2262); if (state.failed) return retval;
                    IToken e = (IToken)Match(input, IDENTIFIER, Follow._IDENTIFIER_in_realLiteral2264); if (state.failed) return retval;
                    // A '-' before an identifier negates the converted value. '+' converts it
                    // unchanged.
                    if (state.backtracking == 0) value = -FrontendHelpers.NumericConversion.ParseDouble(this, e.Text, null);
                }
                else
                {
                    // Any other token after '#' has no alternative. REAL#5 ends here, because a
                    // Literal_INTEGER is neither a real literal nor an identifier.
                    if (state.backtracking > 0) { state.failed = true; return retval; }
                    throw new NoViableAltException("", 0, 1, input);
                }
            }
            else
            {
                // An untyped real leaves realTypeName1 null, so the constant is built with a null
                // type name.
                PushFollow(Follow._real_in_realLiteral2157); a = real(); PopFollow();
                if (state.failed) return retval;
                if (state.backtracking == 0) value = a != null ? a.data : null;
            }

            // AST REWRITE: -> CONSTANT[typename, value]
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // A missing value becomes 0.0. The type name comes from realTypeName only for the
                // typed form.
                root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, realTypeName1 != null ? realTypeName1.typename : null, value ?? 0.0), root_1);
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
            if (state.backtracking == 0)
            {
                // This pop balances the push made at the start of the rule.
                m_Paraphrases.Pop();
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "realLiteral"

    // $ANTLR start "bitstringLiteral"
    // bitstringLiteral : bitStringTypeName Special_HASH ( unsignedInteger | binaryInteger | octalInteger | hexInteger )
    //   -> CONSTANT[$bitStringTypeName.typename, value] | Keyword_TRUE -> CONSTANT[bool, 1] | Keyword_FALSE -> CONSTANT[bool, 0] ;
    [GrammarRule("bitstringLiteral")]
    private AstParserRuleReturnScope<object, IToken> bitstringLiteral()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        STgrammarParser.bitStringTypeName_return bitStringTypeName1 = null;
        // Pushes this construct's description, which stays on m_Paraphrases until the pop after a
        // successful, non-backtracking parse.
        m_Paraphrases.Push("typed bit string literal");
        try
        {
            string[] typename = null;
            decimal value = 0;
            int LA_0 = input.LA(1);
            // TRUE and FALSE need no '#' form. They become BOOL constants with the values 1 and 0.
            if (LA_0 == Keyword_TRUE)
            {
                Match(input, Keyword_TRUE, Follow._Keyword_TRUE_in_bitstringLiteral2114); if (state.failed) return retval;
                // The BOOL type name is built here as a one-element array, the same shape that
                // bitStringTypeName returns for the typed form.
                typename = new string[] { STLib.ElementaryType.BOOL };
                value = 1;
            }
            else if (LA_0 == Keyword_FALSE)
            {
                Match(input, Keyword_FALSE, Follow._Keyword_FALSE_in_bitstringLiteral2130); if (state.failed) return retval;
                typename = new string[] { STLib.ElementaryType.BOOL };
                value = 0;
            }
            else if (LA_0 == Keyword_BOOL || LA_0 == Keyword_BYTE || LA_0 == Keyword_WORD || LA_0 == Keyword_DWORD || LA_0 == Keyword_LWORD)
            {
                // A bit-string type name must be followed by '#' and then one integer literal. For
                // example, WORD#10 takes the Literal_INTEGER branch below.
                PushFollow(Follow._bitStringTypeName_in_bitstringLiteral2067); bitStringTypeName1 = bitStringTypeName(); PopFollow();
                if (state.failed) return retval;
                Match(input, Special_HASH, Follow._Special_HASH_in_bitstringLiteral2069); if (state.failed) return retval;
                if (state.backtracking == 0) typename = bitStringTypeName1 != null ? bitStringTypeName1.typename : null;
                // The literal's token type alone selects which integer rule converts it. Whichever
                // rule runs, the result is stored as a decimal.
                switch (input.LA(1))
                {
                    case Literal_INTEGER:
                        {
                            PushFollow(Follow._unsignedInteger_in_bitstringLiteral2074); var r = unsignedInteger(); PopFollow();
                            if (state.failed) return retval;
                            if (state.backtracking == 0) value = r != null ? r.data : decimal.Zero;
                        }
                        break;
                    case Literal_BININTEGER:
                        {
                            PushFollow(Follow._binaryInteger_in_bitstringLiteral2082); var r = binaryInteger(); PopFollow();
                            if (state.failed) return retval;
                            if (state.backtracking == 0) value = r != null ? r.data : decimal.Zero;
                        }
                        break;
                    case Literal_OCTINTEGER:
                        {
                            PushFollow(Follow._octalInteger_in_bitstringLiteral2089); var r = octalInteger(); PopFollow();
                            if (state.failed) return retval;
                            if (state.backtracking == 0) value = r != null ? r.data : decimal.Zero;
                        }
                        break;
                    case Literal_HEXINTEGER:
                        {
                            PushFollow(Follow._hexInteger_in_bitstringLiteral2096); var r = hexInteger(); PopFollow();
                            if (state.failed) return retval;
                            if (state.backtracking == 0) value = r != null ? r.data : decimal.Zero;
                        }
                        break;
                    // A token after '#' that is not one of the four integer literal kinds cannot
                    // follow the type name, so the literal fails here.
                    default:
                        if (state.backtracking > 0) { state.failed = true; return retval; }
                        throw new NoViableAltException("", 0, 1, input);
                }
            }
            else
            {
                // Any first token other than TRUE, FALSE or a bit-string type name fails before
                // anything is consumed.
                if (state.backtracking > 0) { state.failed = true; return retval; }
                throw new NoViableAltException("", 0, 0, input);
            }

            // AST REWRITE: -> CONSTANT[typename, value]
            if (state.backtracking == 0)
            {
                retval.Tree = root_0;
                root_0 = (object)adaptor.Nil();
                object root_1 = (object)adaptor.Nil();
                // Every alternative produces a single CONSTANT node carrying the type name array
                // and the decimal value, with no children.
                root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, typename, value), root_1);
                adaptor.AddChild(root_0, root_1);
                retval.Tree = root_0;
            }

            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
            if (state.backtracking == 0)
            {
                m_Paraphrases.Pop();
            }
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        return retval;
    }
    // $ANTLR end "bitstringLiteral"
}
}
