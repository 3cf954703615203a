/*
 * Turns source characters into tokens for string literals, identifiers and single-character
 * symbols, written as rule methods of an ANTLR lexer that can run in backtracking mode. Each rule
 * looks ahead at character codes with input.LA, picks an alternative, matches it, and then writes
 * its token type and channel into the shared state object, from which the base Lexer builds the
 * token. After every matching step the rule checks state.failed and returns at once if it is set.
 * While state.backtracking is above zero, failures only set that flag instead of throwing, and no
 * text is built and no errors are reported. The string rule decodes escapes into a buffer that
 * replaces the token text, and the delimited identifier strips its delimiters from its text. Trace
 * hooks around most rules turn into real calls only when ANTLR_TRACE is defined.
 */
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
    
    
    public partial class STgrammarLexer : Antlr.Runtime.Lexer {
        // $ANTLR start "Literal_CHARACTER_STRING"
        [Antlr.Runtime.GrammarRule("Literal_CHARACTER_STRING")]
        private void mLiteral_CHARACTER_STRING() {
            try {
                // Lexes a character string literal in one of two delimited forms, and the first
                // character decides which. One form is opened and closed by the FINISH character
                // code, the other by the EXPPOW code. Inside either form, sequences that start
                // with the EXPPRIMARY code are handled as escapes, and other characters go through
                // mCOMMON_CHARACTER_REP. The decoded characters collect in charBuffer, which
                // becomes the token text at the end. Bad escapes and stray BINDIGIT characters are
                // reported, but lexing goes on to the closing delimiter.
                int _type = Literal_CHARACTER_STRING;
                int _channel = 0;
                // c, d, e and h hold one-character tokens cut from the input, one around each hex
                // digit, and their Text is what the conversion helpers receive. Only c is set on
                // every hex path; d is set on the two-digit path, and d, e and h on the four-digit
                // path.
                Antlr.Runtime.IToken c = null;
                Antlr.Runtime.IToken d = null;
                Antlr.Runtime.IToken e = null;
                Antlr.Runtime.IToken h = null;
                
                // Receives only decoded characters. The opening and closing delimiter matches
                // never append to it, and escape sequences are stored as the single character they
                // decode to.
                System.Text.StringBuilder charBuffer = new System.Text.StringBuilder();
                // Filled by reference on each mCOMMON_CHARACTER_REP call. The space is only a
                // starting value and is overwritten before it is ever appended.
                char nextChar = ' ';
                
                // Set before any character is consumed, so this string-literal message is already
                // on the lexer if a match or NoViableAltException below fails. This rule never
                // resets it.
                this.ActiveTokenErrorDesc = RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit;
                
                // Starts at 2 but is always replaced: the test below either picks 1 or 2, or
                // leaves the method.
                int alt19 = 2;
                try {
                    
                    int LA19_1 = input.LA(1);
                    
                    // A FINISH opening code picks the first form and an EXPPOW code picks the
                    // second. This test does not consume the character; the chosen branch matches
                    // it again.
                    if ((LA19_1 == FINISH)) {
                        alt19 = 1;
                    }
                    else if ((LA19_1 == EXPPOW)) {
                        alt19 = 2;
                    }
                    else {
                        // While backtracking, an unexpected first character only marks the attempt
                        // as failed, so an enclosing attempt can try something else. Otherwise it
                        // raises NoViableAltException with Keyword_VAR_TEMP as the decision number
                        // and 0 as the state number.
                        if (state.backtracking > 0) {
                            state.failed = true; return;
                        }
                        NoViableAltException nvae = new NoViableAltException("", Keyword_VAR_TEMP, 0, input);
                        throw nvae;
                    }
                }
                finally {
                }
                switch (alt19) {
                case 1 :
                    {
                    // Consumes the opening delimiter of the first form. The loop below then runs
                    // once per character or escape until it meets a lookahead it does not handle,
                    // normally the closing FINISH.
                    this.Match(FINISH);
                    if (state.failed) return ;
                    
                    bool loop18 = true;
                    do  {
                        // 7 matches no case in the switch below, so any lookahead left
                        // unclassified, the closing FINISH included, ends the loop through the
                        // default branch.
                        int cnt15 = 7;
                        try {
                            int LA15_1 = input.LA(1);
                            
                            if ((LA15_1 == FINISH)) {
                                cnt15 = 7;
                            }
                            else if ((LA15_1 == EXPPRIMARY)) {
                                // After an EXPPRIMARY escape character, the second lookahead
                                // decides the kind of escape. Codes 36, 108, 110, 112, 114 and
                                // Keyword_IMPLEMENTS go to mCOMMON_CHARACTER_REP with the escape
                                // character still unread. FINISH selects the two-character escaped
                                // delimiter. The listed broad ranges are invalid escapes, and the
                                // FUNCTIONBLOCK..INTERFACE and
                                // Keyword_END_PROGRAM..Keyword_END_STRUCT ranges start a hex code.
                                int LA15_4 = input.LA(2);
                                
                                if ((LA15_4 == 36)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == 108)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == 110)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == 112)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == 114)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == Keyword_IMPLEMENTS)) {
                                    cnt15 = 1;
                                }
                                else if ((LA15_4 == FINISH)) {
                                    cnt15 = 3;
                                }
                                else if (((LA15_4 >= 0 && LA15_4 <= EXPPREFIX) || (LA15_4 >= EXPRSTAT && LA15_4 <= EXPXOR) || (LA15_4 >= FIXEDPOINTNUMBER && LA15_4 <= FUNCTION) || (LA15_4 >= Keyword_ADR && LA15_4 <= Keyword_END_NAMESPACE) || (LA15_4 >= Keyword_END_TYPE && LA15_4 <= Keyword_EXTENDS) || LA15_4 == 109 || LA15_4 == 111 || LA15_4 == 113 || LA15_4 == 115 || (LA15_4 >= Keyword_INIT && LA15_4 <= 65535))) {
                                    cnt15 = 5;
                                }
                                else if (((LA15_4 >= FUNCTIONBLOCK && LA15_4 <= INTERFACE) || (LA15_4 >= Keyword_END_PROGRAM && LA15_4 <= Keyword_END_STRUCT))) {
                                    // If the second lookahead passes none of these tests, cnt15
                                    // stays 7. The loop then ends with the escape character
                                    // unread, and the closing Match(FINISH) meets that character
                                    // instead of the delimiter.
                                    cnt15 = 2;
                                }
                                
                            }
                            else if (((LA15_1 >= 0 && LA15_1 <= 9) || (LA15_1 >= BINNUMBER && LA15_1 <= EXPPOSTFIX) || LA15_1 == EXPPREFIX || (LA15_1 >= EXPRSTAT && LA15_1 <= EXPXOR) || (LA15_1 >= FIXEDPOINTNUMBER && LA15_1 <= 65535))) {
                                // Plain characters in these ranges also go through
                                // mCOMMON_CHARACTER_REP. A code outside all of them that has no
                                // test of its own leaves cnt15 at 7 and ends the loop.
                                cnt15 = 1;
                            }
                            else if ((LA15_1 == EXPPOW)) {
                                // The second form's delimiter may appear unescaped here. Case 4
                                // consumes it and stores a double quote.
                                cnt15 = 4;
                            }
                            else if ((LA15_1 == BINDIGIT)) {
                                // BINDIGIT does not end the literal. Case 6 consumes it and
                                // reports it.
                                cnt15 = 6;
                            }
                            
                        }
                        finally {
                        }
                        switch (cnt15) {
                        default:
                            loop18 = false;
                            break;
                        case 1 :
                            {
                            // Consumes the input for this case and returns the resulting character
                            // through nextChar. The character is appended only outside
                            // backtracking, which is the only time the buffer is turned into text.
                            this.mCOMMON_CHARACTER_REP(ref nextChar);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                charBuffer.Append(nextChar);
                            }
                            
                            }
                            break;
                        case 2 :
                            {
                            // Hex escape: the escape character is consumed, then one mHEXDIGIT.
                            // Its start index, line and column are recorded beforehand so that c
                            // can be built as a token over just that digit.
                            this.Match(EXPPRIMARY);
                            if (state.failed) return ;
                            int c_StartIndex6 = CharIndex;
                            int c_StartLine6 = this.Line;
                            int c_StartCharPositionInLine6 = this.CharPositionInLine;
                            this.mHEXDIGIT();
                            if (state.failed) return ;
                            // The token runs from the recorded start to CharIndex - 1, the last
                            // consumed position. For example, a digit starting at index 40 leaves
                            // CharIndex at 41, so the token spans 40 to 40 and its Text is that
                            // one digit. Its type is Invalid, and here it serves only to supply
                            // Text.
                            c = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, c_StartIndex6, CharIndex - 1);
                            ((CommonToken) (c)).Line = c_StartLine6;
                            ((CommonToken) (c)).CharPositionInLine = c_StartCharPositionInLine6;
                            
                            int alt16 = 2;
                            try {
                                int LA16_1 = input.LA(1);
                                
                                // A second character in the hex ranges completes a two-digit code.
                                // Any other code in the tested ranges selects the error path
                                // without being consumed, so the single digit already read adds
                                // nothing to the buffer.
                                if (((LA16_1 >= FUNCTIONBLOCK && LA16_1 <= INTERFACE) || (LA16_1 >= Keyword_END_PROGRAM && LA16_1 <= Keyword_END_STRUCT))) {
                                    alt16 = 1;
                                }
                                else if (((LA16_1 >= 0 && LA16_1 <= FUNCTION) || (LA16_1 >= Keyword_ADR && LA16_1 <= Keyword_END_NAMESPACE) || (LA16_1 >= Keyword_END_TYPE && LA16_1 <= 65535))) {
                                    alt16 = 2;
                                }
                                else {
                                    // A lookahead outside every tested range fails quietly under
                                    // backtracking, and otherwise throws with decision
                                    // Keyword_VAR_INPUT and state 0.
                                    if (state.backtracking > 0) {
                                        state.failed = true; return;
                                    }
                                    NoViableAltException nvae = new NoViableAltException("", Keyword_VAR_INPUT, 0, input);
                                    throw nvae;
                                }
                            }
                            finally {
                            }
                            switch (alt16) {
                            case 1 :
                                {
                                int d_StartIndex6 = CharIndex;
                                int d_StartLine6 = this.Line;
                                int d_StartCharPositionInLine6 = this.CharPositionInLine;
                                this.mHEXDIGIT();
                                if (state.failed) return ;
                                d = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, d_StartIndex6, CharIndex - 1);
                                ((CommonToken) (d)).Line = d_StartLine6;
                                ((CommonToken) (d)).CharPositionInLine = d_StartCharPositionInLine6;
                                if ((state.backtracking == 0)) {
                                    // Parse2ByteChar gets this lexer and both digit texts in input
                                    // order, and its result is appended as the decoded character.
                                    // Under backtracking the digits are still consumed, but
                                    // nothing is converted.
                                    charBuffer.Append(RALROVO.SharkPLC.Compiler.FrontendHelpers.NumericConversion.Parse2ByteChar(this, c != null? c.Text : null, d != null? d.Text : null));
                                }
                                
                                }
                                break;
                            case 2 :
                                {
                                if ((state.backtracking == 0)) {
                                    // A lone hex digit is reported with the HexCode message. The
                                    // escape character and the digit stay consumed, and no
                                    // character is stored for them.
                                    this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_HexCode);
                                }
                                
                                }
                                break;
                            
                            }
                            
                            
                            }
                            break;
                        case 3 :
                            {
                            // Matches the two-character text shown and stores a single quote. This
                            // is how the first form's own delimiter appears inside the string.
                            this.Match("$'");
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                charBuffer.Append("'");
                            }
                            
                            }
                            break;
                        case 4 :
                            {
                            // An unescaped EXPPOW character is literal content in this form and
                            // becomes a double quote in the buffer.
                            this.Match(EXPPOW);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                charBuffer.Append("\"");
                            }
                            
                            }
                            break;
                        case 5 :
                            {
                            this.Match(EXPPRIMARY);
                            if (state.failed) return ;
                            // Invalid escape: the escape character and the one after it are both
                            // consumed, so lexing resumes after the pair and nothing is stored for
                            // it. state.failed is cleared after the direct Consume so the checks
                            // that follow see success.
                            input.Consume();
                            state.failed = false;
                            if ((state.backtracking == 0)) {
                                this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_InvalidEscape);
                            }
                            
                            }
                            break;
                        case 6 :
                            {
                            this.Match(BINDIGIT);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                // The stray BINDIGIT character has already been consumed and is
                                // left out of the buffer; only the error is reported.
                                this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_InvalidCharacter);
                            }
                            
                            }
                            break;
                        
                        }
                    } while (loop18);
                    
                    // Closing delimiter of the first form. If the loop stopped on any other code,
                    // for example an unread escape character, this Match is where the literal
                    // fails.
                    this.Match(FINISH);
                    if (state.failed) return ;
                    
                    }
                    break;
                case 2 :
                    {
                    // Second form, opened and closed by the EXPPOW code. The loop mirrors the
                    // first form, with FINISH and EXPPOW in swapped roles and a four-digit hex
                    // escape instead of the two-digit one.
                    this.Match(EXPPOW);
                    if (state.failed) return ;
                    
                    bool loop25 = true;
                    do  {
                        // 7 again means the loop ends. The closing EXPPOW and any lookahead that
                        // no branch recognises both leave it unchanged.
                        int cnt20 = 7;
                        try {
                            int LA20_1 = input.LA(1);
                            
                            if ((LA20_1 == EXPPOW)) {
                                cnt20 = 7;
                            }
                            else if ((LA20_1 == EXPPRIMARY)) {
                                // Second lookahead after the escape character. The same six codes
                                // go to the common path, EXPPOW now marks the escaped delimiter,
                                // the listed broad ranges are invalid escapes, and the two hex
                                // ranges start a four-digit code.
                                int LA20_5 = input.LA(2);
                                
                                if ((LA20_5 == 36)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == 108)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == 110)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == 112)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == 114)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == Keyword_IMPLEMENTS)) {
                                    cnt20 = 1;
                                }
                                else if ((LA20_5 == EXPPOW)) {
                                    cnt20 = 4;
                                }
                                else if (((LA20_5 >= 0 && LA20_5 <= EXPPOSTFIX) || LA20_5 == EXPPREFIX || (LA20_5 >= EXPRSTAT && LA20_5 <= FUNCTION) || (LA20_5 >= Keyword_ADR && LA20_5 <= Keyword_END_NAMESPACE) || (LA20_5 >= Keyword_END_TYPE && LA20_5 <= Keyword_EXTENDS) || LA20_5 == 109 || LA20_5 == 111 || LA20_5 == 113 || LA20_5 == 115 || (LA20_5 >= Keyword_INIT && LA20_5 <= 65535))) {
                                    cnt20 = 5;
                                }
                                else if (((LA20_5 >= FUNCTIONBLOCK && LA20_5 <= INTERFACE) || (LA20_5 >= Keyword_END_PROGRAM && LA20_5 <= Keyword_END_STRUCT))) {
                                    // As in the first form, a second lookahead that fits nothing
                                    // leaves cnt20 at 7. The loop ends with the escape character
                                    // unread, and the closing Match(EXPPOW) meets it.
                                    cnt20 = 2;
                                }
                                
                            }
                            else if (((LA20_1 >= 0 && LA20_1 <= 9) || (LA20_1 >= BINNUMBER && LA20_1 <= EXPPOSTFIX) || LA20_1 == EXPPREFIX || (LA20_1 >= EXPRSTAT && LA20_1 <= EXPXOR) || (LA20_1 >= FIXEDPOINTNUMBER && LA20_1 <= 65535))) {
                                cnt20 = 1;
                            }
                            else if ((LA20_1 == FINISH)) {
                                // FINISH is not the delimiter in this form, so case 3 takes it as
                                // content.
                                cnt20 = 3;
                            }
                            else if ((LA20_1 == BINDIGIT)) {
                                cnt20 = 6;
                            }
                            
                        }
                        finally {
                        }
                        switch (cnt20) {
                        default:
                            loop25 = false;
                            break;
                        case 1 :
                            {
                            this.mCOMMON_CHARACTER_REP(ref nextChar);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                charBuffer.Append(nextChar);
                            }
                            
                            }
                            break;
                        case 2 :
                            {
                            // A hex escape in this form needs four digits. c is read here, and up
                            // to three more lookaheads then decide whether d, e and h can follow.
                            this.Match(EXPPRIMARY);
                            if (state.failed) return ;
                            int c_StartIndex7 = CharIndex;
                            int c_StartLine7 = this.Line;
                            int c_StartCharPositionInLine7 = this.CharPositionInLine;
                            this.mHEXDIGIT();
                            if (state.failed) return ;
                            c = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, c_StartIndex7, CharIndex - 1);
                            ((CommonToken) (c)).Line = c_StartLine7;
                            ((CommonToken) (c)).CharPositionInLine = c_StartCharPositionInLine7;
                            
                            int alt21 = 2;
                            try {
                                int LA21_1 = input.LA(1);
                                
                                // The three characters after the first digit are tested one at a
                                // time, and alt21 is 1 only when all three are in the hex ranges.
                                // With three hex characters following, LA(1), LA(2) and LA(3) all
                                // pass and four digits are read. With only one following, LA(2)
                                // lands in the other ranges and alt21 becomes 2, with nothing
                                // consumed after c.
                                if (((LA21_1 >= FUNCTIONBLOCK && LA21_1 <= INTERFACE) || (LA21_1 >= Keyword_END_PROGRAM && LA21_1 <= Keyword_END_STRUCT))) {
                                    int LA21_7 = input.LA(2);
                                    
                                    if (((LA21_7 >= FUNCTIONBLOCK && LA21_7 <= INTERFACE) || (LA21_7 >= Keyword_END_PROGRAM && LA21_7 <= Keyword_END_STRUCT))) {
                                        int LA21_10 = input.LA(3);
                                        
                                        if (((LA21_10 >= FUNCTIONBLOCK && LA21_10 <= INTERFACE) || (LA21_10 >= Keyword_END_PROGRAM && LA21_10 <= Keyword_END_STRUCT))) {
                                            alt21 = 1;
                                        }
                                        else if (((LA21_10 >= 0 && LA21_10 <= FUNCTION) || (LA21_10 >= Keyword_ADR && LA21_10 <= Keyword_END_NAMESPACE) || (LA21_10 >= Keyword_END_TYPE && LA21_10 <= 65535))) {
                                            alt21 = 2;
                                        }
                                        else {
                                            // A lookahead outside all tested ranges fails quietly
                                            // or throws with decision Keyword_VAR_OUTPUT. The
                                            // state number tells which lookahead it was: 0 for the
                                            // first, 1 for the second, 3 for the third.
                                            if (state.backtracking > 0) {
                                                state.failed = true; return;
                                            }
                                            NoViableAltException nvae = new NoViableAltException("", Keyword_VAR_OUTPUT, 3, input);
                                            throw nvae;
                                        }
                                    }
                                    else if (((LA21_7 >= 0 && LA21_7 <= FUNCTION) || (LA21_7 >= Keyword_ADR && LA21_7 <= Keyword_END_NAMESPACE) || (LA21_7 >= Keyword_END_TYPE && LA21_7 <= 65535))) {
                                        alt21 = 2;
                                    }
                                    else {
                                        if (state.backtracking > 0) {
                                            state.failed = true; return;
                                        }
                                        NoViableAltException nvae = new NoViableAltException("", Keyword_VAR_OUTPUT, 1, input);
                                        throw nvae;
                                    }
                                }
                                else if (((LA21_1 >= 0 && LA21_1 <= FUNCTION) || (LA21_1 >= Keyword_ADR && LA21_1 <= Keyword_END_NAMESPACE) || (LA21_1 >= Keyword_END_TYPE && LA21_1 <= 65535))) {
                                    alt21 = 2;
                                }
                                else {
                                    if (state.backtracking > 0) {
                                        state.failed = true; return;
                                    }
                                    NoViableAltException nvae = new NoViableAltException("", Keyword_VAR_OUTPUT, 0, input);
                                    throw nvae;
                                }
                            }
                            finally {
                            }
                            switch (alt21) {
                            case 1 :
                                {
                                int d_StartIndex7 = CharIndex;
                                int d_StartLine7 = this.Line;
                                int d_StartCharPositionInLine7 = this.CharPositionInLine;
                                this.mHEXDIGIT();
                                if (state.failed) return ;
                                d = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, d_StartIndex7, CharIndex - 1);
                                ((CommonToken) (d)).Line = d_StartLine7;
                                ((CommonToken) (d)).CharPositionInLine = d_StartCharPositionInLine7;
                                
                                // e, like d before it and h after it, is captured in the same way
                                // as c and spans exactly one digit.
                                int e_StartIndex7 = CharIndex;
                                int e_StartLine7 = this.Line;
                                int e_StartCharPositionInLine7 = this.CharPositionInLine;
                                this.mHEXDIGIT();
                                if (state.failed) return ;
                                e = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, e_StartIndex7, CharIndex - 1);
                                ((CommonToken) (e)).Line = e_StartLine7;
                                ((CommonToken) (e)).CharPositionInLine = e_StartCharPositionInLine7;
                                
                                int h_StartIndex7 = CharIndex;
                                int h_StartLine7 = this.Line;
                                int h_StartCharPositionInLine7 = this.CharPositionInLine;
                                this.mHEXDIGIT();
                                if (state.failed) return ;
                                h = new Antlr.Runtime.CommonToken(input, TokenTypes.Invalid, TokenChannels.Default, h_StartIndex7, CharIndex - 1);
                                ((CommonToken) (h)).Line = h_StartLine7;
                                ((CommonToken) (h)).CharPositionInLine = h_StartCharPositionInLine7;
                                if ((state.backtracking == 0)) {
                                    // Parse4ByteChar receives the four digit texts in input order
                                    // c, d, e, h, and its result is appended as one decoded
                                    // character.
                                    charBuffer.Append(RALROVO.SharkPLC.Compiler.FrontendHelpers.NumericConversion.Parse4ByteChar(this, c != null? c.Text : null, d != null? d.Text : null, e != null? e.Text : null, h != null? h.Text : null));
                                }
                                
                                }
                                break;
                            case 2 :
                                {
                                if ((state.backtracking == 0)) {
                                    // With fewer than four hex digits, the error uses the same
                                    // HexCode message as the two-digit form. Only the escape
                                    // character and c have been consumed, and nothing is stored.
                                    this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_HexCode);
                                }
                                
                                }
                                break;
                            
                            }
                            
                            
                            }
                            break;
                        case 3 :
                            {
                            this.Match(FINISH);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                // An unescaped FINISH is stored as a single quote.
                                charBuffer.Append("'");
                            }
                            
                            }
                            break;
                        case 4 :
                            {
                            // Matches the two-character text shown and stores a double quote. This
                            // is how the second form's own delimiter appears inside the string.
                            this.Match("$\"");
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                charBuffer.Append("\"");
                            }
                            
                            }
                            break;
                        case 5 :
                            {
                            this.Match(EXPPRIMARY);
                            if (state.failed) return ;
                            // Invalid escape in this form: the pair is consumed and reported, and
                            // nothing is stored.
                            input.Consume();
                            state.failed = false;
                            if ((state.backtracking == 0)) {
                                this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_InvalidEscape);
                            }
                            
                            }
                            break;
                        case 6 :
                            {
                            this.Match(BINDIGIT);
                            if (state.failed) return ;
                            if ((state.backtracking == 0)) {
                                // A stray BINDIGIT is dropped here too, with an error reported
                                // outside backtracking.
                                this.ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_StringLit_InvalidCharacter);
                            }
                            
                            }
                            break;
                        
                        }
                    } while (loop25);
                    
                    // Closing EXPPOW. As in the first form, a loop stopped by any other code makes
                    // this Match fail.
                    this.Match(EXPPOW);
                    if (state.failed) return ;
                    
                    }
                    break;
                
                }
                
                if ((state.backtracking == 0)) {
                    // The decoded buffer replaces the token text, so the emitted token holds the
                    // string's value without delimiters or escape spellings. Under backtracking
                    // Text is left alone, because the buffer was never filled.
                    this.Text = charBuffer.ToString();
                }
                
                
                // The type and channel written to state are what the base lexer uses to build the
                // token; channel 0 is the default channel.
                state.type = _type;
                state.channel = _channel;
            }
            finally {
            }
        }
        // $ANTLR end "Literal_CHARACTER_STRING"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_IDENTIFIER() {
        }
        /// <summary>
        /// These IDENTIFIER hooks are empty virtual methods. Because of the Conditional attribute,
        /// calls to them are compiled only when ANTLR_TRACE is defined, so a subclass override runs
        /// only in such a build.
        /// </summary>
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_IDENTIFIER() {
        }
        
        // $ANTLR start "IDENTIFIER"
        [Antlr.Runtime.GrammarRule("IDENTIFIER")]
        private void mIDENTIFIER() {
            // Paired with LeaveRule_IDENTIFIER in the finally block, so the leave hook also runs
            // when the rule returns early on a failure or throws.
            EnterRule_IDENTIFIER();
            try {
                // Lexes an identifier in one of two shapes. A bare identifier starts with the
                // Keyword_END_METHOD code or a code in
                // Keyword_END_PROGRAM..Keyword_LDATE_AND_TIME. A delimited identifier is enclosed
                // in EXPPRIMARY characters, which are removed from its text.
                int _type = IDENTIFIER;
                int _channel = 0;
                int alt24 = 2;
                int LA24_0 = input.LA(1);

                // The first character alone picks the shape; this test consumes nothing.
                if ((LA24_0 == Keyword_END_METHOD || (LA24_0 >= Keyword_END_PROGRAM && LA24_0 <= Keyword_LDATE_AND_TIME))) {
                    alt24 = 1;
                }
                else if ((LA24_0 == EXPPRIMARY)) {
                    alt24 = 2;
                }
                else {
                    // An unexpected first character fails quietly under backtracking, and
                    // otherwise throws with decision Keyword_WORD and state 0.
                    if (state.backtracking > 0) {
                        state.failed = true; return;
                    }
                    NoViableAltException nvae = new NoViableAltException("", Keyword_WORD, 0, input);
                    throw nvae;
                }
                switch (alt24) {
                case 1 :
                    {
                    int alt21 = 2;
                    int LA21_0 = input.LA(1);

                    // A leading Keyword_END_METHOD character must be followed by something mALPHA
                    // accepts. A first character in the range goes straight to mALPHA.
                    if ((LA21_0 == Keyword_END_METHOD)) {
                        alt21 = 2;
                    }
                    else if (((LA21_0 >= Keyword_END_PROGRAM && LA21_0 <= Keyword_LDATE_AND_TIME))) {
                        alt21 = 1;
                    }
                    else {
                        if (state.backtracking > 0) {
                            state.failed = true; return;
                        }
                        NoViableAltException nvae = new NoViableAltException("", Keyword_VIRTUAL, 0, input);
                        throw nvae;
                    }
                    switch (alt21) {
                    case 1 :
                        {
                        // The first character is matched through mALPHA. The loop then takes a run
                        // of further characters from the FUNCTIONBLOCK..INTERFACE range, the
                        // Keyword_END_METHOD code and the
                        // Keyword_END_PROGRAM..Keyword_LDATE_AND_TIME range.
                        this.mALPHA();
                        if (state.failed) return ;
                        bool loop19 = true;
                        while (loop19) {
                            int alt19 = 2;
                            int LA19_0 = input.LA(1);

                            // The loop is greedy: it keeps consuming while the next code is in
                            // these sets, so the identifier ends at the first character outside
                            // them. The loop may also run zero times, leaving a one-character
                            // identifier.
                            if (((LA19_0 >= FUNCTIONBLOCK && LA19_0 <= INTERFACE) || LA19_0 == Keyword_END_METHOD || (LA19_0 >= Keyword_END_PROGRAM && LA19_0 <= Keyword_LDATE_AND_TIME))) {
                                alt19 = 1;
                            }

                            switch (alt19) {
                            case 1 :
                                // The set test has already checked the character, so it is
                                // consumed directly, and state.failed is reset so that later
                                // checks see success.
                                input.Consume();
                                state.failed = false;
                                break;

                            default:
                                loop19 = false;
                                break;
                            }
                        }

                        }
                        break;
                    case 2 :
                        {
                        // Consumes the leading Keyword_END_METHOD character; mALPHA then requires
                        // an alpha character right after it. The loop that follows is the same as
                        // in the other branch.
                        this.Match(Keyword_END_METHOD);
                        if (state.failed) return ;
                        this.mALPHA();
                        if (state.failed) return ;
                        bool loop20 = true;
                        while (loop20) {
                            int alt20 = 2;
                            int LA20_0 = input.LA(1);

                            if (((LA20_0 >= FUNCTIONBLOCK && LA20_0 <= INTERFACE) || LA20_0 == Keyword_END_METHOD || (LA20_0 >= Keyword_END_PROGRAM && LA20_0 <= Keyword_LDATE_AND_TIME))) {
                                alt20 = 1;
                            }

                            switch (alt20) {
                            case 1 :
                                input.Consume();
                                state.failed = false;
                                break;

                            default:
                                loop20 = false;
                                break;
                            }
                        }

                        }
                        break;

                    }

                    }
                    break;
                case 2 :
                    {
                    // Delimited identifier: an opening EXPPRIMARY, then any characters up to the
                    // next EXPPRIMARY, then that closing EXPPRIMARY.
                    this.Match(EXPPRIMARY);
                    if (state.failed) return ;
                    bool loop22 = true;
                    do {
                        int alt22 = 2;
                        int LA22_0 = input.LA(1);

                        // EXPPRIMARY ends the body. A code outside both ranges also stops the
                        // loop, and the closing Match then meets it. An EXPPRIMARY right after the
                        // opener gives an empty body.
                        if ((LA22_0 == EXPPRIMARY)) {
                            alt22 = 2;
                        }
                        else if (((LA22_0 >= 0 && LA22_0 <= EXPPREFIX) || (LA22_0 >= EXPRSTAT && LA22_0 <= 65535))) {
                            alt22 = 1;
                        }

                        switch (alt22) {
                        case 1 :
                            // MatchAny consumes one body character without checking it, so the
                            // body may hold characters that a bare identifier could not.
                            this.MatchAny();
                            if (state.failed) return ;
                            break;

                        default:
                            loop22 = false;
                            break;
                        }
                    } while (loop22);

                    this.Match(EXPPRIMARY);
                    if (state.failed) return ;

                    if ((state.backtracking == 0)) {
                        // Here Text still covers the whole match, both delimiters included, and
                        // Substring(1, Length - 2) removes one character from each end. A
                        // 7-character match, made of a 5-character body and two delimiters, yields
                        // those 5 body characters. An empty body gives a match of length 2 and an
                        // empty string.
                        this.Text = this.Text.Substring(1, this.Text.Length - 2);
                    }

                    }
                    break;

                }
                // Both shapes emit IDENTIFIER on channel 0; only the delimited shape rewrites the
                // text.
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_IDENTIFIER();
            }
        }
        // $ANTLR end "IDENTIFIER"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_DEREF() {
        }
        /// <summary>
        /// Trace hooks for Special_DEREF; like the IDENTIFIER hooks, any call to them is kept only
        /// under ANTLR_TRACE.
        /// </summary>
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_DEREF() {
        }
        
        // $ANTLR start "Special_DEREF"
        [Antlr.Runtime.GrammarRule("Special_DEREF")]
        private void mSpecial_DEREF() {
            EnterRule_Special_DEREF();
            try {
                // A single-character token whose whole rule is one Match on the code held in
                // Keyword_END_INTERFACE. If the Match fails under backtracking, the rule returns
                // with state.failed set and leaves state.type unchanged.
                int _type = Special_DEREF;
                int _channel = 0;
                {
                this.Match(Keyword_END_INTERFACE);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                // Runs from finally, so it pairs with EnterRule_Special_DEREF even when Match
                // returns early.
                LeaveRule_Special_DEREF();
            }
        }
        // $ANTLR end "Special_DEREF"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_COMMA() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_COMMA() {
        }
        
        // $ANTLR start "Special_COMMA"
        [Antlr.Runtime.GrammarRule("Special_COMMA")]
        private void mSpecial_COMMA() {
            EnterRule_Special_COMMA();
            try {
                // Matches only the FORSTEPVAL character code. Nothing rewrites the text, so the
                // token text is that one matched character.
                int _type = Special_COMMA;
                int _channel = 0;
                {
                this.Match(FORSTEPVAL);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_COMMA();
            }
        }
        // $ANTLR end "Special_COMMA"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_SEMICOLON() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_SEMICOLON() {
        }
        
        // $ANTLR start "Special_SEMICOLON"
        [Antlr.Runtime.GrammarRule("Special_SEMICOLON")]
        private void mSpecial_SEMICOLON() {
            EnterRule_Special_SEMICOLON();
            try {
                // Keyword_AND serves here as a character code, not as a token type; one such
                // character becomes a Special_SEMICOLON token.
                int _type = Special_SEMICOLON;
                int _channel = 0;
                {
                this.Match(Keyword_AND);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_SEMICOLON();
            }
        }
        // $ANTLR end "Special_SEMICOLON"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_COLON() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_COLON() {
        }
        
        // $ANTLR start "Special_COLON"
        [Antlr.Runtime.GrammarRule("Special_COLON")]
        private void mSpecial_COLON() {
            EnterRule_Special_COLON();
            try {
                // Keyword_ADR likewise supplies the character code that this rule accepts.
                int _type = Special_COLON;
                int _channel = 0;
                {
                this.Match(Keyword_ADR);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_COLON();
            }
        }
        // $ANTLR end "Special_COLON"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_L_PAREN() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_L_PAREN() {
        }
        
        // $ANTLR start "Special_L_PAREN"
        [Antlr.Runtime.GrammarRule("Special_L_PAREN")]
        private void mSpecial_L_PAREN() {
            EnterRule_Special_L_PAREN();
            try {
                // No lookahead decision comes before the Match; a mismatch is left to Match to
                // report, or to flag through state.failed under backtracking.
                int _type = Special_L_PAREN;
                int _channel = 0;
                {
                this.Match(FIXEDPOINTNUMBER);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_L_PAREN();
            }
        }
        // $ANTLR end "Special_L_PAREN"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_R_PAREN() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_R_PAREN() {
        }
        
        // $ANTLR start "Special_R_PAREN"
        [Antlr.Runtime.GrammarRule("Special_R_PAREN")]
        private void mSpecial_R_PAREN() {
            EnterRule_Special_R_PAREN();
            try {
                // FORENDVAL is the character code matched for this token type.
                int _type = Special_R_PAREN;
                int _channel = 0;
                {
                this.Match(FORENDVAL);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_R_PAREN();
            }
        }
        // $ANTLR end "Special_R_PAREN"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_L_BRACKET() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_L_BRACKET() {
        }
        
        // $ANTLR start "Special_L_BRACKET"
        [Antlr.Runtime.GrammarRule("Special_L_BRACKET")]
        private void mSpecial_L_BRACKET() {
            EnterRule_Special_L_BRACKET();
            try {
                // The value of Keyword_END_GET_PROP is the single character this rule accepts.
                int _type = Special_L_BRACKET;
                int _channel = 0;
                {
                this.Match(Keyword_END_GET_PROP);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_L_BRACKET();
            }
        }
        // $ANTLR end "Special_L_BRACKET"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_R_BRACKET() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_R_BRACKET() {
        }
        
        // $ANTLR start "Special_R_BRACKET"
        [Antlr.Runtime.GrammarRule("Special_R_BRACKET")]
        private void mSpecial_R_BRACKET() {
            EnterRule_Special_R_BRACKET();
            try {
                // The value of Keyword_END_INIT is the single character this rule accepts.
                int _type = Special_R_BRACKET;
                int _channel = 0;
                {
                this.Match(Keyword_END_INIT);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_R_BRACKET();
            }
        }
        // $ANTLR end "Special_R_BRACKET"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_PLUS() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_PLUS() {
        }
        
        // $ANTLR start "Special_PLUS"
        [Antlr.Runtime.GrammarRule("Special_PLUS")]
        private void mSpecial_PLUS() {
            EnterRule_Special_PLUS();
            try {
                // Consumes one FORSTAT-coded character and records Special_PLUS as the type.
                int _type = Special_PLUS;
                int _channel = 0;
                {
                this.Match(FORSTAT);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_PLUS();
            }
        }
        // $ANTLR end "Special_PLUS"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_MINUS() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_MINUS() {
        }
        
        // $ANTLR start "Special_MINUS"
        [Antlr.Runtime.GrammarRule("Special_MINUS")]
        private void mSpecial_MINUS() {
            EnterRule_Special_MINUS();
            try {
                // Consumes one FUNCINVOCATION-coded character and records Special_MINUS as the
                // type.
                int _type = Special_MINUS;
                int _channel = 0;
                {
                this.Match(FUNCINVOCATION);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_MINUS();
            }
        }
        // $ANTLR end "Special_MINUS"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_DIVIDE() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_DIVIDE() {
        }
        
        // $ANTLR start "Special_DIVIDE"
        [Antlr.Runtime.GrammarRule("Special_DIVIDE")]
        private void mSpecial_DIVIDE() {
            EnterRule_Special_DIVIDE();
            try {
                // Consumes one FUNCTION-coded character. FUNCTION is also a range bound in the
                // string and identifier lookahead tests above.
                int _type = Special_DIVIDE;
                int _channel = 0;
                {
                this.Match(FUNCTION);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_DIVIDE();
            }
        }
        // $ANTLR end "Special_DIVIDE"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_MULTIPLY() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_MULTIPLY() {
        }
        
        // $ANTLR start "Special_MULTIPLY"
        [Antlr.Runtime.GrammarRule("Special_MULTIPLY")]
        private void mSpecial_MULTIPLY() {
            EnterRule_Special_MULTIPLY();
            try {
                // Consumes one FORINITVAL-coded character and records Special_MULTIPLY as the
                // type.
                int _type = Special_MULTIPLY;
                int _channel = 0;
                {
                this.Match(FORINITVAL);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_MULTIPLY();
            }
        }
        // $ANTLR end "Special_MULTIPLY"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_AND() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_AND() {
        }
        
        // $ANTLR start "Special_AND"
        [Antlr.Runtime.GrammarRule("Special_AND")]
        private void mSpecial_AND() {
            EnterRule_Special_AND();
            try {
                // EXPXOR is the matched code here. It also bounds a range in the string rule's
                // plain-character test.
                int _type = Special_AND;
                int _channel = 0;
                {
                this.Match(EXPXOR);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_AND();
            }
        }
        // $ANTLR end "Special_AND"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_PERIOD() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_PERIOD() {
        }
        
        // $ANTLR start "Special_PERIOD"
        [Antlr.Runtime.GrammarRule("Special_PERIOD")]
        private void mSpecial_PERIOD() {
            EnterRule_Special_PERIOD();
            try {
                // Consumes one FUNCINVOCATIONSTAT-coded character and records Special_PERIOD as
                // the type.
                int _type = Special_PERIOD;
                int _channel = 0;
                {
                this.Match(FUNCINVOCATIONSTAT);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_PERIOD();
            }
        }
        // $ANTLR end "Special_PERIOD"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_HASH() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_HASH() {
        }
        
        // $ANTLR start "Special_HASH"
        [Antlr.Runtime.GrammarRule("Special_HASH")]
        private void mSpecial_HASH() {
            EnterRule_Special_HASH();
            try {
                // EXPPREFIX is matched here and is also tested on its own in the string rule's
                // lookahead sets.
                int _type = Special_HASH;
                int _channel = 0;
                {
                this.Match(EXPPREFIX);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_HASH();
            }
        }
        // $ANTLR end "Special_HASH"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_EQUAL() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_EQUAL() {
        }
        
        // $ANTLR start "Special_EQUAL"
        [Antlr.Runtime.GrammarRule("Special_EQUAL")]
        private void mSpecial_EQUAL() {
            EnterRule_Special_EQUAL();
            try {
                // Consumes one Keyword_ANY_BIT-coded character and records Special_EQUAL as the
                // type.
                int _type = Special_EQUAL;
                int _channel = 0;
                {
                this.Match(Keyword_ANY_BIT);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_EQUAL();
            }
        }
        // $ANTLR end "Special_EQUAL"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_LESS() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_LESS() {
        }
        
        // $ANTLR start "Special_LESS"
        [Antlr.Runtime.GrammarRule("Special_LESS")]
        private void mSpecial_LESS() {
            EnterRule_Special_LESS();
            try {
                // Consumes one Keyword_ANY-coded character and records Special_LESS as the type.
                int _type = Special_LESS;
                int _channel = 0;
                {
                this.Match(Keyword_ANY);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_LESS();
            }
        }
        // $ANTLR end "Special_LESS"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_GREATER() {
        }
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_GREATER() {
        }
        
        // $ANTLR start "Special_GREATER"
        [Antlr.Runtime.GrammarRule("Special_GREATER")]
        private void mSpecial_GREATER() {
            EnterRule_Special_GREATER();
            try {
                // Consumes one Keyword_ANY_DATE-coded character and records Special_GREATER as the
                // type.
                int _type = Special_GREATER;
                int _channel = 0;
                {
                this.Match(Keyword_ANY_DATE);
                if (state.failed) return ;

                }
                state.type = _type;
                state.channel = _channel;
            }
            finally {
                LeaveRule_Special_GREATER();
            }
        }
        // $ANTLR end "Special_GREATER"
        
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void EnterRule_Special_NOT_USED() {
        }
        /// <summary>
        /// Empty trace hooks named for Special_NOT_USED; as with the others, any call to them
        /// compiles only when ANTLR_TRACE is defined.
        /// </summary>
        [System.Diagnostics.Conditional("ANTLR_TRACE")]
        protected virtual void LeaveRule_Special_NOT_USED() {
        }
    }
}
