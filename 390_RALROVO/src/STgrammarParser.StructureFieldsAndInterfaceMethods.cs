/*
 * Parses two declaration forms of the structured-text grammar and turns each into an AST node.
 * `structureFieldSpec` reads a field name, a colon, an optional type specification and a
 * semicolon. It peeks one or two tokens ahead to pick which type-specification rule to call, and
 * wraps that rule's subtree in a `StructureFieldSpecNode` named after the field.
 * `interfaceMethodDeclaration` reads `METHOD`, a name, an optional `: type`, any number of
 * variable groups and `END_METHOD`, and builds a `MethodNode` whose children are the variable
 * groups. Both rules share the parser's `state`, `input`, `adaptor` and `m_Paraphrases` stack, and
 * build trees only while `state.backtracking` is zero.
 */
#pragma warning disable 168, 219
#pragma warning disable 162

using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ImageParser;
using Antlr.Runtime;
using Hashtable=System.Collections.Hashtable;
using Antlr.Runtime.Tree;


namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser {

    #region Rule structureFieldSpec

    /// <summary>
    /// Parses one structure field as identifier, colon, optional type specification, semicolon, and
    /// returns a scope whose `Tree` is a `StructureFieldSpecNode` carrying the identifier's `data`,
    /// with the type subtree as its only child when a type was present. For example, `x : T ;`
    /// where `T` takes the derived-type branch yields `STRFIELD(x)` with the derived-type subtree
    /// under it.
    /// </summary>
    [GrammarRule("structureFieldSpec")]
    private AstParserRuleReturnScope<object, IToken> structureFieldSpec() {
	    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
	    // The first lookahead token is recorded so that the token boundaries of the result tree,
	    // or of an error node, can start here.
	    retval.Start = (IToken)input.LT(1);
	    // `root_0` stays null until a rewrite sets it; after the type alternative runs it holds a
	    // nil list with the type subtree, which the final rewrite reads back through
	    // `retval.Tree`.
	    object root_0 = null;

	    IToken Special_COLON18 = null;
	    IToken Special_SEMICOLON21 = null;
	    STgrammarParser.simpleIdentifier_return simpleIdentifier17 = default(STgrammarParser.simpleIdentifier_return);

	    // Each type rule has its own result slot, but only the one chosen by `alt9` is ever
	    // assigned; the others stay null.
	    AstParserRuleReturnScope<object, IToken> derivedTypeSpecification19 = null;
	    AstParserRuleReturnScope<object, IToken> stringTypeSpecification20 = null;
	    AstParserRuleReturnScope<object, IToken> arrayTypeSpecification22 = null;
	    AstParserRuleReturnScope<object, IToken> subrangeTypeSpecification23 = null;
	    AstParserRuleReturnScope<object, IToken> enumeratedTypeSpecification24 = null;
	    AstParserRuleReturnScope<object, IToken> referenceTypeSpecification25 = null;
	    AstParserRuleReturnScope<object, IToken> pointerTypeSpecification26 = null;


	    // These collector streams receive each matched token or subtree while not backtracking;
	    // the rewrites below build their own streams and do not read from these.
	    RewriteRuleTokenStream stream_Special_SEMICOLON=new RewriteRuleTokenStream(adaptor,"token Special_SEMICOLON");
	    RewriteRuleTokenStream stream_Special_COLON=new RewriteRuleTokenStream(adaptor,"token Special_COLON");
	    RewriteRuleSubtreeStream stream_referenceTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule referenceTypeSpecification");
	    RewriteRuleSubtreeStream stream_pointerTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule pointerTypeSpecification");
	    RewriteRuleSubtreeStream stream_arrayTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule arrayTypeSpecification");
	    RewriteRuleSubtreeStream stream_stringTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule stringTypeSpecification");
	    RewriteRuleSubtreeStream stream_simpleIdentifier=new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
	    RewriteRuleSubtreeStream stream_enumeratedTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule enumeratedTypeSpecification");
	    RewriteRuleSubtreeStream stream_derivedTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule derivedTypeSpecification");
	    RewriteRuleSubtreeStream stream_subrangeTypeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule subrangeTypeSpecification");
	    // The paraphrase names this rule in error messages while it is on the stack; it is popped
	    // on the normal exit below.
	    m_Paraphrases.Push("structure field specification");
	    try 
    	{
    	    {

    	    	// The follow set is pushed around the sub-rule call so that error recovery inside
    	    	// it knows which tokens may come next here.
    	    	PushFollow(Follow._simpleIdentifier_in_structureFieldSpec3226);
    	    	simpleIdentifier17 = simpleIdentifier();
    	    	PopFollow();
    	    	// When a nested rule fails during backtracking it sets `state.failed` rather than
    	    	// throwing, so every step checks the flag and returns the partial scope at once.
    	    	if (state.failed) return retval;
    	    	if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier17.Tree);

    	    	// `Match` consumes the colon or, outside backtracking, raises a recognition
    	    	// exception that the catch block below handles.
    	    	Special_COLON18=(IToken)Match(input,Special_COLON,Follow._Special_COLON_in_structureFieldSpec3230); if (state.failed) return retval; 
    	    	if (state.backtracking == 0) stream_Special_COLON.Add(Special_COLON18);

    	    	int alt9 = 8;
    	    	try 
    	    	{
    	    	    // The token after the colon decides which type-specification form follows;
    	    	    // some token kinds need a second token of lookahead.
    	    	    int LA9_0 = input.LA(1);

    	    	    switch(LA9_0)
    	    	    {
    	    	    // A semicolon right after the colon means no type is given: `alt9` becomes 1,
    	    	    // the switch below has no case for it, and the field node is built with no
    	    	    // child.
    	    	    case Special_SEMICOLON:
    	    	    	{
    	    	    	alt9 = 1;
    	    	    	}
    	    	        break;
    	    	    // For this token kind, and the others handled the same way below, the second
    	    	    // token decides: an assign or semicolon selects the derived-type rule (alt 2),
    	    	    // an opening parenthesis selects the subrange rule (alt 5), and anything else
    	    	    // is an error.
    	    	    case 169:
    	    	    	{
    	    	    	int LA9_2 = input.LA(2);

    	    	    	if ( (LA9_2 == Special_ASSIGN || LA9_2 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_2 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		// While backtracking, a dead end is signalled through `state.failed`
    	    	    		// so the caller can try another path; otherwise a
    	    	    		// `NoViableAltException` is thrown with decision 43 and the state
    	    	    		// number, and the catch block turns it into an error node.
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s2 =
    	    	    			new NoViableAltException("", 43, 2, input);

    	    	    		throw nvae_d43s2;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 165:
    	    	    	{
    	    	    	int LA9_3 = input.LA(2);

    	    	    	if ( (LA9_3 == Special_ASSIGN || LA9_3 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_3 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s3 =
    	    	    			new NoViableAltException("", 43, 3, input);

    	    	    		throw nvae_d43s3;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 164:
    	    	    	{
    	    	    	int LA9_4 = input.LA(2);

    	    	    	if ( (LA9_4 == Special_ASSIGN || LA9_4 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_4 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s4 =
    	    	    			new NoViableAltException("", 43, 4, input);

    	    	    		throw nvae_d43s4;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 166:
    	    	    	{
    	    	    	int LA9_5 = input.LA(2);

    	    	    	if ( (LA9_5 == Special_ASSIGN || LA9_5 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_5 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s5 =
    	    	    			new NoViableAltException("", 43, 5, input);

    	    	    		throw nvae_d43s5;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 151:
    	    	    	{
    	    	    	int LA9_6 = input.LA(2);

    	    	    	if ( (LA9_6 == Special_ASSIGN || LA9_6 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_6 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s6 =
    	    	    			new NoViableAltException("", 43, 6, input);

    	    	    		throw nvae_d43s6;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 118:
    	    	    	{
    	    	    	int LA9_7 = input.LA(2);

    	    	    	if ( (LA9_7 == Special_ASSIGN || LA9_7 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_7 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s7 =
    	    	    			new NoViableAltException("", 43, 7, input);

    	    	    		throw nvae_d43s7;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 80:
    	    	    	{
    	    	    	int LA9_8 = input.LA(2);

    	    	    	if ( (LA9_8 == Special_ASSIGN || LA9_8 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_8 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s8 =
    	    	    			new NoViableAltException("", 43, 8, input);

    	    	    		throw nvae_d43s8;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 123:
    	    	    	{
    	    	    	int LA9_9 = input.LA(2);

    	    	    	if ( (LA9_9 == Special_ASSIGN || LA9_9 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_9 == Special_L_PAREN) )
    	    	    	{
    	    	    		alt9 = 5;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s9 =
    	    	    			new NoViableAltException("", 43, 9, input);

    	    	    		throw nvae_d43s9;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    // These token kinds need no second lookahead and always select the
    	    	    // derived-type rule.
    	    	    case 52:
    	    	    case 72:
    	    	    case 74:
    	    	    case 78:
    	    	    case 79:
    	    	    case 82:
    	    	    case 121:
    	    	    case 122:
    	    	    case 124:
    	    	    case 125:
    	    	    case 126:
    	    	    case 127:
    	    	    case 142:
    	    	    case 158:
    	    	    case 159:
    	    	    case 183:
    	    	    	{
    	    	    	alt9 = 2;
    	    	    	}
    	    	        break;
    	    	    // For this token kind and kind 184 the second token separates a derived type
    	    	    // (assign or semicolon) from a string type with a bracketed length (an opening
    	    	    // bracket, alt 3).
    	    	    case 152:
    	    	    	{
    	    	    	int LA9_11 = input.LA(2);

    	    	    	if ( (LA9_11 == Special_ASSIGN || LA9_11 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_11 == Special_L_BRACKET) )
    	    	    	{
    	    	    		alt9 = 3;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s11 =
    	    	    			new NoViableAltException("", 43, 11, input);

    	    	    		throw nvae_d43s11;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    case 184:
    	    	    	{
    	    	    	int LA9_12 = input.LA(2);

    	    	    	if ( (LA9_12 == Special_ASSIGN || LA9_12 == Special_SEMICOLON) )
    	    	    	{
    	    	    		alt9 = 2;
    	    	    	}
    	    	    	else if ( (LA9_12 == Special_L_BRACKET) )
    	    	    	{
    	    	    		alt9 = 3;
    	    	    	}
    	    	    	else
    	    	    	{
    	    	    		if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	    		NoViableAltException nvae_d43s12 =
    	    	    			new NoViableAltException("", 43, 12, input);

    	    	    		throw nvae_d43s12;
    	    	    	}
    	    	    	}
    	    	        break;
    	    	    // This single token selects the array-type rule.
    	    	    case 70:
    	    	    	{
    	    	    	alt9 = 4;
    	    	    	}
    	    	        break;
    	    	    // An opening parenthesis right after the colon starts an enumerated type; when
    	    	    // a parenthesis comes second instead, it is the subrange case above.
    	    	    case Special_L_PAREN:
    	    	    	{
    	    	    	alt9 = 6;
    	    	    	}
    	    	        break;
    	    	    // Token kinds 143 and 136 select the reference and pointer rules respectively.
    	    	    case 143:
    	    	    	{
    	    	    	alt9 = 7;
    	    	    	}
    	    	        break;
    	    	    case 136:
    	    	    	{
    	    	    	alt9 = 8;
    	    	    	}
    	    	        break;
    	    	    // Any other token after the colon cannot start a field type, so the same
    	    	    // backtracking-or-throw handling applies with state 0.
    	    	    default:
    	    	        if (state.backtracking > 0) {state.failed = true; return retval;}
    	    	        NoViableAltException nvae_d43s0 =
    	    	    	new NoViableAltException("", 43, 0, input);

    	    	        throw nvae_d43s0;
    	    	    }
    	    	}
    	    	finally 
    	    	{
    	    	}

    	    	// Runs the one type rule chosen above; for alt 1 nothing runs and `root_0` stays
    	    	// null.
    	    	switch (alt9) 
    	    	{
    	    	    case 2 :
    	    	        {
    	    	        	PushFollow(Follow._derivedTypeSpecification_in_structureFieldSpec3243);
    	    	        	derivedTypeSpecification19 = derivedTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_derivedTypeSpecification.Add(derivedTypeSpecification19.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	// Each branch rewrites the rule's tree to a fresh nil list holding
    	    	        	// only the type subtree; the `stream_retval` built here is not read in
    	    	        	// this branch.
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_i=new RewriteRuleSubtreeStream(adaptor, "rule i", derivedTypeSpecification19!=null ? derivedTypeSpecification19.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	// A nil root is a list container, so the subtree added to it becomes
    	    	        	// the list's single element rather than a child of a real node.
    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_i.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 3 :
    	    	        {
    	    	        	PushFollow(Follow._stringTypeSpecification_in_structureFieldSpec3255);
    	    	        	stringTypeSpecification20 = stringTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_stringTypeSpecification.Add(stringTypeSpecification20.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	// The string, array, subrange, enumerated, reference and pointer
    	    	        	// branches repeat the derived-type rewrite, each with its own sub-rule
    	    	        	// result.
    	    	        	RewriteRuleSubtreeStream stream_j=new RewriteRuleSubtreeStream(adaptor, "rule j", stringTypeSpecification20!=null ? stringTypeSpecification20.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_j.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 4 :
    	    	        {
    	    	        	PushFollow(Follow._arrayTypeSpecification_in_structureFieldSpec3267);
    	    	        	arrayTypeSpecification22 = arrayTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_arrayTypeSpecification.Add(arrayTypeSpecification22.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_k=new RewriteRuleSubtreeStream(adaptor, "rule k", arrayTypeSpecification22!=null ? arrayTypeSpecification22.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_k.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 5 :
    	    	        {
    	    	        	PushFollow(Follow._subrangeTypeSpecification_in_structureFieldSpec3280);
    	    	        	subrangeTypeSpecification23 = subrangeTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_subrangeTypeSpecification.Add(subrangeTypeSpecification23.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_l=new RewriteRuleSubtreeStream(adaptor, "rule l", subrangeTypeSpecification23!=null ? subrangeTypeSpecification23.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_l.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 6 :
    	    	        {
    	    	        	PushFollow(Follow._enumeratedTypeSpecification_in_structureFieldSpec3293);
    	    	        	enumeratedTypeSpecification24 = enumeratedTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_enumeratedTypeSpecification.Add(enumeratedTypeSpecification24.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_m=new RewriteRuleSubtreeStream(adaptor, "rule m", enumeratedTypeSpecification24!=null ? enumeratedTypeSpecification24.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_m.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 7 :
    	    	        {
    	    	        	PushFollow(Follow._referenceTypeSpecification_in_structureFieldSpec3305);
    	    	        	referenceTypeSpecification25 = referenceTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_referenceTypeSpecification.Add(referenceTypeSpecification25.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_n=new RewriteRuleSubtreeStream(adaptor, "rule n", referenceTypeSpecification25!=null ? referenceTypeSpecification25.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_n.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;
    	    	    case 8 :
    	    	        {
    	    	        	PushFollow(Follow._pointerTypeSpecification_in_structureFieldSpec3318);
    	    	        	pointerTypeSpecification26 = pointerTypeSpecification();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if (state.backtracking == 0) stream_pointerTypeSpecification.Add(pointerTypeSpecification26.Tree);

    	    	        	// AST REWRITE
    	    	        	if ( (state.backtracking==0) )
    	    	        	{
    	    	        	retval.Tree = root_0;
    	    	        	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
    	    	        	RewriteRuleSubtreeStream stream_o=new RewriteRuleSubtreeStream(adaptor, "rule o", pointerTypeSpecification26!=null ? pointerTypeSpecification26.Tree : null);

    	    	        	root_0 = (object)adaptor.Nil();
    	    	        	{
    	    	        	    adaptor.AddChild(root_0, stream_o.NextTree());

    	    	        	}

    	    	        	retval.Tree = root_0;
    	    	        	}
    	    	        }
    	    	        break;

    	    	}


    	    	// The closing semicolon is required in every case, including the no-type case
    	    	// where it is the token that chose alt 1.
    	    	Special_SEMICOLON21=(IToken)Match(input,Special_SEMICOLON,Follow._Special_SEMICOLON_in_structureFieldSpec3332); if (state.failed) return retval; 
    	    	if (state.backtracking == 0) stream_Special_SEMICOLON.Add(Special_SEMICOLON21);


    	    	// AST REWRITE
    	    	if ( (state.backtracking==0) )
    	    	{
    	    	// The final rewrite wraps whatever the type branch left in `retval.Tree` (a nil
    	    	// list with the type subtree, or null) as the payload of `stream_retval`.
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	root_0 = (object)adaptor.Nil();
    	    	{
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The field node is created with the `STRFIELD` token type and the
    	    	    // identifier's `data`; `BecomeRoot` makes it the root of the new subtree.
    	    	    root_1 = (object)adaptor.BecomeRoot(new StructureFieldSpecNode(STRFIELD, (simpleIdentifier17!=null?simpleIdentifier17.data:null)), root_1);

    	    	    // This test is what keeps the no-type case working: with `retval.Tree` null no
    	    	    // child is added, so the field node is left bare.
    	    	    if ( retval.Tree != null )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_retval.NextTree());

    	    	    }

    	    	    // The field subtree goes under a nil `root_0`, which `RulePostProcessing`
    	    	    // below reduces to its single child.
    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    // `LT(-1)` is the last consumed token, here the closing semicolon, and marks the end
    	    // of the rule's span.
    	    retval.Stop = input.LT(-1);

    			if (state.backtracking == 0) {
    				// Post-processing collapses the nil wrapper, and the start and stop tokens are
    				// stored on the tree so later stages can map it back to source text.
    				retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    				adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    			}
	        // The paraphrase pushed at entry is removed only on this path, when the rule completes
	        // with backtracking at zero.
	        if ( state.backtracking == 0 ) { m_Paraphrases.Pop(); }
	    }
		catch (RecognitionException re) 
		{
		    // Reports the error, then `Recover` skips input tokens so that parsing can continue
		    // after it.
		    ReportError(re);
		    Recover(input, re);
		// The result tree becomes an error node spanning the rule's first token to the last token
		// consumed before or during recovery, so callers still receive a tree.
		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		finally 
    	{
        }
        // The same scope is returned on success, on early failure and after an error; callers look
        // at `state.failed` or at the tree kind to tell the cases apart.
        return retval;
    }
    #endregion Rule structureFieldSpec

    /// <summary>
    /// With the `Conditional` attribute, calls to these trace hooks are dropped unless
    /// `ANTLR_TRACE` is defined; their bodies are empty here.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_interfaceMethodDeclaration() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_interfaceMethodDeclaration() {}

    #region Rule interfaceMethodDeclaration

    /// <summary>
    /// Parses an interface method signature, `METHOD name [: returnType] varGroup* END_METHOD`, and
    /// returns a `MethodNode` built with `true`, the name and the return type name (null when there
    /// is no colon), with one child per variable group in source order.
    /// </summary>
    [GrammarRule("interfaceMethodDeclaration")]
    private AstParserRuleReturnScope<object, IToken> interfaceMethodDeclaration() {
	    AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
	    retval.Start = (IToken)input.LT(1);
	    object root_0 = null;

	    IToken Keyword_METHOD1398 = null;
	    IToken Special_COLON1400 = null;
	    IToken Keyword_END_METHOD1402 = null;
	    STgrammarParser.simpleIdentifier_return simpleIdentifier1399 = default(STgrammarParser.simpleIdentifier_return);

	    STgrammarParser.nongenericTypeName_return nongenericTypeName1401 = default(STgrammarParser.nongenericTypeName_return);

	    // Only the most recent variable group result is kept here; every group's tree is collected
	    // in `stream_varGroupDeclaration` for the rewrite.
	    AstParserRuleReturnScope<object, IToken> varGroupDeclaration1403 = null;


	    RewriteRuleTokenStream stream_Special_COLON=new RewriteRuleTokenStream(adaptor,"token Special_COLON");
	    RewriteRuleTokenStream stream_Keyword_METHOD=new RewriteRuleTokenStream(adaptor,"token Keyword_METHOD");
	    RewriteRuleTokenStream stream_Keyword_END_METHOD=new RewriteRuleTokenStream(adaptor,"token Keyword_END_METHOD");
	    RewriteRuleSubtreeStream stream_simpleIdentifier=new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
	    RewriteRuleSubtreeStream stream_varGroupDeclaration=new RewriteRuleSubtreeStream(adaptor,"rule varGroupDeclaration");
	    RewriteRuleSubtreeStream stream_nongenericTypeName=new RewriteRuleSubtreeStream(adaptor,"rule nongenericTypeName");
	    // This paraphrase labels errors raised while this rule is active and is popped on
	    // successful completion outside backtracking.
	    m_Paraphrases.Push("abstract method");
	    try 
    	{
    	    {
    	    	// The rule must open with the `METHOD` keyword; a mismatch fails or throws before
    	    	// anything else is consumed.
    	    	Keyword_METHOD1398=(IToken)Match(input,Keyword_METHOD,Follow._Keyword_METHOD_in_interfaceMethodDeclaration3370); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_METHOD.Add(Keyword_METHOD1398);

    	    	PushFollow(Follow._simpleIdentifier_in_interfaceMethodDeclaration3374);
    	    	simpleIdentifier1399 = simpleIdentifier();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_simpleIdentifier.Add(simpleIdentifier1399.Tree);
    	    	// The return type is optional: `alt147` starts at 2 (skip) and becomes 1 only when
    	    	// the next token is a colon.
    	    	int alt147 = 2;
    	    	try 
    	    	{
    	    	    int LA147_0 = input.LA(1);

    	    	    if ( (LA147_0 == Special_COLON) )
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
    	    	        {
    	    	        	Special_COLON1400=(IToken)Match(input,Special_COLON,Follow._Special_COLON_in_interfaceMethodDeclaration3377); if (state.failed) return retval; 
    	    	        	if ( (state.backtracking==0) ) stream_Special_COLON.Add(Special_COLON1400);

    	    	        	// Only the return type's `typename` string is used later, as a
    	    	        	// constructor argument of the method node, and not its subtree.
    	    	        	PushFollow(Follow._nongenericTypeName_in_interfaceMethodDeclaration3381);
    	    	        	nongenericTypeName1401 = nongenericTypeName();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if ( (state.backtracking==0) ) stream_nongenericTypeName.Add(nongenericTypeName1401.Tree);

    	    	        }
    	    	        break;

    	    	}

    	    	// Consumes zero or more variable groups, stopping at the first token that cannot
    	    	// start one; an empty body goes straight to `END_METHOD`.
    	    	while (true) 
    	    	{
    	    	    int alt148 = 2;
    	    	    try 
    	    	    {
    	    	        int LA148_0 = input.LA(1);

    	    	        // A group starts with `VAR`, `VAR_TEMP` or any token whose type lies
    	    	        // between `VAR_EXTERNAL` and `VAR_OUTPUT` inclusive, so this test depends
    	    	        // on how those token constants are numbered.
    	    	        if ( (LA148_0 == Keyword_VAR || (LA148_0 >= Keyword_VAR_EXTERNAL && LA148_0 <= Keyword_VAR_OUTPUT) || LA148_0 == Keyword_VAR_TEMP) )
    	    	        {
    	    	            alt148 = 1;
    	    	        }


    	    	    }
    			finally 
    	    	    {
    	    	    }

    	    	    // Any other token ends the loop; the `END_METHOD` match below then reports it
    	    	    // if it is not the end keyword.
    	    	    if (alt148 != 1) break;

    	    	    PushFollow(Follow._varGroupDeclaration_in_interfaceMethodDeclaration3385);
    	    	    varGroupDeclaration1403 = varGroupDeclaration();
    	    	    PopFollow();
    	    	    if (state.failed) return retval;
    	    	    if ( (state.backtracking==0) ) stream_varGroupDeclaration.Add(varGroupDeclaration1403.Tree);
    	    	}

    	    	// The closing keyword must follow the last variable group directly, since the loop
    	    	// offers no other alternatives.
    	    	Keyword_END_METHOD1402=(IToken)Match(input,Keyword_END_METHOD,Follow._Keyword_END_METHOD_in_interfaceMethodDeclaration3388); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_METHOD.Add(Keyword_END_METHOD1402);


    	    	// AST REWRITE
    	    	// elements:          varGroupDeclaration
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) )
    	    	{
    	    	retval.Tree = root_0;
    	    	// This stream wraps the rule's current tree and is not read in the rewrite that
    	    	// follows.
    	    	RewriteRuleSubtreeStream stream_retval=new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	root_0 = (object)adaptor.Nil();
    	    	{
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The node is built from the captured identifier data and return type name;
    	    	    // with no colon, `nongenericTypeName1401` stays at its default and null is
    	    	    // passed as the type.
    	    	    root_1 = (object)adaptor.BecomeRoot(new MethodNode(METHOD, true, (simpleIdentifier1399!=null?simpleIdentifier1399.data:null), (nongenericTypeName1401!=null?nongenericTypeName1401.typename:null)), root_1);

    	    	    // Every collected variable group is attached as a child in the order parsed;
    	    	    // with none collected the method node has no children.
    	    	    while ( stream_varGroupDeclaration.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_varGroupDeclaration.NextTree());

    	    	    }
    	    	    // The stream is reset after it has been drained, which puts its read position
    	    	    // back at the first element.
    	    	    stream_varGroupDeclaration.Reset();

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    // The stop token is the `END_METHOD` keyword on success, so the token boundaries cover
    	    // the whole declaration.
    	    retval.Stop = input.LT(-1);

    			if (state.backtracking == 0) {
    				retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    				adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
    			}
	        // The paraphrase pushed at entry is popped here, on the path that completes with
	        // backtracking at zero.
	        if ( state.backtracking == 0 ) { m_Paraphrases.Pop(); }
	    }
		catch (RecognitionException re) 
		{
		    ReportError(re);
		    Recover(input, re);
		// After recovery the result is an error node covering the tokens from the `METHOD` keyword
		// to the last one consumed, so the enclosing rule still gets a tree.
		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		finally 
    	{
        }
        return retval;
    }
    #endregion Rule interfaceMethodDeclaration

    /// <summary>
    /// Trace hooks for the `methodDefinition` rule, compiled out unless `ANTLR_TRACE` is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_methodDefinition() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_methodDefinition() {}

}
}
