/*
 * Recursive-descent rules of the parser turn tokens into AST subtrees for expression and
 * assignment statements, call parameter lists and an IF ... THEN branch. Each rule records its
 * first token, picks an alternative by peeking ahead with input.LA, and calls sub-rules between
 * PushFollow and PopFollow. It collects their trees in rewrite streams and assembles them under a
 * node such as AssignmentStatementNode, ParamAssignmentNode or IfStatementNode.
 * assignmentStatement repeats assignmentStatement0, and paramAssignments repeats paramAssignment
 * with commas between. When state.backtracking is above zero no trees are built, and a mismatch
 * sets state.failed and returns instead of throwing.
 */
namespace RALROVO.SharkPLC.Compiler {
  using Antlr.Runtime;
  using Antlr.Runtime.Tree;
  using IList 		= System.Collections.IList;
  using ArrayList 	= System.Collections.ArrayList;

  using IDictionary	= System.Collections.IDictionary;
  using Hashtable 	= System.Collections.Hashtable;

using System.Collections.Generic;
using System.Diagnostics;

using RALROVO.SharkPLC.Compiler.Ast;


public partial class STgrammarParser : Parser {

// $ANTLR start "assignmentStatement0"
// SPLCgrammar.g:723:1: assignmentStatement0 : postfixOperExpression ( ( assignmentStatementOper orExpression -> ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression ) | -> ^( EXPRSTAT postfixOperExpression ) ) ) ;
[GrammarRule("assignmentStatement0")]
private AstParserRuleReturnScope<object, IToken> assignmentStatement0() // throws RecognitionException [1]
{   
    // The return scope carries the rule's start token, stop token and tree; Start is the first
    // token not yet consumed, so the later token boundaries begin at the first token of the
    // left-hand expression.
    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
    retval.Start = input.LT(1);
    object root_0 = null;

    // Kept as the specific return type rather than the generic scope because its kind field is
    // read when the assignment node is built.
    STgrammarParser.assignmentStatementOper_return assignmentStatementOper1 = default(STgrammarParser.assignmentStatementOper_return);

    AstParserRuleReturnScope<object, IToken> postfixOperExpression2 = null;
    AstParserRuleReturnScope<object, IToken> orExpression3 = null;


    // Each rewrite stream buffers the subtrees returned by one sub-rule so the rewrite step can
    // pull them out with NextTree in the order the node needs.
    RewriteRuleSubtreeStream stream_assignmentStatementOper = new RewriteRuleSubtreeStream(adaptor,"rule assignmentStatementOper");
    RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
    RewriteRuleSubtreeStream stream_postfixOperExpression = new RewriteRuleSubtreeStream(adaptor,"rule postfixOperExpression");
    try 
    {
    	// SPLCgrammar.g:724:2: ( postfixOperExpression ( ( assignmentStatementOper orExpression -> ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression ) | -> ^( EXPRSTAT postfixOperExpression ) ) ) )
    	// SPLCgrammar.g:725:2: postfixOperExpression ( ( assignmentStatementOper orExpression -> ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression ) | -> ^( EXPRSTAT postfixOperExpression ) ) )
    	{
    		// The follow set pushed here is what error recovery inside postfixOperExpression uses
    		// to decide which tokens it may resynchronise on.
    		PushFollow(Follow._postfixOperExpression_in_assignmentStatement05494);
    		postfixOperExpression2 = postfixOperExpression();
    		PopFollow();

    		// While backtracking, a failed sub-rule only sets state.failed, so the check must come
    		// before the tree is touched; otherwise a partial or null result would be used.
    		if (state.failed) return retval;
    		// Trees are only collected when not backtracking, because speculative parses are
    		// thrown away and building trees for them would be wasted work.
    		if ( (state.backtracking == 0) ) stream_postfixOperExpression.Add(postfixOperExpression2.Tree);
    		// SPLCgrammar.g:727:3: ( assignmentStatementOper orExpression -> ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression ) | -> ^( EXPRSTAT postfixOperExpression ) )
    		{
    			int alt116 = 2;
    			try 
    			{
    				int LA116_0 = input.LA(1);
    				// Only these three token types after the expression choose the assignment
    				// form, which then parses the operator and a right-hand orExpression.
    				if ( (LA116_0 == Special_ASSIGN || LA116_0 == 247 || LA116_0 == Special_SET_ASSIGN) ) 
    				{
    					alt116 = 1;
    				}
    				else if ( (LA116_0 == IDENTIFIER || LA116_0 == 59 || LA116_0 == 72 || (LA116_0 >= Keyword_BYTE && LA116_0 <= Keyword_CASE) || LA116_0 == Keyword_DINT || (LA116_0 >= Keyword_DWORD && LA116_0 <= Keyword_END_CASE) || (LA116_0 >= Keyword_END_FINISH && LA116_0 <= Keyword_END_FUNCTION_BLOCK) || (LA116_0 >= Keyword_END_IF && LA116_0 <= Keyword_END_INIT) || LA116_0 == 95 || LA116_0 == 97 || (LA116_0 >= Keyword_END_WHILE && LA116_0 <= Keyword_EXIT) || LA116_0 == Keyword_FALSE || LA116_0 == 110 || LA116_0 == Keyword_IF || LA116_0 == 118 || (LA116_0 >= Keyword_LINT && LA116_0 <= Keyword_LREAL) || LA116_0 == 127 || LA116_0 == 129 || LA116_0 == 135 || LA116_0 == 142 || LA116_0 == 144 || LA116_0 == 147 || LA116_0 == 151 || LA116_0 == 154 || LA116_0 == 157 || LA116_0 == 161 || (LA116_0 >= Keyword_UDINT && LA116_0 <= Keyword_UNTIL) || LA116_0 == 169 || LA116_0 == 181 || LA116_0 == 183 || (LA116_0 >= Keyword_XOR && LA116_0 <= Literal_LTIME_OF_DAY) || (LA116_0 >= Literal_OCTINTEGER && LA116_0 <= Literal_TIME_OF_DAY) || (LA116_0 >= Special_L_PAREN && LA116_0 <= Special_MINUS) || LA116_0 == Special_PLUS || LA116_0 == Special_SEMICOLON) ) 
    				{
    					alt116 = 2;
    				}
    				else 
    				{
    					// In a speculative parse the failure is signalled through state.failed and
    					// the rule returns early, so the caller can try another path without an
    					// exception.
    					if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    					NoViableAltException nvae_d116s0 =
    						new NoViableAltException("", 108, 0, input);

    					// Outside backtracking, a token in neither set is a syntax error; the
    					// exception is caught below and becomes an error node.
    					throw nvae_d116s0;
    				}
    			}
    			finally 
    			{
    			}

    			switch (alt116) 
    			{
    			    case 1 :
    			    	// SPLCgrammar.g:727:5: assignmentStatementOper orExpression
    			    	{
    			    		PushFollow(Follow._assignmentStatementOper_in_assignmentStatement05503);
    			    		// assignmentStatementOper consumes the operator token and reports
    			    		// which kind of assignment it was through its kind field.
    			    		assignmentStatementOper1 = assignmentStatementOper();
    			    		PopFollow();

    			    		if (state.failed) return retval;
    			    		if ( (state.backtracking == 0) ) stream_assignmentStatementOper.Add(assignmentStatementOper1.Tree);
    			    		PushFollow(Follow._orExpression_in_assignmentStatement05505);
    			    		orExpression3 = orExpression();
    			    		PopFollow();

    			    		if (state.failed) return retval;
    			    		if ( (state.backtracking == 0) ) stream_orExpression.Add(orExpression3.Tree);

    			    		// AST REWRITE
    			    		// elements:          orExpression, postfixOperExpression
    			    		// token labels:      
    			    		// rule labels:       retval
    			    		// token list labels: 
    			    		// rule list labels:  
    			    		// wildcard labels: 
    			    		if ( (state.backtracking == 0) ) {
    			    			// The streams already hold the parsed subtrees, so root_0 can be
    			    			// replaced by a fresh nil root that the rewritten tree hangs from.
    			    			retval.Tree = root_0;
    			    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			    			root_0 = (object)adaptor.Nil();
    			    			// 729:4: -> ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression )
    			    			{
    			    				// SPLCgrammar.g:730:5: ^( ASSSTAT[(IToken)$assignmentStatementOper.startToken] postfixOperExpression orExpression )
    			    				{
    			    				object root_1 = (object)adaptor.Nil();
    			    				// The node kind is taken from the operator rule's kind value,
    			    				// cast through int; if that result is null the kind defaults
    			    				// to 0. The left-hand expression becomes the first child and
    			    				// the right-hand expression the second.
    			    				root_1 = (object)adaptor.BecomeRoot(new AssignmentStatementNode(9, (AssignmentStatementNode.Kind)(assignmentStatementOper1 != null ? (int)assignmentStatementOper1.kind : 0)), root_1);

    			    				adaptor.AddChild(root_1, stream_postfixOperExpression.NextTree());
    			    				adaptor.AddChild(root_1, stream_orExpression.NextTree());

    			    				adaptor.AddChild(root_0, root_1);
    			    				}

    			    			}

    			    			retval.Tree = root_0;
    			    		}
    			    	}
    			    	break;
    			    case 2 :
    			    	// SPLCgrammar.g:740:5: 
    			    	{
    			    		// AST REWRITE
    			    		// elements:          postfixOperExpression
    			    		// token labels:      
    			    		// rule labels:       retval
    			    		// token list labels: 
    			    		// rule list labels:  
    			    		// wildcard labels: 
    			    		if ( (state.backtracking == 0) ) {
    			    			retval.Tree = root_0;
    			    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			    			root_0 = (object)adaptor.Nil();
    			    			// 741:4: -> ^( EXPRSTAT postfixOperExpression )
    			    			{
    			    				// SPLCgrammar.g:742:5: ^( EXPRSTAT postfixOperExpression )
    			    				{
    			    				object root_1 = (object)adaptor.Nil();
    			    				// The bare expression is wrapped in an ExpressionStatementNode
    			    				// so both branches yield a statement node with the expression
    			    				// as its first child.
    			    				root_1 = (object)adaptor.BecomeRoot(new ExpressionStatementNode(EXPRSTAT), root_1);

    			    				adaptor.AddChild(root_1, stream_postfixOperExpression.NextTree());

    			    				adaptor.AddChild(root_0, root_1);
    			    				}

    			    			}

    			    			retval.Tree = root_0;
    			    		}
    			    	}
    			    	break;

    			}
    		}

            // LT(-1) is the last token consumed, so Start and Stop together cover the whole
            // statement including the right-hand side.
            retval.Stop = input.LT(-1);

    		if ( (state.backtracking == 0) )
    		{
    			// RulePostProcessing lets the adaptor tidy the nil root before the token range is
    			// stamped onto the finished tree; both steps are skipped while backtracking
    			// because no tree exists then.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
    	}

    }
    catch (RecognitionException re) 
    {
          // Errors are reported, the input is resynchronised, and an error node covering the
          // tokens from the start to the last one consumed stands in for the statement, so parsing
          // can go on with the next one.
          ReportError(re);
          Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
    }
    finally 
    {
    }
    return retval;
}

// $ANTLR end "assignmentStatement0"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_assignmentStatement() {}
	/// <summary>
	/// Empty virtual tracing hooks; because of the Conditional attribute, calls to them are removed
	/// unless the ANTLR_TRACE symbol is defined when compiling.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_assignmentStatement() {}

// $ANTLR start "assignmentStatement"
// SPLCgrammar.g:746:1: assignmentStatement : ( assignmentStatement0 )+ ;
[GrammarRule("assignmentStatement")]
private AstParserRuleReturnScope<object, IToken> assignmentStatement() // throws RecognitionException [1]
{   
    // The paraphrase stack names the construct being parsed; it is popped only on the successful
    // non-backtracking path further down.
    m_Paraphrases.Push("assignment statement");
    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
    retval.Start = input.LT(1);
    object root_0 = null;

    AstParserRuleReturnScope<object, IToken> assignmentStatement05 = null;


    try 
    {
    	// SPLCgrammar.g:753:1: ( ( assignmentStatement0 )+ )
    	// SPLCgrammar.g:753:3: ( assignmentStatement0 )+
    	{
    		// A nil root collects the statements as siblings, so the result is a flat list of
    		// statement subtrees rather than one nested node.
    		root_0 = (object)adaptor.Nil();

    		// SPLCgrammar.g:753:3: ( assignmentStatement0 )+
    		int cnt121 = 0;
    		try 
    		{
    			do 
    			{
    			    int alt121 = 2;
    			    try 
    			    {
    			    	// The prediction object dfa109 looks ahead to decide whether another
    			    	// assignmentStatement0 starts here; 1 means parse one more, 2 means stop.
    			    	alt121 = dfa109.Predict(input);
    			    }
    			    catch (NoViableAltException)
    			    {
    			    	// A failed prediction is rethrown unchanged so the outer catch turns it
    			    	// into an error node like any other recognition error.
    			    	throw;
    			    }

    			    if (alt121 == 1)
    			    {
    			        // SPLCgrammar.g:753:4: assignmentStatement0
    			        PushFollow(Follow._assignmentStatement0_in_assignmentStatement5562);
    			        assignmentStatement05 = assignmentStatement0();
    			        PopFollow();

    			        if (state.failed) return retval;
    			        // Each parsed statement is appended in source order under the shared nil
    			        // root.
    			        if ( state.backtracking == 0 ) adaptor.AddChild(root_0, assignmentStatement05.Tree);
    			    }
    			    else
    			    {
    			        // The loop needs at least one statement: after one or more it simply
    			        // stops, but with none it is an early exit, which fails silently while
    			        // backtracking and throws otherwise.
    			        if ( cnt121 >= 1 ) break;
    			        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    			        EarlyExitException eee121 =
    			            new EarlyExitException(109, input);
    			        throw eee121;
    			    }
    			    // Counts completed statements so the exit test above can tell a normal end
    			    // from an empty match.
    			    cnt121++;
    			} while (true);
    		}
    		finally 
    		{
    		}


            retval.Stop = input.LT(-1);

    		if ( (state.backtracking == 0) )
    		{
    			// With several statements the nil root keeps them as a list; the token range
    			// stamped here spans from the first statement's start to the last consumed token.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
    		if (state.backtracking == 0) { m_Paraphrases.Pop(); }
    	}

    }
    catch (RecognitionException re) 
    {
          ReportError(re);
          Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
    }
    finally 
    {
    }
    return retval;
}

// $ANTLR end "assignmentStatement"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_paramAssignment() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_paramAssignment() {}

// $ANTLR start "paramAssignment"
// SPLCgrammar.g:797:1: paramAssignment : ( ( Keyword_NOT )? simpleIdentifier ( Special_ASSIGN | Special_OUTPUT_ASSIGN ) )? orExpression -> ^( PARAMASSIGN orExpression ) ;
[GrammarRule("paramAssignment")]
private AstParserRuleReturnScope<object, IToken> paramAssignment() // throws RecognitionException [1]
{   
    // Pushes a readable name for this construct while the parameter is being parsed; popped near
    // the end on success.
    m_Paraphrases.Push("parameter assignment");
    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
    retval.Start = input.LT(1);
    object root_0 = null;

    IToken n = null;
    IToken Special_ASSIGN4 = null;
    IToken Special_OUTPUT_ASSIGN5 = null;
    STgrammarParser.simpleIdentifier_return simpleIdentifier3 = default(STgrammarParser.simpleIdentifier_return);

    AstParserRuleReturnScope<object, IToken> orExpression6 = null;


		// These locals collect what the optional name prefix says and are passed to the
		// ParamAssignmentNode; without a prefix they stay null, false and false.
		string identifier = null;
		bool reverse = false;
		bool display = false;

    RewriteRuleTokenStream stream_Keyword_NOT = new RewriteRuleTokenStream(adaptor,"token Keyword_NOT");
    RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor,"token Special_ASSIGN");
    RewriteRuleTokenStream stream_Special_OUTPUT_ASSIGN = new RewriteRuleTokenStream(adaptor,"token Special_OUTPUT_ASSIGN");
    RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
    RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
    try 
    {
    	// SPLCgrammar.g:806:2: ( ( Keyword_NOT )? simpleIdentifier ( Special_ASSIGN | Special_OUTPUT_ASSIGN ) )? orExpression
    	{
    		// SPLCgrammar.g:806:2: ( ( Keyword_NOT )? simpleIdentifier ( Special_ASSIGN | Special_OUTPUT_ASSIGN ) )?
    		int alt124 = 2;
    		try 
    		{
    			int LA124_0 = input.LA(1);
    			// The prefix is taken only when the lookahead shows a complete NOT IDENTIFIER
    			// operator or IDENTIFIER operator sequence, where the operator is Special_ASSIGN
    			// or Special_OUTPUT_ASSIGN.
    			if ( (LA124_0 == Keyword_NOT) )
    			{
    				int LA124_1 = input.LA(2);
    				// A Keyword_NOT not followed by IDENTIFIER and an operator leaves alt124 at 2,
    				// so the NOT is left for orExpression to parse as part of the value.
    				if ( (LA124_1 == IDENTIFIER) )
    				{
    					int LA124_3 = input.LA(3);
    					if ( (LA124_3 == Special_ASSIGN || LA124_3 == Special_OUTPUT_ASSIGN) )
    					{
    						alt124 = 1;
    					}
    				}
    			}
    			else if ( (LA124_0 == IDENTIFIER) )
    			{
    				int LA124_2 = input.LA(2);
    				// A lone IDENTIFIER not followed by an operator is likewise treated as the
    				// start of a positional value; for example in f(a, b) both arguments get no
    				// name.
    				if ( (LA124_2 == Special_ASSIGN || LA124_2 == Special_OUTPUT_ASSIGN) )
    				{
    					alt124 = 1;
    				}
    			}
    		}
    		finally 
    		{
    		}

    		switch (alt124) 
    		{
    		    case 1 :
    		    	// SPLCgrammar.g:806:3: ( Keyword_NOT )? simpleIdentifier ( Special_ASSIGN | Special_OUTPUT_ASSIGN )
    		    	{
    		    		// SPLCgrammar.g:806:3: ( Keyword_NOT )?
    		    		int alt122 = 2;
    		    		try 
    		    		{
    		    			int LA122_0 = input.LA(1);
    		    			if ( (LA122_0 == Keyword_NOT) )
    		    			{
    		    				alt122 = 1;
    		    			}
    		    		}
    		    		finally 
    		    		{
    		    		}
    		    		switch (alt122) 
    		    		{
    		    		    case 1 :
    		    		        // SPLCgrammar.g:0:0: Keyword_NOT
    		    		        {
    		    		        	n = (IToken) Match(input, Keyword_NOT, Follow._Keyword_NOT_in_paramAssignment5588);  
    		    		        	if (state.failed) return retval;
    		    		        	if ( (state.backtracking == 0) ) stream_Keyword_NOT.Add(n);

    		    		        	// A leading Keyword_NOT marks the parameter as reversed.
    		    		        	if ( (state.backtracking == 0) ) { reverse = true; }

    		    		        }
    		    		        break;

    		    		}

    		    		PushFollow(Follow._simpleIdentifier_in_paramAssignment5599);
    		    		simpleIdentifier3 = simpleIdentifier();
    		    		PopFollow();

    		    		if (state.failed) return retval;
    		    		if ( (state.backtracking == 0) ) stream_simpleIdentifier.Add(simpleIdentifier3.Tree);
    		    		// The parameter name comes from the data field of simpleIdentifier's
    		    		// result; null is stored if that result is missing.
    		    		if ( state.backtracking == 0 ) { identifier = (simpleIdentifier3!=null ? simpleIdentifier3.data : default(string)); }
    		    		// SPLCgrammar.g:808:3: ( Special_ASSIGN | Special_OUTPUT_ASSIGN )
    		    		int alt123 = 2;
    		    		try 
    		    		{
    		    			int LA123_0 = input.LA(1);
    		    			if ( (LA123_0 == Special_ASSIGN) )
    		    			{
    		    				alt123 = 1;
    		    			}
    		    			else if ( (LA123_0 == Special_OUTPUT_ASSIGN) )
    		    			{
    		    				alt123 = 2;
    		    			}
    		    			else 
    		    			{
    		    				// Unreachable in practice after the prefix lookahead, but kept as
    		    				// the standard no-viable-alternative path: silent failure while
    		    				// backtracking, an exception otherwise.
    		    				if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    		    				NoViableAltException nvae_d123s0 =
    		    					new NoViableAltException("", 111, 0, input);

    		    				throw nvae_d123s0;
    		    			}
    		    		}
    		    		finally 
    		    		{
    		    		}

    		    		switch (alt123) 
    		    		{
    		    		    case 1 :
    		    		    	// SPLCgrammar.g:808:5: Special_ASSIGN
    		    		    	{
    		    		    		Special_ASSIGN4 = (IToken) Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_paramAssignment5611);  
    		    		    		if (state.failed) return retval;
    		    		    		if ( (state.backtracking == 0) ) stream_Special_ASSIGN.Add(Special_ASSIGN4);


    		    		    	}
    		    		    	break;
    		    		    case 2 :
    		    		    	// SPLCgrammar.g:811:5: Special_OUTPUT_ASSIGN
    		    		    	{
    		    		    		Special_OUTPUT_ASSIGN5 = (IToken) Match(input, Special_OUTPUT_ASSIGN, Follow._Special_OUTPUT_ASSIGN_in_paramAssignment5619);  
    		    		    		if (state.failed) return retval;
    		    		    		if ( (state.backtracking == 0) ) stream_Special_OUTPUT_ASSIGN.Add(Special_OUTPUT_ASSIGN5);

    		    		    		// Using Special_OUTPUT_ASSIGN rather than Special_ASSIGN sets
    		    		    		// the display flag; for Special_ASSIGN both flags stay as the
    		    		    		// prefix left them.
    		    		    		if ( state.backtracking == 0 ) { display = true; }

    		    		    	}
    		    		    	break;

    		    		}
    		    	}
    		    	break;

    		}

    		PushFollow(Follow._orExpression_in_paramAssignment5631);
    		// The value is always parsed, whether or not a name prefix came first, so every
    		// parameter has exactly one expression child.
    		orExpression6 = orExpression();
    		PopFollow();

    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_orExpression.Add(orExpression6.Tree);

    		// AST REWRITE
    		// elements:          orExpression
    		// token labels:      
    		// rule labels:       retval
    		// token list labels: 
    		// rule list labels:  
    		// wildcard labels: 
    		if ( (state.backtracking == 0) ) {
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			root_0 = (object)adaptor.Nil();
    			// 816:3: -> ^( PARAMASSIGN orExpression )
    			{
    				// SPLCgrammar.g:817:4: ^( PARAMASSIGN orExpression )
    				{
    				object root_1 = (object)adaptor.Nil();
    				// The node stores the name and flags directly, so the name, operator and NOT
    				// tokens do not appear as children; retval.Start is its token, which is the
    				// NOT, the name or the first token of the value. Example: IDENTIFIER,
    				// Special_OUTPUT_ASSIGN, value yields a name, reverse false and display true.
    				root_1 = (object)adaptor.BecomeRoot(new ParamAssignmentNode(PARAMASSIGN, retval.Start, identifier, reverse, display), root_1);

    				adaptor.AddChild(root_1, stream_orExpression.NextTree());

    				adaptor.AddChild(root_0, root_1);
    				}

    			}

    			retval.Tree = root_0;
    		}

            retval.Stop = input.LT(-1);

    		if ( (state.backtracking == 0) )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
    		if (state.backtracking == 0) { m_Paraphrases.Pop(); }
    	}

    }
    catch (RecognitionException re) 
    {
          ReportError(re);
          Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
    }
    finally 
    {
    }
    return retval;
}
// $ANTLR end "paramAssignment"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_paramAssignments() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_paramAssignments() {}

// $ANTLR start "paramAssignments"
// SPLCgrammar.g:823:1: paramAssignments : i+= paramAssignment ( Special_COMMA i+= paramAssignment )* -> ( $i)+ ;
[GrammarRule("paramAssignments")]
private AstParserRuleReturnScope<object, IToken> paramAssignments() // throws RecognitionException [1]
{   
    // This rule does not push a paraphrase, so error messages inside it use whatever the enclosing
    // rule pushed.
    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
    retval.Start = input.LT(1);
    object root_0 = null;

    IToken Special_COMMA9 = null;
    List<object> list_i = null;
    AstParserRuleReturnScope<object, IToken> paramAssignment8 = null;
    AstParserRuleReturnScope<object, IToken> paramAssignment10 = null;

    RewriteRuleTokenStream stream_Special_COMMA = new RewriteRuleTokenStream(adaptor,"token Special_COMMA");
    RewriteRuleSubtreeStream stream_paramAssignment = new RewriteRuleSubtreeStream(adaptor,"rule paramAssignment");
    try 
    {
    	// SPLCgrammar.g:824:2: i+= paramAssignment ( Special_COMMA i+= paramAssignment )*
    	{
    		PushFollow(Follow._paramAssignment_in_paramAssignments5659);
    		paramAssignment8 = paramAssignment();
    		PopFollow();

    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_paramAssignment.Add(paramAssignment8.Tree);
    		// The i+= label keeps every paramAssignment tree in list_i; these are added even while
    		// backtracking, but the list is only used in the rewrite, which runs only when not
    		// backtracking.
    		if (list_i == null) list_i = new List<object>();
    		list_i.Add(paramAssignment8.Tree);

    		// SPLCgrammar.g:824:18: ( Special_COMMA i+= paramAssignment )*
    		try 
    		{
    			do 
    			{
    			    int alt125 = 2;
    			    int LA125_0 = input.LA(1);

    			    // A Special_COMMA after a parameter means another parameter must follow; any
    			    // other token ends the list.
    			    if ( (LA125_0 == Special_COMMA) )
    			    {
    			        alt125 = 1;
    			    }

    			    if ( alt125 != 1 )
    			    {
    			        break;
    			    }

    			    // SPLCgrammar.g:824:20: Special_COMMA i+= paramAssignment
    			    Special_COMMA9 = (IToken) Match(input, Special_COMMA, Follow._Special_COMMA_in_paramAssignments5662);  
    			    if (state.failed) return retval;
    			    if ( (state.backtracking == 0) ) stream_Special_COMMA.Add(Special_COMMA9);

    			    PushFollow(Follow._paramAssignment_in_paramAssignments5666);
    			    paramAssignment10 = paramAssignment();
    			    PopFollow();

    			    if (state.failed) return retval;
    			    if ( (state.backtracking == 0) ) stream_paramAssignment.Add(paramAssignment10.Tree);
    			    if (list_i == null) list_i = new List<object>();
    			    list_i.Add(paramAssignment10.Tree);
    			} while (true);
    		}
    		finally 
    		{
    		}


    		// AST REWRITE
    		// elements:          i
    		// token labels:      
    		// rule labels:       retval
    		// token list labels: 
    		// rule list labels:  i
    		// wildcard labels: 
    		if ( (state.backtracking == 0) ) {
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
    			// The list is wrapped in a stream so the rewrite can emit every collected
    			// parameter in order.
    			RewriteRuleSubtreeStream stream_i = new RewriteRuleSubtreeStream(adaptor, "token i", (IList)list_i);

    			root_0 = (object)adaptor.Nil();
    			// 826:2: -> ( $i)+
    			{
    				// list_i has at least one element here because the first parameter is parsed
    				// before the loop, so this check is met on every path that reaches it.
    				if ( !(stream_i.HasNext) ) {
    					throw new RewriteEarlyExitException();
    				}
    				while ( stream_i.HasNext )
    				{
    					// Parameters become siblings under a nil root, giving a flat list such as
    					// three PARAMASSIGN nodes for a call with three arguments.
    					adaptor.AddChild(root_0, stream_i.NextTree());

    				}
    				// Resets the stream so its items could be read again by another pass of the
    				// rewrite.
    				stream_i.Reset();
    			}

    			retval.Tree = root_0;
    		}

            retval.Stop = input.LT(-1);

    		if ( (state.backtracking == 0) )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
    	}

    }
    catch (RecognitionException re) 
    {
          ReportError(re);
          Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
    }
    finally 
    {
    }
    return retval;
}

// $ANTLR end "paramAssignments"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_ifSubStatement() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_ifSubStatement() {}

// $ANTLR start "ifSubStatement"
// SPLCgrammar.g:841:1: ifSubStatement : Keyword_IF orExpression Keyword_THEN statementList -> ^( IFSTAT orExpression statementList ) ;
[GrammarRule("ifSubStatement")]
private AstParserRuleReturnScope<object, IToken> ifSubStatement() // throws RecognitionException [1]
{   
    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
    retval.Start = input.LT(1);
    object root_0 = null;

    IToken Keyword_IF11 = null;
    IToken Keyword_THEN13 = null;
    AstParserRuleReturnScope<object, IToken> orExpression12 = null;
    AstParserRuleReturnScope<object, IToken> statementList14 = null;

    RewriteRuleTokenStream stream_Keyword_IF = new RewriteRuleTokenStream(adaptor,"token Keyword_IF");
    RewriteRuleTokenStream stream_Keyword_THEN = new RewriteRuleTokenStream(adaptor,"token Keyword_THEN");
    RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
    RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor,"rule statementList");
    try 
    {
    	// SPLCgrammar.g:843:3: Keyword_IF orExpression Keyword_THEN statementList
    	{
    		// The IF keyword must come first; Match consumes it or signals a failure the same way
    		// the other rules do.
    		Keyword_IF11 = (IToken) Match(input, Keyword_IF, Follow._Keyword_IF_in_ifSubStatement5685);  
    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_Keyword_IF.Add(Keyword_IF11);

    		PushFollow(Follow._orExpression_in_ifSubStatement5687);
    		orExpression12 = orExpression();
    		PopFollow();

    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_orExpression.Add(orExpression12.Tree);
    		// THEN must follow the condition directly before the body statements are parsed.
    		Keyword_THEN13 = (IToken) Match(input, Keyword_THEN, Follow._Keyword_THEN_in_ifSubStatement5689);  
    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_Keyword_THEN.Add(Keyword_THEN13);

    		PushFollow(Follow._statementList_in_ifSubStatement5691);
    		statementList14 = statementList();
    		PopFollow();

    		if (state.failed) return retval;
    		if ( (state.backtracking == 0) ) stream_statementList.Add(statementList14.Tree);

    		// AST REWRITE
    		// elements:          orExpression, statementList
    		// token labels:      
    		// rule labels:       retval
    		// token list labels: 
    		// rule list labels:  
    		// wildcard labels: 
    		if ( (state.backtracking == 0) ) {
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			root_0 = (object)adaptor.Nil();
    			// 844:3: -> ^( IFSTAT orExpression statementList )
    			{
    				// SPLCgrammar.g:844:7: ^( IFSTAT orExpression statementList )
    				{
    				object root_1 = (object)adaptor.Nil();
    				// Both keywords are dropped: the node has the condition as its first child and
    				// the statement list as its second.
    				root_1 = (object)adaptor.BecomeRoot(new IfStatementNode(IFSTAT), root_1);

    				adaptor.AddChild(root_1, stream_orExpression.NextTree());
    				adaptor.AddChild(root_1, stream_statementList.NextTree());

    				adaptor.AddChild(root_0, root_1);
    				}

    			}

    			retval.Tree = root_0;
    		}
    	}

        // The stop token is the last token of the statement list, so the range covers the whole IF
        // branch.
        retval.Stop = input.LT(-1);

    	if ( (state.backtracking == 0) )
    	{
    		retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    	}
    }

    catch (RecognitionException re) 
    {
          // A malformed IF branch is replaced by an error node spanning from the IF token to the
          // last token consumed.
          ReportError(re);
          Recover(input,re);
    	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
    }
    finally 
    {
    }
    return retval;
}

// $ANTLR end "ifSubStatement"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_elseifSubStatement() {}
	/// <summary>
	/// Tracing hooks for elseifSubStatement, compiled in only when ANTLR_TRACE is defined.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_elseifSubStatement() {}
}
}
