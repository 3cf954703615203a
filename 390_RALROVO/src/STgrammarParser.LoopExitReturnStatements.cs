/*
 * Parses the loop and jump statements of Structured Text (FOR, WHILE, REPEAT, EXIT, RETURN) into
 * typed AST nodes, and provides the speculative helpers the parser uses to try alternatives. Each
 * rule method matches its tokens and sub-rules in a fixed order. Matched pieces go into rewrite
 * streams only when state.backtracking is 0. The method then builds a tree rooted in a dedicated
 * node class, such as ForStatementNode, and stamps it with the span from its first to its last
 * token. On a RecognitionException it reports, resynchronizes and returns an error node. The
 * synpred fragments run through EvaluatePredicate, which parses ahead speculatively and then
 * rewinds the input.
 */
using System;
using System.Diagnostics;
using Antlr.Runtime;
using IToken = Antlr.Runtime.IToken;

using Antlr.Runtime.Tree;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    #region DFAs
    /// <summary>
    /// Sets up the decision objects for decisions 89, 90, 92, 96, 101 and 109, each holding a
    /// reference to this parser. The optional BY clause in forStatement, also labelled decision 96,
    /// is decided below by a direct one-token lookahead rather than through dfa96.
    /// </summary>
    protected override void InitDFAs()
    {
        // The base initialization runs first, so any setup it does is in place before these
        // decision objects are created.
        base.InitDFAs();
        this.dfa89 = new DFA89(this);
        this.dfa90 = new DFA90(this);
        this.dfa92 = new DFA92(this);
        this.dfa96 = new DFA96(this);
        this.dfa101 = new DFA101(this);
        this.dfa109 = new DFA109(this);
    }

    #endregion DFAs


    #region forStatement
    // $ANTLR start "forStatement"
    // STgrammar.g:1324:1: forStatement : Keyword_FOR objectAccess Special_ASSIGN orExpression Keyword_TO orExpression ( Keyword_BY orExpression )? Keyword_DO statementList Keyword_END_FOR -> ^( FORSTAT objectAccess init= orExpression end= orExpression ^( step= orExpression )? statementList ) ;
    [GrammarRule("forStatement")]
    private AstParserRuleReturnScope<object, IToken> forStatement() // throws RecognitionException [1]
    {   
        // Recognizes `FOR target := init TO end [BY step] DO body END_FOR` and returns a FORSTAT
        // tree with children in this order: target, init, end, optional step, body. For example,
        // `FOR i := 1 TO 10 BY 2 DO x := i; END_FOR` yields five children. Without BY there are
        // four, and the body sits in the fourth slot instead of the fifth.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        // The first lookahead token is remembered as Start so that SetTokenBoundaries can later
        // give the finished tree the span of the whole statement.
        retval.Start = input.LT(1);
        // root_0 stays null until the rewrite step. An early return on state.failed leaves
        // retval.Tree unset.
        object root_0 = null;

        IToken Keyword_FOR282 = null;
        IToken Special_ASSIGN284 = null;
        IToken Keyword_TO286 = null;
        IToken Keyword_BY288 = null;
        IToken Keyword_DO290 = null;
        IToken Keyword_END_FOR292 = null;
        // The three orExpression results carry separate labels (init, end, step) because they
        // share one grammar rule. The rewrite places each one through its own labelled stream.
        AstParserRuleReturnScope<object, IToken> init = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> end = default(AstParserRuleReturnScope<object, IToken>);

        // step keeps its default value when no BY clause is present. The null check in the rewrite
        // then produces an empty step stream, and the optional child is left out.
        AstParserRuleReturnScope<object, IToken> step = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> objectAccess283 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> statementList291 = default(AstParserRuleReturnScope<object, IToken>);


        // These streams collect the matched tokens and subtrees that the AST rewrite draws from.
        // They are filled only outside backtracking.
        RewriteRuleTokenStream stream_Keyword_FOR = new RewriteRuleTokenStream(adaptor,"token Keyword_FOR");
        RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor,"token Special_ASSIGN");
        RewriteRuleTokenStream stream_Keyword_TO = new RewriteRuleTokenStream(adaptor,"token Keyword_TO");
        RewriteRuleTokenStream stream_Keyword_DO = new RewriteRuleTokenStream(adaptor,"token Keyword_DO");
        RewriteRuleTokenStream stream_Keyword_END_FOR = new RewriteRuleTokenStream(adaptor,"token Keyword_END_FOR");
        RewriteRuleTokenStream stream_Keyword_BY = new RewriteRuleTokenStream(adaptor,"token Keyword_BY");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor,"rule statementList");
        RewriteRuleSubtreeStream stream_objectAccess = new RewriteRuleSubtreeStream(adaptor,"rule objectAccess");
        // Pushes a readable name for the construct onto m_Paraphrases before any token is matched.
        // The matching Pop at the end runs only when backtracking is 0.
        this.m_Paraphrases.Push("for statement");
        try 
    	{
    	    // STgrammar.g:1326:7: ( Keyword_FOR objectAccess Special_ASSIGN init= orExpression Keyword_TO end= orExpression ( Keyword_BY step= orExpression )? Keyword_DO statementList Keyword_END_FOR -> ^( FORSTAT objectAccess $init $end ^( $step)? statementList ) )
    	    // STgrammar.g:1327:7: Keyword_FOR objectAccess Special_ASSIGN init= orExpression Keyword_TO end= orExpression ( Keyword_BY step= orExpression )? Keyword_DO statementList Keyword_END_FOR
    	    {
    	    	// Match consumes the expected FOR token. While backtracking, a mismatch sets
    	    	// state.failed and the method returns at once without building anything. Otherwise
    	    	// the mismatch goes through the runtime's recovery.
    	    	Keyword_FOR282 = (IToken)this.Match(input,Keyword_FOR,Follow._Keyword_FOR_in_forStatement5980); if (state.failed) return retval; 
    	    	// Matched tokens are recorded only when not backtracking, so a speculative attempt
    	    	// leaves no tree fragments behind.
    	    	if ( (state.backtracking==0) ) stream_Keyword_FOR.Add(Keyword_FOR282);

    	    	// PushFollow supplies the follow set that error recovery inside objectAccess uses
    	    	// to resynchronize. PopFollow must balance it before the next Match.
    	    	PushFollow(Follow._objectAccess_in_forStatement5982);
    	    	objectAccess283 = this.objectAccess();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_objectAccess.Add(objectAccess283.Tree);
    	    	Special_ASSIGN284 = (IToken)this.Match(input,Special_ASSIGN,Follow._Special_ASSIGN_in_forStatement5984); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Special_ASSIGN.Add(Special_ASSIGN284);

    	    	PushFollow(Follow._orExpression_in_forStatement5988);
    	    	// The start value is parsed as a full orExpression, so an expression such as `a +
    	    	// 1` is allowed here, not just a literal.
    	    	init = this.orExpression();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_orExpression.Add(init.Tree);
    	    	Keyword_TO286 = (IToken)this.Match(input,Keyword_TO,Follow._Keyword_TO_in_forStatement5990); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_TO.Add(Keyword_TO286);

    	    	PushFollow(Follow._orExpression_in_forStatement5994);
    	    	end = this.orExpression();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_orExpression.Add(end.Tree);
    	    	// STgrammar.g:1327:63: ( Keyword_BY step= orExpression )?
    	    	int alt96 = 2;
    	    	// One token of lookahead chooses the optional clause. For `... TO 10 BY 2 DO`,
    	    	// LA(1) is BY, so alt96 becomes 1 and the step is parsed. For `... TO 10 DO`,
    	    	// LA(1) is DO, so alt96 stays 2 and the switch falls through to matching DO.
    	    	if ( (input.LA(1)==Keyword_BY) )
    	    	{
    	    	    alt96 = 1;
    	    	}
    	    	switch (alt96) 
    	    	{
    	    	    case 1 :
    	    	        // STgrammar.g:1328:9: Keyword_BY step= orExpression
    	    	        {
    	    	        	Keyword_BY288 = (IToken)this.Match(input,Keyword_BY,Follow._Keyword_BY_in_forStatement5997); if (state.failed) return retval; 
    	    	        	if ( (state.backtracking==0) ) stream_Keyword_BY.Add(Keyword_BY288);

    	    	        	PushFollow(Follow._orExpression_in_forStatement6001);
    	    	        	step = this.orExpression();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if ( (state.backtracking==0) ) stream_orExpression.Add(step.Tree);

    	    	        }
    	    	        break;

    	    	}

    	    	// DO is required whether or not BY was present, so a missing DO raises or fails
    	    	// here.
    	    	Keyword_DO290 = (IToken)this.Match(input,Keyword_DO,Follow._Keyword_DO_in_forStatement6005); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_DO.Add(Keyword_DO290);

    	    	PushFollow(Follow._statementList_in_forStatement6007);
    	    	// The loop body is a full statementList, which may itself contain nested FOR,
    	    	// WHILE, EXIT or RETURN statements parsed by the methods in this class.
    	    	statementList291 = this.statementList();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_statementList.Add(statementList291.Tree);
    	    	Keyword_END_FOR292 = (IToken)this.Match(input,Keyword_END_FOR,Follow._Keyword_END_FOR_in_forStatement6009); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_FOR.Add(Keyword_END_FOR292);



    	    	// AST REWRITE
    	    	// elements:          statementList, orExpression, step, orExpression, objectAccess, init
    	    	// token labels:      
    	    	// rule labels:       init, end, retval, step
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	// Each labelled stream wraps a single subtree. When step is null the stream is
    	    	// empty, and HasNext below reports false.
    	    	RewriteRuleSubtreeStream stream_init = new RewriteRuleSubtreeStream(adaptor, "rule init", init!=null?init.Tree:null);
    	    	RewriteRuleSubtreeStream stream_end = new RewriteRuleSubtreeStream(adaptor, "rule end", end!=null?end.Tree:null);
    	    	RewriteRuleSubtreeStream stream_step = new RewriteRuleSubtreeStream(adaptor, "rule step", step!=null?step.Tree:null);
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null?retval.Tree:null);

    	    	// A nil root serves as a list holder. RulePostProcessing later collapses it so the
    	    	// caller receives the FORSTAT node itself.
    	    	root_0 = (object)adaptor.Nil();
    	    	// 1329:7: -> ^( FORSTAT objectAccess $init $end ^( $step)? statementList )
    	    	{
    	    	    // STgrammar.g:1329:10: ^( FORSTAT objectAccess $init $end ^( $step)? statementList )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // BecomeRoot places a fresh ForStatementNode tagged with FORSTAT over the
    	    	    // empty nil node, and the children are attached under it in grammar order.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new ForStatementNode(FORSTAT), root_1);

    	    	    // The child order fixed here (target, init, end, step, body) is what the
    	    	    // tree's consumers see, so reordering these calls changes the shape of every
    	    	    // FOR node.
    	    	    adaptor.AddChild(root_1, stream_objectAccess.NextTree());
    	    	    adaptor.AddChild(root_1, stream_init.NextTree());
    	    	    adaptor.AddChild(root_1, stream_end.NextTree());
    	    	    // STgrammar.g:1329:44: ^( $step)?
    	    	    if ( stream_step.HasNext )
    	    	    {
    	    	        // The step is added only when BY was parsed, which is why the child count
    	    	        // varies between four and five.
    	    	        adaptor.AddChild(root_1, stream_step.NextTree());

    	    	    }
    	    	    // Resets the optional step stream after its single use, as the runtime does
    	    	    // for each optional rewrite element.
    	    	    stream_step.Reset();
    	    	    adaptor.AddChild(root_1, stream_statementList.NextTree());

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;
    	    	}
    	    }

    	    // Stop is the last consumed token, END_FOR on a successful parse, so the token span
    	    // covers the whole statement.
    	    retval.Stop = input.LT(-1);

    		// RulePostProcessing turns the nil holder with one child into that child.
    		// SetTokenBoundaries then records the Start..Stop range on it.
    		if ( (state.backtracking==0) )
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0); adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}

            if ( state.backtracking == 0 )
            { this.m_Paraphrases.Pop(); }
    	}

        catch (RecognitionException e) 
        {
    		// ReportError emits the diagnostic and Recover skips input to resynchronize. ErrorNode
    		// covers the tokens from Start to the last one consumed, so callers get a placeholder
    		// tree rather than nothing.
    		ReportError(e);
    		Recover(input,e);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);	
        }
        return retval;
    }
    #endregion forStatement


    #region while
    /// <summary>
    /// The ANTLR_TRACE condition means call sites of this empty hook are compiled only when that
    /// symbol is defined. A subclass can override it to trace rule entry.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_whileStatement()
	{
    }
    /// <summary>
    /// This is the exit counterpart of the hook above, under the same ANTLR_TRACE condition.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_whileStatement()
	{
    }

    // $ANTLR start "whileStatement"
    // STgrammar.g:1349:1: whileStatement : Keyword_WHILE orExpression Keyword_DO statementList Keyword_END_WHILE -> ^( WHILESTAT orExpression statementList ) ;
    [GrammarRule("whileStatement")]
    private AstParserRuleReturnScope<object, IToken> whileStatement() // throws RecognitionException [1]
    {   
        // Recognizes `WHILE cond DO body END_WHILE` and returns a WHILESTAT tree with exactly two
        // children, the condition followed by the body.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Keyword_WHILE293 = null;
        IToken Keyword_DO295 = null;
        IToken Keyword_END_WHILE297 = null;
        AstParserRuleReturnScope<object, IToken> orExpression294 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> statementList296 = default(AstParserRuleReturnScope<object, IToken>);


        RewriteRuleTokenStream stream_Keyword_WHILE = new RewriteRuleTokenStream(adaptor,"token Keyword_WHILE");
        RewriteRuleTokenStream stream_Keyword_DO = new RewriteRuleTokenStream(adaptor,"token Keyword_DO");
        RewriteRuleTokenStream stream_Keyword_END_WHILE = new RewriteRuleTokenStream(adaptor,"token Keyword_END_WHILE");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor,"rule statementList");
        // The paraphrase is pushed before matching and popped near the end only when not
        // backtracking, the same discipline as forStatement.
        this.m_Paraphrases.Push("while statement");
        try 
    	{
    	    // STgrammar.g:1351:7: ( Keyword_WHILE orExpression Keyword_DO statementList Keyword_END_WHILE -> ^( WHILESTAT orExpression statementList ) )
    	    // STgrammar.g:1352:7: Keyword_WHILE orExpression Keyword_DO statementList Keyword_END_WHILE
    	    {
    	    	// Each Match or sub-rule call is followed by a state.failed check, so a
    	    	// speculative failure returns immediately with no tree.
    	    	Keyword_WHILE293 = (IToken)this.Match(input,Keyword_WHILE,Follow._Keyword_WHILE_in_whileStatement6055); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_WHILE.Add(Keyword_WHILE293);

    	    	PushFollow(Follow._orExpression_in_whileStatement6057);
    	    	// The condition is an orExpression, the same expression entry point used for FOR
    	    	// bounds and the REPEAT condition.
    	    	orExpression294 = this.orExpression();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_orExpression.Add(orExpression294.Tree);
    	    	Keyword_DO295 = (IToken)this.Match(input,Keyword_DO,Follow._Keyword_DO_in_whileStatement6059); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_DO.Add(Keyword_DO295);

    	    	PushFollow(Follow._statementList_in_whileStatement6061);
    	    	statementList296 = this.statementList();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_statementList.Add(statementList296.Tree);
    	    	Keyword_END_WHILE297 = (IToken)this.Match(input,Keyword_END_WHILE,Follow._Keyword_END_WHILE_in_whileStatement6063); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_WHILE.Add(Keyword_END_WHILE297);



    	    	// AST REWRITE
    	    	// elements:          orExpression, statementList
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	// retval.Tree is still null at this point, so the retval stream wraps nothing.
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null?retval.Tree:null);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 1353:7: -> ^( WHILESTAT orExpression statementList )
    	    	{
    	    	    // STgrammar.g:1353:10: ^( WHILESTAT orExpression statementList )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The WhileStatementNode becomes the root, with condition then body attached
    	    	    // beneath it.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new WhileStatementNode(WHILESTAT), root_1);

    	    	    adaptor.AddChild(root_1, stream_orExpression.NextTree());
    	    	    adaptor.AddChild(root_1, stream_statementList.NextTree());

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;
    	    	}
    	    }

    	    // On success the last consumed token is END_WHILE, which closes the span recorded
    	    // below.
    	    retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0); adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}

            if ( state.backtracking == 0 )
            { this.m_Paraphrases.Pop(); }
    	}

        catch (RecognitionException e) 
        {
    		// Error handling mirrors forStatement: report, resynchronize, then return an error
    		// node spanning the consumed tokens.
    		ReportError(e);
    		Recover(input,e);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);	
        }
        return retval;
    }
    #endregion while

    #region repeat
    /// <summary>
    /// This is an empty trace hook for repeatStatement entry, compiled in only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_repeatStatement()
	{
    }
    /// <summary>
    /// This is an empty trace hook for repeatStatement exit, compiled in only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_repeatStatement()
	{
    }

    // $ANTLR start "repeatStatement"
    // STgrammar.g:1357:1: repeatStatement : Keyword_REPEAT statementList Keyword_UNTIL orExpression Keyword_END_REPEAT -> ^( REPEATSTAT orExpression statementList ) ;
    [GrammarRule("repeatStatement")]
    private AstParserRuleReturnScope<object, IToken> repeatStatement() // throws RecognitionException [1]
    {   
        // Recognizes `REPEAT body UNTIL cond END_REPEAT`. The body is parsed before the condition,
        // but the resulting REPEATSTAT tree lists the condition first and the body second. Its
        // layout therefore matches WHILESTAT, and only the root node type tells the two apart.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Keyword_REPEAT298 = null;
        IToken Keyword_UNTIL300 = null;
        IToken Keyword_END_REPEAT302 = null;
        AstParserRuleReturnScope<object, IToken> statementList299 = default(AstParserRuleReturnScope<object, IToken>);

        AstParserRuleReturnScope<object, IToken> orExpression301 = default(AstParserRuleReturnScope<object, IToken>);


        RewriteRuleTokenStream stream_Keyword_REPEAT = new RewriteRuleTokenStream(adaptor,"token Keyword_REPEAT");
        RewriteRuleTokenStream stream_Keyword_END_REPEAT = new RewriteRuleTokenStream(adaptor,"token Keyword_END_REPEAT");
        RewriteRuleTokenStream stream_Keyword_UNTIL = new RewriteRuleTokenStream(adaptor,"token Keyword_UNTIL");
        RewriteRuleSubtreeStream stream_orExpression = new RewriteRuleSubtreeStream(adaptor,"rule orExpression");
        RewriteRuleSubtreeStream stream_statementList = new RewriteRuleSubtreeStream(adaptor,"rule statementList");
        // A paraphrase is pushed here as in the other loop rules. The single-keyword statements
        // below push none.
        this.m_Paraphrases.Push("repeat statement");
        try 
    	{
    	    // STgrammar.g:1359:3: ( Keyword_REPEAT statementList Keyword_UNTIL orExpression Keyword_END_REPEAT -> ^( REPEATSTAT orExpression statementList ) )
    	    // STgrammar.g:1360:3: Keyword_REPEAT statementList Keyword_UNTIL orExpression Keyword_END_REPEAT
    	    {
    	    	Keyword_REPEAT298 = (IToken)this.Match(input,Keyword_REPEAT,Follow._Keyword_REPEAT_in_repeatStatement6100); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_REPEAT.Add(Keyword_REPEAT298);

    	    	PushFollow(Follow._statementList_in_repeatStatement6102);
    	    	// The statement list comes first in the source. Its subtree waits in
    	    	// stream_statementList until the rewrite attaches it after the condition.
    	    	statementList299 = this.statementList();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_statementList.Add(statementList299.Tree);
    	    	Keyword_UNTIL300 = (IToken)this.Match(input,Keyword_UNTIL,Follow._Keyword_UNTIL_in_repeatStatement6104); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_UNTIL.Add(Keyword_UNTIL300);

    	    	PushFollow(Follow._orExpression_in_repeatStatement6106);
    	    	// The UNTIL condition is parsed after the body but becomes the first child of the
    	    	// node.
    	    	orExpression301 = this.orExpression();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( (state.backtracking==0) ) stream_orExpression.Add(orExpression301.Tree);
    	    	Keyword_END_REPEAT302 = (IToken)this.Match(input,Keyword_END_REPEAT,Follow._Keyword_END_REPEAT_in_repeatStatement6108); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_END_REPEAT.Add(Keyword_END_REPEAT302);



    	    	// AST REWRITE
    	    	// elements:          statementList, orExpression
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null?retval.Tree:null);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 1361:3: -> ^( REPEATSTAT orExpression statementList )
    	    	{
    	    	    // STgrammar.g:1361:6: ^( REPEATSTAT orExpression statementList )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // A RepeatStatementNode tagged REPEATSTAT roots the tree.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RepeatStatementNode(REPEATSTAT), root_1);

    	    	    // The condition is attached before the body on purpose, reversing the source
    	    	    // order as the rewrite specifies.
    	    	    adaptor.AddChild(root_1, stream_orExpression.NextTree());
    	    	    adaptor.AddChild(root_1, stream_statementList.NextTree());

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;
    	    	}
    	    }

    	    // On success Stop is END_REPEAT, so the span runs from REPEAT through END_REPEAT.
    	    retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0); adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}

            if ( state.backtracking == 0 )
            { this.m_Paraphrases.Pop(); }
    	}

        catch (RecognitionException e) 
        {
    		// On a recognition error the rule returns an error node instead of a REPEATSTAT tree.
    		ReportError(e);
    		Recover(input,e);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);	
        }
        return retval;
    }
    #endregion repeat

    #region exitStatement
    /// <summary>
    /// This is an empty trace hook for exitStatement entry, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_exitStatement()
	{
    }
    /// <summary>
    /// This is an empty trace hook for exitStatement exit, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_exitStatement()
	{
    }

    // $ANTLR start "exitStatement"
    // STgrammar.g:1365:1: exitStatement : Keyword_EXIT -> ^( EXITSTAT ) ;
    [GrammarRule("exitStatement")]
    private AstParserRuleReturnScope<object, IToken> exitStatement() // throws RecognitionException [1]
    {   
        // Matches the single EXIT keyword and returns a childless EXITSTAT node. No paraphrase is
        // pushed, so m_Paraphrases is left as the caller had it.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Keyword_EXIT303 = null;

        RewriteRuleTokenStream stream_Keyword_EXIT = new RewriteRuleTokenStream(adaptor,"token Keyword_EXIT");

        try 
    	{
    	    // STgrammar.g:1367:7: ( Keyword_EXIT -> ^( EXITSTAT ) )
    	    // STgrammar.g:1368:7: Keyword_EXIT
    	    {
    	    	// Only one token is consumed, so Start and Stop end up as the same EXIT token.
    	    	Keyword_EXIT303 = (IToken)this.Match(input,Keyword_EXIT,Follow._Keyword_EXIT_in_exitStatement6134); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_EXIT.Add(Keyword_EXIT303);



    	    	// AST REWRITE
    	    	// elements:          
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null?retval.Tree:null);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 1369:7: -> ^( EXITSTAT )
    	    	{
    	    	    // STgrammar.g:1369:10: ^( EXITSTAT )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The ExitStatementNode carries no children. It is a bare marker, and the rule
    	    	    // itself does not link it to any enclosing loop.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new ExitStatementNode(EXITSTAT), root_1);

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;
    	    	}
    	    }

    	    retval.Stop = input.LT(-1);

    		if ( (state.backtracking==0) )
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0); adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}

        catch (RecognitionException e) 
        {
    		ReportError(e);
    		Recover(input,e);
    		// On a mismatch the error node spans from Start to whatever token precedes the current
    		// position.
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);	
        }
        return retval;
    }
    #endregion exitStatement

    #region returnStatement
    /// <summary>
    /// This is an empty trace hook for returnStatement entry, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_returnStatement()
	{
    }
    /// <summary>
    /// This is an empty trace hook for returnStatement exit, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_returnStatement()
	{
    }

    // $ANTLR start "returnStatement"
    // STgrammar.g:1373:1: returnStatement : Keyword_RETURN -> ^( RETURNSTAT ) ;
    [GrammarRule("returnStatement")]
    private AstParserRuleReturnScope<object, IToken> returnStatement() // throws RecognitionException [1]
    {   
        // Matches the single RETURN keyword and returns a childless RETURNSTAT node. Like
        // exitStatement, it pushes no paraphrase.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Keyword_RETURN304 = null;

        RewriteRuleTokenStream stream_Keyword_RETURN = new RewriteRuleTokenStream(adaptor,"token Keyword_RETURN");

        try 
    	{
    	    // STgrammar.g:1375:7: ( Keyword_RETURN -> ^( RETURNSTAT ) )
    	    // STgrammar.g:1376:7: Keyword_RETURN
    	    {
    	    	// Under backtracking a mismatch only sets state.failed, and the method returns an
    	    	// empty result.
    	    	Keyword_RETURN304 = (IToken)this.Match(input,Keyword_RETURN,Follow._Keyword_RETURN_in_returnStatement6153); if (state.failed) return retval; 
    	    	if ( (state.backtracking==0) ) stream_Keyword_RETURN.Add(Keyword_RETURN304);

    	    	// AST REWRITE
    	    	// elements:          
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( (state.backtracking==0) ) {
    	    	retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null?retval.Tree:null);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 1377:7: -> ^( RETURNSTAT )
    	    	{
    	    	    // STgrammar.g:1377:10: ^( RETURNSTAT )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // A ReturnStatementNode tagged RETURNSTAT forms the whole tree, with no
    	    	    // returned-value child.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new ReturnStatementNode(RETURNSTAT), root_1);

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;retval.Tree = root_0;
    	    	}
    	    }

    	    retval.Stop = input.LT(-1);

    		// Post-processing collapses the nil holder to the ReturnStatementNode and sets its
    		// one-token span.
    		if ( (state.backtracking==0) )
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0); adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}

        catch (RecognitionException e) 
        {
    		ReportError(e);
    		Recover(input,e);
    		retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);	
        }
        return retval;
    }
    #endregion returnStatement



    // $ANTLR start "synpred2_STgrammar_fragment"
    #region synpred2_STgrammar_fragment
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_synpred2_STgrammar_fragment()
	{
    }
    /// <summary>
    /// This is an empty exit trace hook for the synpred2 fragment, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred2_STgrammar_fragment()
	{
    }
    /// <summary>
    /// Tries enumeratedValue as a speculative parse. Its result tree is discarded, and success or
    /// failure is signalled only through state.failed. It is meant to be run through
    /// EvaluatePredicate, which raises backtracking so that nothing is built or reported.
    /// </summary>
    public void synpred2_STgrammar_fragment() // throws RecognitionException   
    {	
        try 
    	{
            // STgrammar.g:488:9: ( enumeratedValue )
            // STgrammar.g:488:10: enumeratedValue
            {
            	// The follow set is pushed and popped around the call, as in the full rules,
            	// keeping the follow stack balanced even when speculating.
            	PushFollow(Follow._enumeratedValue_in_synpred2_STgrammar5232);
            	this.enumeratedValue();
            	PopFollow();
            	// A failure stops the fragment early. The leftover state.failed is what
            	// EvaluatePredicate reads as the answer.
            	if (state.failed) return ;

            }

        }
        finally 
    	{
        }
    }
    #endregion synpred2_STgrammar_fragment

    // $ANTLR start "synpred3_STgrammar_fragment"
    #region synpred3_STgrammar_fragment
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_synpred3_STgrammar_fragment()
	{
    }
    /// <summary>
    /// This is an empty exit trace hook for the synpred3 fragment, active only under ANTLR_TRACE.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred3_STgrammar_fragment()
	{
    }
    /// <summary>
    /// Tries objectAccess speculatively in the same way as synpred2. The two fragments let the
    /// parser test whether the upcoming tokens form an enumerated value or an object access.
    /// </summary>
    public void synpred3_STgrammar_fragment() // throws RecognitionException   
    {	
        try 
    	{
            // STgrammar.g:489:7: ( objectAccess )
            // STgrammar.g:489:8: objectAccess
            {
            	// The call to objectAccess runs with backtracking above 0, so that rule matches
            	// tokens but skips all tree construction.
            	PushFollow(Follow._objectAccess_in_synpred3_STgrammar5238);
            	this.objectAccess();
            	PopFollow();
            	if (state.failed) return ;

            }

        }
        finally 
    	{
        }
    }
    #endregion synpred3_STgrammar_fragment


    #region Syntactic predicate helpers

    /// <summary>
    /// Runs a fragment as a lookahead test and returns true when it matched. The steps are: raise
    /// backtracking, mark the input, run the fragment, read state.failed, rewind, lower
    /// backtracking, and clear failed. For example, with backtracking at 0 the fragment runs at
    /// level 1, so Match only sets failed. Afterwards the level is back to 0 and the input is at
    /// the marked token again, so the real parse starts from the same place.
    /// </summary>
    private bool EvaluatePredicate(System.Action fragment)
    {
        bool result = false;
        // Incrementing rather than setting backtracking lets predicates nest. Each level undoes
        // only its own increment.
        this.state.backtracking++;
    	// Mark records the input position so that Rewind can undo every token the fragment
    	// consumed.
    	int start = input.Mark();
    	try
    	{
    	    fragment();
    	}
    	catch (RecognitionException re)
    	{
    	    // A RecognitionException from the fragment is written to standard error. The result
    	    // below is still taken from state.failed alone.
    	    System.Console.Error.WriteLine("impossible: "+re);
    	}
    	result = !this.state.failed;
    	// Rewind happens before returning whether the fragment matched or not, so a predicate
    	// never moves the input.
    	input.Rewind(start);
        this.state.backtracking--;
        
        // Clearing failed lets the caller go on parsing normally after the test, whatever the
        // fragment left behind.
        this.state.failed = false;
        return result;
    }

    #endregion Syntactic predicate helpers
}
}
