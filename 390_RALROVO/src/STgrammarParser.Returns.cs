// The rule-return classes the generated parser uses but which never came. Written in the
// plain shape the ANTLR 3 C# target emits: an AST rule-return scope with the fields the rules set.
using System.Collections.Generic;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>
    /// Each return class extends the runtime's AST rule-return scope, with object trees and IToken
    /// tokens, and adds the public field its rule fills. The integer-literal rules report their
    /// value as a decimal, which reads 0 until the rule assigns it.
    /// </summary>
    public class signedInteger_return : AstParserRuleReturnScope<object, IToken> { public decimal data; }
    public class unsignedInteger_return : AstParserRuleReturnScope<object, IToken> { public decimal data; }
    public class binaryInteger_return : AstParserRuleReturnScope<object, IToken> { public decimal data; }
    public class octalInteger_return : AstParserRuleReturnScope<object, IToken> { public decimal data; }
    public class hexInteger_return : AstParserRuleReturnScope<object, IToken> { public decimal data; }
    /// <summary>
    /// Holds the value as a nullable double, so callers must allow data to be null; it is also null
    /// until the rule assigns it.
    /// </summary>
    public class real_return : AstParserRuleReturnScope<object, IToken> { public double? data; }
    /// <summary>
    /// dateTime and duration both return a decimal value together with a typename array; an unset
    /// typename is null.
    /// </summary>
    public class dateTime_return : AstParserRuleReturnScope<object, IToken> { public decimal data; public string[] typename; }
    public class duration_return : AstParserRuleReturnScope<object, IToken> { public decimal data; public string[] typename; }
    public class characterString_return : AstParserRuleReturnScope<object, IToken> { public string data; public string[] typename; }
    public class simpleIdentifier_return : AstParserRuleReturnScope<object, IToken> { public string data; }
    /// <summary>
    /// This class does not create the list, so data stays null until the rule assigns one.
    /// </summary>
    public class commaSeparatedIdentifierList_return : AstParserRuleReturnScope<object, IToken> { public List<string> data; }
    /// <summary>
    /// qualifiedIdentifier alone names its field fullname rather than data or typename.
    /// </summary>
    public class qualifiedIdentifier_return : AstParserRuleReturnScope<object, IToken> { public string[] fullname; }
    public class elementaryTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class nongenericTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class numericTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class integerTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class signedIntegerTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class unsignedIntegerTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class realTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class bitStringTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class datetimeTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    public class stringTypeName_return : AstParserRuleReturnScope<object, IToken> { public string[] typename; }
    /// <summary>
    /// The binary expression-type rules report an operator as a NaryExpressionNode.Oper; if never
    /// set, it holds the enum's zero value.
    /// </summary>
    public class addExpressionType_return : AstParserRuleReturnScope<object, IToken> { public NaryExpressionNode.Oper oper; }
    public class mulExpressionType_return : AstParserRuleReturnScope<object, IToken> { public NaryExpressionNode.Oper oper; }
    public class compExpressionType_return : AstParserRuleReturnScope<object, IToken> { public NaryExpressionNode.Oper oper; }
    public class equExpressionType_return : AstParserRuleReturnScope<object, IToken> { public NaryExpressionNode.Oper oper; }
    /// <summary>
    /// Only the unary rule uses PrefixExpressionNode.Oper instead of the n-ary operator type.
    /// </summary>
    public class unaryExpressionType_return : AstParserRuleReturnScope<object, IToken> { public PrefixExpressionNode.Oper oper; }
}
}
