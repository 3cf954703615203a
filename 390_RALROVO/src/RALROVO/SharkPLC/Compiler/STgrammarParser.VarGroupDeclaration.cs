/*
 * Parses one Structured Text variable section: a section keyword (VAR_INPUT, VAR_OUTPUT, VAR,
 * VAR_IN_OUT, VAR_EXTERNAL, VAR_GLOBAL or VAR_TEMP), then a flag spec read by variableFlagSpec,
 * then one or more declarations each starting with an IDENTIFIER, then END_VAR. One token of
 * lookahead picks the alternative. variableFlagSpec fills a flags value by reference, the
 * section's own flag is ORed in, and the combined value is passed to every varsDeclaration call.
 * Matched pieces are buffered in rewrite streams and, outside backtracking, rebuilt into a single
 * VarDeclGroupNode whose children are the declaration subtrees. The rule pushes onto the parser's
 * m_Paraphrases and m_LoopRequired stacks on entry and pops them at the end.
 */
#pragma warning disable 168, 219
#pragma warning disable 162
using System.Collections.Generic;

using System;
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

using System.Collections;


    using System.Diagnostics;
    using RALROVO.SharkPLC.Compiler.Ast;


using Antlr.Runtime.Tree;

namespace RALROVO.SharkPLC.Compiler
{
using System;
using System.Collections.Generic;
using System.Collections;




public partial class STgrammarParser : Parser
{
        #region Var

