/*
 * Parses the top level of a source file into a syntax tree. compilationUnit is the public entry
 * point. It reads any leading using statements, then any mix of namespace blocks (nleds) and
 * top-level declarations (led) up to end of input, and wraps them all in a compilation-unit node
 * that holds one implicit namespace. nleds calls led for each declaration and calls itself for
 * each nested block, while led picks one of six declaration rules from a single token of
 * lookahead. Every rule follows the same pattern: record the start token, match tokens or call
 * subrules, build trees only when not backtracking, then stamp token boundaries; three rules also
 * push a readable label onto the shared m_Paraphrases stack.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using ITokenStream = Antlr.Runtime.ITokenStream;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser 
{
	// $ANTLR start "usingStatement"
	// usingStatement : Keyword_USING qualifiedIdentifier Special_SEMICOLON -> ^( Keyword_USING[$Keyword_USING,$qualifiedIdentifier.fullname] ) ;
	[GrammarRule("usingStatement")]
	private AstParserRuleReturnScope<object, IToken> usingStatement() 
	{
		// Matches the USING keyword, a qualified name and a semicolon, and rewrites them into one
		// UsingNode. The node is built from the keyword's token type and the name's fullname, so
		// the semicolon token is consumed but never appears in the tree.
		EnterRule_usingStatement();
		EnterRule("usingStatement", 3);
		TraceIn("usingStatement", 3);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		// Start is the first token not yet consumed. Together with Stop, set after matching, it
		// gives the token span stamped on the result tree or on an error node.
		retval.Start = (IToken)input.LT(1);
		object root_0 = null;
		IToken Keyword_USING22 = null;
		IToken Special_SEMICOLON24 = null;
		STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier23 = default(STgrammarParser.qualifiedIdentifier_return);

		// The rewrite streams collect matched tokens and subtrees so the rewrite step below can
		// assemble a new tree from them. Nothing is added to them while backtracking.
		RewriteRuleTokenStream stream_Keyword_USING = new RewriteRuleTokenStream(adaptor,"token Keyword_USING");
		RewriteRuleTokenStream stream_Special_SEMICOLON = new RewriteRuleTokenStream(adaptor,"token Special_SEMICOLON");
		RewriteRuleSubtreeStream stream_qualifiedIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule qualifiedIdentifier");

		// Pushes a readable label for this rule onto the shared paraphrase stack. It is popped
		// near the end of the rule only when the parse is not backtracking.
		m_Paraphrases.Push("using statement");
		try 
    	{
    		// ( Keyword_USING qualifiedIdentifier Special_SEMICOLON -> ^( Keyword_USING[$Keyword_USING,$qualifiedIdentifier.fullname] ) )
    		// Keyword_USING qualifiedIdentifier Special_SEMICOLON
    		{
    			DebugLocation(102, 1);
    			// While backtracking, a mismatch sets state.failed instead of throwing. Each step
    			// therefore checks the flag and returns the partial result at once, leaving the
    			// caller to try another path.
    			Keyword_USING22=(IToken)Match(input,Keyword_USING,Follow._Keyword_USING_in_usingStatement4287); if (state.failed) return retval; 
    			if (state.backtracking == 0)
    			{
    			   	stream_Keyword_USING.Add(Keyword_USING22);
    			}
    			DebugLocation(102, 14);
    			// PushFollow and PopFollow bracket the subrule call so that error recovery inside
    			// it knows which tokens may come next. They must stay paired around every subrule
    			// call.
    			PushFollow(Follow._qualifiedIdentifier_in_usingStatement4291);
    			qualifiedIdentifier23 = qualifiedIdentifier();
    			PopFollow();
    			if (state.failed) return retval;
    			if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qualifiedIdentifier23.Tree);
    			DebugLocation(102, 33);
    			Special_SEMICOLON24=(IToken)Match(input,Special_SEMICOLON,Follow._Special_SEMICOLON_in_usingStatement4293); if (state.failed) return retval; 
    			if (state.backtracking == 0)
    			{
    			   	stream_Special_SEMICOLON.Add(Special_SEMICOLON24);
    			}


    			// AST REWRITE
    			// elements:          Keyword_USING
    			// token labels:      
    			// rule labels:       retval
    			// token list labels: 
    			// rule list labels:  
    			// wildcard labels: 
    			if ( state.backtracking == 0 )
    			{
    			// Throws away the tree built during matching and starts a fresh nil root, which
    			// receives the rewritten subtree.
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			root_0 = (object)adaptor.Nil();
    			// 103:2: -> ^( Keyword_USING[$Keyword_USING,$qualifiedIdentifier.fullname] )
    			{
    			    // ^( Keyword_USING[$Keyword_USING,$qualifiedIdentifier.fullname] )
    			    {
    			    object root_1 = (object)adaptor.Nil();
    			    // The subtree root is a UsingNode made from the USING token type and the
    			    // fullname that qualifiedIdentifier returned. If that result were null, null
    			    // would be passed as the name.
    			    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.UsingNode(Keyword_USING, qualifiedIdentifier23 != null ? qualifiedIdentifier23.fullname : null), root_1);

    			    adaptor.AddChild(root_0, root_1);
    			    }

    			}

    			retval.Tree = root_0;
    			}
    		}


    		// Stop is the last token this rule consumed, read one position behind the input
    		// cursor.
    		retval.Stop = (IToken)input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    			// RulePostProcessing replaces a nil root that has a single child with that child,
    			// so the caller receives the UsingNode itself rather than a nil wrapper.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    		}
    		if(state.backtracking == 0) { m_Paraphrases.Pop();}
    	}

        catch (RecognitionException er)
    	{
    		// On a syntax error the rule reports it, lets Recover skip input to resynchronise, and
    		// returns an error node that spans from the start token to the last consumed token.
    		// The enclosing rule then carries on rather than aborting.
    		ReportError(er);
    		Recover(input,er);
    		retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), er);
    	}
        finally 
    	{
            // The finally block runs on every exit, including early returns on state.failed, so
            // the trace enter and leave calls stay balanced.
            TraceOut("usingStatement", 3);
            LeaveRule("usingStatement", 3);
            LeaveRule_usingStatement();
        }
		return retval;

	}

	// $ANTLR start "led"
	// led : ( functionLED | functionBlockLED | interfaceLED | typeLED | programLED | varGroupDeclaration );
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_led(){}
	/// <summary>
	/// Because of the Conditional attribute, calls to these hooks are dropped unless the
	/// ANTLR_TRACE symbol is defined, so they cost nothing in a normal build.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_led(){}
	[GrammarRule("led")]
	private AstParserRuleReturnScope<object, IToken> led() // throws RecognitionException 
	{
		// Chooses one declaration rule from the next token alone and returns that rule's tree as
		// its own, with no rewrite.
		EnterRule_led();
		EnterRule("led", 4);
		TraceIn("led", 4);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = (IToken)input.LT(1);
		object root_0 = null;
		AstParserRuleReturnScope<object, IToken> functionLED25 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> functionBlockLED26 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> interfaceLED27 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> typeLED28 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> programLED29 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> varGroupDeclaration30 = default(AstParserRuleReturnScope<object, IToken>);

		try 
    	{
    		// ( functionLED | functionBlockLED | interfaceLED | typeLED | programLED | varGroupDeclaration )
    		int alt5 = 6;
    		try 
    		{
    			DebugEnterDecision(80, false);
    			// One token of lookahead decides the alternative. Keyword_FUNCTION and
    			// Keyword_FUNCTION_BLOCK are told apart by exact equality, so neither can swallow
    			// the other.
    			int LA5_0 = input.LA(1);

    			if ( (LA5_0 == Keyword_FUNCTION) )
    			{
    				alt5 = 1;
    			}
    			else if ( (LA5_0 == Keyword_FUNCTION_BLOCK) )
    			{
    				alt5 = 2;
    			}
    			else if ( (LA5_0 == 119) )
    			{
    				alt5 = 3;
    			}
    			else if ( (LA5_0 == 162) )
    			{
    				alt5 = 4;
    			}
    			else if ( (LA5_0 == 138) )
    			{
    				alt5 = 5;
    			}
    			else if ( (LA5_0 == 170 || (LA5_0 >= Keyword_VAR_EXTERNAL && LA5_0 <= Keyword_VAR_OUTPUT) || LA5_0 == Keyword_VAR_TEMP) )
    			{
    				// The range test relies on the token types from Keyword_VAR_EXTERNAL to
    				// Keyword_VAR_OUTPUT being numbered consecutively. Renumbering the tokens
    				// would change which keywords start a variable-group declaration.
    				alt5 = 6;
    			}
    			else 
    			{
    				// For any other token the rule fails quietly when backtracking. Otherwise it
    				// throws, and the catch below reports the error and returns an error node
    				// instead of a declaration tree.
    				if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    				NoViableAltException nvae_d5s0 =
    					new NoViableAltException("", 80, 0, input);

    				throw nvae_d5s0;
    			}
    		}
    		finally 
    		{
    			DebugExitDecision(80);
            }
    		switch (alt5) 
    		{
    		    case 1 :
    		        // functionLED
    		        {
    		        	DebugLocation(101, 3);
    		        	// Each alternative starts from a nil root and adds the chosen subrule's
    		        	// tree as its only child. RulePostProcessing later unwraps that child.
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(101, 3);
    		        	PushFollow(Follow._functionLED_in_led4315);
    		        	functionLED25 = functionLED();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		// The child is attached only when not backtracking, matching the
    		        		// subrules, which build no trees during speculation.
    		        		adaptor.AddChild(root_0, functionLED25.Tree);

    		        	}

    		        }
    		        break;
    		    case 2 :
    		        // functionBlockLED
    		        {
    		        	DebugLocation(102, 5);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(102, 5);
    		        	PushFollow(Follow._functionBlockLED_in_led4319);
    		        	functionBlockLED26 = functionBlockLED();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		adaptor.AddChild(root_0, functionBlockLED26.Tree);

    		        	}

    		        }
    		        break;
    		    case 3 :
    		        // interfaceLED
    		        {
    		        	DebugLocation(103, 5);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(103, 5);
    		        	PushFollow(Follow._interfaceLED_in_led4323);
    		        	interfaceLED27 = interfaceLED();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		adaptor.AddChild(root_0, interfaceLED27.Tree);

    		        	}

    		        }
    		        break;
    		    case 4 :
    		        // typeLED
    		        {
    		        	DebugLocation(104, 5);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(104, 5);
    		        	PushFollow(Follow._typeLED_in_led4327);
    		        	typeLED28 = typeLED();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		adaptor.AddChild(root_0, typeLED28.Tree);

    		        	}

    		        }
    		        break;
    		    case 5 :
    		        // programLED
    		        {
    		        	DebugLocation(105, 5);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(105, 5);
    		        	PushFollow(Follow._programLED_in_led4331);
    		        	programLED29 = programLED();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		adaptor.AddChild(root_0, programLED29.Tree);

    		        	}

    		        }
    		        break;
    		    case 6 :
    		        // varGroupDeclaration
    		        {
    		        	DebugLocation(106, 5);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(106, 5);
    		        	PushFollow(Follow._varGroupDeclaration_in_led4335);
    		        	varGroupDeclaration30 = varGroupDeclaration();
    		        	PopFollow();
    		        	if (state.failed) return retval;
    		        	if (state.backtracking == 0)
    		        	{
    		        		adaptor.AddChild(root_0, varGroupDeclaration30.Tree);

    		        	}

    		        }
    		        break;

    		}
    		// Stop is set only after the chosen alternative has consumed all of its tokens.
    		retval.Stop = (IToken)input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    		}
    	}

        catch (RecognitionException er)
    	{
    		// As in the other rules, an error produces an error node and a normal return, so a
    		// caller looping over declarations can try the next token.
    		ReportError(er);
    		Recover(input,er);
    		retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), er);
    	}
        finally 
    	{
            TraceOut("led", 4);
            LeaveRule("led", 4);
            LeaveRule_led();
        }
		return retval;

	}

	// $ANTLR start "nleds"
	// nleds : Keyword_NAMESPACE simpleIdentifier ( led | nleds )* Keyword_END_NAMESPACE -> ^( Keyword_NAMESPACE[$Keyword_NAMESPACE,$simpleIdentifier.data] ( led )* ( nleds )* ) ;
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_nleds(){}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_nleds(){}
	[GrammarRule("nleds")]
	private AstParserRuleReturnScope<object, IToken> nleds() // throws RecognitionException 
	{
		// Parses a NAMESPACE name … END_NAMESPACE block whose body holds declarations and nested
		// blocks in any order. It calls itself for each nested block and rewrites the result into
		// a NamespaceNode.
		EnterRule_nleds();
		EnterRule("nleds", 5);
		TraceIn("nleds", 5);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = (IToken)input.LT(1);
		object root_0 = null;
		IToken Keyword_NAMESPACE31 = null;
		IToken Keyword_END_NAMESPACE34 = null;
		STgrammarParser.simpleIdentifier_return simpleIdentifier32 = default(STgrammarParser.simpleIdentifier_return);
		AstParserRuleReturnScope<object, IToken> led33 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> nleds35 = default(AstParserRuleReturnScope<object, IToken>);

		RewriteRuleTokenStream stream_Keyword_NAMESPACE = new RewriteRuleTokenStream(adaptor,"token Keyword_NAMESPACE");
		RewriteRuleTokenStream stream_Keyword_END_NAMESPACE = new RewriteRuleTokenStream(adaptor,"token Keyword_END_NAMESPACE");
		RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
		RewriteRuleSubtreeStream stream_nleds = new RewriteRuleSubtreeStream(adaptor,"rule nleds");
		RewriteRuleSubtreeStream stream_led = new RewriteRuleSubtreeStream(adaptor,"rule led");

		// The label pushed here lets error messages describe the namespace block being parsed. It
		// is popped only on the non-backtracking success path.
		m_Paraphrases.Push("namespace");
		try 
    	{
    		// ( Keyword_NAMESPACE simpleIdentifier ( led | nleds )* Keyword_END_NAMESPACE -> ^( Keyword_NAMESPACE[$Keyword_NAMESPACE,$simpleIdentifier.data] ( led )* ( nleds )* ) )
    		// Keyword_NAMESPACE simpleIdentifier ( led | nleds )* Keyword_END_NAMESPACE
    		{
    			DebugLocation(112, 1);
    			Keyword_NAMESPACE31=(IToken)Match(input,Keyword_NAMESPACE,Follow._Keyword_NAMESPACE_in_nleds4359); if (state.failed) return retval; 
    			if (state.backtracking == 0)
    			{
    			   	stream_Keyword_NAMESPACE.Add(Keyword_NAMESPACE31);
    			}
    			DebugLocation(112, 20);
    			PushFollow(Follow._simpleIdentifier_in_nleds4363);
    			// simpleIdentifier supplies the data value that later names the NamespaceNode.
    			simpleIdentifier32 = simpleIdentifier();
    			PopFollow();
    			if (state.failed) return retval;
    			if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier32.Tree);
    			DebugLocation(113, 1);
    			// ( led | nleds )*
    			try 
    			{
    				DebugEnterSubRule(6);
    				while (true)
    				{
    					// alt6 starts at 3, which matches no case. A token outside both start sets
    					// therefore reaches the default branch and ends the loop.
    					int alt6 = 3;
    					try 
    					{
    						DebugEnterDecision(6, false);
    						int LA6_0 = input.LA(1);

    						// This start set repeats led's choices, with FUNCTION and
    						// FUNCTION_BLOCK written as a single range. If led gains or loses an
    						// alternative, this test has to change with it, or the loop will stop
    						// early or call led on a token it rejects.
    						if ( ((LA6_0 >= Keyword_FUNCTION && LA6_0 <= Keyword_FUNCTION_BLOCK) || LA6_0 == 119 || LA6_0 == 138 || LA6_0 == 162 || LA6_0 == 170 || (LA6_0 >= Keyword_VAR_EXTERNAL && LA6_0 <= Keyword_VAR_OUTPUT) || LA6_0 == Keyword_VAR_TEMP) )
    						{
    							alt6 = 1;
    						}
    						else if ( (LA6_0 == Keyword_NAMESPACE) )
    						{
    							// A nested NAMESPACE keyword recurses into nleds, which consumes
    							// up to its own END_NAMESPACE before this loop looks at the next
    							// token.
    							alt6 = 2;
    						}


    					}
    					finally 
    					{
    						DebugExitDecision(6);
    					}
    					switch (alt6) 
    					{
    					case 1 :
    						DebugEnterAlt(1);
    						// led
    						{
    							DebugLocation(113, 2);
    							PushFollow(Follow._led_in_nleds4366);
    							led33 = led();
    							PopFollow();
    							if (state.failed) return retval;
    							if (state.backtracking == 0) stream_led.Add(led33.Tree);

    						}
    						break;
    					case 2 :
    						DebugEnterAlt(2);
    						// nleds
    						{
    							DebugLocation(113, 8);
    							PushFollow(Follow._nleds_in_nleds4370);
    							nleds35 = nleds();
    							PopFollow();
    							if (state.failed) return retval;
    							if (state.backtracking == 0) stream_nleds.Add(nleds35.Tree);

    						}
    						break;

    					default:
    						// Leaving the loop does not check the token. END_NAMESPACE is matched
    						// next, so any other token is reported there.
    						goto loop6;
    					}
    				}

    				loop6:
    					;

    			}
    			finally 
    			{
    				DebugExitSubRule(6);
    			}

    			DebugLocation(115, 1);
    			// Anything other than END_NAMESPACE after the body is a mismatch. For example, a
    			// USING or end of input inside the block raises a recognition error here.
    			Keyword_END_NAMESPACE34=(IToken)Match(input,Keyword_END_NAMESPACE,Follow._Keyword_END_NAMESPACE_in_nleds4375); if (state.failed) return retval; 
    			if (state.backtracking == 0)
    			{
    			   	stream_Keyword_END_NAMESPACE.Add(Keyword_END_NAMESPACE34);
    			}


    			// AST REWRITE
    			// elements:          led, Keyword_NAMESPACE, nleds
    			// token labels:      
    			// rule labels:       retval
    			// token list labels: 
    			// rule list labels:  
    			// wildcard labels: 
    			if ( state.backtracking == 0 )
    			{
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    			root_0 = (object)adaptor.Nil();
    			// 116:1: -> ^( Keyword_NAMESPACE[$Keyword_NAMESPACE, $simpleIdentifier.data] ( led )* ( nleds )* )
    			{
    			    // ^( Keyword_NAMESPACE[$Keyword_NAMESPACE, $simpleIdentifier.data] ( led )* ( nleds )* )
    			    {
    			    object root_1 = (object)adaptor.Nil();
    			    // The NamespaceNode is built from the NAMESPACE token type and the
    			    // identifier's data value, or from null if the identifier result were null.
    			    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.NamespaceNode(Keyword_NAMESPACE, simpleIdentifier32 != null ? simpleIdentifier32.data : null), root_1);

    			    // ( led )*
    			    while ( stream_led.HasNext )
    			    {
    			        adaptor.AddChild(root_1, stream_led.NextTree());

    			    }
    			    stream_led.Reset();
    			    // ( nleds )*
    			    while ( stream_nleds.HasNext )
    			    {
    			        adaptor.AddChild(root_1, stream_nleds.NextTree());

    			    }
    			    stream_nleds.Reset();

    			    // The finished NamespaceNode becomes the only child of the nil root, which
    			    // RulePostProcessing then unwraps.
    			    adaptor.AddChild(root_0, root_1);
    			    }

    			}

    			retval.Tree = root_0;
    			}
    		}


    		retval.Stop = (IToken)input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    		}
    		if(state.backtracking == 0) { m_Paraphrases.Pop();}
    	}

        catch (RecognitionException er)
    	{
    		ReportError(er);
    		Recover(input,er);
    		retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), er);
    	}
        finally 
    	{
            TraceOut("nleds", 5);
            LeaveRule("nleds", 5);
            LeaveRule_nleds();
        }
		return retval;

	}

	// $ANTLR start "compilationUnit"
	// compilationUnit : ( usingStatement )* ( nleds | led )* EOF -> ^( COMPUNIT ^( Keyword_NAMESPACE[$start,] ( usingStatement )* ( nleds )* ( led )* ) ) ;
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_compilationUnit(){}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_compilationUnit(){}
	[GrammarRule("compilationUnit")]
	public AstParserRuleReturnScope<object, IToken> compilationUnit() // throws RecognitionException [1]
	{
		// Public entry rule. It parses a whole token stream through EOF and returns a tree whose
		// root is a CompilationUnitNode with one implicit NamespaceNode beneath it.
		EnterRule_compilationUnit();
		EnterRule("compilationUnit", 6);
		TraceIn("compilationUnit", 6);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = (IToken)input.LT(1);
		object root_0 = null;
		IToken EOF39 = null;
		// list_i gathers declaration trees in the order they appear under the label i. The rewrite
		// takes the file's top-level declaration children from it.
		List<object> list_i = null;
		AstParserRuleReturnScope<object, IToken> usingStatement36 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> nleds37 = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> led38 = default(AstParserRuleReturnScope<object, IToken>);

		RewriteRuleTokenStream stream_EOF = new RewriteRuleTokenStream(adaptor,"token EOF");
		RewriteRuleSubtreeStream stream_nleds = new RewriteRuleSubtreeStream(adaptor,"rule nleds");
		RewriteRuleSubtreeStream stream_led = new RewriteRuleSubtreeStream(adaptor,"rule led");
		RewriteRuleSubtreeStream stream_usingStatement = new RewriteRuleSubtreeStream(adaptor,"rule usingStatement");

		// This is the outermost paraphrase label, so nested rules push their labels on top of it.
		m_Paraphrases.Push("compilation unit");
		try 
    	{
    		// ( ( usingStatement )* ( nleds | led )* EOF -> ^( COMPUNIT ^( Keyword_NAMESPACE[$start,] ( usingStatement )* ( nleds )* ( led )* ) ) )
    		// ( usingStatement )* ( nleds | led )* EOF
    		{
    			DebugLocation(123, 1);
    			// ( usingStatement )*
    			try 
    			{
    				DebugEnterSubRule(7);
    				while (true)
    				{
    					int alt7 = 2;
    					try 
    					{
    						DebugEnterDecision(7, false);
    						int LA7_0 = input.LA(1);

    						// Using statements are accepted only at the start of the file. Once
    						// this loop exits, a later USING matches neither the declaration loop
    						// nor EOF and is reported as an error.
    						if ( (LA7_0 == Keyword_USING) )
    						{
    							alt7 = 1;
    						}


    					}
    					finally 
    					{
    						DebugExitDecision(7);
    					}
    					switch (alt7) 
    					{
    					case 1 :
    						DebugEnterAlt(1);
    						// usingStatement
    						{
    							DebugLocation(123, 3);
    							PushFollow(Follow._usingStatement_in_compilationUnit4416);
    							usingStatement36 = usingStatement();
    							PopFollow();
    							if (state.failed) return retval;
    							if (state.backtracking == 0) stream_usingStatement.Add(usingStatement36.Tree);

    						}
    						break;

    					default:
    						goto loop7;
    					}
    				}

    				loop7:
    					;

    			}
    			finally 
    			{
    				DebugExitSubRule(7);
    			}

    			DebugLocation(123, 21);
    			// ( nleds | led )*
    			try 
    			{
    				DebugEnterSubRule(8);
    				while (true)
    				{
    					// alt8 starts at 3, so any token outside both start sets ends the loop.
    					int alt8 = 3;
    					try 
    					{
    						DebugEnterDecision(8, false);
    						int LA8_0 = input.LA(1);

    						// This is the same start set as in nleds, but the alternative numbers
    						// are swapped: here 1 is a namespace block and 2 is a declaration.
    						if ( ((LA8_0 >= Keyword_FUNCTION && LA8_0 <= Keyword_FUNCTION_BLOCK) || LA8_0 == 119 || LA8_0 == 138 || LA8_0 == 162 || LA8_0 == 170 || (LA8_0 >= Keyword_VAR_EXTERNAL && LA8_0 <= Keyword_VAR_OUTPUT) || LA8_0 == Keyword_VAR_TEMP) )
    						{
    							alt8 = 2;
    						}
    						else if ( (LA8_0 == Keyword_NAMESPACE) )
    						{
    							alt8 = 1;
    						}


    					}
    					finally 
    					{
    						DebugExitDecision(8);
    					}
    					switch (alt8) 
    					{
    					case 1 :
    						DebugEnterAlt(1);
    						// nleds
    						{
    							DebugLocation(123, 21);
    							PushFollow(Follow._nleds_in_compilationUnit4420);
    							nleds37 = nleds();
    							PopFollow();
    							if (state.failed) return retval;
    							if (state.backtracking == 0) stream_nleds.Add(nleds37.Tree);

    						}
    						break;
    					case 2 :
    						DebugEnterAlt(2);
    						// led
    						{
    							DebugLocation(123, 27);
    							PushFollow(Follow._led_in_compilationUnit4426);
    							led38 = led();
    							PopFollow();
    							if (state.failed) return retval;
    							if (state.backtracking == 0) stream_led.Add(led38.Tree);
    							DebugLocation(123, 31);
    							// list_i is created on the first top-level declaration, so it
    							// stays null when the file has none.
    							if ( list_i == null ) list_i = new List<object>();
    							list_i.Add(led38.Tree);


    						}
    						break;

    					default:
    						goto loop8;
    					}
    				}

    				loop8:
    					;

    			}
    			finally 
    			{
    				DebugExitSubRule(8);
    			}

    			DebugLocation(123, 37);
    			// EOF must come next. A leftover token that starts no using, namespace or
    			// declaration, such as a stray END_NAMESPACE, fails here.
    			EOF39=(IToken)Match(input,EOF,Follow._EOF_in_compilationUnit4431); if (state.failed) return retval; 
    			if (state.backtracking == 0)
    			{
    			   	stream_EOF.Add(EOF39);
    			}


    			// AST REWRITE
    			// elements:          nleds, led, NAMESPACE, usingStatement
    			// token labels:      
    			// rule labels:       retval
    			// token list labels: 
    			// rule list labels:  i
    			// wildcard labels: 
    			if ( state.backtracking == 0 )
    			{
    			retval.Tree = root_0;
    			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
    			RewriteRuleSubtreeStream stream_i = new RewriteRuleSubtreeStream(adaptor, "token i",list_i);

    			// For empty input every loop runs zero times and EOF matches. The result is then a
    			// CompilationUnitNode over an empty implicit namespace.
    			root_0 = (object)adaptor.Nil();
    			// 124:2: -> ^( COMPUNIT ^( Keyword_NAMESPACE[$start,] ( usingStatement )* ( nleds )* ( led )* ) )
    			{
    			    // ^( COMPUNIT ^( Keyword_NAMESPACE[$start,] ( usingStatement )* ( nleds )* ( led )* ) )
    			    {
    			    object root_1 = (object)adaptor.Nil();
    			    // The root node is a CompilationUnitNode built from the COMPUNIT token type.
    			    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.CompilationUnitNode(COMPUNIT), root_1);

    			    // ^( Keyword_NAMESPACE[$start,] ( usingStatement )* ( nleds )* ( led )* )
    			    {
    			    object root_2 = (object)adaptor.Nil();
    			    // Its single child is an implicit NamespaceNode, built from the NAMESPACE
    			    // token type and the file's first token (retval.Start) instead of a parsed
    			    // name.
    			    root_2 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.NamespaceNode(Keyword_NAMESPACE, retval.Start), root_2);

    			    // ( usingStatement )*
    			    while ( stream_usingStatement.HasNext )
    			    {
    			        // Children are added in this order: all using statements, then namespace
    			        // blocks, then top-level declarations. For example, USING a; FUNCTION f …
    			        // ; NAMESPACE n … END_NAMESPACE gives COMPUNIT with NAMESPACE over (using
    			        // a, namespace n, function f).
    			        adaptor.AddChild(root_2, stream_usingStatement.NextTree());

    			    }
    			    stream_usingStatement.Reset();
    			    // ( nleds )*
    			    while ( stream_nleds.HasNext )
    			    {
    			        adaptor.AddChild(root_2, stream_nleds.NextTree());

    			    }
    			    stream_nleds.Reset();
    			    // ( led )*
    			    while ( stream_i.HasNext )
    			    {
    			        adaptor.AddChild(root_2, stream_i.NextTree());

    			    }
    			    stream_i.Reset();

    			    adaptor.AddChild(root_1, root_2);
    			    }

    			    adaptor.AddChild(root_0, root_1);
    			    }

    			}

    			retval.Tree = root_0;
    			}
    		}


    		retval.Stop = (IToken)input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    		}
    		// The compilation-unit label is removed only after a non-backtracking parse has
    		// finished the tree.
    		if(state.backtracking == 0) { m_Paraphrases.Pop();}
    	}

        catch (RecognitionException er)
    	{
    		// A syntax error anywhere that is not recovered inside a subrule ends up here and
    		// yields an error node in place of the whole tree.
    		ReportError(er);
    		Recover(input,er);
    		retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), er);
    	}
        finally 
    	{
            TraceOut("compilationUnit", 6);
            LeaveRule("compilationUnit", 6);
            LeaveRule_compilationUnit();
        }
		return retval;

	}

	// $ANTLR start "equExpressionType"
	// equExpressionType returns [RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper oper] : ( Special_EQUAL | Special_NOT_EQUAL );
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_equExpressionType(){}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_equExpressionType(){}
	[GrammarRule("equExpressionType")]
	private STgrammarParser.equExpressionType_return equExpressionType() // throws RecognitionException [1]
	{
		// Reads one equality token, keeps it as a leaf of the tree, and sets retval.oper to Equal
		// or NotEqual so a caller can use the value when it builds an expression node.
		EnterRule_equExpressionType();
		EnterRule("equExpressionType", 7);
		TraceIn("equExpressionType", 7);
		STgrammarParser.equExpressionType_return retval = new STgrammarParser.equExpressionType_return();
		retval.Start = (IToken)input.LT(1);

		object root_0 = null;
		IToken Special_EQUAL643 = null;
		IToken Special_NOT_EQUAL644 = null;

		object Special_EQUAL643_tree=null;
		object Special_NOT_EQUAL644_tree=null;

		try 
    	{
    		// ( Special_EQUAL | Special_NOT_EQUAL )
    		int alt15 = 2;
    		try 
    		{
    			DebugEnterDecision(84, false);
    			int LA15_0 = input.LA(1);

    			// One token decides the result, with Special_EQUAL giving alternative 1 and
    			// Special_NOT_EQUAL alternative 2.
    			if ( (LA15_0 == Special_EQUAL) )
    			{
    				alt15 = 1;
    			}
    			else if ( (LA15_0 == Special_NOT_EQUAL) )
    			{
    				alt15 = 2;
    			}
    			else 
    			{
    				// Any other token is a no-viable-alternative error. In that case oper is never
    				// assigned and keeps its default value.
    				if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    				NoViableAltException nvae_d15s0 =
    					new NoViableAltException("", 84, 0, input);

    				throw nvae_d15s0;
    			}
    		}
    		finally 
    		{
    			DebugExitDecision(84);
            }
    		switch (alt15) 
    		{
    		    case 1 :
    		        // Special_EQUAL
    		        {
    		        	DebugLocation(960, 2);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(960, 15);
    		        	Special_EQUAL643=(IToken)Match(input,Special_EQUAL,Follow._Special_EQUAL_in_equExpressionType4480); if (state.failed) return retval;
    		        	if ( state.backtracking == 0 )
    		        	{Special_EQUAL643_tree = (object)adaptor.Create(Special_EQUAL643);
    		        		adaptor.AddChild(root_0, Special_EQUAL643_tree);
    		        	}
    		        	// oper is assigned only when not backtracking, so a speculative parse
    		        	// leaves it at its default even when the token matched.
    		        	if ( (state.backtracking==0) )
    		        	{retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Equal;}

    		        }
    		        break;
    		    case 2 :
    		        // Special_NOT_EQUAL
    		        {
    		        	DebugLocation(962, 2);
    		        	root_0 = (object)adaptor.Nil();

    		        	DebugLocation(962, 19);
    		        	Special_NOT_EQUAL644=(IToken)Match(input,Special_NOT_EQUAL,Follow._Special_NOT_EQUAL_in_equExpressionType4489); if (state.failed) return retval;
    		        	if ( state.backtracking == 0 )
    		        	{Special_NOT_EQUAL644_tree = (object)adaptor.Create(Special_NOT_EQUAL644);
    		        		adaptor.AddChild(root_0, Special_NOT_EQUAL644_tree);
    		        	}
    		        	if ( (state.backtracking==0) )
    		        	{retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.NotEqual;}

    		        }
    		        break;

    		}
    		retval.Stop = (IToken)input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    		}
    	}

        catch (RecognitionException er)
    	{
    		// After an error the returned tree is an error node and oper is left unset.
    		ReportError(er);
    		Recover(input,er);
    		retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), er);
    	}
        finally 
    	{
            TraceOut("equExpressionType", 7);
            LeaveRule("equExpressionType", 7);
            LeaveRule_equExpressionType();

        }
		return retval;

	}

	/// <summary>
	/// Trace hooks for the compExpressionType rule. Calls to them are dropped unless ANTLR_TRACE is
	/// defined.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_compExpressionType(){}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_compExpressionType(){}
}
}
