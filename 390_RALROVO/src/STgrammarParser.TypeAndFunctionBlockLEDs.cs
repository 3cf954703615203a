/*
 * Parses two Structured Text declaration forms into AST nodes: TYPE ... END_TYPE blocks and
 * FUNCTION_BLOCK ... END_FUNCTION_BLOCK definitions. typeLED matches the surrounding keywords and
 * calls typeLED0 once per entry, and each typeLED0 call builds a TypeLED node from the identifier
 * with its type specification as the child. functionBlockLED matches a header and then its
 * sections in a fixed order. It rewrites them into one FunctionBlockLED subtree, with the body
 * statements wrapped in a synthetic main MethodNode. All rules share the parser's input stream,
 * its state (the failed flag and backtracking depth), the tree adaptor and the m_Paraphrases
 * stack. Trees and actions are built only when backtracking is zero, and a failed match while
 * backtracking returns the partial result at once.
 */
using Antlr.Runtime;
using Stack = System.Collections.Generic.Stack<object>;
using List = System.Collections.IList;
using ArrayList = System.Collections.Generic.List<object>;

using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;

    using System.Collections.Generic;

using Antlr.Runtime.Tree;
using ANTLR = Antlr.Runtime;
using TreeRewriteRuleSubtreeStream = Antlr.Runtime.Tree.RewriteRuleSubtreeStream;
using TreeRewriteRuleTokenStream = Antlr.Runtime.Tree.RewriteRuleTokenStream;

using System.CodeDom.Compiler;
using System.Diagnostics;



namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    #region Class STgrammarParser

    #region typeLED

    // $ANTLR end "qualifiedIdentifier"

    // $ANTLR start "typeLED0"
    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST: 99:8: typeLED0 : simpleIdentifier Special_COLON ! typeSpecification ;
    [GrammarRule("typeLED0")]
    private AstParserRuleReturnScope<object, ANTLR.IToken> typeLED0()
    {
        // Each rule returns a fresh scope. Start is taken from the first lookahead token before
        // anything is consumed, so the token boundaries and any error node can span the whole
        // rule.
        AstParserRuleReturnScope<object, ANTLR.IToken> retval = new AstParserRuleReturnScope<object, ANTLR.IToken>();
        retval.Start = input.LT(1);

        // root_0 stays null until the rewrite step replaces it with a nil list; this rule builds
        // no tree while matching.
        object root_0 = null;

        ANTLR.IToken Special_COLON4 = null;
        STgrammarParser.simpleIdentifier_return simpleIdentifier3 = default(STgrammarParser.simpleIdentifier_return);

        AstParserRuleReturnScope<object, ANTLR.IToken> typeSpecification5 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        // The rewrite streams collect matched tokens and subtrees so that the rewrite below can
        // assemble them in a different shape; the rewrite reads the typeSpecification stream to
        // build the result.
        TreeRewriteRuleTokenStream stream_Special_COLON = new TreeRewriteRuleTokenStream(adaptor, "token Special_COLON");
        TreeRewriteRuleSubtreeStream stream_simpleIdentifier = new TreeRewriteRuleSubtreeStream(adaptor, "rule simpleIdentifier");
        TreeRewriteRuleSubtreeStream stream_typeSpecification = new TreeRewriteRuleSubtreeStream(adaptor, "rule typeSpecification");
        try
        {
            // C:\SVN\DEV\SharpPLC\RAD160.ST:100:9: ( simpleIdentifier Special_COLON ! typeSpecification )
            // C:\SVN\DEV\SharpPLC\RAD160.ST:100:9: simpleIdentifier Special_COLON ! typeSpecification
            {
            	// PushFollow records the follow set for the sub-rule call, so error recovery
            	// inside simpleIdentifier knows which tokens may come next. PopFollow must follow
            	// each call to keep that stack balanced.
            	PushFollow(Follow._simpleIdentifier_in_typeLED04080);
            	simpleIdentifier3 = simpleIdentifier();
            	PopFollow();
            	// While backtracking, a mismatch sets state.failed instead of throwing. Each
            	// sub-rule call is therefore followed by this check, and the partial retval is
            	// returned at once so the caller can abandon the alternative.
            	if (state.failed) return retval;
            	// Subtrees are collected only on a real parse, at backtracking depth zero;
            	// speculative passes must not build trees or run actions.
            	if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier3.Tree);
            	// The colon is matched and stored, but the rewrite emits no node for it, so the
            	// tree for 'Speed : INT' contains no colon.
            	Special_COLON4 = (ANTLR.IToken) Match(input, Special_COLON, Follow._Special_COLON_in_typeLED04082); if (state.failed) return retval; 
            	if ( state.backtracking == 0 )
            	{
            	stream_Special_COLON.Add(Special_COLON4);
            	}
            	PushFollow(Follow._typeSpecification_in_typeLED04084);
            	typeSpecification5 = typeSpecification();
            	PopFollow();
            	if (state.failed) return retval;
            	if (state.backtracking == 0) stream_typeSpecification.Add(typeSpecification5.Tree);


            	// AST REWRITE
            	// elements:          typeSpecification
            	// token labels:      
            	// rule labels:       retval
            	// token list labels: 
            	// rule list labels:  
            	if ( (state.backtracking==0) )
            	{
            	retval.Tree = root_0;
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// The rewrite starts from a new nil list, and the shape built below becomes the
            	// rule's tree.
            	root_0 = (object)adaptor.Nil();
            	// 100:41: -> ^( Keyword_TYPE[$simpleIdentifier.data] typeSpecification )
            	{
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:100:44: ^( Keyword_TYPE[$simpleIdentifier.data] typeSpecification )
            	    {
            	    object root_1 = (object)adaptor.Nil();
            	    // The TypeLED node takes the Keyword_TYPE token type and the identifier's data
            	    // string, which is null when simpleIdentifier3 is null. BecomeRoot makes this
            	    // node the root of the new subtree.
            	    root_1 = (object)adaptor.BecomeRoot((object)new TypeLED(Keyword_TYPE, (simpleIdentifier3!=null?simpleIdentifier3.data:default(string))), root_1);

            	    // The type specification becomes the only child. For 'Speed : INT' the result
            	    // is a TypeLED carrying the identifier's data with the INT specification
            	    // subtree beneath it.
            	    adaptor.AddChild(root_1, stream_typeSpecification.NextTree());

            	    // The finished subtree is added to the nil list, so root_0 now holds exactly
            	    // one child.
            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;}
            }

            // Stop is the last token the rule consumed, so Start..Stop covers the full 'name :
            // specification' text.
            retval.Stop = input.LT(-1);

            if ( state.backtracking == 0 )
            {

            	// RulePostProcessing turns the nil list into the rule's result. With the standard
            	// adaptor, a nil root holding a single child is replaced by that child, which here
            	// is the TypeLED node.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (ANTLR.IToken) retval.Start, (ANTLR.IToken) retval.Stop);
            }
        }

        catch (RecognitionException e)
        {
            // On a recognition error, the error is reported and Recover skips tokens to
            // resynchronize. The tree is then replaced by an error node covering the tokens from
            // the rule start to the last consumed one.
            ReportError(e);
            Recover(input,e);
            retval.Tree = (object)adaptor.ErrorNode(input, (ANTLR.IToken) retval.Start, input.LT(-1), e);

        }
        finally
        {
        }
        // The scope is returned in every case: after success, after an error with an error node,
        // or early on a backtracking failure with no tree set.
        return retval;
    }

    // $ANTLR start "typeLED"
    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST: 94:6: typeLED : Keyword_TYPE typeLED0 ( Special_SEMICOLON typeLED0 )* ( Special_SEMICOLON )? Keyword_END_TYPE ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_typeLED()
    {
    }
    /// <summary>
    /// Calls to these hooks are compiled only when ANTLR_TRACE is defined; the empty virtual bodies
    /// leave room for overrides that add tracing.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_typeLED()
    {
    }

    /// <summary>
    /// Matches TYPE, then one or more typeLED0 entries separated by semicolons, then an optional
    /// trailing semicolon, then END_TYPE.
    /// </summary>
    [GrammarRule("typeLED")]
    private AstParserRuleReturnScope<object, ANTLR.IToken> typeLED()
    {
        AstParserRuleReturnScope<object, ANTLR.IToken> retval = new AstParserRuleReturnScope<object, ANTLR.IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        // The token locals and their *_tree nodes are added straight to root_0 rather than passing
        // through rewrite streams, because this rule has no rewrite.
        ANTLR.IToken Keyword_TYPE6 = null;
        ANTLR.IToken Special_SEMICOLON8 = null;
        ANTLR.IToken Special_SEMICOLON10 = null;
        ANTLR.IToken Keyword_END_TYPE11 = null;
        AstParserRuleReturnScope<object, ANTLR.IToken> typeLED07 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);
        AstParserRuleReturnScope<object, ANTLR.IToken> typeLED09 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        object Keyword_TYPE6_tree=null;
        object Special_SEMICOLON8_tree=null;
        object Special_SEMICOLON10_tree=null;
        object Keyword_END_TYPE11_tree=null;

        // The phrase 'type declaration' is pushed on entry; the matching pop below runs when the
        // rule reaches its end with backtracking at zero.
        m_Paraphrases.Push("type declaration");
        try 
    	{
            // C:\SVN\DEV\SharpPLC\RAD160.ST:98:7: ( Keyword_TYPE typeLED0 ( Special_SEMICOLON typeLED0 )* ( Special_SEMICOLON )? Keyword_END_TYPE )
            // C:\SVN\DEV\SharpPLC\RAD160.ST:98:7: Keyword_TYPE typeLED0 ( Special_SEMICOLON typeLED0 )* ( Special_SEMICOLON )? Keyword_END_TYPE
            {
            	// There is no rewrite here. The TYPE keyword, each entry, each separator and
            	// END_TYPE are all added as siblings under this nil list, in source order.
            	root_0 = (object)adaptor.Nil();

            	Keyword_TYPE6 = (ANTLR.IToken)Match(input, Keyword_TYPE, Follow._Keyword_TYPE_in_typeLED4120); if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{Keyword_TYPE6_tree = (object)adaptor.Create(Keyword_TYPE6);
            		adaptor.AddChild(root_0, Keyword_TYPE6_tree);
            	}
            	PushFollow(Follow._typeLED0_in_typeLED4122);
            	typeLED07 = typeLED0();
            	PopFollow();
            	if (state.failed) return retval;
            	// Each typeLED0 result, normally a TypeLED subtree, is appended next to the
            	// keyword node.
            	if (state.backtracking == 0) adaptor.AddChild(root_0, typeLED07.Tree);
            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:99:27: ( Special_SEMICOLON typeLED0 )*
            	try 
            	{
            	    do 
            	    {
            	        // alt6 defaults to 2, which leaves the loop; it becomes 1 only when a
            	        // semicolon is followed by an identifier.
            	        int alt6 = 2;
            	        try 
            	    	{
            	    		int LA6_0 = input.LA(1);

            	    		if ( (LA6_0 == Special_SEMICOLON) )
            	    		{
            	    		    // A second token of lookahead tells a separator apart from the
            	    		    // optional trailing semicolon. In 'TYPE A : INT; B : REAL;
            	    		    // END_TYPE', after INT LA(1) is ';' and LA(2) is B, so the loop
            	    		    // repeats. After REAL, LA(2) is END_TYPE, so the loop exits and
            	    		    // leaves that semicolon for the optional match below.
            	    		    int LA6_1 = input.LA(2);

            	    		    if ( (LA6_1 == IDENTIFIER) )
            	    		    {
            	    		        alt6 = 1;
            	    		    }


            	    		}


            	    	}
            	    	finally 
            	    	{
            	    	}
            	        switch (alt6) 
            		{
            			case 1 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:99:28: Special_SEMICOLON typeLED0
            			    {
            			    	Special_SEMICOLON8 = (ANTLR.IToken)Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_typeLED4125); if (state.failed) return retval;
            			    	if ( state.backtracking == 0 )
            			    	{Special_SEMICOLON8_tree = (object)adaptor.Create(Special_SEMICOLON8);
            			    		// Separator semicolons stay in the tree as nodes of their own,
            			    		// between the entries they separate.
            			    		adaptor.AddChild(root_0, Special_SEMICOLON8_tree);
            			    	}
            			    	PushFollow(Follow._typeLED0_in_typeLED4127);
            			    	typeLED09 = typeLED0();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) adaptor.AddChild(root_0, typeLED09.Tree);

            			    }
            			    break;

            			default: 
            			    goto loop6;
            	        }
            	    } while (true);

            	    loop6:
            		;	// Stops C# compiler whinging that label 'loop6' has no statements

            	}
            	finally 
            	{
            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:100:7: ( Special_SEMICOLON )?
            	int alt7 = 2;
            	try 
            	{
            	    int LA7_0 = input.LA(1);

            	    // One token of lookahead is enough here, because the loop above already
            	    // consumed every semicolon that was followed by an identifier.
            	    if ( (LA7_0 == Special_SEMICOLON) )
            	    {
            	        alt7 = 1;
            	    }
            	}
            	finally 
            	{
            	}
            	switch (alt7) 
            	{
            	    case 1 :
            	        // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:100:8: Special_SEMICOLON
            	        {
            	        	Special_SEMICOLON10 = (ANTLR.IToken)Match(input, Special_SEMICOLON, Follow._Special_SEMICOLON_in_typeLED4131); if (state.failed) return retval;
            	        	if ( state.backtracking == 0 )
            	        	{Special_SEMICOLON10_tree = (object)adaptor.Create(Special_SEMICOLON10);
            	        		// When present, the trailing semicolon also becomes a sibling
            	        		// node, so two blocks declaring the same types can differ by this
            	        		// one node.
            	        		adaptor.AddChild(root_0, Special_SEMICOLON10_tree);
            	        	}

            	        }
            	        break;

            	}

            	// END_TYPE must close the block. While backtracking, a mismatch here sets
            	// state.failed and the rule returns.
            	Keyword_END_TYPE11 = (ANTLR.IToken)Match(input, Keyword_END_TYPE, Follow._Keyword_END_TYPE_in_typeLED4134); if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{Keyword_END_TYPE11_tree = (object)adaptor.Create(Keyword_END_TYPE11);
            		adaptor.AddChild(root_0, Keyword_END_TYPE11_tree);
            	}

            }

            // On success, Stop is the END_TYPE token.
            retval.Stop = input.LT(-1);

            if ( state.backtracking == 0 )
            {

            	// Here the nil list usually holds several children (TYPE, entries, separators,
            	// END_TYPE). With the standard adaptor, post-processing therefore returns a flat
            	// list rather than a single rooted node.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (ANTLR.IToken) retval.Start, (ANTLR.IToken) retval.Stop);
            }
            if ( state.backtracking == 0 )
            {
                // Balances the push made on entry.
                m_Paraphrases.Pop();
            }
        }

        catch (RecognitionException e)
        {
            ReportError(e);
            Recover(input,e);
            // The recovery is the same as in typeLED0; any partially built sibling list is
            // replaced by the error node.
            retval.Tree = (object)adaptor.ErrorNode(input, (ANTLR.IToken) retval.Start, input.LT(-1), e);

        }
        finally
        {
        }
        return retval;
    }

    #endregion


    #region functionBlockLED

    // $ANTLR end "typeLED"

    // $ANTLR start "functionBlockLED"
    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST: 111:6: functionBlockLED : Keyword_FUNCTION_BLOCK ( Keyword_VIRTUAL )? simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier )? ( Keyword_IMPLEMENTS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( varGroupDeclaration )* ( methodDefinition )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_FUNCTION_BLOCK ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_functionBlockLED()
    {
    }
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_functionBlockLED()
    {
    }

    /// <summary>
    /// Matches a function block header: FUNCTION_BLOCK, optional VIRTUAL, the name, an optional
    /// EXTENDS base and an optional IMPLEMENTS list. It then matches the sections in a fixed order:
    /// variable groups, methods, INIT and FINISH blocks in any mix, body statements, and finally
    /// END_FUNCTION_BLOCK. Each section loop stops at the first token that cannot start it, so any
    /// later token must belong to a later section or be END_FUNCTION_BLOCK.
    /// </summary>
    [GrammarRule("functionBlockLED")]
    private AstParserRuleReturnScope<object, ANTLR.IToken> functionBlockLED()
    {
        AstParserRuleReturnScope<object, ANTLR.IToken> retval = new AstParserRuleReturnScope<object, ANTLR.IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        // Matched keyword tokens are kept only in rewrite streams. The rewrite emits none of them,
        // so FUNCTION_BLOCK, VIRTUAL, EXTENDS, IMPLEMENTS, the commas and END_FUNCTION_BLOCK leave
        // no node of their own.
        ANTLR.IToken Keyword_FUNCTION_BLOCK12 = null;
        ANTLR.IToken Keyword_VIRTUAL13 = null;
        ANTLR.IToken Keyword_EXTENDS15 = null;
        ANTLR.IToken Keyword_IMPLEMENTS17 = null;
        ANTLR.IToken Special_COMMA18 = null;
        ANTLR.IToken Keyword_END_FUNCTION_BLOCK26 = null;
        STgrammarParser.simpleIdentifier_return simpleIdentifier14 = default(STgrammarParser.simpleIdentifier_return);

        STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier16 = default(STgrammarParser.qualifiedIdentifier_return);

        STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier19 = default(STgrammarParser.qualifiedIdentifier_return);

        AstParserRuleReturnScope<object, ANTLR.IToken> varGroupDeclaration20 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        AstParserRuleReturnScope<object, ANTLR.IToken> methodDefinition21 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        AstParserRuleReturnScope<object, ANTLR.IToken> initBlockDefinition22 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        AstParserRuleReturnScope<object, ANTLR.IToken> finishBlockDefinition23 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);

        AstParserRuleReturnScope<object, ANTLR.IToken> statement24 = default(AstParserRuleReturnScope<object, ANTLR.IToken>);


        TreeRewriteRuleTokenStream stream_Keyword_END_FUNCTION_BLOCK = new TreeRewriteRuleTokenStream(adaptor,"token Keyword_END_FUNCTION_BLOCK");
        TreeRewriteRuleTokenStream stream_Keyword_FUNCTION_BLOCK = new TreeRewriteRuleTokenStream(adaptor,"token Keyword_FUNCTION_BLOCK");
        TreeRewriteRuleTokenStream stream_Keyword_IMPLEMENTS = new TreeRewriteRuleTokenStream(adaptor,"token Keyword_IMPLEMENTS");
        TreeRewriteRuleTokenStream stream_Special_COMMA = new TreeRewriteRuleTokenStream(adaptor,"token Special_COMMA");
        TreeRewriteRuleTokenStream stream_Keyword_VIRTUAL = new TreeRewriteRuleTokenStream(adaptor,"token Keyword_VIRTUAL");
        TreeRewriteRuleTokenStream stream_Keyword_EXTENDS = new TreeRewriteRuleTokenStream(adaptor,"token Keyword_EXTENDS");
        TreeRewriteRuleSubtreeStream stream_simpleIdentifier = new TreeRewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
        TreeRewriteRuleSubtreeStream stream_varGroupDeclaration = new TreeRewriteRuleSubtreeStream(adaptor,"rule varGroupDeclaration");
        TreeRewriteRuleSubtreeStream stream_statement = new TreeRewriteRuleSubtreeStream(adaptor,"rule statement");
        TreeRewriteRuleSubtreeStream stream_methodDefinition = new TreeRewriteRuleSubtreeStream(adaptor,"rule methodDefinition");
        TreeRewriteRuleSubtreeStream stream_finishBlockDefinition = new TreeRewriteRuleSubtreeStream(adaptor,"rule finishBlockDefinition");
        TreeRewriteRuleSubtreeStream stream_qualifiedIdentifier = new TreeRewriteRuleSubtreeStream(adaptor,"rule qualifiedIdentifier");
        TreeRewriteRuleSubtreeStream stream_initBlockDefinition = new TreeRewriteRuleSubtreeStream(adaptor,"rule initBlockDefinition");

        	// interfaces and pMethodIsVirtual are rule-local state read by the rewrite. interfaces
        	// gathers the IMPLEMENTS names, and pMethodIsVirtual records whether VIRTUAL appeared.
        	m_Paraphrases.Push("function block declaration");
        	// List here resolves to the generic System.Collections.Generic.List<T>, not to the
        	// file's non-generic List alias for IList, because an alias cannot take type
        	// arguments.
        	List<string[]> interfaces = new List<string[]>();
        	bool pMethodIsVirtual = false;
        try 
    	{
            // C:\SVN\DEV\SharpPLC\RAD160.ST:136:7: ( Keyword_FUNCTION_BLOCK ( Keyword_VIRTUAL )? simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier )? ( Keyword_IMPLEMENTS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( varGroupDeclaration )* ( methodDefinition )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_FUNCTION_BLOCK )
            // C:\SVN\DEV\SharpPLC\RAD160.ST:136:7: Keyword_FUNCTION_BLOCK ( Keyword_VIRTUAL )? simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier )? ( Keyword_IMPLEMENTS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( varGroupDeclaration )* ( methodDefinition )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_FUNCTION_BLOCK
            {
            	Keyword_FUNCTION_BLOCK12 = (ANTLR.IToken) Match(input, Keyword_FUNCTION_BLOCK, Follow._Keyword_FUNCTION_BLOCK_in_functionBlockLED4158); if (state.failed) return retval; 
            	if ( state.backtracking == 0 )
            	{
            	stream_Keyword_FUNCTION_BLOCK.Add(Keyword_FUNCTION_BLOCK12);
            	}
            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:137:11: ( Keyword_VIRTUAL )?
            	int alt11 = 2;
            	try 
            	{
            	    int LA11_0 = input.LA(1);

            	    // VIRTUAL is optional and is recognised by a single token of lookahead
            	    // directly after FUNCTION_BLOCK.
            	    if ( (LA11_0 == Keyword_VIRTUAL) )
            	    {
            	        alt11 = 1;
            	    }
            	}
            	finally 
            	{
            	}
            	switch (alt11) 
            	{
            	    case 1 :
            	        // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:137:12: Keyword_VIRTUAL
            	        {
            	        	Keyword_VIRTUAL13 = (ANTLR.IToken) Match(input, Keyword_VIRTUAL, Follow._Keyword_VIRTUAL_in_functionBlockLED4161); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	stream_Keyword_VIRTUAL.Add(Keyword_VIRTUAL13);
            	        	}
            	        	if ( state.backtracking == 0 )
            	        	{
            	        		// The flag is set only on a real parse. It is later passed to the
            	        		// synthetic main MethodNode, not to the FunctionBlockLED node.
            	        		pMethodIsVirtual = true;
            	        	}

            	        }
            	        break;

            	}

            	// The function block name is required and follows the optional VIRTUAL keyword.
            	PushFollow(Follow._simpleIdentifier_in_functionBlockLED4169);
            	simpleIdentifier14 = simpleIdentifier();
            	PopFollow();
            	if (state.failed) return retval;
            	if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier14.Tree);
            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:140:11: ( Keyword_EXTENDS qualifiedIdentifier )?
            	int alt12 = 2;
            	try 
            	{
            	    int LA12_0 = input.LA(1);

            	    // EXTENDS takes exactly one qualified name, whose fullname is passed to
            	    // FunctionBlockLED as the base. It stays null when EXTENDS is absent, because
            	    // qualifiedIdentifier16 keeps its default.
            	    if ( (LA12_0 == Keyword_EXTENDS) )
            	    {
            	        alt12 = 1;
            	    }
            	}
            	finally 
            	{
            	}
            	switch (alt12) 
            	{
            	    case 1 :
            	        // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:140:12: Keyword_EXTENDS qualifiedIdentifier
            	        {
            	        	Keyword_EXTENDS15 = (ANTLR.IToken) Match(input, Keyword_EXTENDS, Follow._Keyword_EXTENDS_in_functionBlockLED4174); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	stream_Keyword_EXTENDS.Add(Keyword_EXTENDS15);
            	        	}
            	        	PushFollow(Follow._qualifiedIdentifier_in_functionBlockLED4178);
            	        	qualifiedIdentifier16 = qualifiedIdentifier();
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qualifiedIdentifier16.Tree);

            	        }
            	        break;

            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:141:11: ( Keyword_IMPLEMENTS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )?
            	int alt14 = 2;
            	try 
            	{
            	    int LA14_0 = input.LA(1);

            	    if ( (LA14_0 == Keyword_IMPLEMENTS) )
            	    {
            	        alt14 = 1;
            	    }
            	}
            	finally 
            	{
            	}
            	switch (alt14) 
            	{
            	    case 1 :
            	        // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:141:12: Keyword_IMPLEMENTS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )*
            	        {
            	        	Keyword_IMPLEMENTS17 = (ANTLR.IToken) Match(input, Keyword_IMPLEMENTS, Follow._Keyword_IMPLEMENTS_in_functionBlockLED4185); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	stream_Keyword_IMPLEMENTS.Add(Keyword_IMPLEMENTS17);
            	        	}
            	        	// The first interface is parsed into qualifiedIdentifier19, and the
            	        	// same variable is reused for each following interface; each fullname
            	        	// is appended as soon as it is parsed.
            	        	PushFollow(Follow._qualifiedIdentifier_in_functionBlockLED4189);
            	        	qualifiedIdentifier19 = qualifiedIdentifier();
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qualifiedIdentifier19.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        		// A null return scope adds a null entry instead of being skipped,
            	        		// so the list gets one entry per parsed name; 'IMPLEMENTS I1, I2'
            	        		// gives two entries.
            	        		interfaces.Add((qualifiedIdentifier19!=null?qualifiedIdentifier19.fullname:default(string[])));
            	        	}
            	        	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:142:8: ( Special_COMMA qualifiedIdentifier )*
            	        	try 
            	        	{
            	        	    do 
            	        	    {
            	        	        int alt13 = 2;
            	        	        try 
            	        	    	{
            	        	    		int LA13_0 = input.LA(1);

            	        	    		// A comma always leads to another qualifiedIdentifier
            	        	    		// call, so a comma followed by no name fails inside that
            	        	    		// call.
            	        	    		if ( (LA13_0 == Special_COMMA) )
            	        	    		{
            	        	    		    alt13 = 1;
            	        	    		}


            	        	    	}
            	        	    	finally 
            	        	    	{
            	        	    	}
            	        	        switch (alt13) 
            	        		{
            	        			case 1 :
            	        			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:142:9: Special_COMMA qualifiedIdentifier
            	        			    {
            	        			    	Special_COMMA18 = (ANTLR.IToken) Match(input, Special_COMMA, Follow._Special_COMMA_in_functionBlockLED4194); if (state.failed) return retval; 
            	        			    	if ( state.backtracking == 0 )
            	        			    	{
            	        			    	stream_Special_COMMA.Add(Special_COMMA18);
            	        			    	}
            	        			    	PushFollow(Follow._qualifiedIdentifier_in_functionBlockLED4198);
            	        			    	qualifiedIdentifier19 = qualifiedIdentifier();
            	        			    	PopFollow();
            	        			    	if (state.failed) return retval;
            	        			    	if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qualifiedIdentifier19.Tree);
            	        			    	if ( state.backtracking == 0 )
            	        			    	{
            	        			    		interfaces.Add((qualifiedIdentifier19!=null?qualifiedIdentifier19.fullname:default(string[])));
            	        			    	}

            	        			    }
            	        			    break;

            	        			default: 
            	        			    goto loop13;
            	        	        }
            	        	    } while (true);

            	        	    loop13:
            	        		;	// Stops C# compiler whinging that label 'loop13' has no statements

            	        	}
            	        	finally 
            	        	{
            	        	}


            	        }
            	        break;

            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:144:10: ( varGroupDeclaration )*
            	try 
            	{
            	    do 
            	    {
            	        int alt15 = 2;
            	        try 
            	    	{
            	    		int LA15_0 = input.LA(1);

            	    		// The range test relies on the token types from Keyword_VAR_EXTERNAL
            	    		// to Keyword_VAR_OUTPUT being numbered consecutively. Any token
            	    		// outside the listed values and that range ends the variable-group
            	    		// loop.
            	    		if ( (LA15_0 == Keyword_VAR || (LA15_0 >= Keyword_VAR_EXTERNAL && LA15_0 <= Keyword_VAR_OUTPUT) || LA15_0 == Keyword_VAR_TEMP) )
            	    		{
            	    		    alt15 = 1;
            	    		}


            	    	}
            	    	finally 
            	    	{
            	    	}
            	        switch (alt15) 
            		{
            			case 1 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:144:11: varGroupDeclaration
            			    {
            			    	PushFollow(Follow._varGroupDeclaration_in_functionBlockLED4208);
            			    	varGroupDeclaration20 = varGroupDeclaration();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) stream_varGroupDeclaration.Add(varGroupDeclaration20.Tree);

            			    }
            			    break;

            			default: 
            			    goto loop15;
            	        }
            	    } while (true);

            	    loop15:
            		;	// Stops C# compiler whinging that label 'loop15' has no statements

            	}
            	finally 
            	{
            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:145:12: ( methodDefinition )*
            	try 
            	{
            	    do 
            	    {
            	        int alt16 = 2;
            	        try 
            	    	{
            	    		int LA16_0 = input.LA(1);

            	    		// Methods must follow all variable groups: by the time METHOD is
            	    		// tested here, the variable-group loop has already ended.
            	    		if ( (LA16_0 == Keyword_METHOD) )
            	    		{
            	    		    alt16 = 1;
            	    		}


            	    	}
            	    	finally 
            	    	{
            	    	}
            	        switch (alt16) 
            		{
            			case 1 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:145:13: methodDefinition
            			    {
            			    	PushFollow(Follow._methodDefinition_in_functionBlockLED4212);
            			    	methodDefinition21 = methodDefinition();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) stream_methodDefinition.Add(methodDefinition21.Tree);

            			    }
            			    break;

            			default: 
            			    goto loop16;
            	        }
            	    } while (true);

            	    loop16:
            		;	// Stops C# compiler whinging that label 'loop16' has no statements

            	}
            	finally 
            	{
            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:146:12: ( initBlockDefinition | finishBlockDefinition )*
            	try 
            	{
            	    do 
            	    {
            	        // This is a three-way decision: 1 for INIT, 2 for FINISH, and the default
            	        // 3 to leave the loop. Init and finish blocks may therefore appear in any
            	        // order and number, including none.
            	        int alt17 = 3;
            	        try 
            	    	{
            	    		int LA17_0 = input.LA(1);

            	    		if ( (LA17_0 == Keyword_INIT) )
            	    		{
            	    		    alt17 = 1;
            	    		}
            	    		else if ( (LA17_0 == Keyword_FINISH) )
            	    		{
            	    		    alt17 = 2;
            	    		}


            	    	}
            	    	finally 
            	    	{
            	    	}
            	        switch (alt17) 
            		{
            			case 1 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:146:13: initBlockDefinition
            			    {
            			    	PushFollow(Follow._initBlockDefinition_in_functionBlockLED4217);
            			    	initBlockDefinition22 = initBlockDefinition();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) stream_initBlockDefinition.Add(initBlockDefinition22.Tree);

            			    }
            			    break;
            			case 2 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:146:35: finishBlockDefinition
            			    {
            			    	PushFollow(Follow._finishBlockDefinition_in_functionBlockLED4220);
            			    	finishBlockDefinition23 = finishBlockDefinition();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) stream_finishBlockDefinition.Add(finishBlockDefinition23.Tree);

            			    }
            			    break;

            			default: 
            			    goto loop17;
            	        }
            	    } while (true);

            	    loop17:
            		;	// Stops C# compiler whinging that label 'loop17' has no statements

            	}
            	finally 
            	{
            	}

            	// C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:147:12: ( statement )*
            	try 
            	{
            	    do 
            	    {
            	        int alt18 = 2;
            	        try 
            	    	{
            	    		int LA18_0 = input.LA(1);

            	    		// The statement loop continues while the next token is one of the
            	    		// listed token types or ranges; any other token, normally
            	    		// END_FUNCTION_BLOCK, ends it. Special_SEMICOLON is in the set, so the
            	    		// statement rule is also entered for a lone semicolon.
            	    		if ( (LA18_0 == IDENTIFIER || LA18_0 == 59 || LA18_0 == 72 || (LA18_0 >= Keyword_BYTE && LA18_0 <= Keyword_CASE) || LA18_0 == 80 || LA18_0 == 82 || LA18_0 == 106 || LA18_0 == 108 || LA18_0 == 110 || LA18_0 == 115 || LA18_0 == 118 || (LA18_0 >= Keyword_LINT && LA18_0 <= Keyword_LREAL) || LA18_0 == 127 || LA18_0 == 129 || LA18_0 == 135 || LA18_0 == 142 || LA18_0 == 144 || LA18_0 == 147 || LA18_0 == 151 || LA18_0 == 154 || LA18_0 == 157 || LA18_0 == 161 || (LA18_0 >= Keyword_UDINT && LA18_0 <= Keyword_ULINT) || LA18_0 == 169 || LA18_0 == 181 || LA18_0 == 183 || (LA18_0 >= Keyword_XOR && LA18_0 <= Literal_LTIME_OF_DAY) || (LA18_0 >= Literal_OCTINTEGER && LA18_0 <= Literal_TIME_OF_DAY) || (LA18_0 >= Special_L_PAREN && LA18_0 <= Special_MINUS) || LA18_0 == Special_PLUS || LA18_0 == Special_SEMICOLON) )
            	    		{
            	    		    alt18 = 1;
            	    		}


            	    	}
            	    	finally 
            	    	{
            	    	}
            	        switch (alt18) 
            		{
            			case 1 :
            			    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:147:13: statement
            			    {
            			    	PushFollow(Follow._statement_in_functionBlockLED4225);
            			    	statement24 = statement();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if (state.backtracking == 0) stream_statement.Add(statement24.Tree);

            			    }
            			    break;

            			default: 
            			    goto loop18;
            	        }
            	    } while (true);

            	    loop18:
            		;	// Stops C# compiler whinging that label 'loop18' has no statements

            	}
            	finally 
            	{
            	}

            	// END_FUNCTION_BLOCK closes the block. A token that stopped every section loop but
            	// is not this keyword is a mismatch here.
            	Keyword_END_FUNCTION_BLOCK26 = (ANTLR.IToken) Match(input, Keyword_END_FUNCTION_BLOCK, Follow._Keyword_END_FUNCTION_BLOCK_in_functionBlockLED4230); if (state.failed) return retval; 
            	if ( state.backtracking == 0 )
            	{
            	stream_Keyword_END_FUNCTION_BLOCK.Add(Keyword_END_FUNCTION_BLOCK26);
            	}


            	// AST REWRITE
            	// elements:          statement, varGroupDeclaration, finishBlockDefinition, initBlockDefinition, methodDefinition
            	// token labels:      
            	// rule labels:       retval
            	// token list labels: 
            	// rule list labels:  
            	if ( (state.backtracking==0) )
            	{
            	retval.Tree = root_0;
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// The rewrite rebuilds the result in an order different from the source: variable
            	// groups, then methods, then a synthetic main method holding the body statements,
            	// then all INIT blocks, then all FINISH blocks.
            	root_0 = (object)adaptor.Nil();
            	// 148:8: -> ^( FUNCTIONBLOCK[$simpleIdentifier.data, $qualifiedIdentifier.fullname, interfaces] ( varGroupDeclaration )* ( methodDefinition )* ^( METHOD[pMethodIsVirtual, \"main\", null, MethodType.Main] ( statement )* ) ( initBlockDefinition )* ( finishBlockDefinition )* )
            	{
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:149:10: ^( FUNCTIONBLOCK[$simpleIdentifier.data, $qualifiedIdentifier.fullname, interfaces] ( varGroupDeclaration )* ( methodDefinition )* ^( METHOD[pMethodIsVirtual, \"main\", null, MethodType.Main] ( statement )* ) ( initBlockDefinition )* ( finishBlockDefinition )* )
            	    {
            	    object root_1 = (object)adaptor.Nil();
            	    // FunctionBlockLED receives the name's data, the EXTENDS fullname (null when
            	    // absent) and the interfaces list gathered above.
            	    root_1 = (object)adaptor.BecomeRoot((object)new FunctionBlockLED(FUNCTIONBLOCK, (simpleIdentifier14!=null?simpleIdentifier14.data:default(string)), (qualifiedIdentifier16!=null?qualifiedIdentifier16.fullname:default(string[])), interfaces), root_1);

            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:150:12: ( varGroupDeclaration )*
            	    while ( stream_varGroupDeclaration.HasNext )
            	    {
            	        // Each stream is drained in the order its items were added, so variable
            	        // groups and methods keep their source order.
            	        adaptor.AddChild(root_1, stream_varGroupDeclaration.NextTree());

            	    }
            	    // Reset rewinds the stream's cursor, so a later rewrite element could read the
            	    // same items again.
            	    stream_varGroupDeclaration.Reset();
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:151:12: ( methodDefinition )*
            	    while ( stream_methodDefinition.HasNext )
            	    {
            	        adaptor.AddChild(root_1, stream_methodDefinition.NextTree());

            	    }
            	    stream_methodDefinition.Reset();
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:152:10: ^( METHOD[pMethodIsVirtual, \"main\", null, MethodType.Main] ( statement )* )
            	    {
            	    object root_2 = (object)adaptor.Nil();
            	    // The body statements are wrapped in a MethodNode named "main" with
            	    // MethodType.Main, marked virtual when VIRTUAL followed FUNCTION_BLOCK. A
            	    // block with no body statements still gets this node, with no children.
            	    root_2 = (object)adaptor.BecomeRoot((object)new MethodNode(METHOD, pMethodIsVirtual, "main", null, MethodType.Main), root_2);

            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:152:67: ( statement )*
            	    while ( stream_statement.HasNext )
            	    {
            	        adaptor.AddChild(root_2, stream_statement.NextTree());

            	    }
            	    stream_statement.Reset();

            	    // The main method is placed after the declared methods and before the init and
            	    // finish blocks.
            	    adaptor.AddChild(root_1, root_2);
            	    }
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:153:12: ( initBlockDefinition )*
            	    while ( stream_initBlockDefinition.HasNext )
            	    {
            	        // INIT and FINISH blocks were collected in separate streams, so their
            	        // interleaving is lost: source order INIT, FINISH, INIT becomes INIT,
            	        // INIT, FINISH in the tree.
            	        adaptor.AddChild(root_1, stream_initBlockDefinition.NextTree());

            	    }
            	    stream_initBlockDefinition.Reset();
            	    // C:\\SVN\\DEV\\SharpPLC\\RAD160.ST:154:10: ( finishBlockDefinition )*
            	    while ( stream_finishBlockDefinition.HasNext )
            	    {
            	        adaptor.AddChild(root_1, stream_finishBlockDefinition.NextTree());

            	    }
            	    stream_finishBlockDefinition.Reset();

            	    // root_0 ends up holding the single FunctionBlockLED subtree, which
            	    // post-processing then returns as the rule's tree.
            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;}
            }

            // On success, Stop is the END_FUNCTION_BLOCK token, so the boundaries set on the tree
            // cover the whole block.
            retval.Stop = input.LT(-1);

            if ( state.backtracking == 0 )
            {

            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (ANTLR.IToken) retval.Start, (ANTLR.IToken) retval.Stop);
            }
            if ( state.backtracking == 0 )
            {
                // Pops the 'function block declaration' phrase pushed on entry.
                m_Paraphrases.Pop();
            }
        }

        catch (RecognitionException e)
        {
            ReportError(e);
            Recover(input,e);
            // Error handling is the same as in the other rules; the error node replaces the tree,
            // so interfaces gathered so far do not reach any FunctionBlockLED.
            retval.Tree = (object)adaptor.ErrorNode(input, (ANTLR.IToken) retval.Start, input.LT(-1), e);

        }
        finally
        {
        }
        return retval;
    }

    // $ANTLR start "usingStatement"
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_usingStatement()
    {
    }
    /// <summary>
    /// These are the empty trace hooks for the usingStatement rule, compiled in only under
    /// ANTLR_TRACE like the hooks above.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_usingStatement()
    {
    }
    #endregion

    #endregion Class STgrammarParser
}
}