        // $ANTLR start "varGroupDeclaration"
        // Grammar.g$:912:1: varGroupDeclaration : ( Keyword_VAR_INPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_OUTPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_IN_OUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_EXTERNAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_GLOBAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_TEMP variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR ) -> ^( VARDECLGROUP[gflags] varsDeclaration+ ) ;
        [GrammarRule("varGroupDeclaration")]
        private AstParserRuleReturnScope<object, IToken> varGroupDeclaration()
        {
            // The return scope carries the result tree and its token span; Start is the first
            // lookahead token so the tree's boundaries can be set once the rule has consumed
            // END_VAR.
            AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
            retval.Start = input.LT(1);

            // root_0 stays null while matching and is only given a node in the rewrite step, so a
            // failed or backtracking parse returns without a tree.
            object root_0 = null;

            // Each alternative has its own pair of keyword and END_VAR token locals; only the pair
            // of the alternative taken is ever assigned, and the others stay null.
            IToken Keyword_VAR_INPUT47 = null;
            IToken Keyword_END_VAR51 = null;
            IToken Keyword_VAR_OUTPUT52 = null;
            IToken Keyword_END_VAR56 = null;
            IToken Keyword_VAR53 = null;
            IToken Keyword_END_VAR58 = null;
            IToken Keyword_VAR_IN_OUT59 = null;
            IToken Keyword_END_VAR63 = null;
            IToken Keyword_VAR_EXTERNAL64 = null;
            IToken Keyword_END_VAR68 = null;
            IToken Keyword_VAR_GLOBAL69 = null;
            IToken Keyword_END_VAR73 = null;
            IToken Keyword_VAR_TEMP74 = null;
            IToken Keyword_END_VAR78 = null;
            // Subrule results per alternative; the varsDeclaration locals are overwritten on each
            // loop pass, so they hold only the last declaration, while the full list is kept in
            // stream_varsDeclaration.
            AstParserRuleReturnScope<object, IToken> variableFlagSpec48 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration50 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec54 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration55 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec59 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration61 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec63 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration65 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec69 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration70 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec74 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration76 = null;
            AstParserRuleReturnScope<object, IToken> variableFlagSpec78 = null;
            AstParserRuleReturnScope<object, IToken> varsDeclaration80 = null;

            // Rewrite streams buffer matched tokens and subtrees for the tree rewrite below;
            // elements are added to them only when backtracking is zero, so speculative parsing
            // leaves them empty.
            RewriteRuleTokenStream stream_Keyword_VAR_GLOBAL = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_GLOBAL");
            RewriteRuleTokenStream stream_Keyword_VAR_INPUT = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_INPUT");
            RewriteRuleTokenStream stream_Keyword_VAR_TEMP = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_TEMP");
            RewriteRuleTokenStream stream_Keyword_VAR_EXTERNAL = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_EXTERNAL");
            RewriteRuleTokenStream stream_Keyword_VAR_OUTPUT = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_OUTPUT");
            RewriteRuleTokenStream stream_Keyword_VAR = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR");
            RewriteRuleTokenStream stream_Keyword_END_VAR = new RewriteRuleTokenStream(adaptor, "token Keyword_END_VAR");
            RewriteRuleTokenStream stream_Keyword_VAR_IN_OUT = new RewriteRuleTokenStream(adaptor, "token Keyword_VAR_IN_OUT");
            RewriteRuleSubtreeStream stream_variableFlagSpec = new RewriteRuleSubtreeStream(adaptor, "rule variableFlagSpec");
            // This stream is the one the rewrite reads: every declaration subtree collected here
            // becomes a child of the group node, in source order.
            RewriteRuleSubtreeStream stream_varsDeclaration = new RewriteRuleSubtreeStream(adaptor, "rule varsDeclaration");

            // These entries stay on the stacks for the whole rule; the matching pops further down
            // run only when the rule reaches its end with backtracking at zero.
            m_Paraphrases.Push( "variables declaration" );
                m_LoopRequired.Push( "variable" );

            	// flags collects bits from variableFlagSpec (passed by ref) plus the section flag
            	// and is handed to each declaration; gflags is the value stored on the
            	// VarDeclGroupNode. Both start as None so a section with no extra flags yields
            	// None for VAR.
            	VarDeclNode.VariableFlags flags = VarDeclNode.VariableFlags.None;
            	VarDeclNode.VariableFlags gflags = VarDeclNode.VariableFlags.None;

            try
            {
            	// Grammar.g$:918:5: ( Keyword_VAR_INPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_OUTPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_IN_OUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_EXTERNAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_GLOBAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR | Keyword_VAR_TEMP variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR )
            	int alt7 = 7;
            	// Alternative choice needs just the next token; each section keyword maps to
            	// exactly one alternative.
            	try 
            	{
            	    // LA(1) only peeks, so no token is consumed until Match runs in the chosen
            	    // case.
            	    switch ( input.LA(1) ) 
            	    {
            	    // Keyword-to-alternative mapping, e.g. VAR_IN_OUT as the next token sets alt7
            	    // to 4 and runs case 4 below.
            	    case Keyword_VAR_INPUT:
            	    	{
            	        alt7 = 1;
            	        }
            	        break;
            	    case Keyword_VAR_OUTPUT:
            	    	{
            	        alt7 = 2;
            	        }
            	        break;
            	    case Keyword_VAR:
            	    	{
            	        alt7 = 3;
            	        }
            	        break;
            	    case Keyword_VAR_IN_OUT:
            	    	{
            	        alt7 = 4;
            	        }
            	        break;
            	    case Keyword_VAR_EXTERNAL:
            	    	{
            	        alt7 = 5;
            	        }
            	        break;
            	    case Keyword_VAR_GLOBAL:
            	    	{
            	        alt7 = 6;
            	        }
            	        break;
            	    case Keyword_VAR_TEMP:
            	    	{
            	        alt7 = 7;
            	        }
            	        break;
            		// Any token that is not one of the seven section keywords lands here.
            		default:
            		    // While backtracking, failure is signalled by state.failed and an early
            		    // return instead of an exception, so the caller that is speculating can
            		    // try another path cheaply.
            		    if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            		    NoViableAltException nvae_d7s0 =
            		        new NoViableAltException("", 61, 0, input);

            		    // Outside backtracking the exception reaches the catch block at the end of
            		    // the method, which reports it and builds an error node.
            		    throw nvae_d7s0;
            	    }

            	}
            	finally 
            	{
            	}

            	// Runs the alternative chosen above; every case has the same shape and differs
            	// only in the keyword matched and the flag ORed into gflags.
            	switch (alt7) 
            	{
            	    case 1 :
            	        // Grammar.g$:918:9: Keyword_VAR_INPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// Match consumes the expected token or fails; with backtracking active
            	        	// a failure only sets state.failed, which is checked right here to
            	        	// abandon the rule.
            	        	Keyword_VAR_INPUT47=(IToken)Match(input,Keyword_VAR_INPUT,Follow._Keyword_VAR_INPUT_in_varGroupDeclaration3696); if (state.failed) return retval; 
            	        	// Tokens are buffered only on the real pass, never during speculation.
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_INPUT.Add(Keyword_VAR_INPUT47);

            	        	// PushFollow/PopFollow bracket the subrule call so error recovery
            	        	// inside it knows which tokens may legally follow in this rule.
            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3698);
            	        	// flags is passed by ref, so any bits variableFlagSpec sets are
            	        	// visible here before the section flag is added.
            	        	variableFlagSpec48 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec48.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Example: if variableFlagSpec leaves flags as None, gflags
            	        	   	// becomes In and flags becomes In; if it set some bit X, both end
            	        	   	// as X|In. Since gflags already contains flags, the OR leaves
            	        	   	// flags equal to gflags.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.In; flags |= gflags;
            	        	}
            	        	// Grammar.g$:919:13: ( varsDeclaration[flags] )+
            	        	int cnt4 = 0;
            	        	try 
            	        	{
            	        	    // Loop for the one-or-more declarations; cnt4 counts how many have
            	        	    // been parsed, and the exit test happens on the else branch below.
            	        	    while ( true )
            	        	    {
            	        	        int alt4 = 2;
            	        	        try 
            	        	        {
            	        	            // A single lookahead token decides whether another
            	        	            // declaration follows.
            	        	            int LA4_0 = input.LA(1);
            	        	            
            	        	            // Only IDENTIFIER can start a declaration; END_VAR or any
            	        	            // other token ends the loop.
            	        	            if ( (LA4_0 == IDENTIFIER) )
            	        	            {
            	        	                alt4 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt4 == 1 )
            	        	        {
            	        	            // Grammar.g$:919:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3705);
            	        	            // flags is passed by value, so every declaration in the
            	        	            // group receives the same combined flags and cannot change
            	        	            // them for the next one.
            	        	            varsDeclaration50 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            // A failed declaration while backtracking abandons the
            	        	            // whole group rule immediately.
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration50.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // Leaving the loop is legal only after at least one
            	        	            // declaration; for input "VAR_INPUT <flag spec> END_VAR"
            	        	            // cnt4 is still 0 here, so the rule fails.
            	        	            if ( cnt4 >= 1 ) break;
            	        	            // With backtracking active the zero-declaration case fails
            	        	            // quietly via state.failed instead of throwing.
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee4 =
            	        	                new EarlyExitException(54, input);
            	        	            // Outside backtracking an empty section raises
            	        	            // EarlyExitException, handled by the catch block at the
            	        	            // end.
            	        	            throw eee4;
            	        	        }
            	        	        cnt4++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// END_VAR must be the token right after the last declaration; anything
            	        	// else makes Match fail here.
            	        	Keyword_END_VAR51=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3711); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR51);

            	        }
            	        break;
            	    case 2 :
            	        // Grammar.g$:923:9: Keyword_VAR_OUTPUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// Same structure as case 1, for output sections.
            	        	Keyword_VAR_OUTPUT52=(IToken)Match(input,Keyword_VAR_OUTPUT,Follow._Keyword_VAR_OUTPUT_in_varGroupDeclaration3717); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_OUTPUT.Add(Keyword_VAR_OUTPUT52);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3719);
            	        	// variableFlagSpec may set bits in flags before Out is added below.
            	        	variableFlagSpec54 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec54.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Example: with no extra bits from variableFlagSpec, gflags and
            	        	   	// flags both become Out.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.Out; flags |= gflags;
            	        	}
            	        	// Grammar.g$:924:13: ( varsDeclaration[flags] )+
            	        	int cnt5 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt5 = 2;
            	        	        try 
            	        	        {
            	        	            int LA5_0 = input.LA(1);
            	        	            
            	        	            // As in case 1, only an IDENTIFIER continues the
            	        	            // declaration list.
            	        	            if ( (LA5_0 == IDENTIFIER) )
            	        	            {
            	        	                alt5 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt5 == 1 )
            	        	        {
            	        	            // Grammar.g$:924:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3726);
            	        	            varsDeclaration55 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration55.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // At least one declaration is required before END_VAR,
            	        	            // exactly as in case 1.
            	        	            if ( cnt5 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee5 =
            	        	                new EarlyExitException(55, input);
            	        	            throw eee5;
            	        	        }
            	        	        cnt5++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for an output section.
            	        	Keyword_END_VAR56=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3732); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR56);

            	        }
            	        break;
            	    case 3 :
            	        // Grammar.g$:928:9: Keyword_VAR variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// Plain VAR section, same shape as the other cases.
            	        	Keyword_VAR53=(IToken)Match(input,Keyword_VAR,Follow._Keyword_VAR_in_varGroupDeclaration3738); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR.Add(Keyword_VAR53);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3740);
            	        	variableFlagSpec59 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec59.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// No section flag is added here, so gflags is exactly what
            	        	   	// variableFlagSpec produced, e.g. None when it sets nothing.
            	        	   	gflags = flags; flags |= gflags;
            	        	}
            	        	// Grammar.g$:929:13: ( varsDeclaration[flags] )+
            	        	int cnt6 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt6 = 2;
            	        	        try 
            	        	        {
            	        	            int LA6_0 = input.LA(1);
            	        	            
            	        	            // An IDENTIFIER starts another declaration; anything else
            	        	            // ends the list.
            	        	            if ( (LA6_0 == IDENTIFIER) )
            	        	            {
            	        	                alt6 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt6 == 1 )
            	        	        {
            	        	            // Grammar.g$:929:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3747);
            	        	            varsDeclaration61 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration61.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // An empty plain VAR section fails the same way as the
            	        	            // other alternatives.
            	        	            if ( cnt6 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee6 =
            	        	                new EarlyExitException(56, input);
            	        	            throw eee6;
            	        	        }
            	        	        cnt6++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for a plain VAR section.
            	        	Keyword_END_VAR58=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3753); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR58);

            	        }
            	        break;
            	    case 4 :
            	        // Grammar.g$:933:9: Keyword_VAR_IN_OUT variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// In-out section, same shape as the other cases.
            	        	Keyword_VAR_IN_OUT59=(IToken)Match(input,Keyword_VAR_IN_OUT,Follow._Keyword_VAR_IN_OUT_in_varGroupDeclaration3759); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_IN_OUT.Add(Keyword_VAR_IN_OUT59);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3761);
            	        	variableFlagSpec63 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec63.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Both In and Out are set, e.g. gflags becomes In|Out when
            	        	   	// variableFlagSpec adds nothing, which is the union of the flags
            	        	   	// used by cases 1 and 2.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.In | VarDeclNode.VariableFlags.Out; flags |= gflags;
            	        	}
            	        	// Grammar.g$:934:13: ( varsDeclaration[flags] )+
            	        	int cnt8 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt8 = 2;
            	        	        try 
            	        	        {
            	        	            int LA8_0 = input.LA(1);
            	        	            
            	        	            // Same single-token test for another declaration.
            	        	            if ( (LA8_0 == IDENTIFIER) )
            	        	            {
            	        	                alt8 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt8 == 1 )
            	        	        {
            	        	            // Grammar.g$:934:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3768);
            	        	            varsDeclaration65 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration65.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // Zero declarations fail here, as in every other
            	        	            // alternative.
            	        	            if ( cnt8 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee8 =
            	        	                new EarlyExitException(57, input);
            	        	            throw eee8;
            	        	        }
            	        	        cnt8++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for an in-out section.
            	        	Keyword_END_VAR63=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3774); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR63);

            	        }
            	        break;
            	    case 5 :
            	        // Grammar.g$:938:9: Keyword_VAR_EXTERNAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// External section, same shape as the other cases.
            	        	Keyword_VAR_EXTERNAL64=(IToken)Match(input,Keyword_VAR_EXTERNAL,Follow._Keyword_VAR_EXTERNAL_in_varGroupDeclaration3780); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_EXTERNAL.Add(Keyword_VAR_EXTERNAL64);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3782);
            	        	variableFlagSpec69 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec69.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Adds External on top of whatever variableFlagSpec set.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.External; flags |= gflags;
            	        	}
            	        	// Grammar.g$:939:13: ( varsDeclaration[flags] )+
            	        	int cnt9 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt9 = 2;
            	        	        try 
            	        	        {
            	        	            int LA9_0 = input.LA(1);
            	        	            
            	        	            // Same single-token test for another declaration.
            	        	            if ( (LA9_0 == IDENTIFIER) )
            	        	            {
            	        	                alt9 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt9 == 1 )
            	        	        {
            	        	            // Grammar.g$:939:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3789);
            	        	            varsDeclaration70 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration70.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // Zero declarations fail here as well.
            	        	            if ( cnt9 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee9 =
            	        	                new EarlyExitException(58, input);
            	        	            throw eee9;
            	        	        }
            	        	        cnt9++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for an external section.
            	        	Keyword_END_VAR68=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3795); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR68);

            	        }
            	        break;
            	    case 6 :
            	        // Grammar.g$:944:9: Keyword_VAR_GLOBAL variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// Global section, same shape as the other cases.
            	        	Keyword_VAR_GLOBAL69=(IToken)Match(input,Keyword_VAR_GLOBAL,Follow._Keyword_VAR_GLOBAL_in_varGroupDeclaration3801); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_GLOBAL.Add(Keyword_VAR_GLOBAL69);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3803);
            	        	variableFlagSpec74 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec74.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Adds Global on top of whatever variableFlagSpec set.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.Global; flags |= gflags;
            	        	}
            	        	// Grammar.g$:945:13: ( varsDeclaration[flags] )+
            	        	int cnt10 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt10 = 2;
            	        	        try 
            	        	        {
            	        	            int LA10_0 = input.LA(1);
            	        	            
            	        	            // Same single-token test for another declaration.
            	        	            if ( (LA10_0 == IDENTIFIER) )
            	        	            {
            	        	                alt10 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt10 == 1 )
            	        	        {
            	        	            // Grammar.g$:945:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3810);
            	        	            varsDeclaration76 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration76.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // Zero declarations fail here as well.
            	        	            if ( cnt10 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee10 =
            	        	                new EarlyExitException(59, input);
            	        	            throw eee10;
            	        	        }
            	        	        cnt10++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for a global section.
            	        	Keyword_END_VAR73=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3816); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR73);

            	        }
            	        break;
            	    case 7 :
            	        // Grammar.g$:949:9: Keyword_VAR_TEMP variableFlagSpec varsDeclaration[flags] + Keyword_END_VAR
            	        {
            	        	// Temp section, same shape as the other cases.
            	        	Keyword_VAR_TEMP74=(IToken)Match(input,Keyword_VAR_TEMP,Follow._Keyword_VAR_TEMP_in_varGroupDeclaration3822); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_VAR_TEMP.Add(Keyword_VAR_TEMP74);

            	        	PushFollow(Follow._variableFlagSpec_in_varGroupDeclaration3824);
            	        	variableFlagSpec78 = variableFlagSpec(ref flags);
            	        	PopFollow();
            	        	if (state.failed) return retval;
            	        	if ( state.backtracking == 0 ) stream_variableFlagSpec.Add(variableFlagSpec78.Tree);
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	   	// Adds Temp on top of whatever variableFlagSpec set.
            	        	   	gflags = flags | VarDeclNode.VariableFlags.Temp; flags |= gflags;
            	        	}
            	        	// Grammar.g$:950:13: ( varsDeclaration[flags] )+
            	        	int cnt11 = 0;
            	        	try 
            	        	{
            	        	    while ( true )
            	        	    {
            	        	        int alt11 = 2;
            	        	        try 
            	        	        {
            	        	            int LA11_0 = input.LA(1);
            	        	            
            	        	            // Same single-token test for another declaration.
            	        	            if ( (LA11_0 == IDENTIFIER) )
            	        	            {
            	        	                alt11 = 1;
            	        	            }
            	        	            
            	        	        }
            	        	        finally 
            	        	        {
            	        	        }

            	        	        if ( alt11 == 1 )
            	        	        {
            	        	            // Grammar.g$:950:17: varsDeclaration[flags]
            	        	            PushFollow(Follow._varsDeclaration_in_varGroupDeclaration3831);
            	        	            varsDeclaration80 = varsDeclaration(flags);
            	        	            PopFollow();
            	        	            if (state.failed) return retval;
            	        	            if ( state.backtracking == 0 ) stream_varsDeclaration.Add(varsDeclaration80.Tree);
            	        	        }
            	        	        else
            	        	        {
            	        	            // Zero declarations fail here as well.
            	        	            if ( cnt11 >= 1 ) break;
            	        	            if ( (state.backtracking > 0) ) {state.failed = true; return retval;}
            	        	            EarlyExitException eee11 =
            	        	                new EarlyExitException(60, input);
            	        	            throw eee11;
            	        	        }
            	        	        cnt11++;
            	        	    }
            	        	}
            	        	finally 
            	        	{
            	        	}

            	        	// Closing END_VAR for a temp section.
            	        	Keyword_END_VAR78=(IToken)Match(input,Keyword_END_VAR,Follow._Keyword_END_VAR_in_varGroupDeclaration3837); if (state.failed) return retval; 
            	        	if ( state.backtracking == 0 ) stream_Keyword_END_VAR.Add(Keyword_END_VAR78);

            	        }
            	        break;

            	}
            	// The tree is only built on the real pass; while backtracking the rule returns
            	// with just Start and Stop set.
            	if ( state.backtracking == 0 ) 
            	{
            	   	// root_0 is replaced by a fresh nil node that will hold the rewritten group
            	   	// before being collapsed by RulePostProcessing.
            	   	retval.Tree = root_0; new RewriteRuleSubtreeStream(adaptor, "rule retval", ( retval!=null ? retval.Tree : null));root_0 = (object)adaptor.Nil();
            	   	// 955:5: -> ^( VARDECLGROUP[gflags] varsDeclaration+ )
            	   	{
            	   	    // Grammar.g$:955:8: ^( VARDECLGROUP[gflags] varsDeclaration+ )
            	   	    {
            	   	    // A nil node is created first so BecomeRoot can turn the group node into
            	   	    // the root of the new subtree.
            	   	    object root_1 = (object)adaptor.Nil();
            	   	    // The root is a VarDeclGroupNode built with the VARDECLGROUP token type
            	   	    // and gflags, so the group-level flags live on this node while each
            	   	    // declaration received its own copy during parsing.
            	   	    root_1 = (object)adaptor.BecomeRoot(new VarDeclGroupNode(VARDECLGROUP, gflags), root_1);

            	   	    // The rewrite needs at least one declaration; the parse loop already
            	   	    // demands one, so this only throws if the stream is empty.
            	   	    if ( !(stream_varsDeclaration.HasNext) )
            	   	    {
            	   	        throw new RewriteEarlyExitException();
            	   	    }
            	   	    // Appends every buffered declaration subtree in the order it was parsed,
            	   	    // e.g. three declarations become three children of the group node.
            	   	    while ( stream_varsDeclaration.HasNext )
            	   	    {
            	   	        adaptor.AddChild(root_1, stream_varsDeclaration.NextTree());
            	   	    }
            	   	    // Rewinds the stream's cursor after it has been read through.
            	   	    stream_varsDeclaration.Reset();

            	   	    // The group node is added under the nil root_0; RulePostProcessing later
            	   	    // lifts it so the group node itself becomes the rule's tree.
            	   	    adaptor.AddChild(root_0, root_1);
            	   	    }

            	   	}

            	   	// Stores the rewritten tree before post-processing.
            	   	retval.Tree = root_0;
            	}

            	// Stop is the last consumed token, which on success is the END_VAR just matched.
            	retval.Stop = input.LT(-1);

            	if ( state.backtracking == 0 )
            	{
            	   	// Collapses the nil root so a single child replaces it as the result.
            	   	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	   	// Gives the tree the token span from the section keyword to END_VAR.
            	   	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
            	}


            	   	    // Pops the two entries pushed at the start of the rule; this runs only
            	   	    // after a complete, non-backtracking parse.
            	   	    if ( state.backtracking == 0 )
            	   	    {
            	   	         m_Paraphrases.Pop();
            	   	     m_LoopRequired.Pop();
            	   	    }
            	   	

            }
            catch (RecognitionException re) 
            {
                // Reports the recognition error through the parser's error handling, then Recover
                // skips input so parsing can resume after this rule.
                ReportError(re);
                Recover(input, re);
                { // transform
                	// An error node spanning from the rule's first token to the last consumed one
                	// replaces the group tree, so the caller still gets a tree object after an
                	// error.
                	retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);
                }

            }
            finally 
            {
            }
            // Callers check state.failed for speculative failures; on the real pass the result
            // holds the group tree or the error node.
            return retval;
        }

        #endregion

        #region Debugging Stuff
        /// <summary>
        /// Empty tracing hook; because of the Conditional attribute, calls to it are compiled only
        /// when the ANTLR_TRACE symbol is defined, and being virtual it can be overridden.
        /// </summary>
        [Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_functionLED() 
        { 
        }

        /// <summary>
        /// Counterpart of the entry hook above, with the same Conditional rule on ANTLR_TRACE.
        /// </summary>
        [Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_functionLED() 
        { 
        }
        #endregion

    }
}
