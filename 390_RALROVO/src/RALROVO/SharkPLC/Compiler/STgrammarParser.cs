/*
 * Recognizes a token stream with Antlr.Runtime's Parser base and builds abstract syntax trees
 * through a pluggable tree adaptor. Each rule method reads lookahead with input.LA and input.LT,
 * matches tokens, adds nodes under a nil root, and returns a scope holding the start and stop
 * tokens, the finished tree and any values the rule computes, such as name parts. Rules call one
 * another, and they share the input stream and the RecognizerSharedState flags (backtracking,
 * failed, errorRecovery). Callers must set TreeAdaptor before running any rule, and should set
 * CompilationResults and CompilationUnit so that syntax errors become ParserError messages.
 */
namespace  RALROVO.SharkPLC.Compiler 
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Antlr.Runtime;

using Hashtable 		= System.Collections.Hashtable;

    [System.CLSCompliant(false), System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.4")]
public partial class STgrammarParser : Parser
{
    /// <summary>
    /// Token type numbers that the lexer assigns and that every LA/Match test compares against; EOF
    /// uses the Antlr.Runtime end-of-input value -1, and real token types start at 4 because the
    /// runtime reserves the lower numbers.
    /// </summary>
    public const int EOF=-1;
    /// <summary>
    /// Node-type tokens such as ACCFIELD or VARDECL share this numbering with lexer tokens, so tree
    /// node types and token types are taken from a single range and must stay unique.
    /// </summary>
    public const int ACCFIELD=4;
    public const int ACCINDEX=5;
    public const int ALPHA=6;
    public const int ARRAYFIELDINITVAL=7;
    public const int ARRAYINITVAL=8;
    public const int ASSIGNSTAT=9;
    public const int BINDIGIT=10;
    public const int BINNUMBER=11;
    public const int CASENODE=12;
    public const int CASESTAT=13;
    public const int COMMENT=14;
    public const int COMMENT_SINGLELINE=15;
    public const int COMMON_CHARACTER_REP=16;
    public const int COMPUNIT=17;
    public const int CONFLED=18;
    public const int CONSTANT=19;
    public const int DATE=20;
    public const int DAYS=21;
    public const int DERIVEDSPEC=22;
    public const int DIGIT=23;
    public const int ENUMSPEC=24;
    public const int EXECBLOCK=25;
    public const int EXITSTAT=26;
    public const int EXPADD=27;
    public const int EXPAND=28;
    public const int EXPCOMP=29;
    public const int EXPEQU=30;
    public const int EXPMUL=31;
    public const int EXPOR=32;
    public const int EXPPOSTFIX=33;
    public const int EXPPOW=34;
    public const int EXPPREFIX=35;
    public const int EXPPRIMARY=36;
    public const int EXPRSTAT=37;
    public const int EXPXOR=38;
    public const int FINISH=39;
    public const int FIXEDPOINTNUMBER=40;
    public const int FORENDVAL=41;
    public const int FORINITVAL=42;
    public const int FORSTAT=43;
    public const int FORSTEPVAL=44;
    public const int FUNCINVOCATION=45;
    public const int FUNCINVOCATIONSTAT=46;
    /// <summary>
    /// Keyword tokens, one constant per reserved word; a rule accepts a keyword only when it names
    /// that exact constant, as test_lexer does with Keyword_DATE and Keyword_PROGRAM.
    /// </summary>
    public const int FUNCTION=47;
    public const int FUNCTIONBLOCK=48;
    public const int HEXDIGIT=49;
    public const int HEXNUMBER=50;
    public const int HOURS=51;
    public const int IDENTIFIER=52;
    public const int IFELSESTAT=53;
    public const int IFSTAT=54;
    public const int INIT=55;
    public const int INTEGERNUMBER=56;
    public const int INTERFACE=57;
    public const int Keyword_ADR=58;
    public const int Keyword_AND=59;
    public const int Keyword_ANY=60;
    public const int Keyword_ANY_BIT=61;
    public const int Keyword_ANY_DATE=62;
    public const int Keyword_ANY_DERIVED=63;
    public const int Keyword_ANY_ELEMENTARY=64;
    public const int Keyword_ANY_INT=65;
    public const int Keyword_ANY_MAGNITUDE=66;
    public const int Keyword_ANY_NUM=67;
    public const int Keyword_ANY_REAL=68;
    public const int Keyword_ANY_STRING=69;
    public const int Keyword_ARRAY=70;
    public const int Keyword_AT=71;
    public const int Keyword_BOOL=72;
    public const int Keyword_BY=73;
    public const int Keyword_BYTE=74;
    public const int Keyword_CASE=75;
    public const int Keyword_CONFIGURATION=76;
    public const int Keyword_CONSTANT=77;
    public const int Keyword_DATE=78;
    public const int Keyword_DATE_AND_TIME=79;
    public const int Keyword_DINT=80;
    public const int Keyword_DO=81;
    public const int Keyword_DWORD=82;
    public const int Keyword_ELSE=83;
    public const int Keyword_ELSIF=84;
    public const int Keyword_END_CASE=85;
    public const int Keyword_END_CONFIGURATION=86;
    public const int Keyword_END_FINISH=87;
    public const int Keyword_END_FOR=88;
    public const int Keyword_END_FUNCTION=89;
    public const int Keyword_END_FUNCTION_BLOCK=90;
    public const int Keyword_END_GET_PROP=91;
    public const int Keyword_END_IF=92;
    public const int Keyword_END_INIT=93;
    public const int Keyword_END_INTERFACE=94;
    public const int Keyword_END_METHOD=95;
    public const int Keyword_END_NAMESPACE=96;
    public const int Keyword_END_PROGRAM=97;
    public const int Keyword_END_PROPERTY=98;
    public const int Keyword_END_REPEAT=99;
    public const int Keyword_END_RESOURCE=100;
    public const int Keyword_END_SET_PROP=101;
    public const int Keyword_END_STRUCT=102;
    public const int Keyword_END_TYPE=103;
    public const int Keyword_END_VAR=104;
    public const int Keyword_END_WHILE=105;
    public const int Keyword_EXIT=106;
    public const int Keyword_EXTENDS=107;
    public const int Keyword_FALSE=108;
    public const int Keyword_FINISH=109;
    public const int Keyword_FOR=110;
    public const int Keyword_FUNCTION=111;
    public const int Keyword_FUNCTION_BLOCK=112;
    public const int Keyword_F_EDGE=113;
    public const int Keyword_GET_PROP=114;
    public const int Keyword_IF=115;
    public const int Keyword_IMPLEMENTS=116;
    public const int Keyword_INIT=117;
    public const int Keyword_INT=118;
    public const int Keyword_INTERFACE=119;
    public const int Keyword_INTERVAL=120;
    public const int Keyword_LDATE=121;
    public const int Keyword_LDATE_AND_TIME=122;
    public const int Keyword_LINT=123;
    public const int Keyword_LREAL=124;
    public const int Keyword_LTIME=125;
    public const int Keyword_LTIME_OF_DAY=126;
    public const int Keyword_LWORD=127;
    public const int Keyword_METHOD=128;
    public const int Keyword_MOD=129;
    public const int Keyword_NAMESPACE=130;
    public const int Keyword_NON_RETAIN=131;
    public const int Keyword_NOT=132;
    public const int Keyword_OF=133;
    public const int Keyword_ON=134;
    public const int Keyword_OR=135;
    public const int Keyword_POINTER=136;
    public const int Keyword_PRIORITY=137;
    public const int Keyword_PROGRAM=138;
    public const int Keyword_PROPERTY=139;
    public const int Keyword_READ_ONLY=140;
    public const int Keyword_READ_WRITE=141;
    public const int Keyword_REAL=142;
    public const int Keyword_REFERENCE=143;
    public const int Keyword_REPEAT=144;
    public const int Keyword_RESOURCE=145;
    public const int Keyword_RETAIN=146;
    public const int Keyword_RETURN=147;
    public const int Keyword_R_EDGE=148;
    public const int Keyword_SET_PROP=149;
    public const int Keyword_SINGLE=150;
    public const int Keyword_SINT=151;
    public const int Keyword_STRING=152;
    public const int Keyword_STRUCT=153;
    public const int Keyword_SUPER=154;
    public const int Keyword_TASK=155;
    public const int Keyword_THEN=156;
    public const int Keyword_THIS=157;
    public const int Keyword_TIME=158;
    public const int Keyword_TIME_OF_DAY=159;
    public const int Keyword_TO=160;
    public const int Keyword_TRUE=161;
    public const int Keyword_TYPE=162;
    public const int Keyword_TYPEOF=163;
    public const int Keyword_UDINT=164;
    public const int Keyword_UINT=165;
    public const int Keyword_ULINT=166;
    public const int Keyword_UNTIL=167;
    public const int Keyword_USING=168;
    public const int Keyword_USINT=169;
    public const int Keyword_VAR=170;
    public const int Keyword_VAR_ACCESS=171;
    public const int Keyword_VAR_CONFIG=172;
    public const int Keyword_VAR_EXTERNAL=173;
    public const int Keyword_VAR_GLOBAL=174;
    /// <summary>
    /// Literal token types; the lexer has already classified each literal by its form, such as
    /// binary, octal, hexadecimal, real, date or duration, so rules choose between them by type
    /// alone.
    /// </summary>
    public const int Keyword_VAR_INPUT=175;
    public const int Keyword_VAR_IN_OUT=176;
    public const int Keyword_VAR_OUTPUT=177;
    public const int Keyword_VAR_PARAM=178;
    public const int Keyword_VAR_TEMP=179;
    public const int Keyword_VIRTUAL=180;
    public const int Keyword_WHILE=181;
    public const int Keyword_WITH=182;
    public const int Keyword_WORD=183;
    public const int Keyword_WSTRING=184;
    public const int Keyword_XOR=185;
    public const int Literal_BININTEGER=186;
    public const int Literal_CHARACTER_STRING=187;
    public const int Literal_DATE=188;
    public const int Literal_DATE_AND_TIME=189;
    public const int Literal_DURATION=190;
    public const int Literal_HEXINTEGER=191;
    public const int Literal_INTEGER=192;
    public const int Literal_LDATE=193;
    public const int Literal_LDATE_AND_TIME=194;
    public const int Literal_LDURATION=195;
    public const int Literal_LTIME_OF_DAY=196;
    public const int Literal_NUMBER=197;
    public const int Literal_OCTINTEGER=198;
    public const int Literal_REAL=199;
    public const int Literal_TIME_OF_DAY=200;
    public const int METHOD=201;
    public const int MICROSECONDS=202;
    public const int MILLISECONDS=203;
    public const int MINUTES=204;
    public const int NANOSECONDS=205;
    public const int NLED=206;
    public const int OBJECTACC=207;
    public const int OCTDIGIT=208;
    public const int OCTNUMBER=209;
    public const int PARAMASSIGN=210;
    public const int PRAGMA=211;
    public const int PROGRAM=212;
    /// <summary>
    /// Punctuation and operator tokens. Special_SEMICOLON is the kind of token type a caller can
    /// pass to CustomRecoveryAndReport as a resynchronization point.
    /// </summary>
    public const int REPEATSTAT=213;
    public const int RETURNSTAT=214;
    public const int SECONDS=215;
    public const int SIMPLEINITVAL=216;
    public const int STRFIELD=217;
    public const int STRINGSPEC=218;
    public const int STRUCTSPEC=219;
    public const int STRUCTUREFIELDINITVAL=220;
    public const int STRUCTUREINITVAL=221;
    public const int SUBRANGEVAL=222;
    public const int SUBSPEC=223;
    public const int Special_AND=224;
    public const int Special_ASSIGN=225;
    public const int Special_COLON=226;
    public const int Special_COMMA=227;
    public const int Special_DEREF=228;
    public const int Special_DIVIDE=229;
    public const int Special_DOUBLE_PERIOD=230;
    public const int Special_EQUAL=231;
    public const int Special_GREATER=232;
    public const int Special_GREATER_OR_EQUAL=233;
    public const int Special_HASH=234;
    public const int Special_LESS=235;
    public const int Special_LESS_OR_EQUAL=236;
    public const int Special_L_BRACKET=237;
    public const int Special_L_PAREN=238;
    public const int Special_MINUS=239;
    public const int Special_MULTIPLY=240;
    public const int Special_NOT_EQUAL=241;
    public const int Special_NOT_USED=242;
    public const int Special_OUTPUT_ASSIGN=243;
    public const int Special_PERIOD=244;
    public const int Special_PLUS=245;
    public const int Special_POWER=246;
    public const int Special_RESET_ASSIGN=247;
    public const int Special_R_BRACKET=248;
    public const int Special_R_PAREN=249;
    public const int Special_SEMICOLON=250;
    public const int Special_SET_ASSIGN=251;
    public const int TEST_LIT=252;
    public const int TIME=253;
    public const int VARDECL=254;
    public const int VARDECLGROUP=255;
    public const int WHILESTAT=256;
    public const int WHITESPACE=257;


        /// <summary>
        /// Convenience constructor that gives the parser a fresh RecognizerSharedState, so its
        /// backtracking, failure and error-recovery flags start cleared.
        /// </summary>
        public STgrammarParser(ITokenStream input)
    		: this(input, new RecognizerSharedState()) {
    }
    /// <summary>
    /// Context strings for error messages. Only the top entry is read here, when a ParserError is
    /// built, and an empty stack yields an empty string.
    /// </summary>
    private readonly Stack<string> m_Paraphrases = new Stack<string>();
    /// <summary>
    /// Second context stack, read the same way; its top goes into ParserError only from the
    /// RecognitionException overload of ReportError, while the string overload always passes an
    /// empty string in its place.
    /// </summary>
    private readonly Stack<string> m_LoopRequired = new Stack<string>();
    /// <summary>
    /// Passing an existing RecognizerSharedState lets several recognizers share the same flags; the
    /// base constructor stores both the input and the state.
    /// </summary>
    public STgrammarParser(ITokenStream input, RecognizerSharedState state)
    		: base(input, state) {

    }
        
    /// <summary>
    /// Builds every tree node; rules call Nil, Create, AddChild, RulePostProcessing and ErrorNode
    /// on it without checking for null, so it must be assigned before the first rule runs.
    /// </summary>
    private Antlr.Runtime.Tree.ITreeAdaptor adaptor;
    public Antlr.Runtime.Tree.ITreeAdaptor TreeAdaptor
    {
        get { return adaptor; }
    	set { this.adaptor = value; }
    }

    /// <summary>
    /// The base recognizer uses this table to turn token type numbers into readable names when it
    /// formats recognition errors.
    /// </summary>
    public override string[] TokenNames {
    	get {
    		return STgrammarParser.tokenNames;
    	}
    }

    /// <summary>
    /// Passed to DebugEnterRule and DebugExitRule in every rule so that debug events can name the
    /// grammar they belong to.
    /// </summary>
    public override string GrammarFileName {
    	get {
    		return "H:\\esgwork\\projects\\STextCompiler\\STToolSuite\\RALROVO.SharkPLC.Compiler\\STgrammar.g"; 
    	}
    }


    /// <summary>
    /// Receives ParserError messages; when it is null, recognition errors are still recovered from
    /// but are not recorded anywhere.
    /// </summary>
    public CompilationResults CompilationResults {get; set;}

    /// <summary>
    /// Passed into each ParserError; the override of ReportError also requires it to be non-null
    /// before it emits anything.
    /// </summary>
    public CompilationUnit CompilationUnit {get; set;}

    /// <summary>
    /// Emits at most one ParserError for each run of cascading errors, and only when both
    /// CompilationResults and CompilationUnit are set.
    /// </summary>
    public override void ReportError(RecognitionException e) {
        // The base ReportError sets errorRecovery to true, so the flag has to be read first. If it
        // was already true, an earlier error in the same recovery run has been reported and this
        // one is skipped.
        bool errorStarted = state.errorRecovery;
        // The base call also counts the syntax error and formats its own text, but that text
        // reaches the empty EmitErrorMessage and is dropped.
        base.ReportError(e);
        if ((CompilationResults != null) && (CompilationUnit != null) && !errorStarted) {
            // Adds the innermost context from each stack; for example, with two entries pushed
            // onto the paraphrase stack, only the most recent one appears in the message.
            var parserError = new ParserError(this, CompilationUnit, e, m_Paraphrases.Count > 0 ? m_Paraphrases.Peek() : string.Empty, m_LoopRequired.Count > 0 ? m_LoopRequired.Peek() : string.Empty);
            CompilationResults.EmitMessage(parserError);
        }
    }

    /// <summary>
    /// Reports a message detected by rule logic rather than by a token mismatch. It skips the
    /// errorRecovery check, so every call emits, and it dereferences CompilationResults without a
    /// null check.
    /// </summary>
    public void ReportError(string errorMessage) {
        // Wraps the current input in a new RecognitionException so that the error position is the
        // current lookahead token.
        var parserError = new ParserError(this, CompilationUnit, new RecognitionException (input), m_Paraphrases.Count > 0 ? m_Paraphrases.Peek() : string.Empty, string.Empty, errorMessage);
        CompilationResults.EmitMessage(parserError);
    }

    /// <summary>
    /// Left empty so that the base recognizer's own error text is discarded; diagnostics reach the
    /// user only through CompilationResults.
    /// </summary>
    public override void EmitErrorMessage(string msg) 
    {
    }

    /// <summary>
    /// Overload for a single stop token. For example, passing Special_SEMICOLON (250) skips ahead
    /// to the next semicolon, and passing consumeLast as true also consumes that semicolon.
    /// </summary>
    private void CustomRecoveryAndReport (RecognitionException re, AstParserRuleReturnScope<object,IToken> retval, object root_0, int consumeUntil, bool consumeLast = false) 
    {
        CustomRecoveryAndReport ( re,  retval,  root_0, BitSet.Of (consumeUntil), consumeLast);
    }
    
    /// <summary>
    /// Resynchronizes after a caught exception and closes the rule's return scope with whatever
    /// tree was built so far, so the caller can continue as though the rule had succeeded.
    /// </summary>
    private void CustomRecoveryAndReport (RecognitionException re, AstParserRuleReturnScope<object,IToken> retval, object root_0, BitSet consumeUntil = null, bool consumeLast = false) 
    {
        // A null set means no tokens are skipped, and parsing resumes at the current token.
        if (consumeUntil != null) {
            // Consumes tokens until the lookahead is in the set or at end of input; the stop token
            // itself stays unconsumed.
            ConsumeUntil (input, consumeUntil);
            // Consuming the stop token too lets a terminator such as a semicolon be treated as
            // part of the failed construct.
            if (consumeLast)
                input.Consume();
        }

        // LT(-1) is the last consumed token, so the recorded span covers everything skipped during
        // recovery.
        retval.Stop = input.LT(-1);
        // During speculative parsing no trees are kept, so the tree is finished only in a real
        // parse.
        if ( state.backtracking == 0 )
        {
            // RulePostProcessing collapses the nil root: with one child it returns that child, and
            // with none it returns null.
            retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            this.adaptor.SetTokenBoundaries((object)retval.Tree, retval.Start, retval.Stop);
            // Clearing failed makes the partial result look like a success to the caller's
            // state.failed check, so the caller does not abandon its own rule.
            state.failed = false;
        }

    }

    /// <summary>
    /// Trace and rule hooks marked Conditional: calls to them are removed at compile time unless
    /// ANTLR_TRACE is defined, and a subclass can override them for tracing.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void OnCreated()
    {
    }

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule(string ruleName, int ruleIndex)
    {
    }

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule(string ruleName, int ruleIndex)
    {
    }




    // $ANTLR start "test_lexer"
    // STgrammar.g:2439:1: test_lexer : TEST_LIT ( IDENTIFIER | Keyword_DATE | Keyword_PROGRAM | Literal_REAL | Literal_INTEGER | Literal_BININTEGER | Literal_OCTINTEGER | Literal_HEXINTEGER | Literal_LDATE | Literal_TIME_OF_DAY | Literal_DATE | Special_DOUBLE_PERIOD | Special_PERIOD | Special_HASH )+ ;
    [GrammarRule("test_lexer")]
    public AstParserRuleReturnScope<object, IToken> test_lexer()
    {
        // Entry hooks first and exit hooks last; this pattern is repeated by every rule method in
        // the parser.
        EnterRule_test_lexer();
        EnterRule("test_lexer", 69);
        TraceIn("test_lexer", 69);
        // A plain AST scope, because this rule computes no value beyond its tree and token span.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        // Records the first lookahead token as the rule's start, before anything is consumed, for
        // SetTokenBoundaries and ErrorNode.
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken TEST_LIT3203 = null;
        IToken set3204 = null;

        object TEST_LIT3203_tree=null;
        object set3204_tree=null;

        try { DebugEnterRule(GrammarFileName, "test_lexer");
        	DebugLocation(2439, 32);
        	try 
        	{
            // STgrammar.g:2440:3: ( TEST_LIT ( IDENTIFIER | Keyword_DATE | Keyword_PROGRAM | Literal_REAL | Literal_INTEGER | Literal_BININTEGER | Literal_OCTINTEGER | Literal_HEXINTEGER | Literal_LDATE | Literal_TIME_OF_DAY | Literal_DATE | Special_DOUBLE_PERIOD | Special_PERIOD | Special_HASH )+ )
            DebugEnterAlt(1);
            // STgrammar.g:2441:3: TEST_LIT ( IDENTIFIER | Keyword_DATE | Keyword_PROGRAM | Literal_REAL | Literal_INTEGER | Literal_BININTEGER | Literal_OCTINTEGER | Literal_HEXINTEGER | Literal_LDATE | Literal_TIME_OF_DAY | Literal_DATE | Special_DOUBLE_PERIOD | Special_PERIOD | Special_HASH )+
            {
            	// The nil root collects the matched tokens as flat siblings; no token is made a
            	// subtree root in this rule.
            	root_0 = (object)adaptor.Nil();

            	DebugLocation(2441, 3);
            	// If Match fails while backtracking it sets state.failed instead of throwing, and
            	// the rule returns at once with an unfinished scope.
            	TEST_LIT3203=(IToken)Match(input,TEST_LIT,Follow._TEST_LIT_in_test_lexer1073); if (state.failed) return retval;
            	// Nodes are created only outside backtracking, so a speculative pass consumes
            	// tokens without building any tree.
            	if ( state.backtracking == 0 )
            	{TEST_LIT3203_tree = (object)adaptor.Create(TEST_LIT3203);
            		adaptor.AddChild(root_0, TEST_LIT3203_tree);
            	}
            	// STgrammar.g:2442:3: ( IDENTIFIER | Keyword_DATE | Keyword_PROGRAM | Literal_REAL | Literal_INTEGER | Literal_BININTEGER | Literal_OCTINTEGER | Literal_HEXINTEGER | Literal_LDATE | Literal_TIME_OF_DAY | Literal_DATE | Special_DOUBLE_PERIOD | Special_PERIOD | Special_HASH )+
            	bool loop50 = true;

            	try { DebugEnterSubRule(50);
            	// Repeats while the next token is in the accepted set, adding each one as a child,
            	// for example TEST_LIT IDENTIFIER Special_PERIOD gives a flat list of three nodes.
            	while (loop50)
            	{
            	    // alt50 defaults to 2, the exit branch, and becomes 1 only when the lookahead
            	    // token is in the set.
            	    int alt50 = 2;
            	    try { DebugEnterDecision(50, false);
            	    	// Only one token of lookahead is needed, because choosing between matching
            	    	// another token and leaving the loop depends on that token alone.
            	    	int LA50_0 = input.LA(1);

            	    	// Each accepted token type is tested by name, matching the list in the
            	    	// grammar comment.
            	    	if ((LA50_0 == IDENTIFIER || LA50_0 == Keyword_DATE || LA50_0 == Keyword_PROGRAM || LA50_0 == Literal_REAL || LA50_0 == Literal_INTEGER || LA50_0 == Literal_BININTEGER || LA50_0 == Literal_OCTINTEGER || LA50_0 == Literal_HEXINTEGER || LA50_0 == Literal_LDATE || LA50_0 == Literal_TIME_OF_DAY || LA50_0 == Literal_DATE || LA50_0 == Special_DOUBLE_PERIOD || LA50_0 == Special_HASH || LA50_0 == Special_PERIOD))
            	    	{
            	    	    alt50 = 1;
            	    	}

            	    } finally { DebugExitDecision(50); }
            	    // Case 1 matches one more token from the set; the default case ends the loop
            	    // and leaves the lookahead token for the caller.
            	    switch (alt50) 
            		{
            			case 1 :
            			    DebugEnterAlt(1);
            			    {
            			    	DebugLocation(2443, 4);
            			    	// LT(1) is captured before it is consumed, so the node is made
            			    	// from the token that was actually matched.
            			    	set3204 = input.LT(1);
            			    	set3204 = input.LT(1);
            			    	// Tests the set again, in a different order from the decision; the
            			    	// else branch below handles a token outside the set.
            			    	if (input.LA(1) == Literal_BININTEGER || input.LA(1) == Literal_HEXINTEGER || input.LA(1) == Literal_INTEGER || input.LA(1) == Literal_OCTINTEGER || input.LA(1) == Literal_REAL || input.LA(1) == Literal_DATE || input.LA(1) == IDENTIFIER || input.LA(1) == Keyword_DATE || input.LA(1) == Keyword_PROGRAM || input.LA(1) == Literal_LDATE || input.LA(1) == Literal_TIME_OF_DAY || input.LA(1) == Special_DOUBLE_PERIOD || input.LA(1) == Special_HASH || input.LA(1) == Special_PERIOD)
            			    	{
            			    	    input.Consume();
            			    	    if ( state.backtracking == 0 )
            			    	    {set3204_tree = (object)adaptor.Create(set3204);
            			    	    	adaptor.AddChild(root_0, set3204_tree);
            			    	    	}
            			    	    // A successful match ends any error-recovery run, so the next
            			    	    // error will be reported again by ReportError.
            			    	    state.errorRecovery = false;state.failed = false;
            			    	}
            			    	else 
            			    	{
            			    	    // While backtracking, a mismatch is signaled through
            			    	    // state.failed instead of an exception, so that the calling
            			    	    // rule can try another alternative.
            			    	    if ( state.backtracking > 0 ) { state.failed = true; return retval; }
            			    	    MismatchedSetException mse = new MismatchedSetException(null,input);
            			    	    DebugRecognitionException(mse);
            			    	    throw mse;
            			    	}


            			    }
            			    break;

            			default:
            			    loop50 = false;
            			    break;
            	    }
            	}

            	} finally { DebugExitSubRule(50); }


            }

            // The stop token is the last consumed token, so the span runs from TEST_LIT to the
            // final accepted token.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking == 0) )
            {
            	// RulePostProcessing returns the nil root itself when it holds two or more
            	// children, which is always the case after a successful match here.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException e) {
        	// Reports the error, which is emitted only if recovery was not already under way, and
        	// then resynchronizes.
        	ReportError(e);
        	// Recover consumes tokens until the lookahead is one that can follow this rule, so the
        	// caller can go on.
        	Recover(input,e);
        	// The caller receives an error node covering the tokens from the rule's start to the
        	// last consumed token, instead of a null or partial tree.
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);

        }
        DebugLocation(2475, 5);
        	} finally { DebugExitRule(GrammarFileName, "test_lexer"); }
        // Exit hooks run after the finally block, so they are skipped when a non-recognition
        // exception escapes the rule.
        TraceOut("test_lexer", 69);
        LeaveRule_test_lexer();
        LeaveRule("test_lexer", 69);
        	return retval;
    }

    // $ANTLR end "test_lexer"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_test_lexer()
	{
	}

	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_test_lexer()
	{
	}

    // $ANTLR start "qualifiedIdentifier"
    // STgrammar.g:2482:1: qualifiedIdentifier returns [string[] fullname] : a= IDENTIFIER ( Special_PERIOD b= IDENTIFIER )* ;
    [GrammarRule("qualifiedIdentifier")]
    public STgrammarParser.qualifiedIdentifier_return qualifiedIdentifier()
    {
        EnterRule_qualifiedIdentifier();
        EnterRule("qualifiedIdentifier", 70);
        TraceIn("qualifiedIdentifier", 70);
        // The scope carries fullname in addition to the tree; it stays unset whenever the rule
        // returns early or fails.
        STgrammarParser.qualifiedIdentifier_return retval = new STgrammarParser.qualifiedIdentifier_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken a = null;
        IToken b = null;
        IToken char_literal3205 = null;

        object a_tree=null;
        object b_tree=null;
        object char_literal3205_tree=null;

        		// Collects the dotted parts in source order and is turned into an array only when
        		// the whole rule has matched.
        		var partsOfName = new List<string>();
        	
        try { DebugEnterRule(GrammarFileName, "qualifiedIdentifier");
        	DebugLocation(2480, 9);
        	try 
        	{
            // STgrammar.g:2483:3: (a= IDENTIFIER ( Special_PERIOD b= IDENTIFIER )* )
            DebugEnterAlt(1);
            // STgrammar.g:2484:3: a= IDENTIFIER ( Special_PERIOD b= IDENTIFIER )*
            {
            	root_0 = (object)adaptor.Nil();

            	DebugLocation(2484, 4);
            	// The first identifier is required; a qualified name always begins with an
            	// identifier.
            	a=(IToken)Match(input,IDENTIFIER,Follow._IDENTIFIER_in_qualifiedIdentifier1211); if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{a_tree = (object)adaptor.Create(a);
            		adaptor.AddChild(root_0, a_tree);
            	}
            	if ( state.backtracking == 0 )
            	{
            	   // For example, Motor.Speed first adds "Motor" here and then "Speed" inside the
            	   // loop.
            	   partsOfName.Add(a != null ? a.Text : null); 
            	}
            	// STgrammar.g:2488:3: ( Special_PERIOD b= IDENTIFIER )*
            	bool loop51 = true;
            	try { DebugEnterSubRule(51);
            	while (loop51)
            	{
            	    int alt51 = 2;
            	    try { DebugEnterDecision(51, false);
            	    	int LA51_0 = input.LA(1);

            	    	// One token of lookahead decides the loop: a period means another part
            	    	// follows, and anything else ends the name.
            	    	if ((LA51_0 == Special_PERIOD))
            	    	{
            	    	    alt51 = 1;
            	    	}


            	    } finally { DebugExitDecision(51); }
            	    switch ( alt51 ) 
            		{
            			case 1 :
            			    DebugEnterAlt(1);
            			    // STgrammar.g:2489:3: Special_PERIOD b= IDENTIFIER
            			    {
            			    	DebugLocation(2489, 3);
            			    	// The period and the following identifier are matched as a pair,
            			    	// so a trailing period with no identifier after it raises a
            			    	// recognition error.
            			    	char_literal3205=(IToken)Match(input,Special_PERIOD,Follow._Special_PERIOD_in_qualifiedIdentifier1216); if (state.failed) return retval;
            			    	if ( state.backtracking == 0 )
            			    	{char_literal3205_tree = (object)adaptor.Create(char_literal3205);
            			    		adaptor.AddChild(root_0, char_literal3205_tree);
            			    	}
            			    	DebugLocation(2490, 3);
            			    	b=(IToken)Match(input,IDENTIFIER,Follow._IDENTIFIER_in_qualifiedIdentifier1220); if (state.failed) return retval;
            			    	if ( state.backtracking == 0 )
            			    	{b_tree = (object)adaptor.Create(b);
            			    		// Periods are added as tree children too, so A.B.C gives a
            			    		// flat tree of five nodes while fullname holds three strings.
            			    		adaptor.AddChild(root_0, b_tree);
            			    	}
            			    	if ( state.backtracking == 0 )
            			    	{
            			    	   partsOfName.Add(b != null ? b.Text : null); 
            			    	}

            			    }
            			    break;

            			default:
            			    loop51 = false;
            			    break;
            	    }
            	}

            	} finally { DebugExitSubRule(51); }

            	// The array is built only outside backtracking, because the name list is only
            	// filled in a real parse.
            	if ( state.backtracking == 0 )
            	{
            	   retval.fullname = partsOfName.ToArray(); 
            	}

            }

            // Marks the last consumed token as the end of the qualified name.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking == 0) )
            {
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException e) {
        	// After an error, fullname stays unset even if some parts were already collected, and
        	// the tree is replaced by an error node.
        	ReportError(e);
        	Recover(input,e);
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);

        }
        DebugLocation(2498, 1);
        	} finally { DebugExitRule(GrammarFileName, "qualifiedIdentifier"); }
        TraceOut("qualifiedIdentifier", 70);
        LeaveRule_qualifiedIdentifier();
        LeaveRule("qualifiedIdentifier", 70);
        	return retval;
    }

    // $ANTLR end "qualifiedIdentifier"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_qualifiedIdentifier()
	{
	}

	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_qualifiedIdentifier()
	{
	}

    // $ANTLR start "simpleIdentifier"
    // STgrammar.g:2501:1: simpleIdentifier returns [string data] : IDENTIFIER ;
    [GrammarRule("simpleIdentifier")]
    private STgrammarParser.simpleIdentifier_return simpleIdentifier()
    {
        // Private helper that matches one IDENTIFIER, returns its text in data and builds a single
        // node for it.
        EnterRule_simpleIdentifier();
        EnterRule("simpleIdentifier", 71);
        TraceIn("simpleIdentifier", 71);
        STgrammarParser.simpleIdentifier_return retval = new STgrammarParser.simpleIdentifier_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken IDENTIFIER3206 = null;

        object IDENTIFIER3206_tree=null;

        try { DebugEnterRule(GrammarFileName, "simpleIdentifier");
        	DebugLocation(2501, 8);
        	try 
        	{
            // STgrammar.g:2502:3: ( IDENTIFIER )
            DebugEnterAlt(1);
            // STgrammar.g:2503:3: IDENTIFIER
            {
            	root_0 = (object)adaptor.Nil();

            	DebugLocation(2503, 3);
            	// Any token other than IDENTIFIER fails here; during backtracking it sets
            	// state.failed, and otherwise a recognition exception is thrown and caught below.
            	IDENTIFIER3206=(IToken)Match(input,IDENTIFIER,Follow._IDENTIFIER_in_simpleIdentifier1243); if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{IDENTIFIER3206_tree = (object)adaptor.Create(IDENTIFIER3206);
            		adaptor.AddChild(root_0, IDENTIFIER3206_tree);
            	}
            	if ( state.backtracking == 0 )
            	{
            	   // data is set only outside backtracking, so a speculative caller must not read
            	   // it.
            	   retval.data = IDENTIFIER3206 != null ? IDENTIFIER3206.Text : null; 
            	}

            }

            retval.Stop = input.LT(-1);

            if ( (state.backtracking == 0) )
            {
            	// With one child, RulePostProcessing returns the identifier node itself instead of
            	// a nil list.
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException e) {
        	ReportError(e);
        	Recover(input,e);
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);

        }
        DebugLocation(2507, 1);
        	} finally { DebugExitRule(GrammarFileName, "simpleIdentifier"); }
        TraceOut("simpleIdentifier", 71);
        LeaveRule_simpleIdentifier();
        LeaveRule("simpleIdentifier", 71);
        	return retval;
    }

    // $ANTLR end "simpleIdentifier"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_simpleIdentifier()
	{
	}

	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_simpleIdentifier()
	{
	}

    // $ANTLR start "commaSeparatedIdentifierList"
    // STgrammar.g:2513:1: commaSeparatedIdentifierList returns [List<string> data] : a= simpleIdentifier ( Special_COMMA b= simpleIdentifier )* ;
    [GrammarRule("commaSeparatedIdentifierList")]
    private STgrammarParser.commaSeparatedIdentifierList_return commaSeparatedIdentifierList()
    {
        // Reads one or more identifiers separated by commas and returns their texts in order, for
        // example "a, b, c" gives ["a", "b", "c"].
        EnterRule_commaSeparatedIdentifierList();
        EnterRule("commaSeparatedIdentifierList", 72);
        TraceIn("commaSeparatedIdentifierList", 72);
        STgrammarParser.commaSeparatedIdentifierList_return retval = new STgrammarParser.commaSeparatedIdentifierList_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken char_literal3207 = null;
        STgrammarParser.simpleIdentifier_return a = default(STgrammarParser.simpleIdentifier_return);

        STgrammarParser.simpleIdentifier_return b = default(STgrammarParser.simpleIdentifier_return);


        object char_literal3207_tree=null;

        // The list is created before parsing starts, so data is never null, even after an error or
        // early return, though it may hold only the names read so far.
        retval.data = new List<string> ();
        try { DebugEnterRule(GrammarFileName, "commaSeparatedIdentifierList");
        	DebugLocation(2507, 10);
        	try 
        	{
            // STgrammar.g:2514:3: (a= simpleIdentifier ( Special_COMMA b= simpleIdentifier )* )
            DebugEnterAlt(1);
            // STgrammar.g:2515:3: a= simpleIdentifier ( Special_COMMA b= simpleIdentifier )*
            {
            	root_0 = (object)adaptor.Nil();

            	DebugLocation(2515, 4);
            	// Pushes this call site's follow set so that recovery inside simpleIdentifier
            	// knows which tokens may come next; PopFollow removes it whatever the outcome.
            	PushFollow(Follow._simpleIdentifier_in_commaSeparatedIdentifierList1265);
            	a = simpleIdentifier();
            	PopFollow();
            	// Passes a speculative failure up immediately without adding anything to the list.
            	if (state.failed) return retval;
            	// The identifier node is added as a flat child, and commas are added between
            	// identifiers in the same way.
            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, a.Tree);
            	if ( state.backtracking == 0 )
            	{
            	   // Names are added only outside backtracking, so a speculative pass leaves the
            	   // list empty.
            	   retval.data.Add(a != null ? a.data : null); 
            	}
            	// STgrammar.g:2516:5: ( Special_COMMA b= simpleIdentifier )*
            	bool loop52 = true;
            	try { DebugEnterSubRule(52);
            	while (loop52)
            	{
            	    int alt52 = 2;
            	    try { DebugEnterDecision(52, false);
            	    	int LA52_0 = input.LA(1);

            	    	// A comma commits the loop to another identifier; anything else ends the
            	    	// list without being consumed.
            	    	if ((LA52_0 == Special_COMMA))
            	    	{
            	    	    alt52 = 1;
            	    	}


            	    } finally { DebugExitDecision(52); }
            	    switch ( alt52 ) 
            		{
            			case 1 :
            			    DebugEnterAlt(1);
            			    // STgrammar.g:2517:3: Special_COMMA b= simpleIdentifier
            			    {
            			    	DebugLocation(2517, 3);
            			    	// After a comma an identifier is required, so a trailing comma
            			    	// raises an error inside simpleIdentifier or this rule.
            			    	char_literal3207=(IToken)Match(input,Special_COMMA,Follow._Special_COMMA_in_commaSeparatedIdentifierList1270); if (state.failed) return retval;
            			    	if ( state.backtracking == 0 )
            			    	{char_literal3207_tree = (object)adaptor.Create(char_literal3207);
            			    		adaptor.AddChild(root_0, char_literal3207_tree);
            			    	}
            			    	DebugLocation(2518, 3);
            			    	PushFollow(Follow._simpleIdentifier_in_commaSeparatedIdentifierList1274);
            			    	b = simpleIdentifier();
            			    	PopFollow();
            			    	if (state.failed) return retval;
            			    	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, b.Tree);
            			    	if ( state.backtracking == 0 )
            			    	{
            			    	   retval.data.Add(b != null ? b.data : null); 
            			    	}

            			    }
            			    break;

            			default:
            			    loop52 = false;
            			    break;
            	    }
            	}

            	} finally { DebugExitSubRule(52); }


            }

            // The span ends at the last identifier matched.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking == 0) )
            {
            	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
            }
        }
        catch (RecognitionException e) {
        	// On error, data keeps the names read before the failure, and the tree becomes an
        	// error node.
        	ReportError(e);
        	Recover(input,e);
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);

        }
        DebugLocation(2525, 16);
        	} finally { DebugExitRule(GrammarFileName, "commaSeparatedIdentifierList"); }
        TraceOut("commaSeparatedIdentifierList", 72);
        LeaveRule_commaSeparatedIdentifierList();
        LeaveRule("commaSeparatedIdentifierList", 72);
        	return retval;
    }

    // $ANTLR end "commaSeparatedIdentifierList"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_commaSeparatedIdentifierList()
	{
	}

	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_commaSeparatedIdentifierList()
	{
	}

	/// <summary>
	/// Conditional hooks for the datetimeTypeName rule; they do nothing unless ANTLR_TRACE is
	/// defined and a subclass overrides them.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_datetimeTypeName()
	{
	}

	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_datetimeTypeName()
	{
	}
    #region DFA
    /// <summary>
    /// Prediction automata for the parser decisions with these numbers, used where one token of
    /// lookahead cannot choose between alternatives.
    /// </summary>
    DFA89 dfa89;
    DFA90 dfa90;
    DFA92 dfa92;
    DFA96 dfa96;
    DFA101 dfa101;

    DFA109 dfa109;
	#endregion

}
}
