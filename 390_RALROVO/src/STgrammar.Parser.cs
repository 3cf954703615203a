/*
 * Recognizes the case-list and statement-list parts of a Structured Text grammar with the Antlr
 * runtime, turning the token stream into AST nodes through the shared tree adaptor. caseList reads
 * comma-separated elements. Each element is parsed by caseListElement, which peeks up to three
 * tokens to choose between a subrange, a signed integer and an enumerated value. statementList
 * repeats statement while its lookahead of up to four tokens predicts another one, and it requires
 * at least one. All rules share the parser's input, state and follow stack: every sub-rule call is
 * wrapped in PushFollow/PopFollow, state.failed aborts the rule, and trees are built only when
 * state.backtracking is zero.
 */
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;


using Antlr.Runtime.Tree;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>
    /// Matches one caseListElement followed by any number of "comma, caseListElement" pairs. For
    /// example, the tokens "1, 3..5, RED" yield three sibling children under one nil root, with the
    /// commas dropped.
    /// </summary>
    [GrammarRule("caseList")]
    private AstParserRuleReturnScope<object, IToken> caseList()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        // Start is captured before anything is consumed, so that SetTokenBoundaries and ErrorNode
        // can both span from the first token of the rule.
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> caseListElement241 = default(AstParserRuleReturnScope<object, IToken>);
        AstParserRuleReturnScope<object, IToken> caseListElement243 = default(AstParserRuleReturnScope<object, IToken>);
        try
        {
            {
                // A nil root gathers the children as a flat list. RulePostProcessing later
                // collapses it, so a single element comes back as its own node rather than wrapped
                // in a list.
                root_0 = (object)adaptor.Nil();
                // The pushed follow set tells error recovery which tokens may come after this
                // element. It must be popped right after the call, or the follow stack would go
                // out of balance for later rules.
                PushFollow(STgrammarParser.Follow._caseListElement_in_caseList5923);
                caseListElement241 = caseListElement();
                PopFollow();
                // While backtracking, a failing sub-rule only sets state.failed. Returning at once
                // leaves retval without Stop or Tree, and the caller checks the same flag.
                if (state.failed)
                    return retval;
                // Children are attached only outside backtracking, because a speculative parse is
                // thrown away whether it succeeds or not.
                if (state.backtracking == 0)
                    adaptor.AddChild(root_0, caseListElement241.Tree);
                try
                {
                    while (true)
                    {
                        int alt166 = 2;
                        // A single token of lookahead drives the loop. A comma means another
                        // element follows, and any other token ends the list, so "1, 2 :" stops
                        // before the colon.
                        alt166 = ((Antlr.Runtime.IIntStream)input).LA(1) == Special_COMMA ? 1 : 2;
                        if (alt166 != 1)
                            break;

                        // The comma is matched and discarded; it never becomes a tree node.
                        _ = (IToken)Match(input, Special_COMMA, STgrammarParser.Follow._Special_COMMA_in_caseList5926);
                        if (state.failed)
                            return retval;
                        PushFollow(STgrammarParser.Follow._caseListElement_in_caseList5929);
                        caseListElement243 = caseListElement();
                        PopFollow();
                        if (state.failed)
                            return retval;
                        if (state.backtracking == 0)
                            adaptor.AddChild(root_0, caseListElement243.Tree);
                    }
                }
                finally
                {
                }

            }

            // LT(-1) is the last token consumed, so for "1, 2" Stop is the token for 2.
            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                // The post-processed tree is given the token range from Start to Stop, so later
                // stages can map the node back to the source.
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }

        }

        catch (RecognitionException re)
        {
            // On a mismatch the error is reported and Recover skips tokens to resynchronize. The
            // result then becomes an error node spanning Start to the last consumed token, so the
            // caller still receives a tree.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }


        finally
        {
        }
        return retval;

    }

    /// <summary>
    /// These are empty, overridable tracing hooks. Because of the Conditional attribute, any call
    /// to them is compiled away unless ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_caseListElement() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_caseListElement() { }

    // $ANTLR end "caseList"

    // $ANTLR start "caseListElement"
    // StructuredTextParsers.g:180:1: caseListElement : ( subrange | signedIntegerLiteral | enumeratedValueWithUnknownTypeAllowed );
    [GrammarRule("caseListElement")]
    private AstParserRuleReturnScope<object, IToken> caseListElement()
    {
        // The kind of element is predicted before any token is consumed, and then exactly one of
        // the three sub-rules runs. Each alternative creates its own nil root.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> subrange244 = default(AstParserRuleReturnScope<object, IToken>);
        AstParserRuleReturnScope<object, IToken> signedIntegerLiteral245 = default(AstParserRuleReturnScope<object, IToken>);
        AstParserRuleReturnScope<object, IToken> enumeratedValueWithUnknownTypeAllowed246 = default(AstParserRuleReturnScope<object, IToken>);

        try
        {
            // StructuredTextParsers.g:181:2: ( subrange | signedIntegerLiteral | enumeratedValueWithUnknownTypeAllowed )
            int alt167 = 3;
            {
                // A leading + or - must be followed by an integer literal, and the third token
                // then decides the alternative. A bare integer is decided by the second token, and
                // an identifier always means an enumerated value. For example, "-3..3" picks
                // subrange, "-3," picks signed integer, and "4:" picks signed integer.
                int LA167 = ((IIntStream)input).LA(1);
                switch (LA167)
                {
                    case Special_PLUS:
                        if (((IIntStream)input).LA(2) == Literal_INTEGER)
                        {
                            int LA167_5 = ((IIntStream)input).LA(3);
                            // A DOUBLE_PERIOD after the number makes it the low bound of a
                            // subrange. Token types numerically from Special_COLON through
                            // Special_COMMA, both ends included, make it a single signed value.
                            if (LA167_5 == Special_DOUBLE_PERIOD)
                                alt167 = 1;
                            else if (LA167_5 >= Special_COLON && LA167_5 <= Special_COMMA)
                                alt167 = 2;
                            else
                            {
                                // While backtracking, a dead end only marks state.failed so that
                                // the enclosing speculative parse can try another path. Outside
                                // backtracking the code throws, and the catch below reports the
                                // error and recovers.
                                if (state.backtracking > 0)
                                {
                                    state.failed = true;
                                    return retval;
                                }
                                // The state-number argument records where the prediction failed: 0
                                // for an unexpected first token, 1 or 2 for a sign with no integer
                                // after it, and 3 for an unusable token after the number.
                                throw new NoViableAltException("", Keyword_INTERFACE, 3, input);
                            }
                        }
                        else
                        {
                            // A sign that is not followed by an integer literal, such as "+ x",
                            // matches no alternative.
                            if (state.backtracking > 0)
                            {
                                state.failed = true;
                                return retval;
                            }
                            throw new NoViableAltException("", Keyword_INTERFACE, 1, input);
                        }
                        break;
                    // This makes the same checks as the plus branch. Only the state number
                    // reported for a missing integer differs: 2 here, 1 there.
                    case Special_MINUS:
                        if (((IIntStream)input).LA(2) == Literal_INTEGER)
                        {
                            int LA167_13 = ((IIntStream)input).LA(3);
                            if (LA167_13 == Special_DOUBLE_PERIOD)
                                alt167 = 1;
                            else if (LA167_13 >= Special_COLON && LA167_13 <= Special_COMMA)
                                alt167 = 2;
                            else
                            {
                                if (state.backtracking > 0)
                                {
                                    state.failed = true;
                                    return retval;
                                }
                                throw new NoViableAltException("", Keyword_INTERFACE, 3, input);
                            }
                        }
                        else
                        {
                            if (state.backtracking > 0)
                            {
                                state.failed = true;
                                return retval;
                            }
                            throw new NoViableAltException("", Keyword_INTERFACE, 2, input);
                        }
                        break;
                    // An unsigned integer has one token fewer, so the deciding token is LA(2)
                    // instead of LA(3).
                    case Literal_INTEGER:
                        {
                            int LA167_19 = ((IIntStream)input).LA(2);
                            if (LA167_19 == Special_DOUBLE_PERIOD)
                                alt167 = 1;
                            else if (LA167_19 >= Special_COLON && LA167_19 <= Special_COMMA)
                                alt167 = 2;
                            else
                            {
                                if (state.backtracking > 0)
                                {
                                    state.failed = true;
                                    return retval;
                                }
                                throw new NoViableAltException("", Keyword_INTERFACE, 3, input);
                            }
                        }
                        break;
                    // An identifier needs no further lookahead; the enumerated-value rule handles
                    // the rest.
                    case IDENTIFIER:
                        alt167 = 3;
                        break;
                    // Any other first token cannot start a case element, and that includes a real
                    // literal.
                    default:
                        if (state.backtracking > 0)
                        {
                            state.failed = true;
                            return retval;
                        }
                        throw new NoViableAltException("", Keyword_INTERFACE, 0, input);
                }
            }

            // Exactly one branch runs, matching the alternative predicted above; alt167 cannot
            // still be unset here because every failing path has already returned or thrown.
            switch (alt167)
            {
                case 1:
                    // StructuredTextParsers.g:181:4: subrange
                    {
                        root_0 = (object)adaptor.Nil();
                        PushFollow(STgrammarParser.Follow._subrange_in_caseListElement5942);
                        subrange244 = subrange();
                        PopFollow();
                        if (state.failed)
                            return retval;
                        if (state.backtracking == 0)
                            adaptor.AddChild(root_0, subrange244.Tree);

                    }
                    break;
                case 2:
                    // StructuredTextParsers.g:182:4: signedIntegerLiteral
                    {
                        root_0 = (object)adaptor.Nil();
                        PushFollow(STgrammarParser.Follow._signedIntegerLiteral_in_caseListElement5946);
                        signedIntegerLiteral245 = signedIntegerLiteral();
                        PopFollow();
                        if (state.failed)
                            return retval;
                        if (state.backtracking == 0)
                            adaptor.AddChild(root_0, signedIntegerLiteral245.Tree);

                    }
                    break;
                case 3:
                    // StructuredTextParsers.g:183:4: enumeratedValueWithUnknownTypeAllowed
                    {
                        root_0 = (object)adaptor.Nil();
                        PushFollow(STgrammarParser.Follow._enumeratedValueWithUnknownTypeAllowed_in_caseListElement5950);
                        enumeratedValueWithUnknownTypeAllowed246 = enumeratedValueWithUnknownTypeAllowed();
                        PopFollow();
                        if (state.failed)
                            return retval;
                        if (state.backtracking == 0)
                            adaptor.AddChild(root_0, enumeratedValueWithUnknownTypeAllowed246.Tree);

                    }
                    break;

            }
            // Stop is the last token the chosen sub-rule consumed.
            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }

        }

        catch (RecognitionException re)
        {
            // Recovery works as in caseList: the error is reported, tokens are resynchronized, and
            // an error node replaces the tree.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }


        finally
        {
        }
        return retval;

    }

    /// <summary>
    /// These are trace hooks for statementList and are compiled away unless ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_statementList() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_statementList() { }

    // $ANTLR start "statementList"
    // StructuredTextParsers.g:186:1: statementList : ( statement )+ ;
    [GrammarRule("statementList")]
    private AstParserRuleReturnScope<object, IToken> statementList()
    {
        // Matches one or more statements. The loop continues while lookahead predicts that a
        // statement starts, and stops at the first token that cannot begin one, such as
        // Keyword_END_CASE appearing as the first token.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;
        AstParserRuleReturnScope<object, IToken> statement247 = default(AstParserRuleReturnScope<object, IToken>);

        // Holds a fixed set of token types that the prediction below accepts at its deeper
        // lookahead positions. This set is wider than the single-token starters in the main
        // switch: it also contains Keyword_END_CASE, Keyword_UNTIL, Special_SET_ASSIGN,
        // Special_PERIOD and Literal_INTEGER, among others.
        bool IsStatementFollower(int tokenType)
        {
            switch (tokenType)
            {
                case IDENTIFIER:
                case 59:
                case 72:
                case Keyword_BYTE:
                case Keyword_CASE:
                case Keyword_DINT:
                case Keyword_DWORD:
                case 83:
                case 84:
                case Keyword_END_CASE:
                case 88:
                case 92:
                case Keyword_END_WHILE:
                case Keyword_EXIT:
                case 108:
                case 110:
                case 115:
                case 118:
                case Keyword_LINT:
                case Keyword_LREAL:
                case 127:
                case 129:
                case 135:
                case 142:
                case 144:
                case 147:
                case 151:
                case 154:
                case 157:
                case 161:
                case Keyword_UDINT:
                case 165:
                case 166:
                case Keyword_UNTIL:
                case 169:
                case 181:
                case 183:
                case Keyword_XOR:
                case 186:
                case 187:
                case 188:
                case 189:
                case 190:
                case 191:
                case Literal_INTEGER:
                case 193:
                case 194:
                case 195:
                case Literal_LTIME_OF_DAY:
                case Literal_OCTINTEGER:
                case Literal_REAL:
                case Literal_TIME_OF_DAY:
                case 225:
                case 228:
                case Special_L_BRACKET:
                case 238:
                case Special_MINUS:
                case Special_PERIOD:
                case Special_PLUS:
                case Special_RESET_ASSIGN:
                case Special_SEMICOLON:
                case Special_SET_ASSIGN:
                    return true;
                // Any unlisted token type returns false. At a lookahead position this leaves
                // alt168 at 2, which ends the loop or causes the early-exit error.
                default:
                    return false;
            }
        }

        try
        {
            // StructuredTextParsers.g:187:2: ( ( statement )+ )
            // StructuredTextParsers.g:187:4: ( statement )+
            {
                // All statements become flat siblings under this nil root.
                root_0 = (object)adaptor.Nil();
                // StructuredTextParsers.g:187:4: ( statement )+
                int cnt168 = 0;
                try
                {
                    while (true)
                    {
                        // alt168 starts at 2, meaning "exit". Only a case below that recognizes
                        // the start of a statement sets it to 1.
                        int alt168 = 2;
                        {
                            int LA168 = ((IIntStream)input).LA(1);
                            switch (LA168)
                            {
                                // After a leading +, a real literal is accepted at once, but an
                                // integer is accepted only when the third token is in the follower
                                // set. For example, "+ 5 ;" has SEMICOLON third and enters
                                // statement, while "+ x" leaves alt168 at 2.
                                case Special_PLUS:
                                    {
                                        int LA168_1 = ((IIntStream)input).LA(2);
                                        if (LA168_1 == Literal_INTEGER)
                                        {
                                            if (IsStatementFollower(((IIntStream)input).LA(3)))
                                                alt168 = 1;
                                        }
                                        else if (LA168_1 == Literal_REAL)
                                        {
                                            alt168 = 1;
                                        }
                                    }
                                    break;
                                // This applies the same rule as for +: a real literal after - is
                                // enough, and an integer needs a follower as the third token.
                                case Special_MINUS:
                                    {
                                        int LA168_2 = ((IIntStream)input).LA(2);
                                        if (LA168_2 == Literal_INTEGER)
                                        {
                                            if (IsStatementFollower(((IIntStream)input).LA(3)))
                                                alt168 = 1;
                                        }
                                        else if (LA168_2 == Literal_REAL)
                                        {
                                            alt168 = 1;
                                        }
                                    }
                                    break;
                                // A bare integer literal starts a statement only if the very next
                                // token is in the follower set.
                                case Literal_INTEGER:
                                    if (IsStatementFollower(((IIntStream)input).LA(2)))
                                        alt168 = 1;
                                    break;
                                // An identifier is judged by the token after it. After
                                // Special_PERIOD the third token decides. After token type 234, an
                                // IDENTIFIER and then a follower are required, which takes four
                                // tokens of lookahead. Otherwise the second token itself must be
                                // in the follower set.
                                case IDENTIFIER:
                                    {
                                        int LA168_4 = ((IIntStream)input).LA(2);
                                        if (LA168_4 == Special_PERIOD)
                                        {
                                            if (IsStatementFollower(((IIntStream)input).LA(3)))
                                                alt168 = 1;
                                        }
                                        else if (LA168_4 == 234)
                                        {
                                            if (((IIntStream)input).LA(3) == IDENTIFIER && IsStatementFollower(((IIntStream)input).LA(4)))
                                                alt168 = 1;
                                        }
                                        else if (IsStatementFollower(LA168_4))
                                        {
                                            alt168 = 1;
                                        }
                                    }
                                    break;
                                // These token types start a statement on their own, with no
                                // further lookahead.
                                case 59:
                                case 72:
                                case Keyword_BYTE:
                                case Keyword_CASE:
                                case Keyword_DINT:
                                case Keyword_DWORD:
                                case Keyword_EXIT:
                                case 108:
                                case 110:
                                case 115:
                                case 118:
                                case Keyword_LINT:
                                case Keyword_LREAL:
                                case 127:
                                case 129:
                                case 135:
                                case 142:
                                case 144:
                                case 147:
                                case 151:
                                case 154:
                                case 157:
                                case 161:
                                case Keyword_UDINT:
                                case 165:
                                case 166:
                                case 169:
                                case 181:
                                case 183:
                                case Keyword_XOR:
                                case 186:
                                case 187:
                                case 188:
                                case 189:
                                case 190:
                                case 191:
                                case 193:
                                case 194:
                                case 195:
                                case Literal_LTIME_OF_DAY:
                                case Literal_OCTINTEGER:
                                case Literal_REAL:
                                case Literal_TIME_OF_DAY:
                                case 238:
                                case Special_SEMICOLON:
                                    alt168 = 1;
                                    break;
                            }
                        }

                        // A predicted statement is parsed and, outside backtracking, attached as
                        // the next sibling.
                        if (alt168 == 1)
                        {
                            // StructuredTextParsers.g:187:4: statement
                            PushFollow(STgrammarParser.Follow._statement_in_statementList5959);
                            statement247 = statement();
                            PopFollow();
                            // A failed speculative statement aborts the whole list, leaving the
                            // return scope without Stop or Tree.
                            if (state.failed)
                                return retval;
                            if (state.backtracking == 0)
                                adaptor.AddChild(root_0, statement247.Tree);
                        }
                        else
                        {
                            // Once one statement has been read, a token that starts none ends the
                            // list normally. With zero statements the rule fails: while
                            // backtracking it sets state.failed, and otherwise it throws
                            // EarlyExitException, which the catch below reports.
                            if (cnt168 >= 1)
                                break;
                            if (state.backtracking > 0)
                            {
                                state.failed = true;
                                return retval;
                            }
                            EarlyExitException eee1686 = new EarlyExitException(Keyword_INTERVAL, input);
                            throw eee1686;
                        }
                        // cnt168 is used only to tell "none yet" from "at least one" in the exit
                        // check above.
                        cnt168++;
                    }
                }
                finally
                {
                }

            }

            // Stop is the last token of the last statement parsed.
            retval.Stop = input.LT(-1);
            if (state.backtracking == 0)
            {
                // The collapsed tree is given the token span of the whole list, so a single
                // statement is returned as its own node.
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


        finally
        {
        }
        return retval;

    }

    /// <summary>
    /// These are trace hooks for forStatement, with empty bodies that subclasses may override;
    /// calls to them compile only when ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_forStatement() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_forStatement() { }
}
}
