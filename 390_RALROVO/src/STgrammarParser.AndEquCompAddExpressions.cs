// $ANTLR 3.4 Parsing\\STgrammar.g 2011-10-11 13:56:54

    using RALROVO.SharkPLC.Compiler.Ast;
    using RALROVO.SharkPLC.Compiler.Ast.Declarations;
    using RALROVO.SharkPLC.Compiler.Ast.Statements;
    using RALROVO.SharkPLC.Compiler.Ast.Type;
    using RALROVO.SharkPLC.Compiler.Ast.Type.Structured;

#pragma warning disable 168, 219
#pragma warning disable 162

using System.Diagnostics;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser {
    
    // $ANTLR start "andExpression"
    // Parsing\\STgrammar.g:1518:1: andExpression : equExpression ( ( Special_AND | Keyword_AND ) equExpression )* ;
    [GrammarRule("andExpression")]
    private AstParserRuleReturnScope<object, IToken> andExpression()
    {
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        
        object root_0 = default(object);
        
        Antlr.Runtime.IToken _Special_AND778 = default(Antlr.Runtime.IToken);
        Antlr.Runtime.IToken _Keyword_AND779 = default(Antlr.Runtime.IToken);
        AstParserRuleReturnScope<object, IToken> equExpression777 = default(AstParserRuleReturnScope<object, IToken>);
        
        AstParserRuleReturnScope<object, IToken> equExpression780 = default(AstParserRuleReturnScope<object, IToken>);
        
        RewriteRuleTokenStream stream_Keyword_AND = new RewriteRuleTokenStream(adaptor,"token Keyword_AND");
        RewriteRuleTokenStream stream_Special_AND = new RewriteRuleTokenStream(adaptor,"token Special_AND");
        RewriteRuleSubtreeStream stream_equExpression = new RewriteRuleSubtreeStream(adaptor,"rule equExpression");
        try 
    	{
            // Parsing\\STgrammar.g:1520:2: ( equExpression ( ( Special_AND | Keyword_AND ) equExpression )* )
            // Parsing\\STgrammar.g:1520:4: equExpression ( ( Special_AND | Keyword_AND ) equExpression )*
            {
            	// The first operand is parsed unconditionally. If equExpression fails while
            	// backtracking, state.failed is set and this rule returns at once with a partly
            	// filled retval, and the caller's backtracking logic rewinds the input.
            	PushFollow(Follow._equExpression_in_andExpression4758);
            	equExpression777 = equExpression();
            	PopFollow();
            	if (state.failed) return retval;
            	// Trees are collected only when backtracking is 0. During speculative parsing no
            	// AST work is done, and every rewrite block guarded the same way below is skipped
            	// too.
            	if ( state.backtracking == 0 ) stream_equExpression.Add(equExpression777.Tree);
            	
            	if ( state.backtracking == 0 )
            	{
            	  // AST REWRITE
            	  // elements:          a
            	  // token labels:      
            	  // rule labels:       a, retval
            	  // token list labels: 
            	  // rule list labels:  
            	  // wildcard labels: 
            	  retval.Tree = root_0;
            	  // stream_a wraps the first operand's tree, and the rewrite "-> $a" makes root_0
            	  // just that tree. A lone equExpression with no AND after it is therefore passed
            	  // up unchanged instead of being wrapped in an And node.
            	  RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", equExpression777!=null ? equExpression777.Tree : null);
            	  RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
            	  
            	  root_0 = (object)adaptor.Nil();
            	  // 1521:9: -> $a
            	  {
            	      adaptor.AddChild(root_0, stream_a.NextTree());
            	  }
            	  
            	  
            	  retval.Tree = root_0;
            	}
            	// Parsing\\STgrammar.g:1523:20: ( ( Special_AND | Keyword_AND ) equExpression )*
            	while (true)
            	{
            	    // Whether to take another AND operand is decided by dfa92, a prediction object
            	    // not declared among these members. Only a prediction of 1 continues; any
            	    // other value ends the loop and leaves the current token unconsumed for the
            	    // caller.
            	    int alt92 = dfa92.Predict(input);
            	    if (alt92 != 1) break;
            	    
            	    // Parsing\\STgrammar.g:1524:4: ( Special_AND | Keyword_AND ) equExpression
            	    {
            	    	// Parsing\\STgrammar.g:1524:4: ( Special_AND | Keyword_AND )
            	    	int alt91 = 2;
            	    	// Once the loop is entered, the next token picks which AND spelling is
            	    	// matched. LA(1) reads its type without consuming it.
            	    	int LA91_0 = input.LA(1);
            	    	
            	    	if ( (LA91_0 == Special_AND) )
            	    	{
            	    	    alt91 = 1;
            	    	}
            	    	else if ( (LA91_0 == Keyword_AND) )
            	    	{
            	    	    alt91 = 2;
            	    	}
            	    	else 
            	    	{
            	    	    // If neither AND token is next and the parser is backtracking, failure
            	    	    // is signalled through state.failed and the rule returns. Otherwise a
            	    	    // NoViableAltException is thrown; the catch at the end of this method
            	    	    // reports it and turns the result into an error node.
            	    	    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
            	    	    NoViableAltException nvae_d91s0 =
            	    	        new NoViableAltException("", 91, 0, input);
            	    	    
            	    	    throw nvae_d91s0;
            	    	}
            	    	switch (alt91) 
            	    	{
            	    	    case 1 :
            	    	        // Parsing\\STgrammar.g:1525:10: Special_AND
            	    	        {
            	    	        	// Match consumes the token after checking its type. A mismatch
            	    	        	// while backtracking sets state.failed, which is tested on the
            	    	        	// same line so that nothing more is parsed on a failed path.
            	    	        	_Special_AND778=(Antlr.Runtime.IToken)Match(input,Special_AND,Follow._Special_AND_in_andExpression4771); if (state.failed) return retval; 
            	    	        	if ( state.backtracking == 0 ) stream_Special_AND.Add(_Special_AND778);
            	    	        }
            	    	        break;
            	    	    case 2 :
            	    	        // Parsing\\STgrammar.g:1526:8: Keyword_AND
            	    	        {
            	    	        	_Keyword_AND779=(Antlr.Runtime.IToken)Match(input,Keyword_AND,Follow._Keyword_AND_in_andExpression4775); if (state.failed) return retval; 
            	    	        	if ( state.backtracking == 0 ) stream_Keyword_AND.Add(_Keyword_AND779);
            	    	        }
            	    	        break;
            	    	
            	    	}
            	    	
            	    	// Every AND must be followed by another equExpression. An AND with no
            	    	// valid operand after it fails or raises an error here, not at the loop
            	    	// test.
            	    	PushFollow(Follow._equExpression_in_andExpression4780);
            	    	equExpression780 = equExpression();
            	    	PopFollow();
            	    	if (state.failed) return retval;
            	    	if ( state.backtracking == 0 ) stream_equExpression.Add(equExpression780.Tree);
            	    	
            	    	if ( state.backtracking == 0 )
            	    	{
            	    	  // AST REWRITE
            	    	  // elements:          b, andExpression
            	    	  // token labels:      
            	    	  // rule labels:       b, retval
            	    	  // token list labels: 
            	    	  // rule list labels:  
            	    	  // wildcard labels: 
            	    	  retval.Tree = root_0;
            	    	  // retval.Tree was set to root_0 just before this, so stream_retval
            	    	  // delivers the whole tree built so far. That tree becomes the left child
            	    	  // of the new And node.
            	    	  RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", equExpression780!=null ? equExpression780.Tree : null);
            	    	  RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
            	    	  
            	    	  // Resetting root_0 to a new nil root drops the old top-level tree from
            	    	  // it. The old tree survives only as the first child of the node built
            	    	  // below, which is what makes the chain left-associative.
            	    	  root_0 = (object)adaptor.Nil();
            	    	  // 1529:13: -> ^( EXPAND[$andExpression.start] $andExpression $b )
            	    	  {
            	    	      // Parsing\\STgrammar.g:1529:16: ^( EXPAND[$andExpression.start] $andExpression $b )
            	    	      {
            	    	      object root_1 = (object)adaptor.Nil();
            	    	      // The And node is anchored at retval.Start, the first token of the
            	    	      // whole chain, and always carries Oper.And whichever AND spelling
            	    	      // matched. For a AND b AND c, the first pass gives And(a, b) and the
            	    	      // second gives And(And(a, b), c); both nodes start at the token of
            	    	      // a.
            	    	      root_1 = (object)adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPAND, ((ParserRuleReturnScope<Antlr.Runtime.IToken>)retval).Start, RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.And), root_1);
            	    	      
            	    	      adaptor.AddChild(root_1, stream_retval.NextTree());
            	    	      adaptor.AddChild(root_1, stream_b.NextTree());
            	    	      
            	    	      // The new node becomes the only child of the nil root_0. After the
            	    	      // loop, RulePostProcessing unwraps that nil root so that callers see
            	    	      // the And node itself.
            	    	      adaptor.AddChild(root_0, root_1);
            	    	      }
            	    	  
            	    	  }
            	    	
            	    	  
            	    	  retval.Tree = root_0;
            	    	}
            	    }
            	}
            
            }

            // LT(-1) is the last token consumed, so Stop marks the end of the span covered by the
            // whole chain, including its final operand.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {
            	// RulePostProcessing collapses a nil root with a single child into that child.
            	// SetTokenBoundaries then stores the Start–Stop token range on the resulting tree.
            	// Both steps are skipped while backtracking, because no tree exists then.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
            }
        }
        
            catch (RecognitionException re)
            {
                // A RecognitionException from this rule or any sub-rule it called ends up here.
                // The error is reported and Recover skips tokens to resynchronise. The result is
                // replaced by an error node spanning from the rule's first token to the last token
                // consumed, so the caller still gets a tree and parsing can go on.
                ReportError(re);
                Recover(input, re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
            }
        return retval;
    }
    // $ANTLR end "andExpression"
    
    
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_equExpression() { }
    /// <summary>
    /// Like EnterRule_equExpression above, this hook carries Conditional("ANTLR_TRACE"). Calls to
    /// it are dropped unless that symbol is defined where the call is compiled, so an override in a
    /// subclass takes effect only in such builds.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_equExpression() { }
    
    // $ANTLR start "equExpression"
    // Parsing\\STgrammar.g:1535:1: equExpression : compExpression ( equExpressionType compExpression )* ;
    [GrammarRule("equExpression")]
    private AstParserRuleReturnScope<object, IToken> equExpression()
    {
        // Unlike andExpression, this rule wraps its body in enter, trace and debug calls. The
        // matching leave calls sit in the finally block, so they run on every exit, including the
        // early returns on state.failed and the path through the catch.
        EnterRule_equExpression();
        EnterRule("equExpression", 138);
        TraceIn("equExpression", 138);
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = default(object);

        AstParserRuleReturnScope<object, IToken> compExpression781 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> compExpression783 = default(AstParserRuleReturnScope<object, IToken>);

        STgrammarParser.equExpressionType_return equExpressionType782 = default(STgrammarParser.equExpressionType_return);


        RewriteRuleSubtreeStream stream_compExpression = new RewriteRuleSubtreeStream(adaptor,"rule compExpression");
        RewriteRuleSubtreeStream stream_equExpressionType = new RewriteRuleSubtreeStream(adaptor,"rule equExpressionType");
        DebugEnterRule(GrammarFileName, "equExpression");
        DebugLocation(1536, 6);
        try
        {
    	    // Parsing\\STgrammar.g:1537:2: ( compExpression ( equExpressionType compExpression )* )
    	    DebugEnterAlt(1);
    	    // Parsing\\STgrammar.g:1537:4: compExpression ( equExpressionType compExpression )*
    	    {
    	    DebugLocation(1537, 4);
    	    // Both operands of an equality test are compExpressions, so comparisons group tighter
    	    // than equality. The sequence a Special_LESS b Special_EQUAL c is parsed as (a
    	    // Special_LESS b) compared for equality with c.
    	    PushFollow(Follow._compExpression_in_equExpression4810);
    	    compExpression781 = compExpression();
    	    	PopFollow();
    	    	if (state.failed) 
    	    	{
    	    		return retval;
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    		stream_compExpression.Add(compExpression781.Tree);
    	    	}

    	    if ( state.backtracking == 0 )
    	    {
    	      // AST REWRITE
    	      // elements:          a
    	      // token labels:      
    	      // rule labels:       a, retval
    	      // token list labels: 
    	      // rule list labels:  
    	      // wildcard labels: 
    	      retval.Tree = root_0;
    	      // As in andExpression, the "-> $a" rewrite passes a single compExpression up
    	      // unchanged when no equality operator follows.
    	      RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", null != compExpression781 ? compExpression781.Tree : null);
    	      RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	      DebugLocation(1538, 7);

    	      root_0 = (object)adaptor.Nil();
    	      // 1538:9: -> $a
    	      {
    	        DebugLocation(1538, 12);
    	        adaptor.AddChild(root_0, stream_a.NextTree());

    	      }

    	      retval.Tree = root_0;
    	    }
    	    DebugLocation(1540, 3);
    	    // Parsing\\STgrammar.g:1540:18: ( equExpressionType compExpression )*
    	    while (true)
    	    {
    	        // alt93 starts at 2, which means stop. Only Special_EQUAL or Special_NOT_EQUAL as
    	        // the next token sets it to 1, and a single token of lookahead is enough here, so
    	        // no prediction automaton is used.
    	        int alt93 = 2;
    	        try { DebugEnterDecision(93, false);
    	        int LA93_0 = input.LA(1);
    	        
    	        if ( (LA93_0 == Special_EQUAL || LA93_0 == Special_NOT_EQUAL) )
    	        {
    	            alt93 = 1;
    	        }
    	        
    	        
    	        } finally { DebugExitDecision(93); }
    	        if (alt93 != 1) break;
    	        
    	        DebugEnterAlt(1);
    	        // Parsing\\STgrammar.g:1541:4: equExpressionType compExpression
    	        {
    	        DebugLocation(1541, 4);
    	        PushFollow(Follow._equExpressionType_in_equExpression4823);
    	        // equExpressionType consumes the operator token and reports which operator it was
    	        // through the oper field of its return object. That field is read when the node is
    	        // built below.
    	        equExpressionType782 = equExpressionType();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_equExpressionType.Add(equExpressionType782.Tree);
    	        	}DebugLocation(1542, 6);
    	        	PushFollow(Follow._compExpression_in_equExpression4827);
    	        	compExpression783 = compExpression();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_compExpression.Add(compExpression783.Tree);
    	        	}

    	        	if ( state.backtracking == 0 )
    	        	{
    	        	  // AST REWRITE
    	        	  // elements:          b, equExpression
    	        	  // token labels:      
    	        	  // rule labels:       b, retval
    	        	  // token list labels: 
    	        	  // rule list labels:  
    	        	  // wildcard labels: 
    	        	  retval.Tree = root_0;
    	        	  RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", null != compExpression783 ? compExpression783.Tree : null);
    	        	  // As in andExpression, retval.Tree was just set to root_0, so this stream
    	        	  // hands over the accumulated left-hand tree as the first child.
    	        	  RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	        	  DebugLocation(1543, 11);

    	        	  root_0 = (object)adaptor.Nil();
    	        	  // 1543:13: -> ^( EXPEQU[$equExpression.start] $equExpression $b )
    	        	  {
    	        	    DebugLocation(1543, 16);
    	        	    // Parsing\\STgrammar.g:1543:16: ^( EXPEQU[$equExpression.start] $equExpression $b )
    	        	    {
    	        	    object root_1 = (object)adaptor.Nil();
    	        	    DebugLocation(1543, 27);
    	        	    // The node's operator comes from equExpressionType's oper field, cast to
    	        	    // NaryExpressionNode.Oper; if that return object were null, the Oper with
    	        	    // value 0 would be used. The node starts at the chain's first token. a
    	        	    // Special_EQUAL b Special_NOT_EQUAL c becomes node(node(a, b), c), with
    	        	    // each node holding the operator that joined its operands.
    	        	    root_1 = (object)adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPEQU, ((ParserRuleReturnScope<Antlr.Runtime.IToken>)retval).Start, (RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper)(equExpressionType782 != null ? (int)((STgrammarParser.equExpressionType_return)equExpressionType782).oper : default(int))), root_1);

    	        	    DebugLocation(1543, 140);
    	        	    adaptor.AddChild(root_1, stream_retval.NextTree());
    	        	    DebugLocation(1543, 157);
    	        	    adaptor.AddChild(root_1, stream_b.NextTree());

    	        	    adaptor.AddChild(root_0, root_1);
    	        	    }

    	        	  }

    	        	  retval.Tree = root_0;
    	        	}

    	        }
    	    }

    	    DebugLocation(1544, 3);

    	    }

    	    // Stop is set only on the normal path. The early returns on state.failed leave it
    	    // unset, which matters only during backtracking, where the result is discarded.
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
    	    {
    	    	// As in andExpression, the nil wrapper is removed and the token range is stored,
    	    	// so a chain such as a Special_EQUAL b reports the span from a to b.
    	    	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	    }
        }
        catch (RecognitionException re)
        {
            // Recovery works as in andExpression: report, resynchronise, then an error node from
            // the first token to the last consumed. The finally block below still runs afterwards.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
        {
        	// These calls mirror the enter calls at the top of the method and run on every exit
        	// path. Any new early return therefore keeps the trace hooks balanced.
        	DebugExitRule(GrammarFileName, "equExpression");
        	TraceOut("equExpression", 138);
            LeaveRule("equExpression", 138);
            LeaveRule_equExpression();
        }
        DebugLocation(1545, 1);

        return retval;
    }
    // $ANTLR end "equExpression"
    
    
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_compExpression() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_compExpression() { }
    
    // $ANTLR start "compExpression"
    // Parsing\\STgrammar.g:1562:1: compExpression : addExpression ( compExpressionType addExpression )* ;
    [GrammarRule("compExpression")]
    private AstParserRuleReturnScope<object, IToken> compExpression()
    {
        // compExpression has the same shape as equExpression, one level down: addExpression
        // operands joined by comparison operators, folded left to right into EXPCOMP nodes.
        EnterRule_compExpression();
        EnterRule("compExpression", 139);
        TraceIn("compExpression", 139);
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = default(object);

        AstParserRuleReturnScope<object, IToken> addExpression784 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> addExpression786 = default(AstParserRuleReturnScope<object, IToken>);

        STgrammarParser.compExpressionType_return compExpressionType785 = default(STgrammarParser.compExpressionType_return);


        RewriteRuleSubtreeStream stream_addExpression = new RewriteRuleSubtreeStream(adaptor,"rule addExpression");
        RewriteRuleSubtreeStream stream_compExpressionType = new RewriteRuleSubtreeStream(adaptor,"rule compExpressionType");
        DebugEnterRule(GrammarFileName, "compExpression");
        DebugLocation(1563, 6);
        try
        {
    	    // Parsing\\STgrammar.g:1564:2: ( addExpression ( compExpressionType addExpression )* )
    	    DebugEnterAlt(1);
    	    // Parsing\\STgrammar.g:1564:4: addExpression ( compExpressionType addExpression )*
    	    {
    	    DebugLocation(1564, 4);
    	    // The operands are addExpressions, so additive operators group tighter than
    	    // comparisons. a Special_PLUS b Special_LESS c is parsed as (a Special_PLUS b)
    	    // compared with c.
    	    PushFollow(Follow._addExpression_in_compExpression4858);
    	    addExpression784 = addExpression();
    	    	PopFollow();
    	    	if (state.failed) 
    	    	{
    	    		return retval;
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    		stream_addExpression.Add(addExpression784.Tree);
    	    	}

    	    if ( state.backtracking == 0 )
    	    {
    	      // AST REWRITE
    	      // elements:          a
    	      // token labels:      
    	      // rule labels:       a, retval
    	      // token list labels: 
    	      // rule list labels:  
    	      // wildcard labels: 
    	      retval.Tree = root_0;
    	      // With no comparison operator after the first operand, the "-> $a" rewrite returns
    	      // that addExpression tree as this rule's result unchanged.
    	      RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", null != addExpression784 ? addExpression784.Tree : null);
    	      RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	      DebugLocation(1565, 7);

    	      root_0 = (object)adaptor.Nil();
    	      // 1565:9: -> $a
    	      {
    	        DebugLocation(1565, 12);
    	        adaptor.AddChild(root_0, stream_a.NextTree());

    	      }

    	      retval.Tree = root_0;
    	    }
    	    DebugLocation(1567, 3);
    	    // Parsing\\STgrammar.g:1567:20: ( compExpressionType addExpression )*
    	    while (true)
    	    {
    	        // alt94 stays 2, meaning leave the loop, unless the next token is one of the
    	        // comparison token types tested below.
    	        int alt94 = 2;
    	        try { DebugEnterDecision(94, false);
    	        int LA94_0 = input.LA(1);
    	        
    	        // The test uses two numeric ranges of token types, so it depends on the token
    	        // numbering. Any token type whose number lies between Special_GREATER and
    	        // Special_GREATER_OR_EQUAL, or between Special_LESS and Special_LESS_OR_EQUAL,
    	        // enters the loop; compExpressionType then decides which operator it is.
    	        if ( ((LA94_0 >= Special_GREATER && LA94_0 <= Special_GREATER_OR_EQUAL) || (LA94_0 >= Special_LESS && LA94_0 <= Special_LESS_OR_EQUAL)) )
    	        {
    	            alt94 = 1;
    	        }
    	        
    	        
    	        } finally { DebugExitDecision(94); }
    	        if (alt94 != 1) break;
    	        
    	        DebugEnterAlt(1);
    	        // Parsing\\STgrammar.g:1568:4: compExpressionType addExpression
    	        {
    	        DebugLocation(1568, 4);
    	        PushFollow(Follow._compExpressionType_in_compExpression4871);
    	        // compExpressionType consumes the comparison token and returns its operator in the
    	        // oper field, which is read when the EXPCOMP node is built.
    	        compExpressionType785 = compExpressionType();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_compExpressionType.Add(compExpressionType785.Tree);
    	        	}DebugLocation(1569, 6);
    	        	PushFollow(Follow._addExpression_in_compExpression4875);
    	        	// Each comparison operator must be followed by another addExpression. A
    	        	// comparison with no operand after it fails here while backtracking, or raises
    	        	// an error that the catch below handles.
    	        	addExpression786 = addExpression();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_addExpression.Add(addExpression786.Tree);
    	        	}

    	        	if ( state.backtracking == 0 )
    	        	{
    	        	  // AST REWRITE
    	        	  // elements:          b, compExpression
    	        	  // token labels:      
    	        	  // rule labels:       b, retval
    	        	  // token list labels: 
    	        	  // rule list labels:  
    	        	  // wildcard labels: 
    	        	  retval.Tree = root_0;
    	        	  RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", null != addExpression786 ? addExpression786.Tree : null);
    	        	  // retval.Tree holds the accumulated left side at this point, so
    	        	  // stream_retval provides it as the first child of the new comparison node.
    	        	  RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	        	  DebugLocation(1570, 11);

    	        	  root_0 = (object)adaptor.Nil();
    	        	  // 1570:13: -> ^( EXPCOMP[$compExpression.start] $compExpression $b )
    	        	  {
    	        	    DebugLocation(1570, 16);
    	        	    // Parsing\\STgrammar.g:1570:16: ^( EXPCOMP[$compExpression.start] $compExpression $b )
    	        	    {
    	        	    object root_1 = (object)adaptor.Nil();
    	        	    DebugLocation(1570, 28);
    	        	    // As with equality, the operator is taken from compExpressionType's oper
    	        	    // field, and the node is anchored at the chain's first token. a
    	        	    // Special_LESS b Special_GREATER c gives node(node(a, b), c), so a chained
    	        	    // comparison compares the result of the first comparison with c.
    	        	    root_1 = (object)adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPCOMP, ((ParserRuleReturnScope<Antlr.Runtime.IToken>)retval).Start, (RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper)(compExpressionType785 != null ? (int)((STgrammarParser.compExpressionType_return)compExpressionType785).oper : default(int))), root_1);

    	        	    DebugLocation(1570, 142);
    	        	    adaptor.AddChild(root_1, stream_retval.NextTree());
    	        	    DebugLocation(1570, 159);
    	        	    adaptor.AddChild(root_1, stream_b.NextTree());

    	        	    adaptor.AddChild(root_0, root_1);
    	        	    }

    	        	  }

    	        	  retval.Tree = root_0;
    	        	}

    	        }
    	    }

    	    DebugLocation(1571, 3);

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
    	    {
    	    	// The nil root is unwrapped and the token span from Start to Stop is recorded, so
    	    	// the caller receives either the plain addExpression or the outermost comparison
    	    	// node.
    	    	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	    }
        }
        catch (RecognitionException re)
        {
            // A recognition error anywhere in the comparison chain is reported and recovered from
            // here, leaving an error node in place of the partial tree.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
        {
        	DebugExitRule(GrammarFileName, "compExpression");
        	TraceOut("compExpression", 139);
            LeaveRule("compExpression", 139);
            LeaveRule_compExpression();
        }
        DebugLocation(1572, 1);

        return retval;
    }
    // $ANTLR end "compExpression"
    
    
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_addExpression() { }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_addExpression() { }
    
    // $ANTLR start "addExpression"
    // Parsing\\STgrammar.g:1590:1: addExpression : mulExpression ( addExpressionType mulExpression )* ;
    [GrammarRule("addExpression")]
    private AstParserRuleReturnScope<object, IToken> addExpression()
    {
        // addExpression has the same fold pattern, over mulExpression operands joined by additive
        // operators into EXPADD nodes. Only its loop test differs, looking two tokens ahead.
        EnterRule_addExpression();
        EnterRule("addExpression", 140);
        TraceIn("addExpression", 140);
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = default(object);

        AstParserRuleReturnScope<object, IToken> mulExpression787 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> mulExpression789 = default(AstParserRuleReturnScope<object, IToken>);

        STgrammarParser.addExpressionType_return addExpressionType788 = default(STgrammarParser.addExpressionType_return);


        RewriteRuleSubtreeStream stream_addExpressionType = new RewriteRuleSubtreeStream(adaptor,"rule addExpressionType");
        RewriteRuleSubtreeStream stream_mulExpression = new RewriteRuleSubtreeStream(adaptor,"rule mulExpression");
        DebugEnterRule(GrammarFileName, "addExpression");
        DebugLocation(1591, 6);
        try
        {
    	    // Parsing\\STgrammar.g:1592:2: ( mulExpression ( addExpressionType mulExpression )* )
    	    DebugEnterAlt(1);
    	    // Parsing\\STgrammar.g:1592:4: mulExpression ( addExpressionType mulExpression )*
    	    {
    	    DebugLocation(1592, 4);
    	    // The operands are mulExpressions, so multiplicative operators group tighter than
    	    // addition and subtraction.
    	    PushFollow(Follow._mulExpression_in_addExpression4907);
    	    mulExpression787 = mulExpression();
    	    	PopFollow();
    	    	if (state.failed) 
    	    	{
    	    		return retval;
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    		stream_mulExpression.Add(mulExpression787.Tree);
    	    	}

    	    if ( state.backtracking == 0 )
    	    {
    	      // AST REWRITE
    	      // elements:          a
    	      // token labels:      
    	      // rule labels:       a, retval
    	      // token list labels: 
    	      // rule list labels:  
    	      // wildcard labels: 
    	      retval.Tree = root_0;
    	      // A single mulExpression with no additive operator after it passes through unchanged
    	      // by this rewrite.
    	      RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", null != mulExpression787 ? mulExpression787.Tree : null);
    	      RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	      DebugLocation(1593, 7);

    	      root_0 = (object)adaptor.Nil();
    	      // 1593:9: -> $a
    	      {
    	        DebugLocation(1593, 12);
    	        adaptor.AddChild(root_0, stream_a.NextTree());

    	      }

    	      retval.Tree = root_0;
    	    }
    	    DebugLocation(1595, 3);
    	    // Parsing\\STgrammar.g:1595:20: ( addExpressionType mulExpression )*
    	    while (true)
    	    {
    	        int alt95 = 2;
    	        try { DebugEnterDecision(95, false);
    	        int LA95_0 = input.LA(1);
    	        
    	        // Unlike the comparison and equality loops, Special_PLUS or Special_MINUS alone
    	        // does not continue the loop. The token after it, LA(2), must also be one of the
    	        // types tested below. Otherwise alt95 stays 2, the loop ends, and the sign is left
    	        // unconsumed for the enclosing rule.
    	        if ( (LA95_0 == Special_PLUS) )
    	        {
    	            int LA95_1 = input.LA(2);

    	            // An integer literal after the sign is checked on its own first. The long
    	            // condition below covers every other token type accepted after the sign, as
    	            // single values and ranges of token numbers, so its meaning depends on the
    	            // token numbering.
    	            if ( (LA95_1 == Literal_INTEGER) )
    	            {
    	                alt95 = 1;
    	            }
    	            else if ( (LA95_1 == IDENTIFIER || (LA95_1 >= Keyword_ADR && LA95_1 <= Keyword_AND) || LA95_1 == 72 || LA95_1 == 74 || LA95_1 == 80 || LA95_1 == 82 || LA95_1 == 108 || LA95_1 == 118 || (LA95_1 >= Keyword_LINT && LA95_1 <= Keyword_LREAL) || LA95_1 == 127 || LA95_1 == 129 || LA95_1 == 132 || LA95_1 == 135 || LA95_1 == 142 || LA95_1 == 151 || LA95_1 == 154 || LA95_1 == 157 || LA95_1 == 161 || (LA95_1 >= Keyword_UDINT && LA95_1 <= Keyword_ULINT) || LA95_1 == 169 || LA95_1 == 183 || (LA95_1 >= Keyword_XOR && LA95_1 <= Literal_HEXINTEGER) || (LA95_1 >= Literal_LDATE && LA95_1 <= Literal_LTIME_OF_DAY) || (LA95_1 >= Literal_OCTINTEGER && LA95_1 <= Literal_TIME_OF_DAY) || (LA95_1 >= Special_L_PAREN && LA95_1 <= Special_MINUS) || LA95_1 == Special_PLUS) )
    	            {
    	                // The accepted set includes the range from Special_L_PAREN to
    	                // Special_MINUS, and Special_PLUS itself. A second sign right after the
    	                // first therefore still continues the loop, and that second sign is handed
    	                // to mulExpression as the start of the right operand.
    	                alt95 = 1;
    	            }
    	        }
    	        else if ( (LA95_0 == Special_MINUS) )
    	        {
    	            // Special_MINUS repeats the test with its second token in LA95_2. Both token
    	            // sets are identical; keeping them identical is what makes plus and minus
    	            // continue the loop under the same conditions.
    	            int LA95_2 = input.LA(2);

    	            if ( (LA95_2 == Literal_INTEGER) )
    	            {
    	                alt95 = 1;
    	            }
    	            else if ( (LA95_2 == IDENTIFIER || (LA95_2 >= Keyword_ADR && LA95_2 <= Keyword_AND) || LA95_2 == 72 || LA95_2 == 74 || LA95_2 == 80 || LA95_2 == 82 || LA95_2 == 108 || LA95_2 == 118 || (LA95_2 >= Keyword_LINT && LA95_2 <= Keyword_LREAL) || LA95_2 == 127 || LA95_2 == 129 || LA95_2 == 132 || LA95_2 == 135 || LA95_2 == 142 || LA95_2 == 151 || LA95_2 == 154 || LA95_2 == 157 || LA95_2 == 161 || (LA95_2 >= Keyword_UDINT && LA95_2 <= Keyword_ULINT) || LA95_2 == 169 || LA95_2 == 183 || (LA95_2 >= Keyword_XOR && LA95_2 <= Literal_HEXINTEGER) || (LA95_2 >= Literal_LDATE && LA95_2 <= Literal_LTIME_OF_DAY) || (LA95_2 >= Literal_OCTINTEGER && LA95_2 <= Literal_TIME_OF_DAY) || (LA95_2 >= Special_L_PAREN && LA95_2 <= Special_MINUS) || LA95_2 == Special_PLUS) )
    	            {
    	                alt95 = 1;
    	            }
    	        }
    	        
    	        
    	        } finally { DebugExitDecision(95); }
    	        if (alt95 != 1) break;
    	        
    	        DebugEnterAlt(1);
    	        // Parsing\\STgrammar.g:1596:4: addExpressionType mulExpression
    	        {
    	        DebugLocation(1596, 4);
    	        PushFollow(Follow._addExpressionType_in_addExpression4921);
    	        // addExpressionType consumes the Special_PLUS or Special_MINUS token and reports
    	        // the operator in its oper field.
    	        addExpressionType788 = addExpressionType();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_addExpressionType.Add(addExpressionType788.Tree);
    	        	}DebugLocation(1597, 6);
    	        	PushFollow(Follow._mulExpression_in_addExpression4925);
    	        	// After the operator, mulExpression parses the right operand. It starts at the
    	        	// token the lookahead above checked in LA(2).
    	        	mulExpression789 = mulExpression();
    	        	PopFollow();
    	        	if (state.failed) 
    	        	{
    	        		return retval;
    	        	}
    	        	if ( (state.backtracking == 0) )
    	        	{
    	        		stream_mulExpression.Add(mulExpression789.Tree);
    	        	}

    	        	if ( state.backtracking == 0 )
    	        	{
    	        	  // AST REWRITE
    	        	  // elements:          b, addExpression
    	        	  // token labels:      
    	        	  // rule labels:       b, retval
    	        	  // token list labels: 
    	        	  // rule list labels:  
    	        	  // wildcard labels: 
    	        	  retval.Tree = root_0;
    	        	  RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", null != mulExpression789 ? mulExpression789.Tree : null);
    	        	  // As in the other rules, retval.Tree was set to root_0 just before, so
    	        	  // stream_retval carries the sum built so far as the left child.
    	        	  RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", null != retval ? retval.Tree : null);
    	        	  DebugLocation(1598, 11);

    	        	  root_0 = (object)adaptor.Nil();
    	        	  // 1598:13: -> ^( EXPADD[$addExpression.start] $addExpression $b )
    	        	  {
    	        	    DebugLocation(1598, 16);
    	        	    // Parsing\\STgrammar.g:1598:16: ^( EXPADD[$addExpression.start] $addExpression $b )
    	        	    {
    	        	    object root_1 = (object)adaptor.Nil();
    	        	    DebugLocation(1598, 26);
    	        	    // The EXPADD node takes its operator from addExpressionType's oper field
    	        	    // and starts at the first token of the chain. a Special_PLUS b
    	        	    // Special_MINUS c becomes node(node(a, b), c): the sum of a and b forms
    	        	    // the left operand of the subtraction, and each node keeps its own
    	        	    // operator.
    	        	    root_1 = (object)adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPADD, ((ParserRuleReturnScope<Antlr.Runtime.IToken>)retval).Start, (RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper)(addExpressionType788 != null ? (int)((STgrammarParser.addExpressionType_return)addExpressionType788).oper : default(int))), root_1);

    	        	    DebugLocation(1598, 128);
    	        	    adaptor.AddChild(root_1, stream_retval.NextTree());
    	        	    DebugLocation(1598, 145);
    	        	    adaptor.AddChild(root_1, stream_b.NextTree());

    	        	    adaptor.AddChild(root_0, root_1);
    	        	    }

    	        	  }

    	        	  retval.Tree = root_0;
    	        	}

    	        }
    	    }

    	    DebugLocation(1599, 3);

    	    }

    	    // LT(-1) marks the last token of the final mulExpression, so the recorded span ends
    	    // there and not at a sign left unconsumed by the lookahead.
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
    	    {
    	    	// Outside backtracking, the nil wrapper is removed and the token boundaries are
    	    	// stored on the final tree.
    	    	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	    }
        }
        catch (RecognitionException re)
        {
            // Errors in the additive chain are handled as in the rules above: reported, recovered,
            // and replaced by an error node.
            ReportError(re);
            Recover(input, re);
            retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
        }
        finally 
        {
        	// The leave and trace calls run on every exit path, balancing the enter calls at the
        	// start of the method.
        	DebugExitRule(GrammarFileName, "addExpression");
        	TraceOut("addExpression", 140);
            LeaveRule("addExpression", 140);
            LeaveRule_addExpression();
        }
        DebugLocation(1600, 1);

        return retval;
    }
    // $ANTLR end "addExpression"
    
    
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_mulExpression() { }
    /// <summary>
    /// This last hook pair, for mulExpression, follows the same Conditional("ANTLR_TRACE") pattern
    /// as the hooks above.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_mulExpression() { }

}
}
