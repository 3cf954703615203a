using System.Diagnostics;
using Antlr.Runtime.Tree;

#pragma warning disable 168, 219
#pragma warning disable 162

namespace  RALROVO.SharkPLC.Compiler 
{

using Antlr.Runtime;using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

public partial class STgrammarLexer : Lexer {
    /// <summary>
    /// The ANTLR_TRACE attribute means every call to this hook is dropped when the build does not
    /// define that symbol, so the hook costs nothing in a normal build. Because it is virtual, a
    /// derived lexer can override it to log rule entry once tracing is switched on. The same holds
    /// for every Enter/Leave pair in this class.
    /// </summary>
    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_IF() {}

    /// <summary>
    /// This is the exit counterpart of the entry hook, with the same ANTLR_TRACE rule. An override
    /// must not change lexer state, because builds without the symbol never call it.
    /// </summary>
    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_IF() {}

    // $ANTLR start "Keyword_END_IF"
    [GrammarRule("Keyword_END_IF")]
    private void mKeyword_END_IF()
    {
        // The finally block is empty because these rules own no resources. If a rule ever acquires
        // something it must release, even when Match throws, the release belongs in that block.
        try
        {
            // The token type is held in a local and copied into state only after the whole literal
            // has matched. A failed match therefore never leaves a half-set type behind for the
            // caller.
            int _type = Keyword_END_IF;
            // DEFAULT_TOKEN_CHANNEL is the channel the parser reads, so this keyword reaches the
            // parser. Moving it to a hidden channel would make the parser behave as if the word
            // were absent.
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:47:2: ( 'end_if' )
    		// STgrammar.g:47:3: 'end_if'
    		{
                // Match compares the exact characters of the literal, in order, against the input.
                // Without backtracking a mismatch throws. While backtracking it sets state.failed
                // instead, and the early return skips the assignments below, so state.type and
                // state.channel keep their previous values.
                Match("end_if"); if (state.failed) return ;



    			}
    	

            // These two writes come last, so a token is only typed once all six characters of
            // "end_if" have been consumed.
            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_IF"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_INIT() {}

    /// <summary>
    /// The exit hook is removed from builds that do not define ANTLR_TRACE.
    /// </summary>
    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_INIT() {}

    // $ANTLR start "Keyword_END_INIT"
    [GrammarRule("Keyword_END_INIT")]
    private void mKeyword_END_INIT()
    {
        try
        {
            // "end_init" and "end_interface" share the prefix "end_in". This method matches the
            // full literal only and does not look at the next character, so choosing between the
            // two rules happens before this method is entered.
            int _type = Keyword_END_INIT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:49:2: ( 'end_init' )
    		// STgrammar.g:49:3: 'end_init'
    		{
    		    // This consumes exactly eight characters on success. On a backtracking failure it
    		    // returns without typing a token.
    		    Match("end_init"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_INIT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_INTERFACE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_INTERFACE() {}

    // $ANTLR start "Keyword_END_INTERFACE"
    [GrammarRule("Keyword_END_INTERFACE")]
    private void mKeyword_END_INTERFACE()
    {
        try
        {
            // This is the longer sibling of "end_init". Both start with "end_in", and the rule for
            // each is picked by the caller, not here.
            int _type = Keyword_END_INTERFACE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:51:2: ( 'end_interface' )
    		// STgrammar.g:51:3: 'end_interface'
    		{
    		    // A mismatch partway through, for example input "end_int" followed by anything
    		    // other than "erface", fails the whole rule. No shorter keyword token is produced
    		    // from this method.
    		    Match("end_interface"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_INTERFACE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_METHOD() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_METHOD() {}

    // $ANTLR start "Keyword_END_METHOD"
    [GrammarRule("Keyword_END_METHOD")]
    private void mKeyword_END_METHOD()
    {
        try
        {
            // This rule closes a method block. The parser pairs it with Keyword_METHOD, so both
            // types must stay on the default channel.
            int _type = Keyword_END_METHOD;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:53:2: ( 'end_method' )
    		// STgrammar.g:53:3: 'end_method'
    		{
    		    Match("end_method"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_METHOD"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_NAMESPACE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_NAMESPACE() {}

    // $ANTLR start "Keyword_END_NAMESPACE"
    [GrammarRule("Keyword_END_NAMESPACE")]
    private void mKeyword_END_NAMESPACE()
    {
        try
        {
            // This is the closing keyword for a namespace block. It is typed only after all
            // thirteen characters have matched.
            int _type = Keyword_END_NAMESPACE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:55:2: ( 'end_namespace' )
    		// STgrammar.g:55:3: 'end_namespace'
    		{
    		    Match("end_namespace"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_NAMESPACE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_PROGRAM() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_PROGRAM() {}

    // $ANTLR start "Keyword_END_PROGRAM"
    [GrammarRule("Keyword_END_PROGRAM")]
    private void mKeyword_END_PROGRAM()
    {
        try
        {
            // The end marker for a program body. "end_program" also contains "program", but this
            // method consumes the whole word, so no separate PROGRAM token comes from it.
            int _type = Keyword_END_PROGRAM;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:57:2: ( 'end_program' )
    		// STgrammar.g:57:3: 'end_program'
    		{
    		    Match("end_program"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_PROGRAM"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_REPEAT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_REPEAT() {}

    // $ANTLR start "Keyword_END_REPEAT"
    [GrammarRule("Keyword_END_REPEAT")]
    private void mKeyword_END_REPEAT()
    {
        try
        {
            // The closing keyword for a repeat loop. It is emitted on the same channel as
            // Keyword_REPEAT so the parser sees both.
            int _type = Keyword_END_REPEAT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:59:2: ( 'end_repeat' )
    		// STgrammar.g:59:3: 'end_repeat'
    		{
    		    Match("end_repeat"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_REPEAT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_STRUCT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_STRUCT() {}

    // $ANTLR start "Keyword_END_STRUCT"
    [GrammarRule("Keyword_END_STRUCT")]
    private void mKeyword_END_STRUCT()
    {
        try
        {
            // This closes a struct declaration. "end_struct" and "end_type" are distinct literals
            // with no shared prefix beyond "end_".
            int _type = Keyword_END_STRUCT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:61:2: ( 'end_struct' )
    		// STgrammar.g:61:3: 'end_struct'
    		{
    		    Match("end_struct"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_STRUCT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_TYPE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_TYPE() {}

    // $ANTLR start "Keyword_END_TYPE"
    [GrammarRule("Keyword_END_TYPE")]
    private void mKeyword_END_TYPE()
    {
        try
        {
            // The closing keyword for a type block.
            int _type = Keyword_END_TYPE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:63:2: ( 'end_type' )
    		// STgrammar.g:63:3: 'end_type'
    		{
    		    Match("end_type"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_TYPE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_VAR() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_VAR() {}

    // $ANTLR start "Keyword_END_VAR"
    [GrammarRule("Keyword_END_VAR")]
    private void mKeyword_END_VAR()
    {
        try
        {
            // "end_var" is seven characters. The method does not check the character after it, so
            // any requirement that a keyword be followed by a non-identifier character is not
            // enforced here.
            int _type = Keyword_END_VAR;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:65:2: ( 'end_var' )
    		// STgrammar.g:65:3: 'end_var'
    		{
    		    Match("end_var"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_VAR"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_END_WHILE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_END_WHILE() {}

    // $ANTLR start "Keyword_END_WHILE"
    [GrammarRule("Keyword_END_WHILE")]
    private void mKeyword_END_WHILE()
    {
        try
        {
            // The closing keyword for a while loop.
            int _type = Keyword_END_WHILE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:67:3: ( 'end_while' )
    		// STgrammar.g:67:4: 'end_while'
    		{
    		    Match("end_while"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_END_WHILE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_EXIT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_EXIT() {}

    // $ANTLR start "Keyword_EXIT"
    [GrammarRule("Keyword_EXIT")]
    private void mKeyword_EXIT()
    {
        try
        {
            // "exit" and "extends" share the prefix "ex". This method matches only the
            // four-character literal.
            int _type = Keyword_EXIT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:69:2: ( 'exit' )
    		// STgrammar.g:69:3: 'exit'
    		{
    		    Match("exit"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_EXIT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_EXTENDS() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_EXTENDS() {}

    // $ANTLR start "Keyword_EXTENDS"
    [GrammarRule("Keyword_EXTENDS")]
    private void mKeyword_EXTENDS()
    {
        try
        {
            // This is the longer of the "ex" keywords. A mismatch after "ex" fails this rule
            // without yielding an EXIT token.
            int _type = Keyword_EXTENDS;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:71:2: ( 'extends' )
    		// STgrammar.g:71:3: 'extends'
    		{
    		    Match("extends"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_EXTENDS"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_FALSE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_FALSE() {}

    // $ANTLR start "Keyword_FALSE"
    [GrammarRule("Keyword_FALSE")]
    private void mKeyword_FALSE()
    {
        try
        {
            // "false" becomes a keyword token, not an identifier, so the parser receives it as
            // Keyword_FALSE.
            int _type = Keyword_FALSE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:73:2: ( 'false' )
    		// STgrammar.g:73:3: 'false'
    		{
    		    Match("false"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_FALSE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_FINISH() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_FINISH() {}

    // $ANTLR start "Keyword_FINISH"
    [GrammarRule("Keyword_FINISH")]
    private void mKeyword_FINISH()
    {
        try
        {
            // The "finish" keyword. Its text shares only "f" with "false", "for", "function" and
            // "f_edge".
            int _type = Keyword_FINISH;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:75:3: ( 'finish' )
    		// STgrammar.g:75:4: 'finish'
    		{
    		    Match("finish"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_FINISH"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_FOR() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_FOR() {}

    // $ANTLR start "Keyword_FOR"
    [GrammarRule("Keyword_FOR")]
    private void mKeyword_FOR()
    {
        try
        {
            // "for" is three characters and is matched as a whole. Longer words that begin with
            // "for" are not handled by this method.
            int _type = Keyword_FOR;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:77:2: ( 'for' )
    		// STgrammar.g:77:3: 'for'
    		{
    		    Match("for"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_FOR"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_FUNCTION() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_FUNCTION() {}

    // $ANTLR start "Keyword_FUNCTION"
    [GrammarRule("Keyword_FUNCTION")]
    private void mKeyword_FUNCTION()
    {
        try
        {
            // "function" is a prefix of "function_block". Calling this method on the input
            // "function_block" consumes only the first eight characters, so the rule choice must
            // already have been made.
            int _type = Keyword_FUNCTION;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:79:2: ( 'function' )
    		// STgrammar.g:79:3: 'function'
    		{
    		    Match("function"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_FUNCTION"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_FUNCTION_BLOCK() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_FUNCTION_BLOCK() {}

    // $ANTLR start "Keyword_FUNCTION_BLOCK"
    [GrammarRule("Keyword_FUNCTION_BLOCK")]
    private void mKeyword_FUNCTION_BLOCK()
    {
        try
        {
            // This is the fourteen-character sibling of "function". The whole literal, including
            // the underscore, must match.
            int _type = Keyword_FUNCTION_BLOCK;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:81:2: ( 'function_block' )
    		// STgrammar.g:81:3: 'function_block'
    		{
    		    Match("function_block"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_FUNCTION_BLOCK"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_F_EDGE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_F_EDGE() {}

    // $ANTLR start "Keyword_F_EDGE"
    [GrammarRule("Keyword_F_EDGE")]
    private void mKeyword_F_EDGE()
    {
        try
        {
            // This is the falling-edge keyword, spelled with an underscore after "f". Its
            // counterpart is Keyword_R_EDGE.
            int _type = Keyword_F_EDGE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:83:2: ( 'f_edge' )
    		// STgrammar.g:83:3: 'f_edge'
    		{
    		    Match("f_edge"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_F_EDGE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_IF() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_IF() {}

    // $ANTLR start "Keyword_IF"
    [GrammarRule("Keyword_IF")]
    private void mKeyword_IF()
    {
        try
        {
            // "if" is also the tail of "end_if", but the two rules start at different characters,
            // so they never compete for the same position.
            int _type = Keyword_IF;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:85:2: ( 'if' )
    		// STgrammar.g:85:3: 'if'
    		{
    		    Match("if"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_IF"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_IMPLEMENTS() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_IMPLEMENTS() {}

    // $ANTLR start "Keyword_IMPLEMENTS"
    [GrammarRule("Keyword_IMPLEMENTS")]
    private void mKeyword_IMPLEMENTS()
    {
        try
        {
            // The "implements" keyword shares only "i" with "if", "init", "int" and "interface".
            int _type = Keyword_IMPLEMENTS;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:87:2: ( 'implements' )
    		// STgrammar.g:87:3: 'implements'
    		{
    		    Match("implements"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_IMPLEMENTS"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_INIT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_INIT() {}

    // $ANTLR start "Keyword_INIT"
    [GrammarRule("Keyword_INIT")]
    private void mKeyword_INIT()
    {
        try
        {
            // "init" and "int" differ at the third character, so a partial match of either fails
            // the rule rather than producing the other.
            int _type = Keyword_INIT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:89:2: ( 'init' )
    		// STgrammar.g:89:3: 'init'
    		{
    		    Match("init"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_INIT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_INT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_INT() {}

    // $ANTLR start "Keyword_INT"
    [GrammarRule("Keyword_INT")]
    private void mKeyword_INT()
    {
        try
        {
            // "int" is a prefix of "interface". This method stops after three characters and
            // leaves any following characters for the next token.
            int _type = Keyword_INT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:91:2: ( 'int' )
    		// STgrammar.g:91:3: 'int'
    		{
    		    Match("int"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_INT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_INTERFACE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_INTERFACE() {}

    // $ANTLR start "Keyword_INTERFACE"
    [GrammarRule("Keyword_INTERFACE")]
    private void mKeyword_INTERFACE()
    {
        try
        {
            // This is the longer keyword that begins with "int".
            int _type = Keyword_INTERFACE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:93:2: ( 'interface' )
    		// STgrammar.g:93:3: 'interface'
    		{
    		    Match("interface"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_INTERFACE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LDATE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LDATE() {}

    // $ANTLR start "Keyword_LDATE"
    [GrammarRule("Keyword_LDATE")]
    private void mKeyword_LDATE()
    {
        try
        {
            // "ldate" is a prefix of "ldate_and_time", and this method consumes only five
            // characters.
            int _type = Keyword_LDATE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:95:2: ( 'ldate' )
    		// STgrammar.g:95:3: 'ldate'
    		{
    		    Match("ldate"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LDATE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LDATE_AND_TIME() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LDATE_AND_TIME() {}

    // $ANTLR start "Keyword_LDATE_AND_TIME"
    [GrammarRule("Keyword_LDATE_AND_TIME")]
    private void mKeyword_LDATE_AND_TIME()
    {
        try
        {
            // The longest of the date keywords, at fourteen characters. All of them must match
            // before the type is set.
            int _type = Keyword_LDATE_AND_TIME;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:97:2: ( 'ldate_and_time' )
    		// STgrammar.g:97:3: 'ldate_and_time'
    		{
    		    Match("ldate_and_time"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LDATE_AND_TIME"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LINT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LINT() {}

    // $ANTLR start "Keyword_LINT"
    [GrammarRule("Keyword_LINT")]
    private void mKeyword_LINT()
    {
        try
        {
            // The "lint" keyword. It shares "l" with the other long-type keywords, and the next
            // characters tell them apart.
            int _type = Keyword_LINT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:99:2: ( 'lint' )
    		// STgrammar.g:99:3: 'lint'
    		{
    		    Match("lint"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LINT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LREAL() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LREAL() {}

    // $ANTLR start "Keyword_LREAL"
    [GrammarRule("Keyword_LREAL")]
    private void mKeyword_LREAL()
    {
        try
        {
            // The "lreal" keyword. Compare it with Keyword_REAL, which has no leading "l".
            int _type = Keyword_LREAL;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:101:2: ( 'lreal' )
    		// STgrammar.g:101:3: 'lreal'
    		{
    		    Match("lreal"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LREAL"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LTIME() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LTIME() {}

    // $ANTLR start "Keyword_LTIME"
    [GrammarRule("Keyword_LTIME")]
    private void mKeyword_LTIME()
    {
        try
        {
            // "ltime" is a prefix of "ltime_of_day", and this method consumes only the first five
            // characters.
            int _type = Keyword_LTIME;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:103:2: ( 'ltime' )
    		// STgrammar.g:103:3: 'ltime'
    		{
    		    Match("ltime"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LTIME"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LTIME_OF_DAY() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LTIME_OF_DAY() {}

    // $ANTLR start "Keyword_LTIME_OF_DAY"
    [GrammarRule("Keyword_LTIME_OF_DAY")]
    private void mKeyword_LTIME_OF_DAY()
    {
        try
        {
            // The longer "ltime" keyword, twelve characters including both underscores.
            int _type = Keyword_LTIME_OF_DAY;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:105:2: ( 'ltime_of_day' )
    		// STgrammar.g:105:3: 'ltime_of_day'
    		{
    		    Match("ltime_of_day"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LTIME_OF_DAY"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_LWORD() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_LWORD() {}

    // $ANTLR start "Keyword_LWORD"
    [GrammarRule("Keyword_LWORD")]
    private void mKeyword_LWORD()
    {
        try
        {
            // The "lword" keyword.
            int _type = Keyword_LWORD;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:107:2: ( 'lword' )
    		// STgrammar.g:107:3: 'lword'
    		{
    		    Match("lword"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_LWORD"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_METHOD() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_METHOD() {}

    // $ANTLR start "Keyword_METHOD"
    [GrammarRule("Keyword_METHOD")]
    private void mKeyword_METHOD()
    {
        try
        {
            // The opening keyword for a method block. Its closing partner is "end_method".
            int _type = Keyword_METHOD;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:109:2: ( 'method' )
    		// STgrammar.g:109:3: 'method'
    		{
    		    Match("method"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_METHOD"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_MOD() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_MOD() {}

    // $ANTLR start "Keyword_MOD"
    [GrammarRule("Keyword_MOD")]
    private void mKeyword_MOD()
    {
        try
        {
            // "mod" is lexed as a keyword, so the parser treats it as an operator word and not as
            // an identifier.
            int _type = Keyword_MOD;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:111:2: ( 'mod' )
    		// STgrammar.g:111:3: 'mod'
    		{
    		    Match("mod"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_MOD"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_NAMESPACE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_NAMESPACE() {}

    // $ANTLR start "Keyword_NAMESPACE"
    [GrammarRule("Keyword_NAMESPACE")]
    private void mKeyword_NAMESPACE()
    {
        try
        {
            // The opening keyword for a namespace block. Its closing partner is "end_namespace".
            int _type = Keyword_NAMESPACE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:113:2: ( 'namespace' )
    		// STgrammar.g:113:3: 'namespace'
    		{
    		    Match("namespace"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_NAMESPACE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_NON_RETAIN() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_NON_RETAIN() {}

    // $ANTLR start "Keyword_NON_RETAIN"
    [GrammarRule("Keyword_NON_RETAIN")]
    private void mKeyword_NON_RETAIN()
    {
        try
        {
            // "non_retain" shares "no" with "not". This method requires all ten characters to
            // match.
            int _type = Keyword_NON_RETAIN;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:115:2: ( 'non_retain' )
    		// STgrammar.g:115:3: 'non_retain'
    		{
    		    Match("non_retain"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_NON_RETAIN"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_NOT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_NOT() {}

    // $ANTLR start "Keyword_NOT"
    [GrammarRule("Keyword_NOT")]
    private void mKeyword_NOT()
    {
        try
        {
            // The three-character "not" keyword. A mismatch at the fourth character of
            // "non_retain" does not fall back to this rule here.
            int _type = Keyword_NOT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:117:2: ( 'not' )
    		// STgrammar.g:117:3: 'not'
    		{
    		    Match("not"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_NOT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_OF() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_OF() {}

    // $ANTLR start "Keyword_OF"
    [GrammarRule("Keyword_OF")]
    private void mKeyword_OF()
    {
        try
        {
            // "of" and "or" differ only at the second character.
            int _type = Keyword_OF;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:119:2: ( 'of' )
    		// STgrammar.g:119:3: 'of'
    		{
    		    Match("of"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_OF"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_OR() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_OR() {}

    // $ANTLR start "Keyword_OR"
    [GrammarRule("Keyword_OR")]
    private void mKeyword_OR()
    {
        try
        {
            // The "or" keyword, which differs from "of" only at the second character.
            int _type = Keyword_OR;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:121:2: ( 'or' )
    		// STgrammar.g:121:3: 'or'
    		{
    		    Match("or"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_OR"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_POINTER() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_POINTER() {}

    // $ANTLR start "Keyword_POINTER"
    [GrammarRule("Keyword_POINTER")]
    private void mKeyword_POINTER()
    {
        try
        {
            // The token type is named POINTER, but the matched text is "ptr_to". Anything that
            // searches for the token by its text must use that spelling.
            int _type = Keyword_POINTER;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:123:3: ( 'ptr_to' )
    		// STgrammar.g:123:4: 'ptr_to'
    		{
    		    Match("ptr_to"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_POINTER"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_PROGRAM() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_PROGRAM() {}

    // $ANTLR start "Keyword_PROGRAM"
    [GrammarRule("Keyword_PROGRAM")]
    private void mKeyword_PROGRAM()
    {
        try
        {
            // The "program" keyword, which opens a program block.
            int _type = Keyword_PROGRAM;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:125:2: ( 'program' )
    		// STgrammar.g:125:3: 'program'
    		{
    		    Match("program"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_PROGRAM"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_REAL() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_REAL() {}

    // $ANTLR start "Keyword_REAL"
    [GrammarRule("Keyword_REAL")]
    private void mKeyword_REAL()
    {
        try
        {
            // "real" shares "re" with "ref_to", "repeat", "retain" and "return". The third and
            // later characters decide which rule fits.
            int _type = Keyword_REAL;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:127:2: ( 'real' )
    		// STgrammar.g:127:3: 'real'
    		{
    		    Match("real"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_REAL"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_REFERENCE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_REFERENCE() {}

    // $ANTLR start "Keyword_REFERENCE"
    [GrammarRule("Keyword_REFERENCE")]
    private void mKeyword_REFERENCE()
    {
        try
        {
            // The token type is named REFERENCE, but the matched text is "ref_to".
            int _type = Keyword_REFERENCE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:129:2: ( 'ref_to' )
    		// STgrammar.g:129:3: 'ref_to'
    		{
    		    Match("ref_to"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_REFERENCE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_REPEAT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_REPEAT() {}

    // $ANTLR start "Keyword_REPEAT"
    [GrammarRule("Keyword_REPEAT")]
    private void mKeyword_REPEAT()
    {
        try
        {
            // The opening keyword for a repeat loop.
            int _type = Keyword_REPEAT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:131:2: ( 'repeat' )
    		// STgrammar.g:131:3: 'repeat'
    		{
    		    Match("repeat"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_REPEAT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_RETAIN() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_RETAIN() {}

    // $ANTLR start "Keyword_RETAIN"
    [GrammarRule("Keyword_RETAIN")]
    private void mKeyword_RETAIN()
    {
        try
        {
            // "retain" and "return" share "ret" and differ at the fourth character.
            int _type = Keyword_RETAIN;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:133:2: ( 'retain' )
    		// STgrammar.g:133:3: 'retain'
    		{
    		    Match("retain"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_RETAIN"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_RETURN() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_RETURN() {}

    // $ANTLR start "Keyword_RETURN"
    [GrammarRule("Keyword_RETURN")]
    private void mKeyword_RETURN()
    {
        try
        {
            // The "return" keyword. A failure after "ret" does not produce a RETAIN token.
            int _type = Keyword_RETURN;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:135:3: ( 'return' )
    		// STgrammar.g:135:4: 'return'
    		{
    		    Match("return"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_RETURN"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_R_EDGE() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_R_EDGE() {}

    // $ANTLR start "Keyword_R_EDGE"
    [GrammarRule("Keyword_R_EDGE")]
    private void mKeyword_R_EDGE()
    {
        try
        {
            // This is the rising-edge keyword, spelled with an underscore after "r". Its
            // counterpart is Keyword_F_EDGE.
            int _type = Keyword_R_EDGE;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:137:3: ( 'r_edge' )
    		// STgrammar.g:137:4: 'r_edge'
    		{
    		    Match("r_edge"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_R_EDGE"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_SINT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_SINT() {}

    // $ANTLR start "Keyword_SINT"
    [GrammarRule("Keyword_SINT")]
    private void mKeyword_SINT()
    {
        try
        {
            // The "sint" keyword. It shares only "s" with "string", "struct" and "super".
            int _type = Keyword_SINT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:139:3: ( 'sint' )
    		// STgrammar.g:139:4: 'sint'
    		{
    		    Match("sint"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_SINT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_STRING() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_STRING() {}

    // $ANTLR start "Keyword_STRING"
    [GrammarRule("Keyword_STRING")]
    private void mKeyword_STRING()
    {
        try
        {
            // "string" and "struct" share "str" and differ at the fourth character.
            int _type = Keyword_STRING;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:141:2: ( 'string' )
    		// STgrammar.g:141:3: 'string'
    		{
    		    Match("string"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_STRING"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_STRUCT() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_STRUCT() {}

    // $ANTLR start "Keyword_STRUCT"
    [GrammarRule("Keyword_STRUCT")]
    private void mKeyword_STRUCT()
    {
        try
        {
            // The opening keyword for a struct. Its partner is "end_struct".
            int _type = Keyword_STRUCT;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:143:2: ( 'struct' )
    		// STgrammar.g:143:3: 'struct'
    		{
    		    Match("struct"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_STRUCT"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_SUPER() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_SUPER() {}

    // $ANTLR start "Keyword_SUPER"
    [GrammarRule("Keyword_SUPER")]
    private void mKeyword_SUPER()
    {
        try
        {
            // The "super" keyword.
            int _type = Keyword_SUPER;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:145:2: ( 'super' )
    		// STgrammar.g:145:3: 'super'
    		{
    		    Match("super"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_SUPER"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_THEN() {}

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_THEN() {}

    // $ANTLR start "Keyword_THEN"
    [GrammarRule("Keyword_THEN")]
    private void mKeyword_THEN()
    {
        try
        {
            // "then" and "this" share only "th".
            int _type = Keyword_THEN;
            int _channel = DEFAULT_TOKEN_CHANNEL;

                // STgrammar.g:147:2: ( 'then' )
    		// STgrammar.g:147:3: 'then'
    		{
    		    Match("then"); if (state.failed) return ;



    			}
    	

            state.type = _type;
            state.channel = _channel;
    }
    finally
    {
    	// do for sure before leaving
    }
    }
    // $ANTLR end "Keyword_THEN"

    [Conditional( "ANTLR_TRACE" )]
    protected virtual void EnterRule_Keyword_THIS() {}

    /// <summary>
    /// This is the exit hook for the THIS rule, and it is compiled away unless ANTLR_TRACE is
    /// defined.
    /// </summary>
    [Conditional( "ANTLR_TRACE" )]
    protected virtual void LeaveRule_Keyword_THIS() {}
}

} // namespace  RALROVO.SharkPLC.Compiler.Modules.Parser 
