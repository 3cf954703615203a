/*
 * Parses the postfix and primary levels of the structured-text expression grammar into AST trees,
 * using the ANTLR runtime inside the partial STgrammarParser class. postfixOperExpression parses
 * one primaryExpression and then loops over any run of dereference, call, index and field-access
 * suffixes. On each pass it makes the tree built so far the first child of a new operator node, so
 * a chain nests from the left. primaryExpression chooses among constant, enumeratedValue,
 * objectAccess and a parenthesized orExpression, using up to three tokens of lookahead and, for
 * one identifier pattern, syntactic predicates. Both rules share the parser's input, state and
 * adaptor: trees are built only while state.backtracking is zero, and under backtracking a
 * mismatch sets state.failed and returns instead of throwing.
 */
#pragma warning disable 168, 219

#pragma warning disable 162

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using Antlr.Runtime;
using Hashtable = System.Collections.Hashtable;
using Exception = System.Exception;
using RALROVO.SharkPLC.Compiler;

using Antlr.Runtime.Tree;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Ast.Declaration;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    // $ANTLR start "postfixOperExpression"
    // STCodeParser\\STgrammar.g:718:1: postfixOperExpression : primaryExpression ( Special_DEREF -> ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression ) | Special_L_PAREN ( paramAssignments )? Special_R_PAREN -> ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? ) | Special_L_BRACKET indexAccess Special_R_BRACKET -> ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess ) | Special_PERIOD ( simpleIdentifier )? -> ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression ) )* ;
    [GrammarRule("postfixOperExpression")]
    private AstParserRuleReturnScope<object, IToken> postfixOperExpression()
    {
        // retval carries the Start token, Stop token and Tree that the caller reads. Start is the
        // first token of the whole postfix chain, and it is reused as the position of every
        // operator node built below.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        // root_0 holds the tree built so far. The primary step and each later loop pass replace it
        // with a new nil root whose only child is the newest tree.
        object root_0 = null;

        // Each token label keeps only its latest match, so on later loop passes the earlier token
        // is overwritten.
        IToken Special_DEREF4 = null;
        IToken Special_L_PAREN5 = null;
        IToken Special_R_PAREN7 = null;
        IToken Special_L_BRACKET8 = null;
        IToken Special_R_BRACKET10 = null;
        IToken Special_PERIOD11 = null;
        AstParserRuleReturnScope<object, IToken> primaryExpression3 = null;

        // The identifier result is reset before each field-access pass, so a name read on an
        // earlier pass cannot be reused by a later period that has no identifier after it.
        STgrammarParser.simpleIdentifier_return simpleIdentifier12 = default;

        AstParserRuleReturnScope<object, IToken> paramAssignments6 = null;

        AstParserRuleReturnScope<object, IToken> indexAccess9 = null;


        // These streams buffer matched tokens and subtrees for the rewrites. Only the
        // primaryExpression, paramAssignments and indexAccess subtree streams are read back, so
        // punctuation tokens never appear in the resulting tree.
        RewriteRuleTokenStream stream_Special_PERIOD = new RewriteRuleTokenStream(adaptor, "token Special_PERIOD");
        RewriteRuleTokenStream stream_Special_R_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_R_PAREN");
        RewriteRuleTokenStream stream_Special_DEREF = new RewriteRuleTokenStream(adaptor, "token Special_DEREF");
        RewriteRuleTokenStream stream_Special_L_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_L_PAREN");
        RewriteRuleTokenStream stream_Special_R_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_R_BRACKET");
        RewriteRuleTokenStream stream_Special_L_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_L_BRACKET");
        RewriteRuleSubtreeStream stream_primaryExpression = new RewriteRuleSubtreeStream(adaptor, "rule primaryExpression");
        RewriteRuleSubtreeStream stream_indexAccess = new RewriteRuleSubtreeStream(adaptor, "rule indexAccess");
        RewriteRuleSubtreeStream stream_paramAssignments = new RewriteRuleSubtreeStream(adaptor, "rule paramAssignments");
        RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor, "rule simpleIdentifier");
        // The outer try/finally pairs DebugEnterRule with DebugExitRule, so a debug listener sees
        // the rule exit even when an early return is taken on failure.
        try { DebugEnterRule(GrammarFileName, "postfixOperExpression");
        try
        {
            // STCodeParser\STgrammar.g:719:2: ( primaryExpression ( Special_DEREF -> ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression ) | Special_L_PAREN ( paramAssignments )? Special_R_PAREN -> ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? ) | Special_L_BRACKET indexAccess Special_R_BRACKET -> ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess ) | Special_PERIOD ( simpleIdentifier )? -> ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression ) )* )
            // STCodeParser\STgrammar.g:720:2: primaryExpression ( Special_DEREF -> ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression ) | Special_L_PAREN ( paramAssignments )? Special_R_PAREN -> ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? ) | Special_L_BRACKET indexAccess Special_R_BRACKET -> ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess ) | Special_PERIOD ( simpleIdentifier )? -> ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression ) )*
            {
                // PushFollow records this call site's follow set for error recovery inside
                // primaryExpression, and PopFollow removes it after the call returns.
                PushFollow(Follow._primaryExpression_in_postfixOperExpression5089);
                primaryExpression3 = primaryExpression();

                PopFollow();
                // Under backtracking a failed subrule sets state.failed instead of throwing.
                // Returning at once passes that failure up through the same flag and leaves retval
                // without a tree.
                if (state.failed) return retval;
                // Subtrees are buffered only when not backtracking, because trial parses for
                // predicates must build nothing.
                if (state.backtracking == 0) stream_primaryExpression.Add(primaryExpression3.Tree);

                if (state.backtracking == 0)
                {
                    // AST REWRITE
                    // elements:          primaryExpression
                    // token labels:      
                    // rule labels:       retval
                    // token list labels: 
                    // rule list labels:  
                    // wildcard labels: 
                    retval.Tree = root_0;
                    // Every rewrite opens a stream over the current retval.Tree. Only the suffix
                    // rewrites read from it, to take the tree built so far.
                    var stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                    // The primary tree becomes the only child of a fresh nil root, and that root
                    // is the starting value of root_0 for the suffix loop. With no suffix,
                    // RulePostProcessing later reduces it to the primary tree itself.
                    root_0 = adaptor.Nil();
                    adaptor.AddChild(root_0, stream_primaryExpression.NextTree());

                    retval.Tree = root_0;
                }

                // STCodeParser\STgrammar.g:722:3: ( Special_DEREF -> ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression ) | Special_L_PAREN ( paramAssignments )? Special_R_PAREN -> ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? ) | Special_L_BRACKET indexAccess Special_R_BRACKET -> ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess ) | Special_PERIOD ( simpleIdentifier )? -> ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression ) )*
                try { DebugEnterSubRule(101);
                // more101 stays true until prediction finds no further suffix, so the rule accepts
                // any number of suffixes, including none.
                bool more101 = true;
                while (more101)
                {
                    // Predictions 1 to 4 select dereference, call, index and field access. Any
                    // other value goes to the default branch and ends the loop.
                    int alt101 = 5;
                    try { DebugEnterDecision(101, decisionCanBacktrack[101]);
                    try
                    {
                        // dfa101 predicts the next alternative from lookahead alone, without
                        // consuming input. A NoViableAltException is sent to the debug listener
                        // and rethrown, to be handled by the rule's outer catch.
                        alt101 = dfa101.Predict(input);
                    }
                    catch (NoViableAltException nvae)
                    {
                        DebugRecognitionException(nvae);
                        throw;
                    }
                    } finally { DebugExitDecision(101); }

                    // Each case matches its own tokens and then, when not backtracking, rebuilds
                    // root_0 around a new operator node.
                    switch (alt101)
                    {
                        case 1:
                            // STCodeParser\STgrammar.g:723:6: Special_DEREF
                            {
                                DebugLocation(723, 6);
                                // Match consumes the dereference token or fails. Under
                                // backtracking a failure sets state.failed, which the next line
                                // checks.
                                Special_DEREF4 = (IToken)this.Match(input, Special_DEREF, Follow._Special_DEREF_in_postfixOperExpression5104);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_DEREF.Add(Special_DEREF4);


                                if (state.backtracking == 0)
                                {
                                    // AST REWRITE
                                    // elements:          postfixOperExpression, DerefOperNode
                                    // token labels:      
                                    // rule labels:       retval
                                    // token list labels: 
                                    // rule list labels:  
                                    // wildcard labels: 
                                    retval.Tree = root_0;
                                    var stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                                    // Just before this line, root_0 was copied into retval.Tree,
                                    // so stream_retval yields the whole tree built so far. That
                                    // tree becomes the only child of the new DerefOperNode. For
                                    // p^^, the second pass gives Deref(Deref(p)).
                                    root_0 = adaptor.Nil();
                                    // 724:6: -> ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression )
                                    {
                                        // STCodeParser\STgrammar.g:725:9: ^( DerefOperNode[EXPPOSTFIX, $start] $postfixOperExpression )
                                        {
                                            object root_1 = adaptor.Nil();
                                            // BecomeRoot on an empty nil root makes the new node
                                            // the root. The node is positioned at retval.Start,
                                            // the first token of the chain, not at the dereference
                                            // token.
                                            root_1 = adaptor.BecomeRoot((object)new DerefOperNode(EXPPOSTFIX, ((ParserRuleReturnScope<IToken>)retval).Start), root_1);
                                            adaptor.AddChild(root_1, stream_retval.NextTree());

                                            adaptor.AddChild(root_0, root_1);
                                        }

                                    }

                                    // retval.Tree is updated after every pass, so the next pass's
                                    // stream_retval wraps this newest node.
                                    retval.Tree = root_0;
                                }

                            }
                            break;
                        case 2:
                            // STCodeParser\STgrammar.g:726:6: Special_L_PAREN ( paramAssignments )? Special_R_PAREN
                            {
                                DebugLocation(726, 6);
                                // A call suffix starts with the opening parenthesis. Arguments are
                                // optional, but the closing parenthesis is not.
                                Special_L_PAREN5 = (IToken)this.Match(input, Special_L_PAREN, Follow._Special_L_PAREN_in_postfixOperExpression5124);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_L_PAREN.Add(Special_L_PAREN5);

                                DebugLocation(726, 22);
                                // STCodeParser\STgrammar.g:726:22: ( paramAssignments )?
                                int alt98 = 2;
                                try { DebugEnterSubRule(98);
                                try { DebugEnterDecision(98, decisionCanBacktrack[98]);
                                // paramAssignments is parsed only when the token after the opening
                                // parenthesis is in this set. For any other token, such as the
                                // closing parenthesis in f(), alt98 stays 2 and no arguments are
                                // parsed.
                                switch (input.LA(1))
                                {
                                    case IDENTIFIER:
                                    case Keyword_ADR:
                                    case Keyword_AND:
                                    case Keyword_BOOL:
                                    case 74:
                                    case Keyword_DINT:
                                    case 82:
                                    case 108:
                                    case 118:
                                    case Keyword_LINT:
                                    case Keyword_LREAL:
                                    case 127:
                                    case 129:
                                    case 132:
                                    case 135:
                                    case 142:
                                    case 151:
                                    case 154:
                                    case Keyword_THIS:
                                    case Keyword_TRUE:
                                    case Keyword_UDINT:
                                    case 165:
                                    case Keyword_ULINT:
                                    case 169:
                                    case 183:
                                    case Keyword_XOR:
                                    case 186:
                                    case 187:
                                    case 188:
                                    case 189:
                                    case 190:
                                    case 191:
                                    case 192:
                                    case 193:
                                    case 194:
                                    case 195:
                                    case Literal_LTIME_OF_DAY:
                                    case Literal_OCTINTEGER:
                                    case 199:
                                    case Literal_TIME_OF_DAY:
                                    case Special_L_PAREN:
                                    case Special_MINUS:
                                    case Special_PLUS:
                                        {
                                            alt98 = 1;
                                        }
                                        break;
                                }

                                }
                                finally { DebugExitDecision(98); }
                                switch (alt98)
                                {
                                    case 1:
                                        DebugEnterAlt(1);
                                        // STCodeParser\STgrammar.g:0:0: paramAssignments
                                        {
                                            DebugLocation(726, 22);
                                            PushFollow(Follow._paramAssignments_in_postfixOperExpression5126);
                                            // The argument list is parsed with its own follow set
                                            // pushed, so recovery inside it can stop at the
                                            // closing parenthesis of this call.
                                            paramAssignments6 = paramAssignments();

                                            PopFollow();
                                            if (state.failed) return retval;
                                            if (state.backtracking == 0) stream_paramAssignments.Add(paramAssignments6.Tree);

                                        }
                                        break;

                                }
                                } finally { DebugExitSubRule(98); }

                                DebugLocation(726, 38);
                                // The closing parenthesis is matched whether or not arguments were
                                // parsed. The call node is built only after it has been consumed.
                                Special_R_PAREN7 = (IToken)this.Match(input, Special_R_PAREN, Follow._Special_R_PAREN_in_postfixOperExpression5129);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_R_PAREN.Add(Special_R_PAREN7);


                                if (state.backtracking == 0)
                                {
                                    // AST REWRITE
                                    // elements:          paramAssignments, postfixOperExpression, FunctionInvocationNode
                                    // token labels:      
                                    // rule labels:       retval
                                    // token list labels: 
                                    // rule list labels:  
                                    // wildcard labels: 
                                    retval.Tree = root_0;
                                    var stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                                    root_0 = adaptor.Nil();
                                    // 727:6: -> ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? )
                                    {
                                        // STCodeParser\STgrammar.g:728:9: ^( FunctionInvocationNode[EXPPOSTFIX, $start] $postfixOperExpression ( paramAssignments )? )
                                        {
                                            object root_1 = adaptor.Nil();
                                            // FunctionInvocationNode takes the callee tree as its
                                            // first child and, when arguments were parsed, the
                                            // paramAssignments tree as its second. f() gives a
                                            // node with the callee alone, and f(x)(y) nests the
                                            // first call as the callee of the second.
                                            root_1 = adaptor.BecomeRoot((object)new FunctionInvocationNode(EXPPOSTFIX, ((ParserRuleReturnScope<IToken>)retval).Start), root_1);
                                            adaptor.AddChild(root_1, stream_retval.NextTree());
                                            // STCodeParser\STgrammar.g:729:12: ( paramAssignments )?
                                            if (stream_paramAssignments.HasNext)
                                            {
                                                // HasNext is true only when this pass parsed
                                                // arguments, because the stream is replaced right
                                                // after it is read.
                                                adaptor.AddChild(root_1, stream_paramAssignments.NextTree());
                                            }
                                            // A new stream is started so that a later call on a
                                            // later loop pass reads only its own argument tree,
                                            // or none when it has no arguments.
                                            stream_paramAssignments = new RewriteRuleSubtreeStream(adaptor, "rule paramAssignments");

                                            // The finished call node becomes the only child of the
                                            // new nil root and so of root_0.
                                            adaptor.AddChild(root_0, root_1);
                                        }

                                    }

                                    retval.Tree = root_0;
                                }

                            }
                            break;
                        case 3:
                            // STCodeParser\STgrammar.g:730:6: Special_L_BRACKET indexAccess Special_R_BRACKET
                            {
                                DebugLocation(730, 6);
                                // Index access needs both brackets and an indexAccess between
                                // them. Unlike a call, the index part cannot be empty.
                                Special_L_BRACKET8 = (IToken)this.Match(input, Special_L_BRACKET, Follow._Special_L_BRACKET_in_postfixOperExpression5152);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_L_BRACKET.Add(Special_L_BRACKET8);

                                DebugLocation(730, 24);
                                PushFollow(Follow._indexAccess_in_postfixOperExpression5154);
                                // indexAccess is parsed under its own follow set, which recovery
                                // uses to resynchronise before the closing bracket.
                                indexAccess9 = indexAccess();

                                PopFollow();
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_indexAccess.Add(indexAccess9.Tree);
                                DebugLocation(730, 40);
                                Special_R_BRACKET10 = (IToken)this.Match(input, Special_R_BRACKET, Follow._Special_R_BRACKET_in_postfixOperExpression5156);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_R_BRACKET.Add(Special_R_BRACKET10);


                                if (state.backtracking == 0)
                                {
                                    // AST REWRITE
                                    // elements:          indexAccess, IndexOperNode, postfixOperExpression
                                    // token labels:      
                                    // rule labels:       retval
                                    // token list labels: 
                                    // rule list labels:  
                                    // wildcard labels: 
                                    retval.Tree = root_0;
                                    var stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                                    root_0 = adaptor.Nil();
                                    // 732:6: -> ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess )
                                    {
                                        // STCodeParser\STgrammar.g:733:9: ^( IndexOperNode[EXPPOSTFIX, $start] $postfixOperExpression indexAccess )
                                        {
                                            object root_1 = adaptor.Nil();
                                            // IndexOperNode gets the indexed tree first and the
                                            // index tree second. For a[i][j], the second pass
                                            // nests the first, giving Index(Index(a, i), j).
                                            root_1 = adaptor.BecomeRoot((object)new IndexOperNode(EXPPOSTFIX, ((ParserRuleReturnScope<IToken>)retval).Start), root_1);
                                            adaptor.AddChild(root_1, stream_retval.NextTree());
                                            adaptor.AddChild(root_1, stream_indexAccess.NextTree());

                                            adaptor.AddChild(root_0, root_1);
                                        }

                                    }

                                    // Storing the new root makes this index node the input for any
                                    // further suffix.
                                    retval.Tree = root_0;
                                }

                            }
                            break;
                        case 4:
                            // STCodeParser\STgrammar.g:735:6: Special_PERIOD ( simpleIdentifier )?
                            {
                                DebugLocation(735, 6);
                                // A field-access suffix starts with the period. The name after it
                                // is optional.
                                Special_PERIOD11 = (IToken)this.Match(input, Special_PERIOD, Follow._Special_PERIOD_in_postfixOperExpression5178);
                                if (state.failed) return retval;
                                if (state.backtracking == 0) stream_Special_PERIOD.Add(Special_PERIOD11);

                                DebugLocation(735, 22);
                                // STCodeParser\STgrammar.g:735:22: ( simpleIdentifier )?
                                simpleIdentifier12 = default;
                                int alt99 = 2;
                                try { DebugEnterSubRule(99);
                                try { DebugEnterDecision(99, decisionCanBacktrack[99]);
                                int LA99_0 = input.LA(1);

                                // The identifier is parsed only when the very next token is
                                // IDENTIFIER. Any other token leaves alt99 at 2, and the period
                                // alone still forms a field access.
                                if ((LA99_0 == IDENTIFIER))
                                {
                                    alt99 = 1;
                                }
                                }
                                finally { DebugExitDecision(99); }
                                switch (alt99)
                                {
                                    case 1:
                                        DebugEnterAlt(1);
                                        // STCodeParser\STgrammar.g:0:0: simpleIdentifier
                                        {
                                            DebugLocation(735, 22);
                                            PushFollow(Follow._simpleIdentifier_in_postfixOperExpression5183);
                                            // simpleIdentifier's result is kept in its label
                                            // because its text, not its subtree, is used in the
                                            // rewrite below.
                                            simpleIdentifier12 = simpleIdentifier();

                                            PopFollow();
                                            if (state.failed) return retval;
                                            if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier12.Tree);

                                        }
                                        break;

                                }
                                } finally { DebugExitSubRule(99); }



                                if (state.backtracking == 0)
                                {
                                    // AST REWRITE
                                    // elements:          postfixOperExpression, FieldAccOperNode
                                    // token labels:      
                                    // rule labels:       retval
                                    // token list labels: 
                                    // rule list labels:  
                                    // wildcard labels: 
                                    retval.Tree = root_0;
                                    var stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                                    root_0 = adaptor.Nil();
                                    // 736:6: -> ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression )
                                    {
                                        // STCodeParser\STgrammar.g:737:9: ^( FieldAccOperNode[EXPPOSTFIX, $start, $simpleIdentifier.text] $postfixOperExpression )
                                        {
                                            object root_1 = adaptor.Nil();
                                            // FieldAccOperNode holds the field name as constructor
                                            // text rather than as a child node. When no identifier
                                            // was parsed, the label is null and an empty name is
                                            // passed. For s.x, the node wraps the tree for s and
                                            // carries the name x.
                                            root_1 = adaptor.BecomeRoot((object)new FieldAccOperNode(EXPPOSTFIX, ((ParserRuleReturnScope<IToken>)retval).Start, (simpleIdentifier12 != null ? simpleIdentifier12.data : string.Empty)), root_1);
                                            // The accessed tree is the node's only child, so a.b.c
                                            // builds FieldAcc(FieldAcc(a, b), c) with the names
                                            // held on the nodes.
                                            adaptor.AddChild(root_1, stream_retval.NextTree());

                                            adaptor.AddChild(root_0, root_1);
                                        }

                                    }

                                    retval.Tree = root_0;
                                }

                            }
                            break;

                        default:
                            // Ending the loop consumes no token, so the following token is left
                            // for the enclosing rule.
                            more101 = false;
                            break;
                    }
                }

                } finally { DebugExitSubRule(101); }
            }

            // Stop is the last token consumed, so the tree's token range covers the primary and
            // every suffix.
            retval.Stop = input.LT(-1);

            if (state.backtracking == 0)
            {

            // RulePostProcessing reduces a nil root with one child to that child. The caller
            // therefore receives the outermost operator node, or the primary tree when there was
            // no suffix.
            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            // Token boundaries are set only when not backtracking, because no tree exists during a
            // trial parse.
            adaptor.SetTokenBoundaries((object)retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
            }
        }
        catch (RecognitionException re)
        {
            // ReportError logs the problem and Recover skips input to resynchronise. An error node
            // spanning from Start to the last consumed token then replaces any partial tree, so
            // the caller still receives a tree.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);

        }
        finally
        {
        	// The finally block runs on both normal exit and error, so the debug location is
        	// reported either way.
        	DebugLocation(738, 1);
        } 
        DebugLocation(738, 1);
        } finally { DebugExitRule(GrammarFileName, "postfixOperExpression"); }
        return retval;

    }
    /// <summary>
    /// Because of Conditional("ANTLR_TRACE"), calls to these hooks are dropped from builds that do
    /// not define that symbol. Subclasses can override them to observe entry to and exit from
    /// primaryExpression.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_primaryExpression() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_primaryExpression() { }

    // $ANTLR start "primaryExpression"
    // STCodeParser\STgrammar.g:744:1: primaryExpression : (c= constant |e= enumeratedValue |o= objectAccess | Special_L_PAREN orExpression Special_R_PAREN -> ^( PrimaryExpressionNode[EXPPRIMARY] orExpression ) );
    [GrammarRule("primaryExpression")]
    private AstParserRuleReturnScope<object, IToken> primaryExpression()
    {
        // The entry hook and trace calls for rule 37 run before any token is read. Their matching
        // exit calls are in the finally block, so they stay paired on error or early return.
        EnterRule_primaryExpression();
        EnterRule("primaryExpression", 37);
        TraceIn("primaryExpression", 37);
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        // Start is taken before the decision, so even a no-viable-alternative error node begins at
        // the first token of this primary.
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Special_L_PAREN13 = null;
        IToken Special_R_PAREN15 = null;
        AstParserRuleReturnScope<object, IToken> c = null;

        AstParserRuleReturnScope<object, IToken> e = null;

        AstParserRuleReturnScope<object, IToken> o = null;

        AstParserRuleReturnScope<object, IToken> orExpression14 = null;


        // The parenthesis tokens are buffered but never emitted, so only the inner expression and
        // its wrapper node reach the tree.
        RewriteRuleTokenStream stream_Special_R_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_R_PAREN");
        RewriteRuleTokenStream stream_Special_L_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_L_PAREN");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor, "rule orExpression");
        try { DebugEnterRule(GrammarFileName, "primaryExpression");
        	DebugLocation(744, 1);
        try
        {
        	// STCodeParser\STgrammar.g:745:2: (c= constant |e= enumeratedValue |o= objectAccess | Special_L_PAREN orExpression Special_R_PAREN -> ^( PrimaryExpressionNode[EXPPRIMARY] orExpression ) )
        	int alt102 = 4;
        	// The decision reads LA(1). The first case list selects constant, IDENTIFIER needs
        	// further lookahead, a smaller keyword set selects objectAccess, and an opening
        	// parenthesis selects the nested expression.
        	try { DebugEnterDecision(102, decisionCanBacktrack[102]);
        	switch (input.LA(1))
        	{
        	    case Keyword_BOOL:
        	    case 74:
        	    case Keyword_DINT:
        	    case 82:
        	    case 108:
        	    case 118:
        	    case Keyword_LINT:
        	    case Keyword_LREAL:
        	    case 127:
        	    case 142:
        	    case 151:
        	    case Keyword_TRUE:
        	    case Keyword_UDINT:
        	    case 165:
        	    case Keyword_ULINT:
        	    case 169:
        	    case 183:
        	    case 186:
        	    case 187:
        	    case 188:
        	    case 189:
        	    case 190:
        	    case 191:
        	    case 192:
        	    case 193:
        	    case 194:
        	    case 195:
        	    case Literal_LTIME_OF_DAY:
        	    case Literal_OCTINTEGER:
        	    case 199:
        	    case Literal_TIME_OF_DAY:
        	    case Special_MINUS:
        	    case Special_PLUS:
        	        {
        	        alt102 = 1;
        	        }
        	        break;
        	    case IDENTIFIER:
        	        {
        	        // After an identifier, the second token decides. A period can begin either an
        	        // enumerated value or a qualified object access, token type 234 selects
        	        // enumeratedValue directly, and any token in the long list selects
        	        // objectAccess.
        	        switch (input.LA(2))
        	        {
        	            case Special_PERIOD:
        	                {
        	                // For an identifier followed by a period, the third token is read.
        	                // Another IDENTIFIER leaves both readings possible, while a token from
        	                // the list below selects objectAccess.
        	                int LA102_5 = input.LA(3);

        	                if ((LA102_5 == IDENTIFIER))
        	                {
        	                    input.LA(4);

        	                    // With identifier, period, identifier, the predicates are tried in
        	                    // order. If the first one matches, alternative 2 (enumeratedValue)
        	                    // wins; otherwise the second is tried for alternative 3
        	                    // (objectAccess). If neither matches, no alternative is viable.
        	                    if ((EvaluatePredicate(synpred2_STgrammar_fragment)))
        	                    {
        	                        alt102 = 2;
        	                    }
        	                    else if ((EvaluatePredicate(synpred3_STgrammar_fragment)))
        	                    {
        	                        alt102 = 3;
        	                    }
        	                    else
        	                    {
        	                        // While backtracking, no exception is thrown. state.failed
        	                        // tells the enclosing trial parse that this path does not
        	                        // match.
        	                        if (state.backtracking > 0) { state.failed = true; return retval; }
        	                        // The decision number and state number in the exception show
        	                        // at which lookahead step prediction failed.
        	                        throw new NoViableAltException("", 102, 7, input);
        	                    }
        	                }
        	                else
        	                {
        	                    switch (LA102_5)
        	                    {
        	                        case Keyword_AND:
        	                        case Keyword_BOOL:
        	                        case 73:
        	                        case 74:
        	                        case Keyword_CASE:
        	                        case Keyword_DINT:
        	                        case 81:
        	                        case 82:
        	                        case 83:
        	                        case 84:
        	                        case Keyword_END_CASE:
        	                        case Keyword_END_FINISH:
        	                        case 88:
        	                        case 89:
        	                        case Keyword_END_FUNCTION_BLOCK:
        	                        case Keyword_END_IF:
        	                        case Keyword_END_INIT:
        	                        case 95:
        	                        case 97:
        	                        case 99:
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
        	                        case 133:
        	                        case 135:
        	                        case 142:
        	                        case 144:
        	                        case 147:
        	                        case 151:
        	                        case 154:
        	                        case Keyword_THEN:
        	                        case Keyword_THIS:
        	                        case Keyword_TO:
        	                        case Keyword_TRUE:
        	                        case Keyword_UDINT:
        	                        case 165:
        	                        case Keyword_ULINT:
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
        	                        case 192:
        	                        case 193:
        	                        case 194:
        	                        case 195:
        	                        case Literal_LTIME_OF_DAY:
        	                        case Literal_OCTINTEGER:
        	                        case 199:
        	                        case Literal_TIME_OF_DAY:
        	                        case Special_AND:
        	                        case Special_ASSIGN:
        	                        case Special_COMMA:
        	                        case Special_DEREF:
        	                        case Special_DIVIDE:
        	                        case Special_EQUAL:
        	                        case 232:
        	                        case Special_GREATER_OR_EQUAL:
        	                        case Special_LESS:
        	                        case 236:
        	                        case Special_L_BRACKET:
        	                        case Special_L_PAREN:
        	                        case Special_MINUS:
        	                        case 240:
        	                        case Special_NOT_EQUAL:
        	                        case Special_PERIOD:
        	                        case Special_PLUS:
        	                        case 246:
        	                        case 247:
        	                        case Special_R_BRACKET:
        	                        case Special_R_PAREN:
        	                        case 250:
        	                        case Special_SET_ASSIGN:
        	                            {
        	                            alt102 = 3;
        	                            }
        	                            break;
        	                        default:
        	                            // Here the identifier and period are followed by a token
        	                            // outside the accepted list, so no alternative fits.
        	                            if (state.backtracking > 0) { state.failed = true; return retval; }
        	                            throw new NoViableAltException("", 102, 5, input);
        	                    }
        	                }
        	                }
        	                break;
        	            case 234:
        	                {
        	                alt102 = 2;
        	                }
        	                break;
        	            case IDENTIFIER:
        	            case Keyword_AND:
        	            case Keyword_BOOL:
        	            case 73:
        	            case 74:
        	            case Keyword_CASE:
        	            case Keyword_DINT:
        	            case 81:
        	            case 82:
        	            case 83:
        	            case 84:
        	            case Keyword_END_CASE:
        	            case Keyword_END_FINISH:
        	            case 88:
        	            case 89:
        	            case Keyword_END_FUNCTION_BLOCK:
        	            case Keyword_END_IF:
        	            case Keyword_END_INIT:
        	            case 95:
        	            case 97:
        	            case 99:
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
        	            case 133:
        	            case 135:
        	            case 142:
        	            case 144:
        	            case 147:
        	            case 151:
        	            case 154:
        	            case Keyword_THEN:
        	            case Keyword_THIS:
        	            case Keyword_TO:
        	            case Keyword_TRUE:
        	            case Keyword_UDINT:
        	            case 165:
        	            case Keyword_ULINT:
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
        	            case 192:
        	            case 193:
        	            case 194:
        	            case 195:
        	            case Literal_LTIME_OF_DAY:
        	            case Literal_OCTINTEGER:
        	            case 199:
        	            case Literal_TIME_OF_DAY:
        	            case Special_AND:
        	            case Special_ASSIGN:
        	            case Special_COMMA:
        	            case Special_DEREF:
        	            case Special_DIVIDE:
        	            case Special_EQUAL:
        	            case 232:
        	            case Special_GREATER_OR_EQUAL:
        	            case Special_LESS:
        	            case 236:
        	            case Special_L_BRACKET:
        	            case Special_L_PAREN:
        	            case Special_MINUS:
        	            case 240:
        	            case Special_NOT_EQUAL:
        	            case Special_PLUS:
        	            case 246:
        	            case 247:
        	            case Special_R_BRACKET:
        	            case Special_R_PAREN:
        	            case 250:
        	            case Special_SET_ASSIGN:
        	                {
        	                alt102 = 3;
        	                }
        	                break;
        	            default:
        	                if (state.backtracking > 0) { state.failed = true; return retval; }
        	                // Here the token after the identifier is outside every list, so no
        	                // alternative fits.
        	                throw new NoViableAltException("", 102, 2, input);
        	        }
        	        }
        	        break;
        	    case Keyword_AND:
        	    case 129:
        	    case 135:
        	    case 154:
        	    case Keyword_THIS:
        	    case Keyword_XOR:
        	        {
        	        alt102 = 3;
        	        }
        	        break;
        	    case Special_L_PAREN:
        	        {
        	        alt102 = 4;
        	        }
        	        break;
        	    default:
        	        // A first token outside every list cannot begin a primary expression.
        	        if (state.backtracking > 0) { state.failed = true; return retval; }
        	        throw new NoViableAltException("", 102, 0, input);
        	}
        	} finally { DebugExitDecision(102); }
        	// Only one alternative runs. Each either builds root_0 or returns early when
        	// state.failed is set.
        	switch (alt102)
        	{
        	    case 1:
        	        DebugEnterAlt(1);
        	        // STCodeParser\STgrammar.g:746:3: c= constant
        	        {
        	        	// In the first three alternatives, the subrule's tree goes under a nil
        	        	// root and comes back unchanged after RulePostProcessing, so this rule
        	        	// adds no node of its own.
        	        	root_0 = adaptor.Nil();

        	        	DebugLocation(746, 5);
        	        	PushFollow(Follow._constant_in_primaryExpression5226);
        	        	c = constant();

        	        	PopFollow();
        	        	if (state.failed) return retval;
        	        	// The constant's tree is attached only when not backtracking, because
        	        	// trial parses build nothing.
        	        	if (state.backtracking == 0) adaptor.AddChild(root_0, c.Tree);

        	        }
        	        break;
        	    case 2:
        	        DebugEnterAlt(2);
        	        // STCodeParser\STgrammar.g:747:5: e= enumeratedValue
        	        {
        	        	root_0 = adaptor.Nil();

        	        	DebugLocation(747, 7);
        	        	PushFollow(Follow._enumeratedValue_in_primaryExpression5232);
        	        	e = enumeratedValue();

        	        	PopFollow();
        	        	if (state.failed) return retval;
        	        	if (state.backtracking == 0) adaptor.AddChild(root_0, e.Tree);

        	        }
        	        break;
        	    case 3:
        	        DebugEnterAlt(3);
        	        // STCodeParser\STgrammar.g:748:4: o= objectAccess
        	        {
        	        	root_0 = adaptor.Nil();

        	        	DebugLocation(748, 6);
        	        	PushFollow(Follow._objectAccess_in_primaryExpression5238);
        	        	// objectAccess handles identifiers and keyword-led accesses. Its tree is
        	        	// passed through as the primary, and postfixOperExpression may wrap it
        	        	// further.
        	        	o = objectAccess();

        	        	PopFollow();
        	        	if (state.failed) return retval;
        	        	if (state.backtracking == 0) adaptor.AddChild(root_0, o.Tree);

        	        }
        	        break;
        	    case 4:
        	        DebugEnterAlt(4);
        	        // STCodeParser\STgrammar.g:749:5: Special_L_PAREN orExpression Special_R_PAREN
        	        {
        	        	DebugLocation(749, 4);
        	        	// The nested alternative consumes the parentheses itself, so the inner
        	        	// orExpression can again contain any expression, including further
        	        	// parentheses.
        	        	Special_L_PAREN13 = (IToken)this.Match(input, Special_L_PAREN, Follow._Special_L_PAREN_in_primaryExpression5244);
        	        	if (state.failed) return retval;
        	        	if (state.backtracking == 0) stream_Special_L_PAREN.Add(Special_L_PAREN13);

        	        	DebugLocation(749, 20);
        	        	PushFollow(Follow._orExpression_in_primaryExpression5246);
        	        	// orExpression is parsed with this call site's follow set pushed, so
        	        	// recovery can stop at the closing parenthesis.
        	        	orExpression14 = orExpression();

        	        	PopFollow();
        	        	if (state.failed) return retval;
        	        	if (state.backtracking == 0) stream_orExpression.Add(orExpression14.Tree);
        	        	DebugLocation(749, 31);
        	        	Special_R_PAREN15 = (IToken)this.Match(input, Special_R_PAREN, Follow._Special_R_PAREN_in_primaryExpression5248);
        	        	if (state.failed) return retval;
        	        	if (state.backtracking == 0) stream_Special_R_PAREN.Add(Special_R_PAREN15);


        	        	if (state.backtracking == 0)
        	        	{

        	        	// AST REWRITE
        	        	// elements:          orExpression
        	        	// token labels:      
        	        	// rule labels:       retval
        	        	// token list labels: 
        	        	// rule list labels:  
        	        	// wildcard labels: 
        	        	retval.Tree = root_0;
        	        	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

        	        	root_0 = adaptor.Nil();
        	        	// 750:5: -> ^( PrimaryExpressionNode[EXPPRIMARY] orExpression )
        	        	{
        	        	    // STCodeParser\STgrammar.g:751:6: ^( PrimaryExpressionNode[EXPPRIMARY] orExpression )
        	        	    {
        	        	    object root_1 = adaptor.Nil();
        	        	    // PrimaryExpressionNode with EXPPRIMARY wraps the inner orExpression
        	        	    // tree as its only child. Unlike the postfix nodes, it receives no
        	        	    // start token. (x) yields this node over the tree for x.
        	        	    root_1 = adaptor.BecomeRoot((object)new PrimaryExpressionNode(EXPPRIMARY), root_1);

        	        	    adaptor.AddChild(root_1, stream_orExpression.NextTree());

        	        	    adaptor.AddChild(root_0, root_1);
        	        	    }

        	        	}

        	        	retval.Tree = root_0;
        	        	}

        	        }
        	        break;

        	}

        	// Stop is the last consumed token; for the parenthesized form, that is the closing
        	// parenthesis.
        	retval.Stop = input.LT(-1);

        	if (state.backtracking == 0)
        	{

        	// RulePostProcessing turns the single-child nil root into that child, so callers get
        	// either the subrule's tree or the PrimaryExpressionNode.
        	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
        	adaptor.SetTokenBoundaries((object)retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
        	}
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input, re);
            // As in the postfix rule, recovery replaces the result with an error node spanning
            // from Start to the last consumed token.
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);

        }
        finally
        {
            // TraceOut, LeaveRule and the leave hook run in finally, so they balance the entry
            // calls even when an exception or early return leaves the rule.
            TraceOut("primaryExpression", 37);
        	LeaveRule("primaryExpression", 37);
        	LeaveRule_primaryExpression();
        }
        DebugLocation(752, 2);
        } finally { DebugExitRule(GrammarFileName, "primaryExpression"); }
        return retval;

    }
    /// <summary>
    /// These are the same kind of conditional, empty, overridable trace hooks, here for the
    /// objectAccess rule.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_objectAccess() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_objectAccess() { }

}
}
