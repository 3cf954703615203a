namespace  RALROVO.SharkPLC.Compiler 
{
using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;


#pragma warning disable 168
#pragma warning disable 219
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.4")]
[System.CLSCompliant(false)]
public partial class STgrammarLexer : Lexer {
    public const int COMMENT_SINGLELINE = 15;
    public const int DIGIT = 23;
    public const int Keyword_R_EDGE = 148;
    public const int FINISH = 39;
    public const int CASESTAT = 13;
    public const int VARDECLGROUP = 255;
    public const int Keyword_WORD = 183;
    public const int DERIVEDSPEC = 22;
    public const int Keyword_ARRAY = 70;
    public const int Keyword_DATE = 78;
    public const int CASENODE = 12;
    public const int Keyword_UDINT = 164;
    public const int CONSTANT = 19;
    public const int HEXDIGIT = 49;
    public const int Keyword_VAR_ACCESS = 171;
    public const int Keyword_ANY_STRING = 69;
    public const int INIT = 55;
    public const int Keyword_DINT = 80;
    public const int Keyword_RESOURCE = 145;
    public const int Keyword_PROPERTY = 139;
    public const int Keyword_BY = 73;
    public const int Special_AND = 224;
    public const int EXPOR = 32;
    public const int ARRAYINITVAL = 8;
    public const int Keyword_END_FOR = 88;
    public const int METHOD = 201;
    public const int COMMENT = 14;
    public const int INTEGERNUMBER = 56;
    public const int SIMPLEINITVAL = 216;
    public const int Keyword_UNTIL = 167;
    public const int Keyword_SUPER = 154;
    public const int Special_SEMICOLON = 250;
    public const int Keyword_INTERVAL = 120;
    public const int Keyword_SINT = 151;
    public const int Literal_LDURATION = 195;
    public const int Keyword_FALSE = 108;
    public const int SUBRANGEVAL = 222;
    public const int Literal_DATE_AND_TIME = 189;
    public const int Keyword_REFERENCE = 143;
    public const int TEST_LIT = 252;
    public const int SUBSPEC = 223;
    public const int FIXEDPOINTNUMBER = 40;
    public const int Keyword_CASE = 75;
    public const int Special_MINUS = 239;
    public const int Keyword_ON = 134;
    public const int FUNCINVOCATION = 45;
    public const int Keyword_THEN = 156;
    public const int Special_NOT_EQUAL = 241;
    public const int Keyword_THIS = 157;
    public const int Keyword_LTIME = 125;
    public const int Special_OUTPUT_ASSIGN = 243;
    public const int Keyword_VAR_CONFIG = 172;
    public const int Special_DIVIDE = 229;
    public const int EXPADD = 27;
    public const int COMMON_CHARACTER_REP = 16;
    public const int Keyword_PROGRAM = 138;
    public const int Keyword_END_INIT = 93;
    public const int ENUMSPEC = 24;
    public const int EXITSTAT = 26;
    public const int Keyword_DO = 81;
    public const int Keyword_OR = 135;
    public const int Special_RESET_ASSIGN = 247;
    public const int Keyword_SET_PROP = 149;
    public const int EXPPRIMARY = 36;
    public const int FUNCTION = 47;
    public const int Literal_TIME_OF_DAY = 200;
    public const int Keyword_ANY_DATE = 62;
    public const int MILLISECONDS = 203;
    public const int Keyword_VIRTUAL = 180;
    public const int Keyword_GET_PROP = 114;
    public const int Literal_LDATE_AND_TIME = 194;
    public const int EOF = -1;
    public const int Keyword_END_TYPE = 103;
    public const int Keyword_LINT = 123;
    public const int Keyword_WSTRING = 184;
    public const int Keyword_USINT = 169;
    public const int Keyword_XOR = 185;
    public const int EXPCOMP = 29;
    public const int COMPUNIT = 17;
    public const int Keyword_EXIT = 106;
    public const int IFELSESTAT = 53;
    public const int Keyword_MOD = 129;
    public const int Keyword_TRUE = 161;
    public const int Special_PERIOD = 244;
    public const int Keyword_ELSIF = 84;
    public const int STRUCTSPEC = 219;
    public const int REPEATSTAT = 213;
    public const int Keyword_BYTE = 74;
    public const int EXECBLOCK = 25;
    public const int NLED = 206;
    public const int ACCFIELD = 4;
    public const int OBJECTACC = 207;
    public const int IDENTIFIER = 52;
    public const int Keyword_AND = 59;
    public const int Keyword_NAMESPACE = 130;
    public const int Keyword_VAR = 170;
    public const int Special_L_PAREN = 238;
    public const int Keyword_TYPEOF = 163;
    public const int FORSTAT = 43;
    public const int Keyword_END_STRUCT = 102;
    public const int Literal_DATE = 188;
    public const int EXPEQU = 30;
    public const int Special_GREATER_OR_EQUAL = 233;
    public const int Keyword_REPEAT = 144;
    public const int CONFLED = 18;
    public const int Keyword_LDATE_AND_TIME = 122;
    public const int ARRAYFIELDINITVAL = 7;
    public const int Keyword_IMPLEMENTS = 116;
    public const int Keyword_OF = 133;
    public const int DATE = 20;
    public const int Literal_LTIME_OF_DAY = 196;
    public const int Keyword_LREAL = 124;
    public const int Keyword_END_PROPERTY = 98;
    public const int PARAMASSIGN = 210;
    public const int HOURS = 51;
    public const int Special_EQUAL = 231;
    public const int FORSTEPVAL = 44;
    public const int Keyword_VAR_IN_OUT = 176;
    public const int EXPPOW = 34;
    public const int Keyword_BOOL = 72;
    public const int Special_DOUBLE_PERIOD = 230;
    public const int Keyword_READ_ONLY = 140;
    public const int Keyword_F_EDGE = 113;
    public const int Keyword_STRING = 152;
    public const int ALPHA = 6;
    public const int Keyword_ANY_BIT = 61;
    public const int EXPXOR = 38;
    public const int Literal_LDATE = 193;
    public const int Keyword_RETURN = 147;
    public const int Keyword_END_IF = 92;
    public const int Special_NOT_USED = 242;
    public const int OCTNUMBER = 209;
    public const int RETURNSTAT = 214;
    public const int INTERFACE = 57;
    public const int Keyword_ANY_NUM = 67;
    public const int STRFIELD = 217;
    public const int IFSTAT = 54;
    public const int Literal_HEXINTEGER = 191;
    public const int Keyword_IF = 115;
    public const int Keyword_TIME = 158;
    public const int TIME = 253;
    public const int Keyword_VAR_EXTERNAL = 173;
    public const int FORENDVAL = 41;
    public const int Keyword_END_FINISH = 87;
    public const int Keyword_END_FUNCTION_BLOCK = 90;
    public const int Keyword_FUNCTION = 111;
    public const int Keyword_ADR = 58;
    public const int Special_HASH = 234;
    public const int Keyword_AT = 71;
    public const int PROGRAM = 212;
    public const int DAYS = 21;
    public const int Keyword_END_CASE = 85;
    public const int Literal_NUMBER = 197;
    public const int Keyword_TO = 160;
    public const int Keyword_CONFIGURATION = 76;
    public const int BINNUMBER = 11;
    public const int Keyword_LTIME_OF_DAY = 126;
    public const int Keyword_ANY_REAL = 68;
    public const int MICROSECONDS = 202;
    public const int Keyword_EXTENDS = 107;
    public const int Special_DEREF = 228;
    public const int ASSIGNSTAT = 9;
    public const int Keyword_USING = 168;
    public const int ACCINDEX = 5;
    public const int Literal_CHARACTER_STRING = 187;
    public const int Keyword_READ_WRITE = 141;
    public const int STRUCTUREINITVAL = 221;
    public const int Keyword_INT = 118;
    public const int VARDECL = 254;
    public const int Keyword_METHOD = 128;
    public const int Special_R_PAREN = 249;
    public const int Keyword_PRIORITY = 137;
    public const int Special_L_BRACKET = 237;
    public const int Keyword_DWORD = 82;
    public const int Special_PLUS = 245;
    public const int Keyword_ANY_INT = 65;
    public const int Keyword_WHILE = 181;
    public const int Keyword_LDATE = 121;
    public const int Special_COMMA = 227;
    public const int Keyword_ANY = 60;
    public const int Keyword_NON_RETAIN = 131;
    public const int NANOSECONDS = 205;
    public const int Keyword_POINTER = 136;
    public const int Keyword_END_WHILE = 105;
    public const int Literal_BININTEGER = 186;
    public const int Keyword_VAR_PARAM = 178;
    public const int Literal_OCTINTEGER = 198;
    public const int STRINGSPEC = 218;
    public const int Keyword_ELSE = 83;
    public const int Keyword_RETAIN = 146;
    public const int Special_GREATER = 232;
    public const int Keyword_FINISH = 109;
    public const int SECONDS = 215;
    public const int EXPMUL = 31;
    public const int Literal_REAL = 199;
    public const int Keyword_INTERFACE = 119;
    public const int Keyword_END_CONFIGURATION = 86;
    public const int FORINITVAL = 42;
    public const int Keyword_DATE_AND_TIME = 79;
    public const int Special_ASSIGN = 225;
    public const int Keyword_END_RESOURCE = 100;
    public const int Keyword_VAR_OUTPUT = 177;
    public const int Keyword_WITH = 182;
    public const int OCTDIGIT = 208;
    public const int WHITESPACE = 257;
    public const int Keyword_SINGLE = 150;
    public const int Keyword_TASK = 155;
    public const int MINUTES = 204;
    public const int Keyword_FOR = 110;
    public const int Special_R_BRACKET = 248;
    public const int Keyword_STRUCT = 153;
    public const int EXPRSTAT = 37;
    public const int PRAGMA = 211;
    public const int Keyword_ANY_ELEMENTARY = 64;
    public const int EXPPOSTFIX = 33;
    public const int Special_COLON = 226;
    public const int Special_POWER = 246;
    public const int EXPPREFIX = 35;
    public const int Keyword_VAR_GLOBAL = 174;
    public const int Keyword_ANY_MAGNITUDE = 66;
    public const int Special_MULTIPLY = 240;
    public const int Keyword_TIME_OF_DAY = 159;
    public const int Keyword_VAR_INPUT = 175;
    public const int FUNCTIONBLOCK = 48;
    public const int Literal_INTEGER = 192;
    public const int Keyword_VAR_TEMP = 179;
    public const int BINDIGIT = 10;
    public const int EXPAND = 28;
    public const int FUNCINVOCATIONSTAT = 46;
    public const int HEXNUMBER = 50;
    public const int Keyword_ANY_DERIVED = 63;
    public const int Keyword_CONSTANT = 77;
    public const int Keyword_END_FUNCTION = 89;
    public const int Keyword_END_GET_PROP = 91;
    public const int Keyword_END_INTERFACE = 94;
    public const int Keyword_END_METHOD = 95;
    public const int Keyword_END_NAMESPACE = 96;
    public const int Keyword_END_PROGRAM = 97;
    public const int Keyword_END_REPEAT = 99;
    public const int Keyword_END_SET_PROP = 101;
    public const int Keyword_END_VAR = 104;
    public const int Keyword_FUNCTION_BLOCK = 112;
    public const int Keyword_INIT = 117;
    public const int Keyword_LWORD = 127;
    public const int Keyword_NOT = 132;
    public const int Keyword_REAL = 142;
    public const int Keyword_TYPE = 162;
    public const int Keyword_UINT = 165;
    public const int Keyword_ULINT = 166;
    public const int Literal_DURATION = 190;
    public const int STRUCTUREFIELDINITVAL = 220;
    public const int Special_LESS = 235;
    public const int Special_LESS_OR_EQUAL = 236;
    public const int Special_SET_ASSIGN = 251;
    public const int WHILESTAT = 256;

    private DFA10 dfa10;
    private DFA11 dfa11;
    private DFA12 dfa12;
    private DFA13 dfa13;
    private DFA14 dfa14;
    private DFA15 dfa15;
    private DFA16 dfa16;
    private DFA23 dfa23;
    private DFA91 dfa91;
    private DFA31 dfa31;
    private DFA33 dfa33;
    private DFA35 dfa35;
    private DFA37 dfa37;
    private DFA39 dfa39;
    private DFA41 dfa41;
    private DFA43 dfa43;
    private DFA46 dfa46;
    private DFA48 dfa48;
    private DFA50 dfa50;
    private DFA52 dfa52;
    private DFA54 dfa54;
    private DFA56 dfa56;
    private DFA59 dfa59;
    private DFA61 dfa61;
    private DFA63 dfa63;
    private DFA65 dfa65;
    private DFA67 dfa67;
    private DFA70 dfa70;
    private DFA72 dfa72;
    private DFA74 dfa74;
    private DFA76 dfa76;
    private DFA79 dfa79;
    private DFA81 dfa81;
    private DFA83 dfa83;
    private DFA86 dfa86;
    private DFA88 dfa88;
    private DFA90 dfa90;
    private DFA160 dfa160;
    private DFA100 dfa100;
    private DFA102 dfa102;
    private DFA104 dfa104;
    private DFA106 dfa106;
    private DFA108 dfa108;
    private DFA110 dfa110;
    private DFA112 dfa112;
    private DFA115 dfa115;
    private DFA117 dfa117;
    private DFA119 dfa119;
    private DFA121 dfa121;
    private DFA123 dfa123;
    private DFA125 dfa125;
    private DFA128 dfa128;
    private DFA130 dfa130;
    private DFA132 dfa132;
    private DFA134 dfa134;
    private DFA136 dfa136;
    private DFA139 dfa139;
    private DFA141 dfa141;
    private DFA143 dfa143;
    private DFA145 dfa145;
    private DFA148 dfa148;
    private DFA150 dfa150;
    private DFA152 dfa152;
    private DFA155 dfa155;
    private DFA157 dfa157;
    private DFA159 dfa159;
    private DFA174 dfa174;
    private DFA184 dfa184;


    /// <summary>Description of the last token generating an error.</summary>
    public string ActiveTokenErrorDesc
    {
        get { return m_ActiveTokenErrorDesc; }
        private set { m_ActiveTokenErrorDesc = value; }
    }

    /// <summary>Compilation results.</summary>
    public CompilationResults CompilationResults { get; set; }

    /// <summary>CompilationUnit to compile.</summary>
    public CompilationUnit CompilationUnit { get; set; }
    
    /// <summary>
    /// Report an erorr (registers it locally and with CompilationResults)
    /// </summary>
    public override void ReportError(RecognitionException e)
    {
        bool recovered = state.errorRecovery;
        base.ReportError(e);
        if (CompilationResults != null && CompilationUnit != null && !recovered)
        {
            LexerError err = new LexerError(this, CompilationUnit, e, m_ActiveTokenErrorDesc, string.Empty);
            CompilationResults.EmitMessage(err);
        }
    }
     
    /// <summary>
    /// Report an error message (registers it locally and with CompilationResults)
    /// </summary>
    public void ReportError(string errorMessage)
    {
        // Report the error through the CompilationResults.
        if (CompilationResults == null  || CompilationUnit == null )
        {
            return;
        }

        LexerError err = new LexerError(this, CompilationUnit, new Antlr.Runtime.RecognitionException(input), ActiveTokenErrorDesc, string.Empty, errorMessage);
        CompilationResults.EmitMessage(err);
    } // ReportError(err)

    /// <summary>Overrides the base implementaton to completely remove it.</summary>
    public override void EmitErrorMessage(string msg)
    {
    }

    private string m_ActiveTokenErrorDesc = string.Empty;
	
    public STgrammarLexer() 
    {
        OnCreated();
    }
    
    public STgrammarLexer(Antlr.Runtime.ICharStream input)
		: this(input, new Antlr.Runtime.RecognizerSharedState())
    {
    }

    public STgrammarLexer(Antlr.Runtime.ICharStream input, Antlr.Runtime.RecognizerSharedState state)
		: base(input, state)
    {
        OnCreated();
    }

    public override string GrammarFileName { get { return "H:\\esgwork\\projects\\STextCompiler\\STToolSuite\\RALROVO.SharkPLC.Compiler\\STgrammar.g"; } }

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void OnCreated() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule(string ruleName, int ruleIndex) {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule(string ruleName, int ruleIndex) {}

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_ADR() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_ADR() {}

    // $ANTLR start "Keyword_ADR"
    [GrammarRule("Keyword_ADR")]
    private void mKeyword_ADR()
    {

    		int _type = Keyword_ADR;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("adr"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_ADR"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_AND() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_AND() {}

    // $ANTLR start "Keyword_AND"
    [GrammarRule("Keyword_AND")]
    private void mKeyword_AND()
    {

    		int _type = Keyword_AND;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("and"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_AND"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_ARRAY() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_ARRAY() {}

    // $ANTLR start "Keyword_ARRAY"
    [GrammarRule("Keyword_ARRAY")]
    private void mKeyword_ARRAY()
    {

    		int _type = Keyword_ARRAY;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("array"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_ARRAY"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_AT() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_AT() {}

    // $ANTLR start "Keyword_AT"
    [GrammarRule("Keyword_AT")]
    private void mKeyword_AT()
    {

    		int _type = Keyword_AT;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("at"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_AT"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_BOOL() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_BOOL() {}

    // $ANTLR start "Keyword_BOOL"
    [GrammarRule("Keyword_BOOL")]
    private void mKeyword_BOOL()
    {

    		int _type = Keyword_BOOL;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("bool"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_BOOL"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_BY() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_BY() {}

    // $ANTLR start "Keyword_BY"
    [GrammarRule("Keyword_BY")]
    private void mKeyword_BY()
    {

    		int _type = Keyword_BY;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("by"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_BY"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_BYTE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_BYTE() {}

    // $ANTLR start "Keyword_BYTE"
    [GrammarRule("Keyword_BYTE")]
    private void mKeyword_BYTE()
    {

    		int _type = Keyword_BYTE;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("byte"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_BYTE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_CASE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_CASE() {}

    // $ANTLR start "Keyword_CASE"
    [GrammarRule("Keyword_CASE")]
    private void mKeyword_CASE()
    {

    		int _type = Keyword_CASE;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("case"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_CASE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_CONFIGURATION() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_CONFIGURATION() {}

    // $ANTLR start "Keyword_CONFIGURATION"
    [GrammarRule("Keyword_CONFIGURATION")]
    private void mKeyword_CONFIGURATION()
    {

    		int _type = Keyword_CONFIGURATION;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("configuration"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_CONFIGURATION"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_CONSTANT() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_CONSTANT() {}

    // $ANTLR start "Keyword_CONSTANT"
    [GrammarRule("Keyword_CONSTANT")]
    private void mKeyword_CONSTANT()
    {

    		int _type = Keyword_CONSTANT;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("constant"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_CONSTANT"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_DATE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_DATE() {}

    // $ANTLR start "Keyword_DATE"
    [GrammarRule("Keyword_DATE")]
    private void mKeyword_DATE()
    {

    		int _type = Keyword_DATE;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("date"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_DATE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_DATE_AND_TIME() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_DATE_AND_TIME() {}

    // $ANTLR start "Keyword_DATE_AND_TIME"
    [GrammarRule("Keyword_DATE_AND_TIME")]
    private void mKeyword_DATE_AND_TIME()
    {

    		int _type = Keyword_DATE_AND_TIME;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("date_and_time"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_DATE_AND_TIME"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_DINT() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_DINT() {}

    // $ANTLR start "Keyword_DINT"
    [GrammarRule("Keyword_DINT")]
    private void mKeyword_DINT()
    {

    		int _type = Keyword_DINT;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("dint"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_DINT"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_DO() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_DO() {}

    // $ANTLR start "Keyword_DO"
    [GrammarRule("Keyword_DO")]
    private void mKeyword_DO()
    {

    		int _type = Keyword_DO;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("do"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_DO"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_DWORD() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_DWORD() {}

    // $ANTLR start "Keyword_DWORD"
    [GrammarRule("Keyword_DWORD")]
    private void mKeyword_DWORD()
    {

    		int _type = Keyword_DWORD;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("dword"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_DWORD"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_ELSE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_ELSE() {}

    // $ANTLR start "Keyword_ELSE"
    [GrammarRule("Keyword_ELSE")]
    private void mKeyword_ELSE()
    {

    		int _type = Keyword_ELSE;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("else"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_ELSE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_ELSIF() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_ELSIF() {}

    // $ANTLR start "Keyword_ELSIF"
    [GrammarRule("Keyword_ELSIF")]
    private void mKeyword_ELSIF()
    {

    		int _type = Keyword_ELSIF;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("elsif"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_ELSIF"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_CASE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_CASE() {}

    // $ANTLR start "Keyword_END_CASE"
    [GrammarRule("Keyword_END_CASE")]
    private void mKeyword_END_CASE()
    {

    		int _type = Keyword_END_CASE;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_case"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_CASE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_CONFIGURATION() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_CONFIGURATION() {}

    // $ANTLR start "Keyword_END_CONFIGURATION"
    [GrammarRule("Keyword_END_CONFIGURATION")]
    private void mKeyword_END_CONFIGURATION()
    {

    		int _type = Keyword_END_CONFIGURATION;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_configuration"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_CONFIGURATION"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_FINISH() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_FINISH() {}

    // $ANTLR start "Keyword_END_FINISH"
    [GrammarRule("Keyword_END_FINISH")]
    private void mKeyword_END_FINISH()
    {

    		int _type = Keyword_END_FINISH;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_finish"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_FINISH"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_FOR() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_FOR() {}

    // $ANTLR start "Keyword_END_FOR"
    [GrammarRule("Keyword_END_FOR")]
    private void mKeyword_END_FOR()
    {

    		int _type = Keyword_END_FOR;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_for"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_FOR"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_FUNCTION() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_FUNCTION() {}

    // $ANTLR start "Keyword_END_FUNCTION"
    [GrammarRule("Keyword_END_FUNCTION")]
    private void mKeyword_END_FUNCTION()
    {

    		int _type = Keyword_END_FUNCTION;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_function"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_FUNCTION"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Keyword_END_FUNCTION_BLOCK() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Keyword_END_FUNCTION_BLOCK() {}

    // $ANTLR start "Keyword_END_FUNCTION_BLOCK"
    [GrammarRule("Keyword_END_FUNCTION_BLOCK")]
    private void mKeyword_END_FUNCTION_BLOCK()
    {

    		int _type = Keyword_END_FUNCTION_BLOCK;
    		int _channel = DefaultTokenChannel;

        try 
    	{
            {
            	Match("end_function_block"); if (state.failed) return ;


            }

            state.type = _type;
            state.channel = _channel;
        }
        finally 
    	{
        }
    }
    // $ANTLR end "Keyword_END_FUNCTION_BLOCK"
}

}
