/*
 * Parses three kinds of Structured Text type specification: REFERENCE and POINTER types that name
 * a non-generic type with an optional Special_ASSIGN initial value, and STRUCT blocks of field
 * specs closed by END_STRUCT. Each rule method reads tokens from the shared input, calls sub-rules
 * between PushFollow and PopFollow, and returns its partial result as soon as state.failed is set.
 * Only when state.backtracking is zero are matched tokens and subtrees collected into rewrite
 * streams and rebuilt as an AST node (ReferenceTypeSpecNode, PointerTypeSpecNode or
 * StructureTypeSpecNode) with its children beneath it. A RecognitionException is reported,
 * recovered from and turned into an error node over the consumed tokens, so callers always get a
 * tree back.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Antlr.Runtime;
using Antlr.Runtime.Tree;
using IList = System.Collections.IList;
using ArrayList = System.Collections.ArrayList;

using IDictionary = System.Collections.IDictionary;
using Hashtable = System.Collections.Hashtable;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
/**
 * ST(Structured Text) Grammar v4.0-beta
 *
 * This grammar is an implementation of the grammar specified by the
 * ST(Structured Text) is specified in the IEC61131-3  2nd edition
 * (working draft).
 */
public partial class STgrammarParser : Parser {

    // $ANTLR start "referenceTypeSpecification"
    // stparser.g:2442:1:
    // referenceTypeSpecification : Keyword_REFERENCE nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( ReferenceTypeSpecKind[$Keyword_REFERENCE, $nongenericTypeName.typename] ( initialValue )* );
    [GrammarRule("referenceTypeSpecification")]
    private AstParserRuleReturnScope<object, IToken> referenceTypeSpecification() {
        // retval carries the start and stop tokens and the built tree back to the caller. Start is
        // the first lookahead token, taken before anything is consumed, so the token boundaries
        // set at the end cover the whole rule.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        // root_0 stays null until the rewrite below replaces it with a nil list root, so a failed
        // early return leaves retval.Tree unset.
        object root_0 = null;

        IToken Keyword_REFERENCE146 = null;
        IToken Special_ASSIGN148 = null;
        STgrammarParser.nongenericTypeName_return nongenericTypeName147 = default(STgrammarParser.nongenericTypeName_return);

        AstParserRuleReturnScope<object, IToken> initialValue149 = default(AstParserRuleReturnScope<object, IToken>);

        // The node constructor takes the keyword token and typename directly; of these streams,
        // only the initial-value stream is read to supply a child.
        RewriteRuleTokenStream stream_Keyword_REFERENCE = new RewriteRuleTokenStream(adaptor, "token Keyword_REFERENCE");
        RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
        RewriteRuleSubtreeStream stream_nongenericTypeName = new RewriteRuleSubtreeStream(adaptor, "rule nongenericTypeName");
        RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
        try {
            // stparser.g:2443:1: ( Keyword_REFERENCE nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( ReferenceTypeSpecKind[$Keyword_REFERENCE, $nongenericTypeName.typename] ( initialValue )* ) )
            // stparser.g:2443:3: Keyword_REFERENCE nongenericTypeName ( Special_ASSIGN initialValue )?
            {
                // Match consumes the expected token. On a mismatch while backtracking it sets
                // state.failed; otherwise it tries single-token recovery or throws a
                // RecognitionException, which the catch below handles.
                Keyword_REFERENCE146 = (IToken)Match(input, Keyword_REFERENCE, STgrammarParser.Follow._Keyword_REFERENCE_in_referenceTypeSpecification3102);
                // Returning at once on failure stops a speculative attempt from consuming more
                // input; the caller sees state.failed and rewinds.
                if (state.failed) return retval;
                // Tokens and subtrees are recorded only outside backtracking, because trees built
                // during a speculative parse are thrown away.
                if (state.backtracking == 0)
                    stream_Keyword_REFERENCE.Add(Keyword_REFERENCE146);

                // PushFollow registers the tokens that may follow this call, so error recovery
                // inside nongenericTypeName can resynchronise. Each push is balanced by the
                // PopFollow after the call.
                PushFollow(STgrammarParser.Follow._nongenericTypeName_in_referenceTypeSpecification3106);
                // Besides its subtree, the result exposes a typename field, which becomes the
                // node's type name.
                nongenericTypeName147 = nongenericTypeName();
                PopFollow();

                if (state.failed) return retval;
                if (state.backtracking == 0)
                    stream_nongenericTypeName.Add(nongenericTypeName147.Tree);
                // stparser.g:2443:38: ( Special_ASSIGN initialValue )?
                int alt178 = 2;
                try {
                    // A single token of lookahead decides the optional group. alt178 stays 2
                    // (skip) unless the next token is Special_ASSIGN; for REFERENCE followed by a
                    // type name and Special_ASSIGN, LA(1) is Special_ASSIGN and alt178 becomes 1.
                    int LA178_0 = input.LA(1);
                    if ((LA178_0 == Special_ASSIGN)) {
                        alt178 = 1;
                    }
                } finally {
                }

                // Only case 1 does any work; with alt178 at 2 the switch falls through and no
                // initial value is parsed.
                switch (alt178) {
                    case 1:
                    // stparser.g:2443:39: Special_ASSIGN initialValue
                    {
                        Special_ASSIGN148 = (IToken)Match(input, Special_ASSIGN, STgrammarParser.Follow._Special_ASSIGN_in_referenceTypeSpecification3109);
                        if (state.failed) return retval;
                        if (state.backtracking == 0)
                            stream_Special_ASSIGN.Add(Special_ASSIGN148);

                        PushFollow(STgrammarParser.Follow._initialValue_in_referenceTypeSpecification3111);
                        // initialValue is parsed only after the Special_ASSIGN token has been
                        // matched, so its tree is the value on the right of the assignment.
                        initialValue149 = initialValue();
                        PopFollow();

                        if (state.failed) return retval;
                        if (state.backtracking == 0)
                            stream_initialValue.Add(initialValue149.Tree);
                    }
                    break;

                }

                // AST REWRITE
                // elements:          nongenericTypeName, initialValue
                // token labels:      
                // rule labels:       retval
                // token list labels: 
                // rule list labels:  
                // wildcard labels: 
                if (state.backtracking == 0) {
                    retval.Tree = root_0;
                    RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                    // Nil creates an empty list root that collects the rewritten tree.
                    // RulePostProcessing later unwraps it when it holds a single child.
                    root_0 = (object)adaptor.Nil();
                    // 2444:2: -> ^( ReferenceTypeSpecKind[$Keyword_REFERENCE, $nongenericTypeName.typename] ( initialValue )* )
                    {
                        // stparser.g:2444:5: ^( ReferenceTypeSpecKind[$Keyword_REFERENCE, $nongenericTypeName.typename] ( initialValue )* )
                        {
                            object root_1 = (object)adaptor.Nil();
                            // BecomeRoot puts the new ReferenceTypeSpecNode over the empty nil
                            // list. The typename falls back to null when nongenericTypeName
                            // produced no result.
                            root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.ReferenceTypeSpecNode(Keyword_REFERENCE, (nongenericTypeName147 != null ? nongenericTypeName147.typename : null)), root_1);

                            // stparser.g:2445:2: ( initialValue )*
                            if (stream_initialValue.HasNext) {
                                // This is an if, not a loop, because the optional group matches at
                                // most once: a REFERENCE with an initial value gets one child, and
                                // one without gets none.
                                adaptor.AddChild(root_1, stream_initialValue.NextTree());
                            }
                            // Reset rewinds the stream's read cursor once the rewrite has read
                            // from it.
                            stream_initialValue.Reset();

                            // The finished node is added under the nil root_0, which is what
                            // retval.Tree finally holds.
                            adaptor.AddChild(root_0, root_1);
                        }

                    }

                    retval.Tree = root_0;
                }
            }

            // LT(-1) is the last token consumed, so Start and Stop together bracket every token
            // this rule matched.
            retval.Stop = input.LT(-1);

            if (state.backtracking == 0) {
                // Post-processing and token boundaries are applied only outside backtracking,
                // where a real tree has been built.
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

            }
        } catch (RecognitionException e) {
            // ReportError records the problem, and Recover skips input until a token in the
            // current follow set. ErrorNode then stands in for the tree, spanning from Start to
            // the last consumed token so the parent rule can go on.
            ReportError(e);
            Recover(input, e);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
        } finally {
        }
        return retval;
    }

    /// <summary>
    /// Conditional("ANTLR_TRACE") means calls to this empty virtual hook are compiled in only when
    /// that symbol is defined; a subclass can override it to observe rule entry.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_pointerTypeSpecification() {
    }

    /// <summary>
    /// Exit counterpart of the entry hook, likewise compiled in only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_pointerTypeSpecification() {
    }

    // $ANTLR start "pointerTypeSpecification"
    // stparser.g:2447:1:
    // pointerTypeSpecification : Keyword_POINTER nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( PointerTypeSpecKind[$Keyword_POINTER, $nongenericTypeName.typename] ( initialValue )* );
    [GrammarRule("pointerTypeSpecification")]
    private AstParserRuleReturnScope<object, IToken> pointerTypeSpecification() {
        // The entry hook and TraceIn bracket the rule, with 178 as the rule index passed to
        // tracing. The matching TraceOut and exit hook sit in the finally block.
        EnterRule_pointerTypeSpecification();
        TraceIn("pointerTypeSpecification", 178);
        // From here the parse mirrors referenceTypeSpecification, with Keyword_POINTER in place of
        // Keyword_REFERENCE and a PointerTypeSpecNode as the result.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Keyword_POINTER150 = null;
        IToken Special_ASSIGN152 = null;
        STgrammarParser.nongenericTypeName_return nongenericTypeName151 = default(STgrammarParser.nongenericTypeName_return);

        AstParserRuleReturnScope<object, IToken> initialValue153 = default(AstParserRuleReturnScope<object, IToken>);

        RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
        RewriteRuleTokenStream stream_Keyword_POINTER = new RewriteRuleTokenStream(adaptor, "token Keyword_POINTER");
        RewriteRuleSubtreeStream stream_nongenericTypeName = new RewriteRuleSubtreeStream(adaptor, "rule nongenericTypeName");
        RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
        try {
            // stparser.g:2448:1: ( Keyword_POINTER nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( PointerTypeSpecKind[$Keyword_POINTER, $nongenericTypeName.typename] ( initialValue )* ) )
            // stparser.g:2448:3: Keyword_POINTER nongenericTypeName ( Special_ASSIGN initialValue )?
            {
                Keyword_POINTER150 = (IToken)Match(input, Keyword_POINTER, STgrammarParser.Follow._Keyword_POINTER_in_pointerTypeSpecification3139);
                if (state.failed) return retval;
                if (state.backtracking == 0)
                    stream_Keyword_POINTER.Add(Keyword_POINTER150);

                PushFollow(STgrammarParser.Follow._nongenericTypeName_in_pointerTypeSpecification3143);
                nongenericTypeName151 = nongenericTypeName();
                PopFollow();

                if (state.failed) return retval;
                if (state.backtracking == 0)
                    stream_nongenericTypeName.Add(nongenericTypeName151.Tree);
                // stparser.g:2448:38: ( Special_ASSIGN initialValue )?
                int alt179 = 2;
                try {
                    // Lookahead of one token: only a following Special_ASSIGN selects the
                    // initial-value branch.
                    int LA179_0 = input.LA(1);
                    if ((LA179_0 == Special_ASSIGN)) {
                        alt179 = 1;
                    }
                } finally {
                }

                switch (alt179) {
                    case 1:
                    // stparser.g:2448:39: Special_ASSIGN initialValue
                    {
                        Special_ASSIGN152 = (IToken)Match(input, Special_ASSIGN, STgrammarParser.Follow._Special_ASSIGN_in_pointerTypeSpecification3146);
                        if (state.failed) return retval;
                        if (state.backtracking == 0)
                            stream_Special_ASSIGN.Add(Special_ASSIGN152);

                        PushFollow(STgrammarParser.Follow._initialValue_in_pointerTypeSpecification3148);
                        initialValue153 = initialValue();
                        PopFollow();

                        if (state.failed) return retval;
                        if (state.backtracking == 0)
                            stream_initialValue.Add(initialValue153.Tree);
                    }
                    break;

                }

                // AST REWRITE
                // elements:          initialValue, nongenericTypeName
                // token labels:      
                // rule labels:       retval
                // token list labels: 
                // rule list labels:  
                // wildcard labels: 
                if (state.backtracking == 0) {
                    retval.Tree = root_0;
                    RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                    root_0 = (object)adaptor.Nil();
                    // 2449:2: -> ^( PointerTypeSpecKind[$Keyword_POINTER, $nongenericTypeName.typename] ( initialValue )* )
                    {
                        // stparser.g:2449:5: ^( PointerTypeSpecKind[$Keyword_POINTER, $nongenericTypeName.typename] ( initialValue )* )
                        {
                            object root_1 = (object)adaptor.Nil();
                            // The typename from nongenericTypeName falls back to null if no result
                            // came back, so the node is still built.
                            root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.PointerTypeSpecNode(Keyword_POINTER, (nongenericTypeName151 != null ? nongenericTypeName151.typename : null)), root_1);

                            // stparser.g:2450:2: ( initialValue )*
                            if (stream_initialValue.HasNext) {
                                // At most one initialValue child is attached, matching the
                                // optional group parsed above.
                                adaptor.AddChild(root_1, stream_initialValue.NextTree());
                            }
                            stream_initialValue.Reset();

                            adaptor.AddChild(root_0, root_1);
                        }

                    }

                    retval.Tree = root_0;
                }
            }

            retval.Stop = input.LT(-1);

            if (state.backtracking == 0) {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

            }
        } catch (RecognitionException e) {
            ReportError(e);
            Recover(input, e);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
        } finally {
            // Running in finally means trace-out and the exit hook fire on every path, including
            // the early returns on state.failed and the catch.
            TraceOut("pointerTypeSpecification", 178);
            LeaveRule_pointerTypeSpecification();
        }
        return retval;
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_structureTypeSpecification() {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_structureTypeSpecification() {
    }

    // $ANTLR start "structureTypeSpecification"
    // stparser.g:2452:1:
    // structureTypeSpecification : Keyword_STRUCT ( structureFieldSpec )+ Keyword_END_STRUCT -> ^( STRUCTSPEC ( structureFieldSpec )* );
    [GrammarRule("structureTypeSpecification")]
    private AstParserRuleReturnScope<object, IToken> structureTypeSpecification() {
        // Same trace bracketing as the pointer rule, with 179 as the rule index.
        EnterRule_structureTypeSpecification();
        TraceIn("structureTypeSpecification", 179);
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Keyword_STRUCT154 = null;
        IToken Keyword_END_STRUCT156 = null;
        AstParserRuleReturnScope<object, IToken> structureFieldSpec155 = default(AstParserRuleReturnScope<object, IToken>);

        RewriteRuleTokenStream stream_Keyword_END_STRUCT = new RewriteRuleTokenStream(adaptor, "token Keyword_END_STRUCT");
        RewriteRuleTokenStream stream_Keyword_STRUCT = new RewriteRuleTokenStream(adaptor, "token Keyword_STRUCT");
        RewriteRuleSubtreeStream stream_structureFieldSpec = new RewriteRuleSubtreeStream(adaptor, "rule structureFieldSpec");
        // Pushes a description of the construct being parsed onto m_Paraphrases. It is popped only
        // on the success path further down, when not backtracking.
        m_Paraphrases.Push("structure specification");
        try {
            // stparser.g:2455:1: ( Keyword_STRUCT ( structureFieldSpec )+ Keyword_END_STRUCT -> ^( STRUCTSPEC ( structureFieldSpec )* ) )
            // stparser.g:2455:3: Keyword_STRUCT ( structureFieldSpec )+ Keyword_END_STRUCT
            {
                // The block must open with Keyword_STRUCT; on a mismatch the rule fails or
                // recovers before any field is read.
                Keyword_STRUCT154 = (IToken)Match(input, Keyword_STRUCT, STgrammarParser.Follow._Keyword_STRUCT_in_structureTypeSpecification3185);
                if (state.failed) return retval;
                if (state.backtracking == 0)
                    stream_Keyword_STRUCT.Add(Keyword_STRUCT154);

                // stparser.g:2456:3: ( structureFieldSpec )*
                try {
                    // Each pass peeks one token: an IDENTIFIER starts another structureFieldSpec,
                    // and anything else ends the loop, after which Keyword_END_STRUCT must match.
                    // For a block with two fields, there are two passes, and the third peek sees
                    // END_STRUCT and breaks.
                    while (true) {
                        int alt180 = 2;
                        try {
                            int LA180_0 = input.LA(1);
                            if ((LA180_0 == IDENTIFIER)) {
                                alt180 = 1;
                            }
                        } finally {
                        }

                        if (alt180 != 1)
                            break;

                        // stparser.g:2456:4: structureFieldSpec
                        PushFollow(STgrammarParser.Follow._structureFieldSpec_in_structureTypeSpecification3187);
                        // Each field is parsed in full before the next peek, so the lookahead
                        // always lands on the token just after the previous field.
                        structureFieldSpec155 = structureFieldSpec();
                        PopFollow();

                        // A failed field aborts the whole structure rule, leaving its remaining
                        // fields and END_STRUCT unread.
                        if (state.failed) return retval;
                        if (state.backtracking == 0)
                            stream_structureFieldSpec.Add(structureFieldSpec155.Tree);
                    }
                } finally {
                }
                // A missing END_STRUCT, or a token the field loop could not take, fails here and
                // goes to the catch when not backtracking.
                Keyword_END_STRUCT156 = (IToken)Match(input, Keyword_END_STRUCT, STgrammarParser.Follow._Keyword_END_STRUCT_in_structureTypeSpecification3190);
                if (state.failed) return retval;
                if (state.backtracking == 0)
                    stream_Keyword_END_STRUCT.Add(Keyword_END_STRUCT156);

                // AST REWRITE
                // elements:          structureFieldSpec
                // token labels:      
                // rule labels:       retval
                // token list labels: 
                // rule list labels:  
                // wildcard labels: 
                if (state.backtracking == 0) {
                    retval.Tree = root_0;
                    RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

                    root_0 = (object)adaptor.Nil();
                    // 2458:2: -> ^( STRUCTSPEC ( structureFieldSpec )* )
                    {
                        // stparser.g:2458:5: ^( STRUCTSPEC ( structureFieldSpec )* )
                        {
                            object root_1 = (object)adaptor.Nil();
                            // The node is built from the STRUCTSPEC token type alone; the STRUCT
                            // and END_STRUCT tokens do not appear in the tree.
                            root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.StructureTypeSpecNode(STRUCTSPEC), root_1);

                            // stparser.g:2459:2: ( structureFieldSpec )*
                            while (stream_structureFieldSpec.HasNext) {
                                // Every collected field subtree is added in source order, so the
                                // node's children follow the order of declaration.
                                adaptor.AddChild(root_1, stream_structureFieldSpec.NextTree());
                            }
                            // Reset rewinds the field stream's read cursor after all fields have
                            // been read.
                            stream_structureFieldSpec.Reset();

                            adaptor.AddChild(root_0, root_1);
                        }

                    }

                    retval.Tree = root_0;
                }
            }

            // Stop is the END_STRUCT token on success, because it is the last token consumed.
            retval.Stop = input.LT(-1);

            if (state.backtracking == 0) {
                retval.Tree = (object)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);

            }
            if (state.backtracking == 0) {
                // This pop balances the push on entry only on the successful, non-backtracking
                // path.
                m_Paraphrases.Pop();
            }
        } catch (RecognitionException e) {
            ReportError(e);
            Recover(input, e);
            // The error node spans from Keyword_STRUCT to the last consumed token, so a broken
            // structure still yields a tree for its parent.
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);
        } finally {
            // Trace exit runs in finally, covering the early returns on state.failed as well as
            // the error path.
            TraceOut("structureTypeSpecification", 179);
            LeaveRule_structureTypeSpecification();
        }
        return retval;
    }

    /// <summary>
    /// Trace hooks for the structureFieldSpec rule used in the field loop above. Like the others,
    /// calls to them are compiled in only when ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_structureFieldSpec() {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_structureFieldSpec() {
    }

    // $ANTLR end "structureTypeSpecification"
}
}
