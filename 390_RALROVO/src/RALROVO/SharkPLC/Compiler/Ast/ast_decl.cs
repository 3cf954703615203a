/*
 * Parse-tree node classes for Structured Text declarations, initial values, program units,
 * statements and expressions. Each node passes its token type to the base constructor and keeps
 * scalar data (names, flags, operator kinds, constant values) in readonly fields set at
 * construction. Structural parts are not stored; they are properties that look up typed children
 * through GetChild or GetChildren on every access. Several properties read children by position,
 * so whatever builds the tree must add children in the order those properties expect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.STLib;
using DebuggerDisplay = System.Diagnostics.DebuggerDisplayAttribute;

namespace RALROVO.SharkPLC.Compiler.Ast
{
    //---

    public class DerivedTypeSpecNode : TypeSpecNode
    {
        /// <summary>
        /// Qualified name of the base type, kept as separate name parts rather than one dotted
        /// string.
        /// </summary>
        public readonly string[] BaseType;
        public DerivedTypeSpecNode(int ttype, string[] basetype)
            : base(ttype) { BaseType = basetype; }
    }

    //---

    public class InitialValueNode : STNode
    {
        public InitialValueNode(int ttype)
            : base(ttype) { }
    }

    public class SimpleInitialValueNode : InitialValueNode
    {
        /// <summary>
        /// Looks up the constant child on each access; nothing is cached on the node.
        /// </summary>
        public ConstantNode Value => GetChild<ConstantNode>();
        public SimpleInitialValueNode(int ttype)
            : base(ttype) { }
    }

    public class StructureInitialValueNode : InitialValueNode
    {
        /// <summary>
        /// One entry per named field; each entry holds its own InitialValueNode, so structure,
        /// array and simple initialisers can nest to any depth.
        /// </summary>
        public IEnumerable<StructureFieldInitialValueNode> FieldsInit => GetChildren<StructureFieldInitialValueNode>();
        public StructureInitialValueNode(int ttype)
            : base(ttype) { }
    }

    public class StructureFieldInitialValueNode : STNode
    {
        /// <summary>
        /// Fixed at construction; the value is a child, so the name and the value come from
        /// different places.
        /// </summary>
        public readonly string FieldName;
        public InitialValueNode Value => GetChild<InitialValueNode>();
        public StructureFieldInitialValueNode(int ttype, string ident) : base(ttype) { FieldName = ident; }
    }

    public class ArrayInitalValueNode : InitialValueNode
    {
        public IEnumerable<ArrayFieldInitalValueNode> FieldsInit => GetChildren<ArrayFieldInitalValueNode>();
        public ArrayInitalValueNode(int ttype) : base(ttype) { }
    }

    public class ArrayFieldInitalValueNode : STNode
    {
        /// <summary>
        /// Stored as a decimal, like ConstantNode.IntegerValue, so integer literals of any width
        /// fit without conversion.
        /// </summary>
        public readonly decimal Arity;
        public InitialValueNode Value => GetChild<InitialValueNode>();
        public ArrayFieldInitalValueNode(int ttype, decimal arity) : base(ttype) { Arity = arity; }
    }

    //---

    public class VarDeclGroupNode : STNode
    {
        /// <summary>
        /// One set of section flags shared by every VarDeclNode in the group.
        /// </summary>
        public readonly VarDeclNode.VariableFlags Flags;
        public IEnumerable<VarDeclNode> Variables => GetChildren<VarDeclNode>();
        public VarDeclGroupNode(int ttype, VarDeclNode.VariableFlags flags) : base(ttype) { Flags = flags; }
    }

    public class VarDeclNode : STNode
    {
        /// <summary>
        /// Bit values, so flags combine with OR; for example In | Out gives 16 + 32 = 48, and REdge
        /// is 256 while FEdge is 512.
        /// </summary>
        [Flags]
        public enum VariableFlags
        {
            None = 0,
            Retain = 2,
            /// <summary>
            /// NonRetain is 1 and Retain is 2, so the two can be tested as separate bits.
            /// </summary>
            NonRetain = 1,
            Const = 4,
            In = 16,
            Out = 32,
            Temp = 64,
            REdge = 1 << 8,
            FEdge = 1 << 9,
            External = 1 << 12,
            Global = 1 << 13,
            // A PERSISTENT section's flag, which the ST editor's refactoring (337) tests; the parser
            // knows no such section and sets this bit on no group
            Persistent = 1 << 3,
        }
        public readonly VariableFlags Flags;
        /// <summary>
        /// Several names may share one declaration and therefore one TypeSpec child.
        /// </summary>
        public readonly IList<string> VarNames;
        public TypeSpecNode TypeSpec => GetChild<TypeSpecNode>();
        public VarDeclNode(int ttype, VariableFlags flags, List<string> vars) : base(ttype) { Flags = flags; VarNames = vars; }
    }

    //---

    public class ExecutableBlockNode : STNode
    {
        public readonly string Name;
        public readonly string[] ReturnType;
        /// <summary>
        /// True only when a return-type array was passed in; the constructors that take only a name
        /// leave ReturnType null.
        /// </summary>
        public bool HasReturnType => ReturnType != null;
        public IEnumerable<StatementNode> Statements => GetChildren<StatementNode>();
        public IEnumerable<VarDeclGroupNode> VariableGroups => GetChildren<VarDeclGroupNode>();
        /// <summary>
        /// Blocks can nest, so a consumer that wants every block has to recurse through SubBlocks.
        /// </summary>
        public IEnumerable<ExecutableBlockNode> SubBlocks => GetChildren<ExecutableBlockNode>();
        public ExecutableBlockNode(int ttype) : base(ttype) { }
        public ExecutableBlockNode(int ttype, string[] returntype) : base(ttype) { ReturnType = returntype; }
        /// <summary>
        /// Chains to the single-argument constructor, so ReturnType stays null and HasReturnType is
        /// false.
        /// </summary>
        public ExecutableBlockNode(int ttype, string name) : this(ttype) { Name = name; }
        /// <summary>
        /// Chains through the return-type constructor, then sets Name.
        /// </summary>
        public ExecutableBlockNode(int ttype, string name, string[] returntype) : this(ttype, returntype) { Name = name; }
    }

    public class ProgramLED : ExecutableBlockNode
    {
        /// <summary>
        /// Uses the name-only base constructor, so a program never reports a return type.
        /// </summary>
        public ProgramLED(int ttype, string name) : base(ttype, name) { }
    }

    public class FunctionLED : ExecutableBlockNode
    {
        public FunctionLED(int ttype, string name, string[] returntype) : base(ttype, name, returntype) { }
    }

    public class FunctionBlockLED : ExecutableBlockNode
    {
        /// <summary>
        /// Qualified name of the extended block, or whatever null or empty value the builder
        /// supplies when there is none.
        /// </summary>
        public readonly string[] Super;
        public IEnumerable<MethodNode> Methods => GetChildren<MethodNode>();
        /// <summary>
        /// One qualified name, split into parts, for each implemented interface.
        /// </summary>
        public readonly List<string[]> Implements;
        public FunctionBlockLED(int ttype, string name, string[] super, List<string[]> implements)
            : base(ttype, name) { Super = super; Implements = implements; }
    }

    public class InterfaceLED : ExecutableBlockNode
    {
        public readonly List<string[]> Extends;
        public IEnumerable<MethodNode> Methods => GetChildren<MethodNode>();
        public InterfaceLED(int ttype, string name, List<string[]> extends)
            : base(ttype, name) { Extends = extends; }
    }

    public class MethodNode : ExecutableBlockNode
    {
        public readonly MethodType BlockKind;
        public readonly bool Virtual;
        public MethodNode(int ttype, bool virt, string name, string[] rettype, MethodType blockKind) : base(ttype, name, rettype) { Virtual = virt; BlockKind = blockKind; }
        /// <summary>
        /// Without an explicit kind, BlockKind falls back to MethodType.None.
        /// </summary>
        public MethodNode(int ttype, bool virt, string name, string[] rettype) : base(ttype, name, rettype) { Virtual = virt; BlockKind = MethodType.None; }
    }

    //---

    public class SubrangeNode : STNode
    {
        /// <summary>
        /// Read by position: the first constant child is the low bound and the second is the high
        /// bound.
        /// </summary>
        public ConstantNode LowIndex => GetChild<ConstantNode>(0);
        public ConstantNode HighIndex => GetChild<ConstantNode>(1);
        public SubrangeNode(int ttype) : base(ttype) { }
    }

    //---

    [DebuggerDisplayAttribute("type = {TextType}, start = {StartOffset}, end = {EndOffset}, value = {Value}")]
    [DebuggerTypeProxy(typeof(ConstantNodeDebuggerView))]
    public class ConstantNode : ExpressionNode
    {
        /// <summary>
        /// Each public constructor sets exactly one of the four value fields; the others stay null,
        /// which is how a consumer tells which kind of literal it has.
        /// </summary>
        public readonly decimal? IntegerValue;
        public readonly double? FPValue;
        public readonly string StringValue;
        public readonly string EnumValue;
        public readonly string[] ConstantType;
        public ConstantNode(int ttype, string[] type, decimal value) : base(ttype) { ConstantType = type; IntegerValue = value; }
        public ConstantNode(int ttype, string[] type, double value) : base(ttype)  { ConstantType = type; FPValue = value; }
        public ConstantNode(int ttype, string[] type, string value) : base(ttype)  { ConstantType = type; StringValue = value;  }
        /// <summary>
        /// The bool is never read. It only separates this enum-literal overload from the
        /// string-literal one that has the same other parameters.
        /// </summary>
        public ConstantNode(int ttype, string[] type, string value, bool b) : base(ttype) { ConstantType = type; EnumValue = value; }
        /// <summary>
        /// Copies every value field from node and keeps node's token type, but replaces the
        /// constant type. This lets an existing literal be given a new type without being built
        /// again.
        /// </summary>
        internal ConstantNode(ConstantNode node, string[] type) : base(node.Type)
        {
            ConstantType = type;
            EnumValue = node.EnumValue;
            StringValue = node.StringValue;
            FPValue = node.FPValue;
            IntegerValue = node.IntegerValue;
            ConstantType = type;
        }
    }

    //---

    public class StatementNode : STNode
    {
        public StatementNode(int ttype) : base(ttype) { }
    }

    //-----

    public class CompoundStatementNode : StatementNode
    {
        /// <summary>
        /// Only StatementNode children are returned, so a derived node can keep conditions or
        /// labels among its children without them showing up here.
        /// </summary>
        public IEnumerable<StatementNode> Statements => GetChildren<StatementNode>();
        public CompoundStatementNode(int ttype) : base(ttype) { }
    }

    public class AssignmentStatementNode : StatementNode
    {
        public enum Kind
        {
            Normal,
            Set,
            Reset,
            Ref
        }
        public readonly Kind AssignmentKind;
        /// <summary>
        /// Both operands are read by position among expression children: the target is at 0 and the
        /// assigned value is at 1.
        /// </summary>
        public ExpressionNode LValueExpression => GetChild<ExpressionNode>(0);
        public ExpressionNode Expression => GetChild<ExpressionNode>(1);
        /// <summary>
        /// The kind records which form of assignment the node is: Normal, Set, Reset or Ref.
        /// </summary>
        public AssignmentStatementNode(int ttype, Kind kind) : base(ttype) { AssignmentKind = kind; }
    }

    public class ExpressionStatementNode : StatementNode
    {
        public ExpressionNode Expression => GetChild<ExpressionNode>();
        public ExpressionStatementNode(int ttype) : base(ttype) { }
    }

    public class IfElseStatementNode : StatementNode
    {
        /// <summary>
        /// One IfStatementNode per branch, each with its own condition and statements.
        /// </summary>
        public IEnumerable<IfStatementNode> IfStatements => GetChildren<IfStatementNode>();
        public IfElseStatementNode(int ttype) : base(ttype) { }
    }

    public class IfStatementNode : CompoundStatementNode
    {
        /// <summary>
        /// The first expression child is the condition; the branch's statements come from the
        /// inherited Statements property.
        /// </summary>
        public ExpressionNode Condition => GetChild<ExpressionNode>();
        public IfStatementNode(int ttype) : base(ttype) { }
    }

    public class CaseStatementNode : StatementNode
    {
        public IEnumerable<CaseNode> Cases => GetChildren<CaseNode>();
        /// <summary>
        /// The first expression child is the selector. It stays separate from the labels, which are
        /// held inside each CaseNode.
        /// </summary>
        public ExpressionNode ControlValue => GetChild<ExpressionNode>();
        public CaseStatementNode(int ttype) : base(ttype) { }
    }

    public class CaseNode : CompoundStatementNode
    {
        /// <summary>
        /// Re-scans Children on each enumeration and yields only constant and subrange labels in
        /// source order; the branch body comes from Statements.
        /// </summary>
        public IEnumerable<STNode> Cases {
          get {
                foreach (STNode c in Children)
                    if (c is ConstantNode || c is SubrangeNode)
                        yield return c;
            }
        }
        public CaseNode(int ttype) : base(ttype) { }
    }

    public class IterStatementNode : CompoundStatementNode
    {
        public IterStatementNode(int ttype) : base(ttype) { }
    }

    public class ForStatementNode : IterStatementNode
    {
        /// <summary>
        /// The indices 1, 2 and 3 for init, end and step leave index 0 for the control variable,
        /// which is itself an ExpressionNode. Note that step is read at 3 while end is at 2.
        /// </summary>
        public ExpressionNode ControlInit => GetChild<ExpressionNode>(1);
        public ExpressionNode ControlStep => GetChild<ExpressionNode>(3);
        public ExpressionNode ControlEnd => GetChild<ExpressionNode>(2);
        /// <summary>
        /// Takes the first ObjectAccessNode child, which is the loop variable.
        /// </summary>
        public ObjectAccessNode ControlVar => GetChild<ObjectAccessNode>();
        public ForStatementNode(int ttype) : base(ttype) { }
    }

    public class WhileStatementNode : IterStatementNode
    {
        public ExpressionNode Condition => GetChild<ExpressionNode>();
        public WhileStatementNode(int ttype) : base(ttype) { }
    }

    public class RepeatStatementNode : IterStatementNode
    {
        public ExpressionNode Condition => GetChild<ExpressionNode>();
        public RepeatStatementNode(int ttype) : base(ttype) { }
    }
    public class ExitStatementNode : StatementNode
    {
        public ExitStatementNode(int ttype) : base(ttype) { }
    }

    public class ReturnStatementNode : StatementNode
    {
        public ReturnStatementNode(int ttype) : base(ttype) { }
    }

    public class ObjectAccessNode : ExpressionNode
    {
        public readonly string ObjectName;
        public ObjectAccessNode(int ttype, string name) : base(ttype) { ObjectName = name; }
    }

    public class ExpressionNode : STNode
    {
        public ExpressionNode(int ttype) : base(ttype) { }
        public ExpressionNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class NaryExpressionNode : ExpressionNode
    {
        public enum Oper
        {
            Equal,
            NotEqual,
            And,
            Or,
            Xor,
            Less,
            Greater,
            LessEq,
            GreaterEq,
            Sub,
            Add,
            Mult,
            Div,
            Mod,
            Pow,
        }
        public readonly Oper OperKind;
        /// <summary>
        /// Holds any number of operands, not just two, so a chain such as a + b + c can be one
        /// node.
        /// </summary>
        public IEnumerable<ExpressionNode> SubExpressions => GetChildren<ExpressionNode>();
        public NaryExpressionNode(int ttype, Oper operKind) : base(ttype) { OperKind = operKind; }
        public NaryExpressionNode(int ttype, Antlr.Runtime.IToken t, Oper operKind) : base(ttype, t) { OperKind = operKind; }
    }

    public class UnaryExpressionNode : ExpressionNode
    {
        public ExpressionNode PrimaryExpression => GetChild<ExpressionNode>();
        public UnaryExpressionNode(int ttype) : base(ttype) { }
        public UnaryExpressionNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class PrefixExpressionNode : UnaryExpressionNode
    {
        public enum Oper
        {
            Minus,
            Not,
            Adr,
            Ref
        }
        public readonly Oper OperKind;
        public PrefixExpressionNode(int ttype, Oper oper) : base(ttype) { OperKind = oper; }
        public PrefixExpressionNode(int ttype, Antlr.Runtime.IToken t, Oper oper) : base(ttype, t) { OperKind = oper; }
    }

    public class PostfixOperExpressionNode : UnaryExpressionNode
    {
        public PostfixOperExpressionNode(int ttype) : base(ttype) { }
        public PostfixOperExpressionNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class DerefOperNode : PostfixOperExpressionNode
    {
        public DerefOperNode(int ttype) : base(ttype) { }
        public DerefOperNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class FunctionInvocationNode : PostfixOperExpressionNode
    {
        public IEnumerable<ParamAssignmentNode> ParamAssignments => GetChildren<ParamAssignmentNode>();
        public FunctionInvocationNode(int ttype) : base(ttype) { }
        public FunctionInvocationNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class IndexOperNode : PostfixOperExpressionNode
    {
        /// <summary>
        /// The argument 1 gives a starting position, so the expression child at position 0 is not
        /// included among the indexes.
        /// </summary>
        public IEnumerable<ExpressionNode> Indexes => GetChildren<ExpressionNode>(1);
        public IndexOperNode(int ttype) : base(ttype) { }
        public IndexOperNode(int ttype, Antlr.Runtime.IToken t) : base(ttype, t) { }
    }

    public class FieldAccOperNode : PostfixOperExpressionNode
    {
        public readonly string FieldName;
        public FieldAccOperNode(int ttype, string fieldName) : base(ttype) { FieldName = fieldName; }
        public FieldAccOperNode(int ttype, Antlr.Runtime.IToken t, string fieldName) : base(ttype, t) { FieldName = fieldName; }
    }

    public class PrimaryExpressionNode : ExpressionNode
    {
        /// <summary>
        /// Wraps one expression; this node type records a parenthesised grouping in the tree.
        /// </summary>
        public ExpressionNode SubExpression => GetChild<ExpressionNode>();
        public PrimaryExpressionNode(int ttype) : base(ttype) { }
    }

    public class ParamAssignmentNode : STNode
    {
        public readonly bool Noted;
        public readonly bool OutputAssign;
        public readonly string ParamName;
        /// <summary>
        /// The value expression is a child, while the parameter name and the direction flags are
        /// fields.
        /// </summary>
        public ExpressionNode Expression => GetChild<ExpressionNode>();
        public ParamAssignmentNode(int ttype, string name, bool noted, bool outp) : base(ttype) { Noted = noted; OutputAssign = outp; ParamName = name; }
        public ParamAssignmentNode(int ttype, Antlr.Runtime.IToken t, string name, bool noted, bool outp) : base(ttype, t) { Noted = noted; OutputAssign = outp; ParamName = name; }
    }
}
