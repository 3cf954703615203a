/*
 * Holds the follow sets for STgrammarParser as ANTLR BitSet objects, one per grammar element
 * position. Each field name joins the matched element, the word in, and the rule name, followed by
 * a number. Each set lists the token types that may come next after that element inside that rule.
 * In the ANTLR 3 runtime, sets of this kind are what Match and PushFollow take, so that on a
 * mismatch the parser can try a single-token insertion or deletion, or choose tokens to
 * resynchronise on. All sets are built together when the private Follow class is first used, and
 * every parser instance shares them. Many fields repeat the same array under different names.
 */
namespace RALROVO.SharkPLC.Compiler
{
  using System.Collections.Generic;
  using Antlr.Runtime;
  using Antlr.Runtime.Tree;
  using IList      = System.Collections.IList;
  using ArrayList  = System.Collections.ArrayList;

  using IDictionary    = System.Collections.IDictionary;
  using Hashtable      = System.Collections.Hashtable;

  using RALROVO.SharkPLC.ImageParser;

public partial class STgrammarParser : Antlr.Runtime.Parser
{
    /// <summary>
    /// Static nested class reachable only from STgrammarParser, including its other partial parts.
    /// Its field initialisers run once, before the first field is read. The fields are readonly,
    /// but a BitSet can still be changed in place through its own methods, and any such change
    /// would reach every parser instance and every rule that reads the field. Each ulong[] gives
    /// 64-bit words: bit i of word w stands for element 64*w+i. Arrays of one to four words differ
    /// only in how far their membership reaches.
    /// </summary>
    private static class Follow {
        /// <summary>
        /// The set after TEST_LIT in test_lexer fills all four words and matches no other array in
        /// this class, so nothing else shares its contents.
        /// </summary>
        public static readonly BitSet _TEST_LIT_in_test_lexer1073 = new BitSet(new ulong[]{0x0010000000000002UL,0x0000000000004000UL,0xfc00000000000400UL,0x001004400000017eUL});
        /// <summary>
        /// _IDENTIFIER_in_qualifiedIdentifier1220 holds an identical array, so the same choices are
        /// open after the first name part and after every later part. Next to the word-zero bit
        /// found in the shared one-word set, this array has one bit in the fourth word, which lets
        /// the rule go on instead of stopping.
        /// </summary>
        public static readonly BitSet _IDENTIFIER_in_qualifiedIdentifier1211 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010000000000000UL});
        /// <summary>
        /// One-word array whose only member sits in word zero. The same contents follow
        /// Special_COMMA in commaSeparatedIdentifierList, Special_HASH in both enumerated-value
        /// rules, Keyword_METHOD, every variableFlagSpec position, and other positions that the
        /// field names place just before an identifier. These fields hold equal sets but are
        /// separate objects.
        /// </summary>
        public static readonly BitSet _Special_PERIOD_in_qualifiedIdentifier1216 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _IDENTIFIER_in_qualifiedIdentifier1220 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010000000000000UL});
        /// <summary>
        /// This one-word array is the shared one-word set. It appears at the last element named in
        /// many rules below, for example every keyword alternative of the type-name rules, so any
        /// of those positions may be read as ending its rule.
        /// </summary>
        public static readonly BitSet _IDENTIFIER_in_simpleIdentifier1243 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// _simpleIdentifier_in_commaSeparatedIdentifierList1274 has an identical array, so a list
        /// element is followed by the same choices whether it came first or after a comma. The
        /// fourth-word bit here comes back in the list rules for structure and array initial
        /// values, index access, parameter assignments and case lists.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_commaSeparatedIdentifierList1265 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        public static readonly BitSet _Special_COMMA_in_commaSeparatedIdentifierList1270 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _simpleIdentifier_in_commaSeparatedIdentifierList1274 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        /// <summary>
        /// The eight keyword alternatives of datetimeTypeName, from TIME through LTIME_OF_DAY, all
        /// carry the shared one-word set. Which keyword matched does not change what may follow.
        /// </summary>
        public static readonly BitSet _Keyword_TIME_in_datetimeTypeName1311 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_DATE_in_datetimeTypeName1316 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_DATE_AND_TIME_in_datetimeTypeName1321 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_TIME_OF_DAY_in_datetimeTypeName1326 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LTIME_in_datetimeTypeName1334 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LDATE_in_datetimeTypeName1339 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LDATE_AND_TIME_in_datetimeTypeName1344 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LTIME_OF_DAY_in_datetimeTypeName1349 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// STRING and WSTRING in stringTypeName share the same one-word set, so both spellings lead
        /// to identical follow behaviour.
        /// </summary>
        public static readonly BitSet _Keyword_STRING_in_stringTypeName1378 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_WSTRING_in_stringTypeName1383 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The five keyword alternatives of bitStringTypeName, from BYTE through BOOL, each carry
        /// the shared one-word set. Where a rule reuses bitStringTypeName, such as
        /// bitstringLiteral, the follow set is the one given at that reuse site and not this one.
        /// </summary>
        public static readonly BitSet _Keyword_BYTE_in_bitStringTypeName1412 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_WORD_in_bitStringTypeName1417 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_DWORD_in_bitStringTypeName1423 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LWORD_in_bitStringTypeName1428 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_BOOL_in_bitStringTypeName1433 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// USINT, UINT, UDINT and ULINT end unsignedIntegerTypeName with the shared one-word set.
        /// The four signed keywords in the next group do the same.
        /// </summary>
        public static readonly BitSet _Keyword_USINT_in_unsignedIntegerTypeName1462 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_UINT_in_unsignedIntegerTypeName1467 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_UDINT_in_unsignedIntegerTypeName1472 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_ULINT_in_unsignedIntegerTypeName1477 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_SINT_in_signedIntegerTypeName1504 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_INT_in_signedIntegerTypeName1509 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_DINT_in_signedIntegerTypeName1514 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LINT_in_signedIntegerTypeName1519 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// integerTypeName, numericTypeName, elementaryTypeName and nongenericTypeName each pick
        /// one sub-rule, and every one of those positions carries only the shared one-word set.
        /// What really follows a type name comes from the site that invokes these rules.
        /// </summary>
        public static readonly BitSet _unsignedIntegerTypeName_in_integerTypeName1548 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _signedIntegerTypeName_in_integerTypeName1557 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// REAL and LREAL close realTypeName with the shared one-word set. Inside realLiteral a
        /// different set applies to realTypeName, because a hash sign must come next there.
        /// </summary>
        public static readonly BitSet _Keyword_REAL_in_realTypeName1578 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_LREAL_in_realTypeName1583 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _integerTypeName_in_numericTypeName1609 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _realTypeName_in_numericTypeName1618 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _numericTypeName_in_elementaryTypeName1636 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _bitStringTypeName_in_elementaryTypeName1645 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _stringTypeName_in_elementaryTypeName1654 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _datetimeTypeName_in_elementaryTypeName1663 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _elementaryTypeName_in_nongenericTypeName1681 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _qualifiedIdentifier_in_nongenericTypeName1689 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Special_PLUS and Special_MINUS in real hold identical arrays whose only bit is in word
        /// three. Words zero to two are zero only so that the bit lands in the fourth word. The
        /// signed-integer pair further down uses a different fourth-word bit, so a sign is followed
        /// by a different token in each of the two rules.
        /// </summary>
        public static readonly BitSet _Special_PLUS_in_real1715 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000000000080UL});
        public static readonly BitSet _Special_MINUS_in_real1719 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000000000080UL});
        /// <summary>
        /// The real literal token ends the real rule with the shared one-word set. Each alternative
        /// of hexInteger, octalInteger, binaryInteger and unsignedInteger below does the same.
        /// </summary>
        public static readonly BitSet _Literal_REAL_in_real1727 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_HEXINTEGER_in_hexInteger1746 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_OCTINTEGER_in_octalInteger1765 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_BININTEGER_in_binaryInteger1782 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_INTEGER_in_unsignedInteger1799 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// PLUS and MINUS in signedInteger share this array, and its single fourth-word bit is the
        /// same one found in _Special_L_BRACKET_in_stringTypeSpecification2938. After a sign, and
        /// after that bracket, exactly one token type is accepted.
        /// </summary>
        public static readonly BitSet _Special_PLUS_in_signedInteger1819 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000000000001UL});
        public static readonly BitSet _Special_MINUS_in_signedInteger1823 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000000000001UL});
        public static readonly BitSet _unsignedInteger_in_signedInteger1831 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The six alternatives of dateTime and the two of duration each carry the shared one-word
        /// set, so the literal kinds differ only in which token is matched.
        /// </summary>
        public static readonly BitSet _Literal_DATE_AND_TIME_in_dateTime1862 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_DATE_in_dateTime1872 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_TIME_OF_DAY_in_dateTime1883 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_LDATE_AND_TIME_in_dateTime1893 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_LDATE_in_dateTime1903 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_LTIME_OF_DAY_in_dateTime1914 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_DURATION_in_duration1945 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_LDURATION_in_duration1955 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Literal_CHARACTER_STRING_in_characterString1978 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// datetimeLiteral and stringLiteral wrap single sub-rules, and their positions carry the
        /// shared one-word set, like the other wrapper rules.
        /// </summary>
        public static readonly BitSet _dateTime_in_datetimeLiteral1995 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _duration_in_datetimeLiteral2012 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _characterString_in_stringLiteral2036 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// This array has one bit in word three. It is identical to the sets after realTypeName in
        /// realLiteral, integerTypeName in integerLiteral, and qualifiedIdentifier in both
        /// enumerated-value rules. In each of those rules the next element named is Special_HASH,
        /// so each of the five positions admits exactly one token type.
        /// </summary>
        public static readonly BitSet _bitStringTypeName_in_bitstringLiteral2067 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000040000000000UL});
        /// <summary>
        /// Set after the hash in bitstringLiteral, with bits in words two and three. The four
        /// alternatives that follow it, unsignedInteger, binaryInteger, octalInteger and
        /// hexInteger, then close with the shared one-word set.
        /// </summary>
        public static readonly BitSet _Special_HASH_in_bitstringLiteral2069 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x8400000000000000UL,0x0000000000000041UL});
        public static readonly BitSet _unsignedInteger_in_bitstringLiteral2074 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _binaryInteger_in_bitstringLiteral2082 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _octalInteger_in_bitstringLiteral2089 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _hexInteger_in_bitstringLiteral2096 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// TRUE and FALSE in bitstringLiteral close with the shared one-word set, like the numeric
        /// forms after the hash.
        /// </summary>
        public static readonly BitSet _Keyword_TRUE_in_bitstringLiteral2114 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_FALSE_in_bitstringLiteral2130 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// realLiteral has several alternatives: a bare real, a type name with a hash and a real,
        /// an IDENTIFIER, and IDENTIFIER preceded by PLUS or MINUS. Each alternative's last element
        /// carries the shared one-word set.
        /// </summary>
        public static readonly BitSet _real_in_realLiteral2157 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _realTypeName_in_realLiteral2174 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000040000000000UL});
        /// <summary>
        /// The hash in realLiteral has its own four-word set, unlike the hash sets of the other
        /// literal rules. It has a word-zero bit matching the identifier-leading set, along with
        /// fourth-word bits, so more than one kind of token may follow it here.
        /// </summary>
        public static readonly BitSet _Special_HASH_in_realLiteral2176 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000080UL});
        public static readonly BitSet _real_in_realLiteral2195 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _IDENTIFIER_in_realLiteral2221 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Special_PLUS and Special_MINUS in realLiteral reuse the identifier-leading one-word
        /// array, and the IDENTIFIER after each sign closes with the shared one-word set.
        /// </summary>
        public static readonly BitSet _Special_PLUS_in_realLiteral2239 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _IDENTIFIER_in_realLiteral2242 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_MINUS_in_realLiteral2262 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _IDENTIFIER_in_realLiteral2264 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _integerTypeName_in_integerLiteral2301 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000040000000000UL});
        /// <summary>
        /// The hash in integerLiteral holds every bit of the bitstringLiteral hash set plus two
        /// more in word three. Those two extra bits are the same pair that makes up the
        /// add-operator set after mulExpression, and they also appear in the subrange-start sets.
        /// </summary>
        public static readonly BitSet _Special_HASH_in_integerLiteral2303 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x8400000000000000UL,0x0020800000000041UL});
        public static readonly BitSet _signedInteger_in_integerLiteral2310 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _binaryInteger_in_integerLiteral2317 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _octalInteger_in_integerLiteral2324 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _hexInteger_in_integerLiteral2331 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// signedIntegerLiteral wraps one sub-rule and closes with the shared one-word set.
        /// constant's five alternatives, listed next, do the same.
        /// </summary>
        public static readonly BitSet _signedInteger_in_signedIntegerLiteral2357 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _integerLiteral_in_constant2379 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _realLiteral_in_constant2383 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _bitstringLiteral_in_constant2387 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _stringLiteral_in_constant2391 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _datetimeLiteral_in_constant2395 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// enumeratedValue and enumeratedValueWithUnknownTypeAllowed hold matching sets at their
        /// qualifiedIdentifier, hash and simpleIdentifier positions. The two rules therefore
        /// recover the same way despite their different names.
        /// </summary>
        public static readonly BitSet _qualifiedIdentifier_in_enumeratedValue2421 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000040000000000UL});
        public static readonly BitSet _Special_HASH_in_enumeratedValue2423 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _simpleIdentifier_in_enumeratedValue2427 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _qualifiedIdentifier_in_enumeratedValueWithUnknownTypeAllowed2460 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000040000000000UL});
        public static readonly BitSet _Special_HASH_in_enumeratedValueWithUnknownTypeAllowed2464 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _simpleIdentifier_in_enumeratedValueWithUnknownTypeAllowed2470 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The set after the first signedIntegerLiteral in subrange has a single fourth-word bit
        /// that no other field in this class holds. This is the only place where that one token
        /// type is the one expected next.
        /// </summary>
        public static readonly BitSet _signedIntegerLiteral_in_subrange2507 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000004000000000UL});
        /// <summary>
        /// Identical to the sets after Special_L_PAREN in subrangeTypeSpecification and after
        /// Special_L_BRACKET and Special_COMMA in arrayTypeSpecification. Each of these precedes a
        /// subrange or signed integer literal, so one start set serves all of them.
        /// </summary>
        public static readonly BitSet _Special_DOUBLE_PERIOD_in_subrange2509 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _signedIntegerLiteral_in_subrange2513 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// initialValue picks one of three sub-rules and simpleInitialValue one of two, and every
        /// such position closes with the shared one-word set.
        /// </summary>
        public static readonly BitSet _simpleInitialValue_in_initialValue2560 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _structureInitialValue_in_initialValue2564 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _arrayInitalValue_in_initialValue2568 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _enumeratedValueWithUnknownTypeAllowed_in_simpleInitialValue2579 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _constant_in_simpleInitialValue2583 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The opening parenthesis of structureInitialValue reuses the identifier-leading set, and
        /// only that one token type may begin a field initialiser here.
        /// </summary>
        public static readonly BitSet _Special_L_PAREN_in_structureInitialValue2612 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// _structureFieldInitialValue_in_structureInitialValue2624 has an identical array. Its
        /// fourth word ORs the list-element bit seen in commaSeparatedIdentifierList with the bit
        /// in _initialValue_in_arrayFieldInitialValue2757, so after a field value the set admits
        /// exactly those two token types.
        /// </summary>
        public static readonly BitSet _structureFieldInitialValue_in_structureInitialValue2616 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000800000000UL});
        public static readonly BitSet _Special_COMMA_in_structureInitialValue2620 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _structureFieldInitialValue_in_structureInitialValue2624 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000800000000UL});
        public static readonly BitSet _Special_R_PAREN_in_structureInitialValue2628 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _simpleIdentifier_in_structureFieldInitialValue2657 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        /// <summary>
        /// A large four-word set. The same array follows the opening bracket and each comma in
        /// arrayInitalValue, the opening parenthesis in arrayFieldInitialValue, and every
        /// Special_ASSIGN that the field names place just before initialValue. This is where any
        /// initial value may begin.
        /// </summary>
        public static readonly BitSet _Special_ASSIGN_in_structureFieldInitialValue2659 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_structureFieldInitialValue2661 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_L_BRACKET_in_arrayInitalValue2686 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        /// <summary>
        /// _arrayFieldInitialValue_in_arrayInitalValue2698 holds this array too, and so do both
        /// subrange positions in arrayTypeSpecification. Its fourth word ORs the comma bit with the
        /// bit found after unsignedInteger in stringTypeSpecification.
        /// </summary>
        public static readonly BitSet _arrayFieldInitialValue_in_arrayInitalValue2690 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000800000000UL});
        public static readonly BitSet _Special_COMMA_in_arrayInitalValue2694 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _arrayFieldInitialValue_in_arrayInitalValue2698 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000800000000UL});
        public static readonly BitSet _Special_R_BRACKET_in_arrayInitalValue2703 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// An array field value given as a plain initialValue closes with the shared one-word set.
        /// The other alternative, unsignedInteger followed by parentheses, is covered by the fields
        /// that follow.
        /// </summary>
        public static readonly BitSet _initialValue_in_arrayFieldInitialValue2730 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// This single fourth-word bit is also the set after integerTypeName in
        /// subrangeTypeSpecification, and in both cases the next element named is Special_L_PAREN.
        /// </summary>
        public static readonly BitSet _unsignedInteger_in_arrayFieldInitialValue2753 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000400000000000UL});
        public static readonly BitSet _Special_L_PAREN_in_arrayFieldInitialValue2755 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        /// <summary>
        /// The set after initialValue inside the parentheses has only the bit that the field names
        /// place before a closing parenthesis. The same array is used before the Special_R_PAREN
        /// positions in subrangeTypeSpecification, enumeratedTypeSpecification, paramAssignments
        /// and primaryExpression.
        /// </summary>
        public static readonly BitSet _initialValue_in_arrayFieldInitialValue2757 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Special_R_PAREN_in_arrayFieldInitialValue2759 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The eight alternatives of typeSpecification each close with the shared one-word set.
        /// Callers such as varsDeclaration and typeLED0 supply the set that really applies after a
        /// type.
        /// </summary>
        public static readonly BitSet _stringTypeSpecification_in_typeSpecification2792 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _subrangeTypeSpecification_in_typeSpecification2798 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _derivedTypeSpecification_in_typeSpecification2804 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _arrayTypeSpecification_in_typeSpecification2810 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _structureTypeSpecification_in_typeSpecification2816 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _enumeratedTypeSpecification_in_typeSpecification2821 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _referenceTypeSpecification_in_typeSpecification2826 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _pointerTypeSpecification_in_typeSpecification2831 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Two bits: the word-zero bit of the shared one-word set and the fourth-word bit seen
        /// before each Special_ASSIGN. After the type part the rule may stop or take an initial
        /// value. The same array is used after the type parts of the subrange, string, enumerated,
        /// array, reference and pointer specifications.
        /// </summary>
        public static readonly BitSet _nongenericTypeName_in_derivedTypeSpecification2845 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_derivedTypeSpecification2849 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_derivedTypeSpecification2851 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// subrangeTypeSpecification steps through integerTypeName, L_PAREN, subrange, R_PAREN, an
        /// optional ASSIGN and initialValue, and each step's set admits only the next element in
        /// that order.
        /// </summary>
        public static readonly BitSet _integerTypeName_in_subrangeTypeSpecification2893 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000400000000000UL});
        public static readonly BitSet _Special_L_PAREN_in_subrangeTypeSpecification2895 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _subrange_in_subrangeTypeSpecification2897 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Special_R_PAREN_in_subrangeTypeSpecification2899 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_subrangeTypeSpecification2903 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_subrangeTypeSpecification2905 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The same single fourth-word bit follows Keyword_ARRAY in arrayTypeSpecification. Both
        /// rules expect the same opening bracket token next.
        /// </summary>
        public static readonly BitSet _stringTypeName_in_stringTypeSpecification2936 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000200000000000UL});
        public static readonly BitSet _Special_L_BRACKET_in_stringTypeSpecification2938 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000000000001UL});
        /// <summary>
        /// The single fourth-word bit here is the one that sits before the closing bracket in
        /// arrayTypeSpecification, postfixOperExpression index access and arrayInitalValue.
        /// </summary>
        public static readonly BitSet _unsignedInteger_in_stringTypeSpecification2942 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000000000000UL});
        public static readonly BitSet _Special_R_BRACKET_in_stringTypeSpecification2944 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_stringTypeSpecification2948 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_stringTypeSpecification2950 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The opening parenthesis of an enumerated type reuses the identifier-leading set, and
        /// commaSeparatedIdentifierList then supplies the names.
        /// </summary>
        public static readonly BitSet _Special_L_PAREN_in_enumeratedTypeSpecification2987 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _commaSeparatedIdentifierList_in_enumeratedTypeSpecification2991 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Special_R_PAREN_in_enumeratedTypeSpecification2993 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_enumeratedTypeSpecification2997 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_enumeratedTypeSpecification2999 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// arrayTypeSpecification runs ARRAY, bracketed subranges separated by commas, R_BRACKET,
        /// OF, a type name, and an optional ASSIGN with initialValue. The optional tail works the
        /// same way as in the other type specifications.
        /// </summary>
        public static readonly BitSet _Keyword_ARRAY_in_arrayTypeSpecification3040 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000200000000000UL});
        public static readonly BitSet _Special_L_BRACKET_in_arrayTypeSpecification3042 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _subrange_in_arrayTypeSpecification3046 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000800000000UL});
        public static readonly BitSet _Special_COMMA_in_arrayTypeSpecification3049 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _subrange_in_arrayTypeSpecification3053 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000800000000UL});
        /// <summary>
        /// The set after the closing bracket has one word-two bit. The same array sits after
        /// orExpression in caseStatement, where Keyword_OF is the next element named too.
        /// </summary>
        public static readonly BitSet _Special_R_BRACKET_in_arrayTypeSpecification3057 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000020UL});
        /// <summary>
        /// Four-word set identical to the ones after REFERENCE, POINTER, and the colons before a
        /// return type in interfaceMethodDeclaration, methodDefinition and functionLED. In every
        /// case a nongenericTypeName is expected next.
        /// </summary>
        public static readonly BitSet _Keyword_OF_in_arrayTypeSpecification3059 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        public static readonly BitSet _nongenericTypeName_in_arrayTypeSpecification3063 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_arrayTypeSpecification3068 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_arrayTypeSpecification3070 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// REFERENCE and POINTER specifications follow one pattern: keyword, type name, optional
        /// ASSIGN, initialValue. Their four follow sets match their counterparts in the other rule
        /// field for field.
        /// </summary>
        public static readonly BitSet _Keyword_REFERENCE_in_referenceTypeSpecification3102 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        public static readonly BitSet _nongenericTypeName_in_referenceTypeSpecification3106 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_referenceTypeSpecification3109 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_referenceTypeSpecification3111 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_POINTER_in_pointerTypeSpecification3139 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        public static readonly BitSet _nongenericTypeName_in_pointerTypeSpecification3143 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_pointerTypeSpecification3146 = new BitSet(new ulong[]{0x0010000000000000UL,0x9840100000050500UL,0xfc80027200804000UL,0x0020e000000001dfUL});
        public static readonly BitSet _initialValue_in_pointerTypeSpecification3148 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Keyword_STRUCT and each structureFieldSpec share one two-word array. After the keyword,
        /// and again after every field spec, the same choices are open: another field name or the
        /// closing keyword.
        /// </summary>
        public static readonly BitSet _Keyword_STRUCT_in_structureTypeSpecification3185 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000004000000000UL});
        public static readonly BitSet _structureFieldSpec_in_structureTypeSpecification3187 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000004000000000UL});
        public static readonly BitSet _Keyword_END_STRUCT_in_structureTypeSpecification3190 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The single fourth-word bit here is shared with the sets after
        /// commaSeparatedIdentifierList in varsDeclaration, simpleIdentifier in functionLED,
        /// simpleIdentifier in typeLED0 and caseList in caseSubStatement. Each of these is followed
        /// by Special_COLON.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_structureFieldSpec3226 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000400000000UL});
        /// <summary>
        /// The colon in structureFieldSpec opens a different set from the colons in varsDeclaration
        /// and typeLED0. It differs in word two and in the fourth word, so a field may start with
        /// slightly different tokens than a variable or named type.
        /// </summary>
        public static readonly BitSet _Special_COLON_in_structureFieldSpec3230 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c540UL,0x01800270c180c100UL,0x0400400000000000UL});
        /// <summary>
        /// The seven type-specification alternatives in structureFieldSpec all share this array. It
        /// is also the one before each Special_SEMICOLON that ends a statement kind in statement
        /// and usingStatement.
        /// </summary>
        public static readonly BitSet _derivedTypeSpecification_in_structureFieldSpec3243 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _stringTypeSpecification_in_structureFieldSpec3255 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _arrayTypeSpecification_in_structureFieldSpec3267 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _subrangeTypeSpecification_in_structureFieldSpec3280 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _enumeratedTypeSpecification_in_structureFieldSpec3293 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _referenceTypeSpecification_in_structureFieldSpec3305 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _pointerTypeSpecification_in_structureFieldSpec3318 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_structureFieldSpec3332 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// interfaceMethodDeclaration runs METHOD, a name, an optional colon with type, var groups,
        /// and END_METHOD.
        /// </summary>
        public static readonly BitSet _Keyword_METHOD_in_interfaceMethodDeclaration3370 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// This set equals the one after nongenericTypeName in the same rule plus the colon bit, so
        /// whatever may follow the type may also come right after the name.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_interfaceMethodDeclaration3374 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000080000000UL,0x000be40000000000UL,0x0000000400000000UL});
        public static readonly BitSet _Special_COLON_in_interfaceMethodDeclaration3377 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        /// <summary>
        /// _varGroupDeclaration_in_interfaceMethodDeclaration3385 has an identical array, so after
        /// the type and after each var group the same choices remain open.
        /// </summary>
        public static readonly BitSet _nongenericTypeName_in_interfaceMethodDeclaration3381 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000080000000UL,0x000be40000000000UL});
        public static readonly BitSet _varGroupDeclaration_in_interfaceMethodDeclaration3385 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000080000000UL,0x000be40000000000UL});
        public static readonly BitSet _Keyword_END_METHOD_in_interfaceMethodDeclaration3388 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// This set is the identifier-leading bit plus one word-two bit that also sits after
        /// Keyword_FUNCTION_BLOCK. That second bit is what lets the following Keyword_VIRTUAL be
        /// optional in both rules.
        /// </summary>
        public static readonly BitSet _Keyword_METHOD_in_methodDefinition3426 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000000000UL,0x0010000000000000UL});
        public static readonly BitSet _Keyword_VIRTUAL_in_methodDefinition3429 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// Equal to the set after nongenericTypeName in methodDefinition, plus the colon bit, so
        /// the return type part may be skipped.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_methodDefinition3439 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540080050d00UL,0xfeabe67224894082UL,0x0420c004000001dfUL});
        public static readonly BitSet _Special_COLON_in_methodDefinition3442 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        /// <summary>
        /// _varGroupDeclaration_in_methodDefinition3450 holds an identical array. From the type
        /// onward, var groups and statements may both come next.
        /// </summary>
        public static readonly BitSet _nongenericTypeName_in_methodDefinition3446 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540080050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _varGroupDeclaration_in_methodDefinition3450 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540080050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// Same as the set after varGroupDeclaration except for the word-two bits found in
        /// _nongenericTypeName_in_interfaceMethodDeclaration3381. Once statements have started,
        /// those choices are no longer in the set.
        /// </summary>
        public static readonly BitSet _statement_in_methodDefinition3454 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540080050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_METHOD_in_methodDefinition3459 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The sets after INIT and after each statement are identical. The set is the
        /// statement-list start set used after THEN, DO, ELSE and REPEAT, plus one extra word-one
        /// bit of its own.
        /// </summary>
        public static readonly BitSet _Keyword_INIT_in_initBlockDefinition3503 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540020050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statement_in_initBlockDefinition3505 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540020050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_INIT_in_initBlockDefinition3508 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Same pattern as the init block, but the extra word-one bit is different. In the same
        /// way, the statement sets of methodDefinition, functionLED, programLED and
        /// functionBlockLED each add their own single bit to that start set.
        /// </summary>
        public static readonly BitSet _Keyword_FINISH_in_finishBlockDefinition3546 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000850d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statement_in_finishBlockDefinition3548 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000850d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_FINISH_in_finishBlockDefinition3551 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// variableModifierSpec and variableFlagSpec each close their keyword alternatives with the
        /// shared one-word set.
        /// </summary>
        public static readonly BitSet _Keyword_R_EDGE_in_variableModifierSpec3581 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_F_EDGE_in_variableModifierSpec3587 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_RETAIN_in_variableFlagSpec3611 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_NON_RETAIN_in_variableFlagSpec3619 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_CONSTANT_in_variableFlagSpec3627 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// varsDeclaration runs an identifier list, a colon, a typeSpecification, an optional
        /// modifier and a semicolon.
        /// </summary>
        public static readonly BitSet _commaSeparatedIdentifierList_in_varsDeclaration3647 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000400000000UL});
        public static readonly BitSet _Special_COLON_in_varsDeclaration3649 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c540UL,0x01800270c380c100UL,0x0000400000000000UL});
        /// <summary>
        /// Holds the semicolon bit of the set after variableModifierSpec plus one bit each in words
        /// one and two, so a modifier may come before the semicolon or be left out.
        /// </summary>
        public static readonly BitSet _typeSpecification_in_varsDeclaration3651 = new BitSet(new ulong[]{0x0000000000000000UL,0x0002000000000000UL,0x0000000000100000UL,0x0400000000000000UL});
        public static readonly BitSet _variableModifierSpec_in_varsDeclaration3653 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_varsDeclaration3656 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Each of the seven VAR_* keywords in varGroupDeclaration shares this array. It is the
        /// identifier-leading bit plus one bit in word one and two in word two, so an optional flag
        /// may come before the first declaration.
        /// </summary>
        public static readonly BitSet _Keyword_VAR_INPUT_in_varGroupDeclaration3696 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        /// <summary>
        /// After a variableFlagSpec, each group's set admits only the identifier-leading bit, so a
        /// flag must be followed by a declaration.
        /// </summary>
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3698 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// Identical for all seven groups: the identifier bit plus one word-one bit. After each
        /// declaration, either another declaration or the group's END_VAR may come.
        /// </summary>
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3705 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        /// <summary>
        /// Every END_VAR position of the seven groups closes with the shared one-word set, so the
        /// groups differ only in their opening keyword.
        /// </summary>
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3711 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_OUTPUT_in_varGroupDeclaration3717 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3719 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3726 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3732 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_in_varGroupDeclaration3738 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3740 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3747 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3753 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_IN_OUT_in_varGroupDeclaration3759 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3761 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3768 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3774 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_EXTERNAL_in_varGroupDeclaration3780 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3782 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3789 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3795 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_GLOBAL_in_varGroupDeclaration3801 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3803 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3810 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3816 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_VAR_TEMP_in_varGroupDeclaration3822 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000002000UL,0x0000000000040008UL});
        public static readonly BitSet _variableFlagSpec_in_varGroupDeclaration3824 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _varsDeclaration_in_varGroupDeclaration3831 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000010000000000UL});
        public static readonly BitSet _Keyword_END_VAR_in_varGroupDeclaration3837 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// functionLED runs FUNCTION, a name, a colon, a type, var groups, statements and
        /// END_FUNCTION. Each position's set admits the next element in that order.
        /// </summary>
        public static readonly BitSet _Keyword_FUNCTION_in_functionLED3885 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _simpleIdentifier_in_functionLED3889 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000400000000UL});
        public static readonly BitSet _Special_COLON_in_functionLED3891 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c500UL,0x01800270c1804000UL});
        /// <summary>
        /// _varGroupDeclaration_in_functionLED3898 holds an identical array. Var groups and
        /// statements may follow the type and each var group alike.
        /// </summary>
        public static readonly BitSet _nongenericTypeName_in_functionLED3895 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540002050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _varGroupDeclaration_in_functionLED3898 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540002050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statement_in_functionLED3902 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540002050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_FUNCTION_in_functionLED3906 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// programLED runs PROGRAM, a name, var groups, optional init and finish blocks, statements
        /// and END_PROGRAM.
        /// </summary>
        public static readonly BitSet _Keyword_PROGRAM_in_programLED3946 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// _varGroupDeclaration_in_programLED3953 has an identical array, so var groups, blocks and
        /// statements may all follow the name.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_programLED3950 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740200050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _varGroupDeclaration_in_programLED3953 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740200050d00UL,0xfeabe67224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// Shared with _finishBlockDefinition_in_programLED3961. Word two lacks the bits that the
        /// name and var-group positions have, so no further var group is admitted after a block.
        /// </summary>
        public static readonly BitSet _initBlockDefinition_in_programLED3958 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740200050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _finishBlockDefinition_in_programLED3961 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740200050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// Differs from the block sets by two word-one bits. Once statements have begun, those two
        /// choices are dropped and the block positions no longer apply.
        /// </summary>
        public static readonly BitSet _statement_in_programLED3966 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540200050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_PROGRAM_in_programLED3970 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_INTERFACE_in_interfaceLED4015 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// The word-one bit not found after the extended qualifiedIdentifier is the same one that
        /// separates _simpleIdentifier_in_functionBlockLED4169 from
        /// _qualifiedIdentifier_in_functionBlockLED4178.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_interfaceLED4019 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000080040000000UL,0x0000000000000001UL});
        public static readonly BitSet _Keyword_EXTENDS_in_interfaceLED4022 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// _qualifiedIdentifier_in_interfaceLED4035 holds an identical array that includes the
        /// comma bit, so any number of extended names may be listed.
        /// </summary>
        public static readonly BitSet _qualifiedIdentifier_in_interfaceLED4026 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000040000000UL,0x0000000000000001UL,0x0000000800000000UL});
        public static readonly BitSet _Special_COMMA_in_interfaceLED4031 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _qualifiedIdentifier_in_interfaceLED4035 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000040000000UL,0x0000000000000001UL,0x0000000800000000UL});
        /// <summary>
        /// Equal to the extended-name set without the comma bit. After a method declaration only
        /// another method or END_INTERFACE fits.
        /// </summary>
        public static readonly BitSet _interfaceMethodDeclaration_in_interfaceLED4047 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000040000000UL,0x0000000000000001UL});
        public static readonly BitSet _Keyword_END_INTERFACE_in_interfaceLED4051 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// typeLED0 is a name, a colon and a typeSpecification. Its colon set matches the colon set
        /// in varsDeclaration.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_typeLED04080 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000400000000UL});
        public static readonly BitSet _Special_COLON_in_typeLED04082 = new BitSet(new ulong[]{0x0010000000000000UL,0xfe4000000005c540UL,0x01800270c380c100UL,0x0000400000000000UL});
        public static readonly BitSet _typeSpecification_in_typeLED04084 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_TYPE_in_typeLED4120 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// _typeLED0_in_typeLED4127 holds an identical array: one word-one bit plus the semicolon
        /// bit. After each typeLED0 the rule may close or go on.
        /// </summary>
        public static readonly BitSet _typeLED0_in_typeLED4122 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000008000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_typeLED4125 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _typeLED0_in_typeLED4127 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000008000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        /// <summary>
        /// The semicolon's set has only the word-one bit, with no word-zero identifier bit. After
        /// this final semicolon the set does not admit another typeLED0.
        /// </summary>
        public static readonly BitSet _Special_SEMICOLON_in_typeLED4131 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000008000000000UL});
        public static readonly BitSet _Keyword_END_TYPE_in_typeLED4134 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// functionBlockLED starts with FUNCTION_BLOCK and an optional VIRTUAL. The first set
        /// matches the one after METHOD in methodDefinition.
        /// </summary>
        public static readonly BitSet _Keyword_FUNCTION_BLOCK_in_functionBlockLED4158 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000000000UL,0x0010000000000000UL});
        public static readonly BitSet _Keyword_VIRTUAL_in_functionBlockLED4161 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// Each optional part of the header uses up bits from the set. After EXTENDS one word-one
        /// bit is gone, and after the IMPLEMENTS list another one is gone.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_functionBlockLED4169 = new BitSet(new ulong[]{0x0810000000000000UL,0x98787c0004050d00UL,0xfeabe67224894083UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_EXTENDS_in_functionBlockLED4174 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _qualifiedIdentifier_in_functionBlockLED4178 = new BitSet(new ulong[]{0x0810000000000000UL,0x9878740004050d00UL,0xfeabe67224894083UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_IMPLEMENTS_in_functionBlockLED4185 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// _qualifiedIdentifier_in_functionBlockLED4198 holds an identical array that includes the
        /// comma bit, so several implemented names may be listed. The set after a var group is this
        /// same array without the comma bit.
        /// </summary>
        public static readonly BitSet _qualifiedIdentifier_in_functionBlockLED4189 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfeabe67224894083UL,0x0420c008000001dfUL});
        public static readonly BitSet _Special_COMMA_in_functionBlockLED4194 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _qualifiedIdentifier_in_functionBlockLED4198 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfeabe67224894083UL,0x0420c008000001dfUL});
        public static readonly BitSet _varGroupDeclaration_in_functionBlockLED4208 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfeabe67224894083UL,0x0420c000000001dfUL});
        /// <summary>
        /// The set after methodDefinition lacks the word-two bits that the var-group set has, so
        /// var groups may not follow methods.
        /// </summary>
        public static readonly BitSet _methodDefinition_in_functionBlockLED4212 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfea0027224894083UL,0x0420c000000001dfUL});
        /// <summary>
        /// Shared with _finishBlockDefinition_in_functionBlockLED4220, and it loses the lowest
        /// word-two bit that the method set still has. After an init or finish block, no further
        /// methods are admitted.
        /// </summary>
        public static readonly BitSet _initBlockDefinition_in_functionBlockLED4217 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _finishBlockDefinition_in_functionBlockLED4220 = new BitSet(new ulong[]{0x0810000000000000UL,0x9868740004050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// The statement set drops the same two word-one bits as in programLED, so blocks do not
        /// come after statements.
        /// </summary>
        public static readonly BitSet _statement_in_functionBlockLED4225 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540004050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _Keyword_END_FUNCTION_BLOCK_in_functionBlockLED4230 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// usingStatement is USING, a qualifiedIdentifier and a semicolon, and the name's set has
        /// only the semicolon bit.
        /// </summary>
        public static readonly BitSet _Keyword_USING_in_usingStatement4287 = new BitSet(new ulong[]{0x0010000000000000UL});
        public static readonly BitSet _qualifiedIdentifier_in_usingStatement4291 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_usingStatement4293 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The six alternatives of led each close with the shared one-word set. The set that
        /// applies after a led comes from nleds or compilationUnit.
        /// </summary>
        public static readonly BitSet _functionLED_in_led4315 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _functionBlockLED_in_led4319 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _interfaceLED_in_led4323 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _typeLED_in_led4327 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _programLED_in_led4331 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _varGroupDeclaration_in_led4335 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// nleds opens with NAMESPACE and a simpleIdentifier.
        /// </summary>
        public static readonly BitSet _Keyword_NAMESPACE_in_nleds4359 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// Identical to the sets after led and after the nested nleds in the same rule. The field
        /// name places nleds inside nleds, so namespaces may nest, and items may repeat until
        /// END_NAMESPACE.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_nleds4363 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800100000000UL,0x000be40400000404UL});
        public static readonly BitSet _led_in_nleds4366 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800100000000UL,0x000be40400000404UL});
        public static readonly BitSet _nleds_in_nleds4370 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800100000000UL,0x000be40400000404UL});
        public static readonly BitSet _Keyword_END_NAMESPACE_in_nleds4375 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Equal to the sets after nleds and led in compilationUnit plus one word-two bit. That
        /// extra choice is open only after a usingStatement, so using lines come first.
        /// </summary>
        public static readonly BitSet _usingStatement_in_compilationUnit4416 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800000000000UL,0x000be50400000404UL});
        /// <summary>
        /// _led_in_compilationUnit4426 holds an identical array, so namespaces and top-level leds
        /// may be mixed in any order before EOF.
        /// </summary>
        public static readonly BitSet _nleds_in_compilationUnit4420 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800000000000UL,0x000be40400000404UL});
        public static readonly BitSet _led_in_compilationUnit4426 = new BitSet(new ulong[]{0x0000000000000000UL,0x0081800000000000UL,0x000be40400000404UL});
        public static readonly BitSet _EOF_in_compilationUnit4431 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The operator rules equExpressionType, compExpressionType, addExpressionType,
        /// mulExpressionType and unaryExpressionType each close their alternatives with the shared
        /// one-word set. The binary-expression rules supply what follows an operator.
        /// </summary>
        public static readonly BitSet _Special_EQUAL_in_equExpressionType4480 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_NOT_EQUAL_in_equExpressionType4489 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_LESS_in_compExpressionType4509 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_GREATER_in_compExpressionType4518 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_LESS_OR_EQUAL_in_compExpressionType4527 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_GREATER_OR_EQUAL_in_compExpressionType4536 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_PLUS_in_addExpressionType4556 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_MINUS_in_addExpressionType4565 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_DIVIDE_in_mulExpressionType4584 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_MULTIPLY_in_mulExpressionType4592 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_MOD_in_mulExpressionType4600 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_MINUS_in_unaryExpressionType4622 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_NOT_in_unaryExpressionType4630 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_ADR_in_unaryExpressionType4639 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// objectAccess counts as a unary prefix form here, so a unary expression may begin with
        /// whatever objectAccess accepts.
        /// </summary>
        public static readonly BitSet _objectAccess_in_unaryExpressionType4648 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Each binary level has matching operand sets: the shared word-zero bit plus that level's
        /// operator bits. The OR level has one bit, XOR one, AND two, EQU two, COMP four, ADD two,
        /// MUL three and POWER one. In each case the bit count equals the number of operator
        /// alternatives named.
        /// </summary>
        public static readonly BitSet _xorExpression_in_orExpression4664 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000080UL});
        /// <summary>
        /// This four-word set follows every binary operator. It also follows the opening
        /// parenthesis of primaryExpression, the index comma, both parameter assignment operators,
        /// IF, ELSIF, CASE, WHILE, UNTIL, and the FOR positions before each bound, so an expression
        /// may start at each of them.
        /// </summary>
        public static readonly BitSet _Keyword_OR_in_orExpression4676 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _xorExpression_in_orExpression4680 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000080UL});
        public static readonly BitSet _andExpression_in_xorExpression4711 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Keyword_XOR_in_xorExpression4723 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _andExpression_in_xorExpression4727 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0200000000000000UL});
        /// <summary>
        /// The AND level holds two operator bits because Special_AND and Keyword_AND both connect
        /// operands. Both carry the expression-start set after them.
        /// </summary>
        public static readonly BitSet _equExpression_in_andExpression4758 = new BitSet(new ulong[]{0x0800000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000100000000UL});
        public static readonly BitSet _Special_AND_in_andExpression4771 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _Keyword_AND_in_andExpression4775 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _equExpression_in_andExpression4780 = new BitSet(new ulong[]{0x0800000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000100000000UL});
        public static readonly BitSet _compExpression_in_equExpression4810 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0002008000000000UL});
        public static readonly BitSet _equExpressionType_in_equExpression4823 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _compExpression_in_equExpression4827 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0002008000000000UL});
        /// <summary>
        /// The fourth word has four bits set, one more than the other levels, matching the four
        /// alternatives listed in compExpressionType.
        /// </summary>
        public static readonly BitSet _addExpression_in_compExpression4858 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x00001b0000000000UL});
        public static readonly BitSet _compExpressionType_in_compExpression4871 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _addExpression_in_compExpression4875 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x00001b0000000000UL});
        /// <summary>
        /// These two fourth-word bits are the same two extra bits in
        /// _Special_HASH_in_integerLiteral2303, and they also appear in the subrange-start sets.
        /// </summary>
        public static readonly BitSet _mulExpression_in_addExpression4907 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000000UL});
        public static readonly BitSet _addExpressionType_in_addExpression4921 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _mulExpression_in_addExpression4925 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000000UL});
        /// <summary>
        /// Holds three operator bits, one in word two and two in word three, matching the three
        /// mulExpressionType alternatives DIVIDE, MULTIPLY and MOD.
        /// </summary>
        public static readonly BitSet _powerExpression_in_mulExpression4956 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000002UL,0x0001002000000000UL});
        public static readonly BitSet _mulExpressionType_in_mulExpression4969 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _powerExpression_in_mulExpression4973 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000002UL,0x0001002000000000UL});
        /// <summary>
        /// powerExpression repeats unaryExpression around Special_POWER, and both operand positions
        /// share this one fourth-word operator bit.
        /// </summary>
        public static readonly BitSet _unaryExpression_in_powerExpression5004 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0040000000000000UL});
        public static readonly BitSet _Special_POWER_in_powerExpression5016 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _unaryExpression_in_powerExpression5020 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0040000000000000UL});
        public static readonly BitSet _postfixOperExpression_in_unaryExpression5048 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Differs from the expression-start set by one word-zero bit and one word-two bit. After a
        /// unary operator, those two token types may not begin the operand.
        /// </summary>
        public static readonly BitSet _unaryExpressionType_in_unaryExpression5060 = new BitSet(new ulong[]{0x0810000000000000UL,0x9840100000050500UL,0xfe80027224804082UL,0x0020c000000001dfUL});
        public static readonly BitSet _postfixOperExpression_in_unaryExpression5062 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Identical to the sets after DEREF, after each closing parenthesis or bracket, and after
        /// a member name. Postfix operators may therefore chain in any order after a primary
        /// expression.
        /// </summary>
        public static readonly BitSet _primaryExpression_in_postfixOperExpression5089 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        public static readonly BitSet _Special_DEREF_in_postfixOperExpression5104 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        /// <summary>
        /// The expression-start set plus the bit found before closing parentheses, so the bit for a
        /// closing parenthesis is admitted straight after the opening one.
        /// </summary>
        public static readonly BitSet _Special_L_PAREN_in_postfixOperExpression5124 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0220c000000001dfUL});
        public static readonly BitSet _paramAssignments_in_postfixOperExpression5126 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Special_R_PAREN_in_postfixOperExpression5129 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        public static readonly BitSet _Special_L_BRACKET_in_postfixOperExpression5152 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _indexAccess_in_postfixOperExpression5154 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0100000000000000UL});
        public static readonly BitSet _Special_R_BRACKET_in_postfixOperExpression5156 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        /// <summary>
        /// The postfix-chain set plus the identifier-leading word-zero bit. After a period the
        /// following simpleIdentifier is admitted, and the chain set stays available as well.
        /// </summary>
        public static readonly BitSet _Special_PERIOD_in_postfixOperExpression5178 = new BitSet(new ulong[]{0x0010000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        public static readonly BitSet _simpleIdentifier_in_postfixOperExpression5183 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0010601000000000UL});
        /// <summary>
        /// constant, enumeratedValue and objectAccess each close a primaryExpression alternative
        /// with the shared one-word set. The synpred fields at the end reuse the second and third
        /// of these.
        /// </summary>
        public static readonly BitSet _constant_in_primaryExpression5226 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _enumeratedValue_in_primaryExpression5232 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _objectAccess_in_primaryExpression5238 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// A parenthesised primary expression nests a full orExpression, and the set after it
        /// admits only the closing parenthesis bit.
        /// </summary>
        public static readonly BitSet _Special_L_PAREN_in_primaryExpression5244 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_primaryExpression5246 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0200000000000000UL});
        public static readonly BitSet _Special_R_PAREN_in_primaryExpression5248 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The seven objectAccess alternatives, from simpleIdentifier through SUPER, each close
        /// with the shared one-word set. Among them are the same keywords that act as binary
        /// operators elsewhere.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_objectAccess5283 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_MOD_in_objectAccess5289 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_AND_in_objectAccess5295 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_XOR_in_objectAccess5301 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_OR_in_objectAccess5307 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_THIS_in_objectAccess5313 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_SUPER_in_objectAccess5319 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// _orExpression_in_indexAccess5358 holds an identical array: the word-zero bit of the
        /// shared one-word set plus the comma bit, so indexes are separated by commas.
        /// </summary>
        public static readonly BitSet _orExpression_in_indexAccess5351 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        public static readonly BitSet _Special_COMMA_in_indexAccess5354 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_indexAccess5358 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        /// <summary>
        /// statement accepts a lone semicolon, or a statement kind followed by a semicolon.
        /// </summary>
        public static readonly BitSet _Special_SEMICOLON_in_statement5379 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Unlike the other statement kinds, assignmentStatement's set also holds the word-zero bit
        /// of the shared one-word set, so an assignment can end the rule even where the semicolon
        /// is absent.
        /// </summary>
        public static readonly BitSet _assignmentStatement_in_statement5383 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5386 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// ifStatement, caseStatement, forStatement, whileStatement, repeatStatement, exitStatement
        /// and returnStatement each share this semicolon-only array. Their trailing semicolon
        /// positions close with the shared one-word set.
        /// </summary>
        public static readonly BitSet _ifStatement_in_statement5394 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5396 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _caseStatement_in_statement5402 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5404 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _forStatement_in_statement5409 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5411 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _whileStatement_in_statement5416 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5418 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _repeatStatement_in_statement5423 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5425 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _exitStatement_in_statement5430 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5432 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _returnStatement_in_statement5437 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0400000000000000UL});
        public static readonly BitSet _Special_SEMICOLON_in_statement5439 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The three assignment operators in assignmentStatementOper close with the shared one-word
        /// set.
        /// </summary>
        public static readonly BitSet _Special_ASSIGN_in_assignmentStatementOper5464 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_SET_ASSIGN_in_assignmentStatementOper5471 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Special_RESET_ASSIGN_in_assignmentStatementOper5478 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The shared word-zero bit plus three fourth-word bits: the one seen before every
        /// Special_ASSIGN and two more. This matches the three assignmentStatementOper
        /// alternatives.
        /// </summary>
        public static readonly BitSet _postfixOperExpression_in_assignmentStatement05494 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0880000200000000UL});
        /// <summary>
        /// After the assignment operator, the full expression-start set applies to the orExpression
        /// on the right.
        /// </summary>
        public static readonly BitSet _assignmentStatementOper_in_assignmentStatement05503 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_assignmentStatement05505 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The set after a unary operator plus the shared word-zero bit, so another
        /// assignmentStatement0 may follow at once, or the rule may end.
        /// </summary>
        public static readonly BitSet _assignmentStatement0_in_assignmentStatement5562 = new BitSet(new ulong[]{0x0810000000000002UL,0x9840100000050500UL,0xfe80027224804082UL,0x0020c000000001dfUL});
        /// <summary>
        /// The optional Keyword_NOT before a parameter name admits only the identifier-leading bit.
        /// </summary>
        public static readonly BitSet _Keyword_NOT_in_paramAssignment5588 = new BitSet(new ulong[]{0x0010000000000000UL});
        /// <summary>
        /// Two fourth-word bits: the ASSIGN bit and one more. Each is followed by the
        /// expression-start set, so input and output assignment take the same kind of expression.
        /// </summary>
        public static readonly BitSet _simpleIdentifier_in_paramAssignment5599 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0008000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_paramAssignment5611 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _Special_OUTPUT_ASSIGN_in_paramAssignment5619 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_paramAssignment5631 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// _paramAssignment_in_paramAssignments5666 holds an identical array: the shared word-zero
        /// bit plus the comma bit.
        /// </summary>
        public static readonly BitSet _paramAssignment_in_paramAssignments5659 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        public static readonly BitSet _Special_COMMA_in_paramAssignments5662 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _paramAssignment_in_paramAssignments5666 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        /// <summary>
        /// ifSubStatement and elseifSubStatement run the same way: keyword, orExpression, THEN,
        /// statementList. The set after the expression holds only one word-two bit in both.
        /// </summary>
        public static readonly BitSet _Keyword_IF_in_ifSubStatement5685 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_ifSubStatement5687 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000010000000UL});
        /// <summary>
        /// The statement-list start set, identical after THEN, ELSE, the case colon, both DO
        /// keywords and REPEAT.
        /// </summary>
        public static readonly BitSet _Keyword_THEN_in_ifSubStatement5689 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_ifSubStatement5691 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_ELSIF_in_elseifSubStatement5715 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_elseifSubStatement5717 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000010000000UL});
        public static readonly BitSet _Keyword_THEN_in_elseifSubStatement5719 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_elseifSubStatement5721 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_ELSE_in_elseSubStatement5746 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_elseSubStatement5748 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// _elseifSubStatement_in_ifStatement5782 holds an identical array. Its three word-one bits
        /// are the one after elseSubStatement plus two more, so more ELSIF branches, an ELSE
        /// branch, or the end may follow.
        /// </summary>
        public static readonly BitSet _ifSubStatement_in_ifStatement5780 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000010180000UL});
        public static readonly BitSet _elseifSubStatement_in_ifStatement5782 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000010180000UL});
        public static readonly BitSet _elseSubStatement_in_ifStatement5785 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000010000000UL});
        public static readonly BitSet _Keyword_END_IF_in_ifStatement5788 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// defcaseSubStatement is an ELSE keyword and a statementList, and it uses the same
        /// statement-list start set.
        /// </summary>
        public static readonly BitSet _Keyword_ELSE_in_defcaseSubStatement5817 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_defcaseSubStatement5819 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// caseSubStatement runs caseList, a colon and a statementList, and the caseList position
        /// holds the colon bit.
        /// </summary>
        public static readonly BitSet _caseList_in_caseSubStatement5842 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000400000000UL});
        public static readonly BitSet _Special_COLON_in_caseSubStatement5844 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_caseSubStatement5846 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_CASE_in_caseStatement5882 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_caseStatement5884 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000020UL});
        /// <summary>
        /// The identifier-leading bit plus the subrange-start bits, which covers every
        /// caseListElement alternative that may start a branch.
        /// </summary>
        public static readonly BitSet _Keyword_OF_in_caseStatement5886 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        /// <summary>
        /// The set after OF plus two word-one bits. One of them is the only bit after
        /// defcaseSubStatement, and the other is also set in _ifSubStatement_in_ifStatement5780.
        /// </summary>
        public static readonly BitSet _caseSubStatement_in_caseStatement5888 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000280000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _defcaseSubStatement_in_caseStatement5891 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000200000UL});
        public static readonly BitSet _Keyword_END_CASE_in_caseStatement5894 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// _caseListElement_in_caseList5929 holds an identical array: the shared word-zero bit plus
        /// the comma bit, so case labels are separated by commas.
        /// </summary>
        public static readonly BitSet _caseListElement_in_caseList5923 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        public static readonly BitSet _Special_COMMA_in_caseList5926 = new BitSet(new ulong[]{0x0010000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0020800000000001UL});
        public static readonly BitSet _caseListElement_in_caseList5929 = new BitSet(new ulong[]{0x0000000000000002UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000800000000UL});
        /// <summary>
        /// caseListElement's three alternatives, subrange, signedIntegerLiteral and
        /// enumeratedValueWithUnknownTypeAllowed, each close with the shared one-word set.
        /// </summary>
        public static readonly BitSet _subrange_in_caseListElement5942 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _signedIntegerLiteral_in_caseListElement5946 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _enumeratedValueWithUnknownTypeAllowed_in_caseListElement5950 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// The statement-list start set plus the shared word-zero bit, so a statementList can end
        /// after any statement.
        /// </summary>
        public static readonly BitSet _statement_in_statementList5959 = new BitSet(new ulong[]{0x0810000000000002UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// Seven bits set across words zero and two, the same number as the objectAccess
        /// alternatives listed in this class.
        /// </summary>
        public static readonly BitSet _Keyword_FOR_in_forStatement5980 = new BitSet(new ulong[]{0x0810000000000000UL,0x0000000000000000UL,0x0200000024000082UL});
        public static readonly BitSet _objectAccess_in_forStatement5982 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000000000000UL,0x0000000200000000UL});
        public static readonly BitSet _Special_ASSIGN_in_forStatement5984 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_forStatement5988 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000000100000000UL});
        public static readonly BitSet _Keyword_TO_in_forStatement5990 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        /// <summary>
        /// Two word-one bits. The optional BY step may follow, or DO directly, and the set after
        /// the step expression holds only the DO bit.
        /// </summary>
        public static readonly BitSet _orExpression_in_forStatement5994 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000020200UL});
        public static readonly BitSet _Keyword_BY_in_forStatement5997 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_forStatement6001 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000020000UL});
        public static readonly BitSet _Keyword_DO_in_forStatement6005 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// Each loop's statementList set has one bit for its own closing keyword: END_FOR here,
        /// then END_WHILE, and UNTIL followed by END_REPEAT.
        /// </summary>
        public static readonly BitSet _statementList_in_forStatement6007 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000001000000UL});
        public static readonly BitSet _Keyword_END_FOR_in_forStatement6009 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_WHILE_in_whileStatement6055 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        /// <summary>
        /// The DO bit here equals the one after the step expression of forStatement.
        /// </summary>
        public static readonly BitSet _orExpression_in_whileStatement6057 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000020000UL});
        public static readonly BitSet _Keyword_DO_in_whileStatement6059 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        public static readonly BitSet _statementList_in_whileStatement6061 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000020000000000UL});
        public static readonly BitSet _Keyword_END_WHILE_in_whileStatement6063 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_REPEAT_in_repeatStatement6100 = new BitSet(new ulong[]{0x0810000000000000UL,0x9848540000050d00UL,0xfea0027224894082UL,0x0420c000000001dfUL});
        /// <summary>
        /// The set after the repeat body has only a word-two bit. The expression that follows UNTIL
        /// then closes with a single word-one bit.
        /// </summary>
        public static readonly BitSet _statementList_in_repeatStatement6102 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000000000000UL,0x0000008000000000UL});
        public static readonly BitSet _Keyword_UNTIL_in_repeatStatement6104 = new BitSet(new ulong[]{0x0c10000000000000UL,0x9840100000050500UL,0xfe80027224804092UL,0x0020c000000001dfUL});
        public static readonly BitSet _orExpression_in_repeatStatement6106 = new BitSet(new ulong[]{0x0000000000000000UL,0x0000000800000000UL});
        public static readonly BitSet _Keyword_END_REPEAT_in_repeatStatement6108 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// EXIT and RETURN each form a single-token statement and close with the shared one-word
        /// set.
        /// </summary>
        public static readonly BitSet _Keyword_EXIT_in_exitStatement6134 = new BitSet(new ulong[]{0x0000000000000002UL});
        public static readonly BitSet _Keyword_RETURN_in_returnStatement6153 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Same name suffix and array as _enumeratedValue_in_primaryExpression5232, kept under the
        /// synpred2_STgrammar name for that fragment's own use.
        /// </summary>
        public static readonly BitSet _enumeratedValue_in_synpred2_STgrammar5232 = new BitSet(new ulong[]{0x0000000000000002UL});
        /// <summary>
        /// Same name suffix and array as _objectAccess_in_primaryExpression5238, kept under the
        /// synpred3_STgrammar name for that fragment's own use.
        /// </summary>
        public static readonly BitSet _objectAccess_in_synpred3_STgrammar5238 = new BitSet(new ulong[]{0x0000000000000002UL});
    }
}
}
