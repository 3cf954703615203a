/*
 * Parses three Structured Text declaration blocks (function, program and interface) from the token
 * stream and turns each into one AST node with its parts as children. Each rule method matches a
 * leading keyword and a name, then runs loops that look one token ahead to decide whether another
 * optional part follows. Matched subtrees are buffered in rewrite streams, and the streams are
 * replayed under a new root node at the end. All three methods share the parser's input, state,
 * adaptor and the m_Paraphrases stack. While state.backtracking is nonzero they only recognise
 * input and build nothing, and any failed match returns the partial result at once.
 */
using System.Collections;
using System.Diagnostics;

using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

using Antlr.Runtime.Tree;
using Antlr.Runtime.Misc;
using DFA = Antlr.Runtime.DFA;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Ast;
using ITree = Antlr.Runtime.Tree.ITree;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{

    // $ANTLR start "functionLED"
    // STgrammar.g:1687:1: functionLED : Keyword_FUNCTION simpleIdentifier Special_COLON nongenericTypeName ( varGroupDeclaration )* ( statement )* Keyword_END_FUNCTION -> ^( FunctionLED[ $Keyword_FUNCTION,$simpleIdentifier.data,$nongenericTypeName.typename] ( varGroupDeclaration )* ( statement )* ) ;
    [GrammarRule("functionLED")]
    private AstParserRuleReturnScope<object, IToken> functionLED(  )
    {
        // Recognises FUNCTION name : type, then zero or more variable groups, then zero or more
        // statements, then END_FUNCTION. The result's Tree is a FunctionLED node whose children
        // are the variable groups followed by the statements. Start is taken from the first
        // lookahead token before anything is consumed, so the tree's token boundaries and any
        // error node cover the whole construct.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);


        // Stays null until the rewrite runs. Under backtracking the rewrite is skipped, so the
        // returned Tree is null and only success or failure matters.
        object root_0 = null;

        // These labels keep the matched tokens and sub-rule results. Only the name's data and the
        // type's typename reach the new node; the keyword and colon tokens are only matched.
        IToken Keyword_FUNCTION118 = null;
        IToken Special_COLON120 = null;
        IToken Keyword_END_FUNCTION125 = null;
        STgrammarParser.simpleIdentifier_return simpleIdentifier119 = default(STgrammarParser.simpleIdentifier_return);

        STgrammarParser.nongenericTypeName_return nongenericTypeName121 = default(STgrammarParser.nongenericTypeName_return);

        AstParserRuleReturnScope<object, IToken> varGroupDeclaration122 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> statement123 = default(AstParserRuleReturnScope<object, IToken>);

        // Each rewrite stream collects, in match order, the tokens or subtrees for one element.
        // Only the varGroupDeclaration and statement streams are read back when the result tree is
        // built.
        RewriteRuleTokenStream stream_Special_COLON = new RewriteRuleTokenStream(adaptor,"token Special_COLON");
        RewriteRuleTokenStream stream_Keyword_FUNCTION = new RewriteRuleTokenStream(adaptor,"token Keyword_FUNCTION");
        RewriteRuleTokenStream stream_Keyword_END_FUNCTION = new RewriteRuleTokenStream(adaptor,"token Keyword_END_FUNCTION");
        RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
        RewriteRuleSubtreeStream stream_varGroupDeclaration = new RewriteRuleSubtreeStream(adaptor,"rule varGroupDeclaration");
        RewriteRuleSubtreeStream stream_statement = new RewriteRuleSubtreeStream(adaptor,"rule statement");
        RewriteRuleSubtreeStream stream_nongenericTypeName = new RewriteRuleSubtreeStream(adaptor,"rule nongenericTypeName");
         // Pushes a description of the construct being parsed. It is popped near the end of the
         // try block, and only when not backtracking.
         m_Paraphrases.Push("function declaration"); 
        try 
    	{
    	    // STgrammar.g:1688:4: ( Keyword_FUNCTION simpleIdentifier Special_COLON nongenericTypeName ( varGroupDeclaration )* ( statement )* Keyword_END_FUNCTION -> ^( FunctionLED[ $Keyword_FUNCTION,$simpleIdentifier.data,$nongenericTypeName.typename] ( varGroupDeclaration )* ( statement )* ) )
    	    // STgrammar.g:1688:7: Keyword_FUNCTION simpleIdentifier Special_COLON nongenericTypeName ( varGroupDeclaration )* ( statement )* Keyword_END_FUNCTION
    	    {
    	    	// Match consumes the token when its type is FUNCTION. Otherwise, while
    	    	// backtracking, it sets state.failed, and the method returns at once. When not
    	    	// backtracking, the runtime either recovers or throws a RecognitionException,
    	    	// which is handled by the catch below.
    	    	Keyword_FUNCTION118=(IToken)Match(input,Keyword_FUNCTION,Follow._Keyword_FUNCTION_in_functionLED3885); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_FUNCTION.Add(Keyword_FUNCTION118);

    	    	// Pushing the follow set before the sub-rule tells error recovery which tokens may
    	    	// come after the identifier. PopFollow must pair with it on the success path.
    	    	PushFollow(Follow._simpleIdentifier_in_functionLED3889);
    	    	simpleIdentifier119 = simpleIdentifier();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	// The subtree is saved only when not backtracking, because a speculative pass
    	    	// builds no trees.
    	    	if ( (state.backtracking==0) ) stream_simpleIdentifier.Add(simpleIdentifier119.Tree);
    	    	Special_COLON120=(IToken)Match(input,Special_COLON,Follow._Special_COLON_in_functionLED3891); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Special_COLON.Add(Special_COLON120);

    	    	PushFollow(Follow._nongenericTypeName_in_functionLED3895);
    	    	nongenericTypeName121 = nongenericTypeName();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_nongenericTypeName.Add(nongenericTypeName121.Tree);
    	    	// STgrammar.g:1688:74: ( varGroupDeclaration )*
    	    	do 
    	    	{
    	    	    // Here 1 means another variable group follows and 2 means leave the loop. The
    	    	    // decision uses only the next token type, LA(1), and consumes nothing.
    	    	    int alt141 = 2;
    	    	    try 
    	    	    {
    	    	        int LA141_0 = input.LA(1);

    	    	        // A group starts with VAR, VAR_TEMP or any token type from VAR_EXTERNAL to
    	    	        // VAR_OUTPUT inclusive. The range test depends on those keyword types
    	    	        // being numbered consecutively. For example, with VAR_TEMP next the loop
    	    	        // parses another group, and with a statement token next it exits.
    	    	        if ( (LA141_0 == Keyword_VAR || (LA141_0 >= Keyword_VAR_EXTERNAL && LA141_0 <= Keyword_VAR_OUTPUT) || LA141_0 == Keyword_VAR_TEMP) )
    	    	        {
    	    	            alt141 = 1;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt141) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:0:0: varGroupDeclaration
    	    					    {
    	    					    	// Each pass parses one complete group, and the loop
    	    					    	// repeats until the lookahead no longer starts a group, so
    	    					    	// any number of groups, including none, is accepted.
    	    					    	PushFollow(Follow._varGroupDeclaration_in_functionLED3898);
    	    					    	varGroupDeclaration122 = varGroupDeclaration();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_varGroupDeclaration.Add(varGroupDeclaration122.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    // Jumping to the label is the only way out of the
    	    					    // do/while(true) loop apart from an early return on failure.
    	    					    goto loop141;
    	    				    	}
    	    	} while (true);

    	    	loop141:
    	    		;	// Stops C# compiler whining that label 'loop141' has no statements

    	    	// STgrammar.g:1688:95: ( statement )*
    	    	do 
    	    	{
    	    	    // The statement loop starts only after the variable-group loop has finished
    	    	    // and never goes back to it, so declarations must come before the first
    	    	    // statement.
    	    	    int alt142 = 2;
    	    	    try 
    	    	    {
    	    	        int LA142_0 = input.LA(1);

    	    	        // The test is the set of token types that can begin a statement: keywords,
    	    	        // literals, operators and punctuation given partly as raw type numbers and
    	    	        // partly as named ranges. Any token outside the set ends the loop, so a
    	    	        // function with no statements goes straight to END_FUNCTION.
    	    	        if ( (LA142_0 == 52 || LA142_0 == 59 || LA142_0 == 72 || (LA142_0 >= Keyword_BYTE && LA142_0 <= Keyword_CASE) || LA142_0 == 80 || LA142_0 == 82 || LA142_0 == 106 || LA142_0 == 108 || LA142_0 == 110 || LA142_0 == 115 || LA142_0 == 118 || (LA142_0 >= Keyword_LINT && LA142_0 <= Keyword_LREAL) || LA142_0 == 127 || LA142_0 == 129 || LA142_0 == 135 || LA142_0 == 142 || LA142_0 == 144 || LA142_0 == 147 || LA142_0 == 151 || LA142_0 == 154 || LA142_0 == 157 || LA142_0 == 161 || (LA142_0 >= Keyword_UDINT && LA142_0 <= Keyword_ULINT) || LA142_0 == 169 || LA142_0 == 181 || LA142_0 == 183 || (LA142_0 >= Keyword_XOR && LA142_0 <= Literal_LTIME_OF_DAY) || (LA142_0 >= Literal_OCTINTEGER && LA142_0 <= Literal_TIME_OF_DAY) || (LA142_0 >= Special_L_PAREN && LA142_0 <= Special_MINUS) || LA142_0 == Special_PLUS || LA142_0 == Special_SEMICOLON) )
    	    	        {
    	    	            alt142 = 1;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt142) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:0:0: statement
    	    					    {
    	    					    	// The statement rule consumes one statement per pass. Its
    	    					    	// subtree is queued so that statements appear in source
    	    					    	// order under the function node.
    	    					    	PushFollow(Follow._statement_in_functionLED3902);
    	    					    	statement123 = statement();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_statement.Add(statement123.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    goto loop142;
    	    				    	}
    	    	} while (true);

    	    	loop142:
    	    		;	// Stops C# compiler whining that label 'loop142' has no statements

    	    	// END_FUNCTION must be the next token after the loops. If the statement loop
    	    	// stopped on some other token, this match fails or goes into recovery.
    	    	Keyword_END_FUNCTION125=(IToken)Match(input,Keyword_END_FUNCTION,Follow._Keyword_END_FUNCTION_in_functionLED3906); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_FUNCTION.Add(Keyword_END_FUNCTION125);



    	    	// AST REWRITE
    	    	// elements:          varGroupDeclaration, statement
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	// The rewrite discards whatever root_0 held and builds a new tree from the
    	    	// buffered streams.
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = 
    	    	    new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	// The nil root acts as a list holder for the single FunctionLED subtree built
    	    	// below.
    	    	root_0 = (object)adaptor.Nil();
    	    	// 1689:7: -> ^( FunctionLED[ $Keyword_FUNCTION,$simpleIdentifier.data,$nongenericTypeName.typename] ( varGroupDeclaration )* ( statement )* )
    	    	{
    	    	    // STgrammar.g:1689:10: ^( FunctionLED[ $Keyword_FUNCTION,$simpleIdentifier.data,$nongenericTypeName.typename] ( varGroupDeclaration )* ( statement )* )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // BecomeRoot makes the new FunctionLED node the parent of root_1. The node
    	    	    // receives the FUNCTION token type, the identifier's data and the type name.
    	    	    // The null checks pass null to the constructor if a sub-rule result is
    	    	    // missing.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.FunctionLED(FUNCTION, simpleIdentifier119!=null ? simpleIdentifier119.data : null, nongenericTypeName121!=null ? nongenericTypeName121.typename : null), root_1);

    	    	    // STgrammar.g:1689:90: ( varGroupDeclaration )*
    	    	    while ( stream_varGroupDeclaration.HasNext )
    	    	    {
    	    	        // Children are appended in buffer order, so every variable group comes
    	    	        // before every statement. For example, two VAR groups and three statements
    	    	        // give five children in that order.
    	    	        adaptor.AddChild(root_1, stream_varGroupDeclaration.NextTree());

    	    	    }
    	    	    // Reset rewinds the stream cursor so that the buffered elements could be read
    	    	    // again.
    	    	    stream_varGroupDeclaration.Reset();

    	    	    // STgrammar.g:1689:110: ( statement )*
    	    	    while ( stream_statement.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_statement.NextTree());

    	    	    }
    	    	    stream_statement.Reset();

    	    	    // Attaching root_1 under the nil root_0 lets RulePostProcessing below collapse
    	    	    // the single-child nil root, so the FunctionLED node itself becomes the
    	    	    // result.
    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;}
    	    }

    		// LT(-1) is the last consumed token, here END_FUNCTION, which closes the span given to
    		// SetTokenBoundaries.
    		retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{
    			// RulePostProcessing unwraps a nil root with one child. SetTokenBoundaries then
    			// records the Start..Stop span on the resulting node.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
            if ( (state.backtracking==0) ) {
            	    // The pop matches the push at entry on a complete, non-backtracking parse.
            	    m_Paraphrases.Pop(); 
            }

        }
        catch (RecognitionException re) 
    	{
            // Reports the error, then skips tokens to resynchronise. The returned Tree becomes an
            // error node spanning from the rule's first token to the last token consumed, so
            // callers still receive a tree object.
            ReportError(re);
            Recover(input,re);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "functionLED"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_programLED() {}
    /// <summary>
    /// Like the enter hook, this empty virtual method has calls to it removed by the C# compiler
    /// unless ANTLR_TRACE is defined. A subclass may override it for tracing.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_programLED() {}

    // $ANTLR start "programLED"
    // STgrammar.g:1753:1: programLED : Keyword_PROGRAM simpleIdentifier ( varGroupDeclaration )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_PROGRAM -> ^( ProgramLED[ $Keyword_PROGRAM,$simpleIdentifier.data] ( varGroupDeclaration )* ( statement )* ( initBlockDefinition )* ( finishBlockDefinition )* ) ;
    [GrammarRule("programLED")]
    private AstParserRuleReturnScope<object, IToken> programLED(  )
    {
        // Recognises PROGRAM name, variable groups, then INIT and FINISH blocks in any mix, then
        // statements, then END_PROGRAM. The result is a ProgramLED node with no return type. Its
        // children are reordered from source order: variable groups, statements, init blocks and
        // finish blocks.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);


        object root_0 = null;

        // Only the keyword tokens get labels. The name flows through simpleIdentifier132's data
        // into the ProgramLED node.
        IToken Keyword_PROGRAM131 = null;
        IToken Keyword_END_PROGRAM136 = null;
        STgrammarParser.simpleIdentifier_return simpleIdentifier132 = default(STgrammarParser.simpleIdentifier_return);

        AstParserRuleReturnScope<object, IToken> varGroupDeclaration133 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> initBlockDefinition134 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> finishBlockDefinition135 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> statement137 = default(AstParserRuleReturnScope<object, IToken>);

        // Four subtree streams are replayed by the rewrite, one for each kind of child. The two
        // keyword token streams are filled but never read back.
        RewriteRuleTokenStream stream_Keyword_PROGRAM = new RewriteRuleTokenStream(adaptor,"token Keyword_PROGRAM");
        RewriteRuleTokenStream stream_Keyword_END_PROGRAM = new RewriteRuleTokenStream(adaptor,"token Keyword_END_PROGRAM");
        RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
        RewriteRuleSubtreeStream stream_varGroupDeclaration = new RewriteRuleSubtreeStream(adaptor,"rule varGroupDeclaration");
        RewriteRuleSubtreeStream stream_statement = new RewriteRuleSubtreeStream(adaptor,"rule statement");
        RewriteRuleSubtreeStream stream_finishBlockDefinition = new RewriteRuleSubtreeStream(adaptor,"rule finishBlockDefinition");
        RewriteRuleSubtreeStream stream_initBlockDefinition = new RewriteRuleSubtreeStream(adaptor,"rule initBlockDefinition");
         // This description stays on the stack while the program body is parsed and is popped only
         // on a non-backtracking success.
         m_Paraphrases.Push("program declaration"); 
        try 
    	{
    	    // STgrammar.g:1754:4: ( Keyword_PROGRAM simpleIdentifier ( varGroupDeclaration )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_PROGRAM -> ^( ProgramLED[ $Keyword_PROGRAM,$simpleIdentifier.data] ( varGroupDeclaration )* ( statement )* ( initBlockDefinition )* ( finishBlockDefinition )* ) )
    	    // STgrammar.g:1754:7: Keyword_PROGRAM simpleIdentifier ( varGroupDeclaration )* ( initBlockDefinition | finishBlockDefinition )* ( statement )* Keyword_END_PROGRAM
    	    {
    	    	// PROGRAM must be the current token. A mismatch returns at once while
    	    	// backtracking; otherwise it is recovered from or thrown.
    	    	Keyword_PROGRAM131=(IToken)Match(input,Keyword_PROGRAM,Follow._Keyword_PROGRAM_in_programLED3946); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_PROGRAM.Add(Keyword_PROGRAM131);

    	    	PushFollow(Follow._simpleIdentifier_in_programLED3950);
    	    	simpleIdentifier132 = simpleIdentifier();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_simpleIdentifier.Add(simpleIdentifier132.Tree);
    	    	// STgrammar.g:1754:40: ( varGroupDeclaration )*
    	    	do 
    	    	{
    	    	    // Same variable-group test as in functionLED: VAR, VAR_TEMP or the
    	    	    // VAR_EXTERNAL to VAR_OUTPUT range continues the loop, and any other token
    	    	    // exits.
    	    	    int alt143 = 2;
    	    	    try 
    	    	    {
    	    	        int LA143_0 = input.LA(1);

    	    	        if ( (LA143_0 == Keyword_VAR || (LA143_0 >= Keyword_VAR_EXTERNAL && LA143_0 <= Keyword_VAR_OUTPUT) || LA143_0 == Keyword_VAR_TEMP) )
    	    	        {
    	    	            alt143 = 1;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt143) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:0:0: varGroupDeclaration
    	    					    {
    	    					    	PushFollow(Follow._varGroupDeclaration_in_programLED3953);
    	    					    	varGroupDeclaration133 = varGroupDeclaration();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_varGroupDeclaration.Add(varGroupDeclaration133.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    goto loop143;
    	    				    	}
    	    	} while (true);

    	    	loop143:
    	    		;	// Stops C# compiler whining that label 'loop143' has no statements

    	    	// STgrammar.g:1754:59: ( initBlockDefinition | finishBlockDefinition )*
    	    	do 
    	    	{
    	    	    // Three outcomes: 1 for INIT, 2 for FINISH and 3 to leave the loop. Because
    	    	    // both keywords are tested on every pass, sequences such as INIT FINISH INIT
    	    	    // or FINISH alone are all accepted.
    	    	    int alt144 = 3;
    	    	    try 
    	    	    {
    	    	        int LA144_0 = input.LA(1);

    	    	        // A single lookahead token is enough because INIT and FINISH are distinct
    	    	        // keywords, with no overlap between the alternatives.
    	    	        if ( (LA144_0 == Keyword_INIT) )
    	    	        {
    	    	            alt144 = 1;
    	    	        }
    	    	        else if ( (LA144_0 == Keyword_FINISH) )
    	    	        {
    	    	            alt144 = 2;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt144) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:1754:60: initBlockDefinition
    	    					    {
    	    					    	// The init subtree goes into its own stream, so its
    	    					    	// position relative to finish blocks is lost in the tree;
    	    					    	// only the order among init blocks is kept.
    	    					    	PushFollow(Follow._initBlockDefinition_in_programLED3958);
    	    					    	initBlockDefinition134 = initBlockDefinition();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_initBlockDefinition.Add(initBlockDefinition134.Tree);

    	    					    }
    	    					    break;
    	    					case 2 :
    	    					    // STgrammar.g:1754:82: finishBlockDefinition
    	    					    {
    	    					    	// The finish subtree likewise keeps only its order among
    	    					    	// other finish blocks.
    	    					    	PushFollow(Follow._finishBlockDefinition_in_programLED3961);
    	    					    	finishBlockDefinition135 = finishBlockDefinition();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_finishBlockDefinition.Add(finishBlockDefinition135.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    goto loop144;
    	    				    	}
    	    	} while (true);

    	    	loop144:
    	    		;	// Stops C# compiler whining that label 'loop144' has no statements

    	    	// STgrammar.g:1754:106: ( statement )*
    	    	do 
    	    	{
    	    	    // Statements can only follow every variable group and every init or finish
    	    	    // block, because none of the earlier loops is re-entered once left.
    	    	    int alt145 = 2;
    	    	    try 
    	    	    {
    	    	        int LA145_0 = input.LA(1);

    	    	        // This is the same statement-start token set as in functionLED, so both
    	    	        // rules accept the same set of first tokens for a statement body.
    	    	        if ( (LA145_0 == 52 || LA145_0 == 59 || LA145_0 == 72 || (LA145_0 >= Keyword_BYTE && LA145_0 <= Keyword_CASE) || LA145_0 == 80 || LA145_0 == 82 || LA145_0 == 106 || LA145_0 == 108 || LA145_0 == 110 || LA145_0 == 115 || LA145_0 == 118 || (LA145_0 >= Keyword_LINT && LA145_0 <= Keyword_LREAL) || LA145_0 == 127 || LA145_0 == 129 || LA145_0 == 135 || LA145_0 == 142 || LA145_0 == 144 || LA145_0 == 147 || LA145_0 == 151 || LA145_0 == 154 || LA145_0 == 157 || LA145_0 == 161 || (LA145_0 >= Keyword_UDINT && LA145_0 <= Keyword_ULINT) || LA145_0 == 169 || LA145_0 == 181 || LA145_0 == 183 || (LA145_0 >= Keyword_XOR && LA145_0 <= Literal_LTIME_OF_DAY) || (LA145_0 >= Literal_OCTINTEGER && LA145_0 <= Literal_TIME_OF_DAY) || (LA145_0 >= Special_L_PAREN && LA145_0 <= Special_MINUS) || LA145_0 == Special_PLUS || LA145_0 == Special_SEMICOLON) )
    	    	        {
    	    	            alt145 = 1;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt145) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:0:0: statement
    	    					    {
    	    					    	PushFollow(Follow._statement_in_programLED3966);
    	    					    	statement137 = statement();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_statement.Add(statement137.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    goto loop145;
    	    				    	}
    	    	} while (true);

    	    	loop145:
    	    		;	// Stops C# compiler whining that label 'loop145' has no statements

    	    	// END_PROGRAM closes the block and becomes the Stop token. Any token that ended
    	    	// the statement loop without being END_PROGRAM fails here.
    	    	Keyword_END_PROGRAM136=(IToken)Match(input,Keyword_END_PROGRAM,Follow._Keyword_END_PROGRAM_in_programLED3970); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_PROGRAM.Add(Keyword_END_PROGRAM136);



    	    	// AST REWRITE
    	    	// elements:          initBlockDefinition, statement, varGroupDeclaration, finishBlockDefinition
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = 
    	    	    new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	// The rewrite builds a fresh tree, so children come out in rewrite order, not
    	    	// source order.
    	    	root_0 = (object)adaptor.Nil();
    	    	// 1756:7: -> ^( ProgramLED[ $Keyword_PROGRAM,$simpleIdentifier.data] ( varGroupDeclaration )* ( statement )* ( initBlockDefinition )* ( finishBlockDefinition )* )
    	    	{
    	    	    // STgrammar.g:1756:10: ^( ProgramLED[ $Keyword_PROGRAM,$simpleIdentifier.data] ( varGroupDeclaration )* ( statement )* ( initBlockDefinition )* ( finishBlockDefinition )* )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // ProgramLED takes the PROGRAM token type and the identifier's data, guarded
    	    	    // against a null result like in functionLED.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.ProgramLED(PROGRAM, simpleIdentifier132!=null ? simpleIdentifier132.data : null), root_1);

    	    	    // STgrammar.g:1756:64: ( varGroupDeclaration )*
    	    	    while ( stream_varGroupDeclaration.HasNext )
    	    	    {
    	    	        // Order of children: variable groups, then statements, then init blocks,
    	    	        // then finish blocks. For example, PROGRAM P with one VAR group, INIT,
    	    	        // FINISH and two statements yields [var, stmt, stmt, init, finish].
    	    	        adaptor.AddChild(root_1, stream_varGroupDeclaration.NextTree());

    	    	    }
    	    	    stream_varGroupDeclaration.Reset();

    	    	    // ( statement )*
    	    	    while ( stream_statement.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_statement.NextTree());

    	    	    }
    	    	    stream_statement.Reset();

    	    	    // ( initBlockDefinition )*
    	    	    while ( stream_initBlockDefinition.HasNext )
    	    	    {
    	    	        // Init blocks are appended after the statements even though they came
    	    	        // before them in the source.
    	    	        adaptor.AddChild(root_1, stream_initBlockDefinition.NextTree());

    	    	    }
    	    	    stream_initBlockDefinition.Reset();

    	    	    // STgrammar.g:1756:125: ( finishBlockDefinition )*
    	    	    while ( stream_finishBlockDefinition.HasNext )
    	    	    {
    	    	        // Finish blocks are appended last, after every init block, whatever their
    	    	        // interleaving in the source.
    	    	        adaptor.AddChild(root_1, stream_finishBlockDefinition.NextTree());

    	    	    }
    	    	    stream_finishBlockDefinition.Reset();

    	    	    // As in functionLED, the nil root with one child is collapsed by
    	    	    // RulePostProcessing into the ProgramLED node.
    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;}
    	    }

    		retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{
    			// Post-processing and boundary setting run only when not backtracking, because
    			// only then is a tree built.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
            if ( (state.backtracking==0) ) {
            	    m_Paraphrases.Pop(); 
            }

        }
        catch (RecognitionException re) 
    	{
            // On a recognition error the result is an error node spanning the consumed tokens,
            // rather than a ProgramLED node.
            ReportError(re);
            Recover(input,re);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "programLED"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_interfaceLED() {}
    /// <summary>
    /// Like the other trace hooks, calls to this are compiled out unless ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_interfaceLED() {}

    // $ANTLR start "interfaceLED"
    // STgrammar.g:1927:1: interfaceLED : Keyword_INTERFACE simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( interfaceMethodDeclaration )* Keyword_END_INTERFACE -> ^( InterfaceLED[ $Keyword_INTERFACE,$simpleIdentifier.data,stRequire] ( interfaceMethodDeclaration )* ) ;
    [GrammarRule("interfaceLED")]
    private AstParserRuleReturnScope<object, IToken> interfaceLED(  )
    {
        // Recognises INTERFACE name, an optional EXTENDS list of qualified names, zero or more
        // method declarations and END_INTERFACE. The extended names are not kept as subtrees: only
        // their fullname arrays are collected and passed to the InterfaceLED constructor. The
        // method declarations become the node's only children.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);


        object root_0 = null;

        // The tokens for EXTENDS and the commas are labelled but carry no data into the result
        // node.
        IToken Keyword_INTERFACE147 = null;
        IToken Keyword_EXTENDS149 = null;
        IToken Special_COMMA151 = null;
        IToken Keyword_END_INTERFACE155 = null;
        STgrammarParser.simpleIdentifier_return simpleIdentifier148 = default(STgrammarParser.simpleIdentifier_return);

        // There are two labels for the two grammar positions of qualifiedIdentifier, the first
        // name and each later one. The second is overwritten on every pass of the comma loop.
        STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier150 = default(STgrammarParser.qualifiedIdentifier_return);

        STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier152 = default(STgrammarParser.qualifiedIdentifier_return);

        AstParserRuleReturnScope<object, IToken> interfaceMethodDeclaration153 = default(AstParserRuleReturnScope<object, IToken>);

        // The qualifiedIdentifier subtrees are queued in their stream but never read back by the
        // rewrite, so extended names reach the AST only through stRequire.
        RewriteRuleTokenStream stream_Special_COMMA = new RewriteRuleTokenStream(adaptor,"token Special_COMMA");
        RewriteRuleTokenStream stream_Keyword_INTERFACE = new RewriteRuleTokenStream(adaptor,"token Keyword_INTERFACE");
        RewriteRuleTokenStream stream_Keyword_EXTENDS = new RewriteRuleTokenStream(adaptor,"token Keyword_EXTENDS");
        RewriteRuleTokenStream stream_Keyword_END_INTERFACE = new RewriteRuleTokenStream(adaptor,"token Keyword_END_INTERFACE");
        RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
        RewriteRuleSubtreeStream stream_qualifiedIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule qualifiedIdentifier");
        RewriteRuleSubtreeStream stream_interfaceMethodDeclaration = new RewriteRuleSubtreeStream(adaptor,"rule interfaceMethodDeclaration");
        // A fresh list for each call. It stays empty when there is no EXTENDS clause, and it is
        // handed to the InterfaceLED node as is.
        List<string[]> stRequire = new List<string[]>(); 
         // Pushed before the try and popped only on a successful, non-backtracking parse, like in
         // the other two rules.
         m_Paraphrases.Push("interface declaration"); 
        try 
    	{
    	    // STgrammar.g:1929:4: ( Keyword_INTERFACE simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( interfaceMethodDeclaration )* Keyword_END_INTERFACE -> ^( InterfaceLED[ $Keyword_INTERFACE,$simpleIdentifier.data,stRequire] ( interfaceMethodDeclaration )* ) )
    	    // STgrammar.g:1929:7: Keyword_INTERFACE simpleIdentifier ( Keyword_EXTENDS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )? ( interfaceMethodDeclaration )* Keyword_END_INTERFACE
    	    {
    	    	Keyword_INTERFACE147=(IToken)Match(input,Keyword_INTERFACE,Follow._Keyword_INTERFACE_in_interfaceLED4015); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_INTERFACE.Add(Keyword_INTERFACE147);

    	    	PushFollow(Follow._simpleIdentifier_in_interfaceLED4019);
    	    	simpleIdentifier148 = simpleIdentifier();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_simpleIdentifier.Add(simpleIdentifier148.Tree);
    	    	// STgrammar.g:1929:41: ( Keyword_EXTENDS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )* )?
    	    	int alt147 = 2;
    	    	try 
    	    	{
    	    	    int LA147_0 = input.LA(1);

    	    	    if ( (LA147_0 == Keyword_EXTENDS) )
    	    	    {
    	    	        alt147 = 1;
    	    	    }
    	    	}
    	    	finally 
    	    	{
    	    	}

    	    	switch (alt147) 
    	    	{
    	    	    case 1 :
    	    	        // STgrammar.g:1929:42: Keyword_EXTENDS qualifiedIdentifier ( Special_COMMA qualifiedIdentifier )*
    	    	        {
    	    	        	// After EXTENDS at least one qualified name is required, so EXTENDS
    	    	        	// followed directly by a METHOD fails in qualifiedIdentifier.
    	    	        	Keyword_EXTENDS149=(IToken)Match(input,Keyword_EXTENDS,Follow._Keyword_EXTENDS_in_interfaceLED4022); if (state.failed) return retval; 
    	    	        	if ( (state.backtracking==0) ) stream_Keyword_EXTENDS.Add(Keyword_EXTENDS149);

    	    	        	PushFollow(Follow._qualifiedIdentifier_in_interfaceLED4026);
    	    	        	qualifiedIdentifier150 = qualifiedIdentifier();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if ( (state.backtracking==0) ) stream_qualifiedIdentifier.Add(qualifiedIdentifier150.Tree);
    	    	        	// Names are recorded only when not backtracking, so a speculative pass
    	    	        	// leaves stRequire empty.
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	   // Adds the first extended name's fullname. For EXTENDS A, B the
    	    	        	   // list ends with A's fullname then B's, in source order.
    	    	        	   stRequire.Add((qualifiedIdentifier150!=null ? qualifiedIdentifier150.fullname : null)); 
    	    	        	}
    	    	        	// STgrammar.g:1930:7: ( Special_COMMA qualifiedIdentifier )*
    	    	        	do 
    	    	        	{
    	    	        	    // Each comma introduces one more qualified name. The loop ends on
    	    	        	    // the first token that is not a comma.
    	    	        	    int alt146 = 2;
    	    	        	    try 
    	    	        	    {
    	    	        	        int LA146_0 = input.LA(1);

    	    	        	        if ( (LA146_0 == Special_COMMA) )
    	    	        	        {
    	    	        	            alt146 = 1;
    	    	        	        }

    	    	        	    }
    	    	        		finally 
    	    	        	    {
    	    	        	    }

    	    	        		switch (alt146) 
    	    	        					{
    	    	        					case 1 :
    	    	        					    // STgrammar.g:1930:8: Special_COMMA qualifiedIdentifier
    	    	        					    {
    	    	        					    	// The comma is consumed before its name is parsed,
    	    	        					    	// so a trailing comma with no name after it fails in
    	    	        					    	// qualifiedIdentifier.
    	    	        					    	Special_COMMA151=(IToken)Match(input,Special_COMMA,Follow._Special_COMMA_in_interfaceLED4031); if (state.failed) return retval; 
    	    	        					    	if ( (state.backtracking==0) ) stream_Special_COMMA.Add(Special_COMMA151);

    	    	        					    	PushFollow(Follow._qualifiedIdentifier_in_interfaceLED4035);
    	    	        					    	qualifiedIdentifier152 = qualifiedIdentifier();
    	    	        					    	PopFollow();
    	    	        					    	if (state.failed) return retval;
    	    	        					    	if ( (state.backtracking==0) ) stream_qualifiedIdentifier.Add(qualifiedIdentifier152.Tree);
    	    	        					    	if ( (state.backtracking==0) )
    	    	        					    	{
    	    	        					    	   // Each further name is appended after the ones
    	    	        					    	   // before it, keeping declaration order.
    	    	        					    	   stRequire.Add((qualifiedIdentifier152!=null ? qualifiedIdentifier152.fullname : null)); 
    	    	        					    	}

    	    	        					    }
    	    	        					    break;

    	    	        					default:
    	    	        					    goto loop146;
    	    	        				    	}
    	    	        	} while (true);

    	    	        	loop146:
    	    	        		;	// Stops C# compiler whining that label 'loop146' has no statements


    	    	        }
    	    	        break;

    	    	}

    	    	// STgrammar.g:1931:6: ( interfaceMethodDeclaration )*
    	    	do 
    	    	{
    	    	    // Only METHOD can start a member here. Any other token ends the loop, and
    	    	    // END_INTERFACE must then follow.
    	    	    int alt148 = 2;
    	    	    try 
    	    	    {
    	    	        int LA148_0 = input.LA(1);

    	    	        if ( (LA148_0 == Keyword_METHOD) )
    	    	        {
    	    	            alt148 = 1;
    	    	        }

    	    	    }
    	    		finally 
    	    	    {
    	    	    }

    	    		switch (alt148) 
    	    					{
    	    					case 1 :
    	    					    // STgrammar.g:0:0: interfaceMethodDeclaration
    	    					    {
    	    					    	PushFollow(Follow._interfaceMethodDeclaration_in_interfaceLED4047);
    	    					    	// Each method declaration becomes one child of the
    	    					    	// interface node, in source order.
    	    					    	interfaceMethodDeclaration153 = interfaceMethodDeclaration();
    	    					    	PopFollow();
    	    					    	if (state.failed) return retval;
    	    					    	if ( (state.backtracking==0) ) stream_interfaceMethodDeclaration.Add(interfaceMethodDeclaration153.Tree);

    	    					    }
    	    					    break;

    	    					default:
    	    					    goto loop148;
    	    				    	}
    	    	} while (true);

    	    	loop148:
    	    		;	// Stops C# compiler whining that label 'loop148' has no statements

    	    	// END_INTERFACE closes the block. If the method loop stopped on another token,
    	    	// this match fails or goes into recovery.
    	    	Keyword_END_INTERFACE155=(IToken)Match(input,Keyword_END_INTERFACE,Follow._Keyword_END_INTERFACE_in_interfaceLED4051); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_INTERFACE.Add(Keyword_END_INTERFACE155);



    	    	// AST REWRITE
    	    	// elements:          interfaceMethodDeclaration
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = 
    	    	    new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	// The rewrite rebuilds the tree from interfaceMethodDeclaration subtrees only. The
    	    	// name and extended names go into the node constructor instead of becoming
    	    	// children.
    	    	root_0 = (object)adaptor.Nil();
    	    	// 1933:3: -> ^( InterfaceLED[ $Keyword_INTERFACE,$simpleIdentifier.data,stRequire] ( interfaceMethodDeclaration )* )
    	    	{
    	    	    // STgrammar.g:1933:6: ^( InterfaceLED[ $Keyword_INTERFACE,$simpleIdentifier.data,stRequire] ( interfaceMethodDeclaration )* )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // InterfaceLED receives the INTERFACE token type, the identifier's data and
    	    	    // the stRequire list. An interface with no methods gets a node with no
    	    	    // children.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.InterfaceLED(INTERFACE, simpleIdentifier148!=null ? simpleIdentifier148.data : null, stRequire), root_1);

    	    	    // STgrammar.g:1933:75: ( interfaceMethodDeclaration )*
    	    	    while ( stream_interfaceMethodDeclaration.HasNext )
    	    	    {
    	    	        // Method declarations are appended in the order they were parsed.
    	    	        adaptor.AddChild(root_1, stream_interfaceMethodDeclaration.NextTree());

    	    	    }
    	    	    stream_interfaceMethodDeclaration.Reset();

    	    	    // The nil root with one child lets RulePostProcessing return the InterfaceLED
    	    	    // node itself.
    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;}
    	    }

    		// Stop is END_INTERFACE, the last consumed token, which bounds the node's span.
    		retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{
    			// This is skipped under backtracking, so a speculative parse returns a null Tree
    			// even though matching succeeded.
    			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
    		}
            if ( (state.backtracking==0) ) {
            	    m_Paraphrases.Pop(); 
            }

        }
        catch (RecognitionException re) 
    	{
            // The error is reported and input resynchronised, then an error node covering the
            // consumed span is returned in place of the interface node.
            ReportError(re);
            Recover(input,re);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        finally 
    	{
        }
        return retval;
    }
    // $ANTLR end "interfaceLED"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_typeLED0() {}
    /// <summary>
    /// An empty trace hook; calls to it are removed unless the ANTLR_TRACE symbol is defined at
    /// compile time.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_typeLED0() {}
}
}
