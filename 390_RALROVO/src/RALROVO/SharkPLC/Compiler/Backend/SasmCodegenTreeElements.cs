using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.Compiler.Backend
{
    /// <summary>
    /// represents a list of IFs. this is used in the sasmcodegeneratorV2 to make it easier to deal with 
    /// </summary>
    public class IFList : IEnumerable<IF>
    {
        /// <summary>
        /// list of statements
        /// </summary>
        public readonly List<IF> Statements = new List<IF>(20);

        /// <summary>
        /// add one element
        /// </summary>
        public void Add(IF s0)
        {
            Statements.Add(s0);
        }

        /// <summary>
        /// add two elements
        /// </summary>
        public void Add(IF s0, IF s1)
        {
            Statements.Add(s0);
            Statements.Add(s1);
        }

        /// <summary>
        /// add three elements
        /// </summary>
        public void Add(IF s0, IF s1, IF s2)
        {
            Statements.Add(s0);
            Statements.Add(s1);
            Statements.Add(s2);
        }

        /// <summary>
        /// some way to represent the iflist as a string
        /// </summary>
        internal StringBuilder ToString(StringBuilder sb)
        {
            foreach (var x in Statements)
            {
                x.ToString(sb);
            }

            return sb;
        }

        /// <summary>
        /// gets the enumerator for the if list. perform flattening of the if list
        /// </summary>
        public IEnumerator<IF> GetEnumerator()
        {
            // Enumeration flattens only one level. Argument-provided nodes are yielded whole even
            // though they derive from BlockIF, so the order of the type checks matters.
            foreach (var s in Statements)
            {

                if (s is ArgumentProvidedIF)
                {
                    yield return s;
                    continue;
                }
                else if (s is BlockIF)
                {
                    // The inner list is enumerated through its own flattening enumerator, so
                    // nested plain blocks are flattened all the way down.
                    foreach (var innerStatement in (s as BlockIF).InnerList)
                    {
                        yield return innerStatement;
                    }
                    continue;
                }

                yield return s;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// This represents an intermediate operation. They are
    /// basically never used directly
    /// </summary>
    public abstract class IF
    {
        /// <summary>
        /// this is the IF operation
        /// </summary>
        public readonly Operation Op;

        /// <summary>
        /// used to assert the type system will work
        /// </summary>
        public IF(Operation op)
        {
            Op = op;
        }

        /// <summary>
        /// turns an if into a string
        /// </summary>
        public sealed override string ToString()
        {
            // This is sealed so every node prints through the StringBuilder overload, which lets
            // nested blocks share one builder.
            return ToString(new StringBuilder()).ToString();
        }

        /// <summary>
        /// turns an if into a string
        /// </summary>
        public virtual StringBuilder ToString(StringBuilder sb)
        {
            sb.AppendLine(Op.ToString());
            return sb;
        }
    }

    /// <summary>
    /// Used when two blocks of IF cannot evaluate at the same time. Represents a block of statements which May need
    /// to be flattened, so don't depend on instruction order.
    /// 
    /// can mean ignoring an operand
    /// </summary>
    public class BlockIF : IF
    {
        /// <summary>
        /// represents a block of statements
        /// </summary>
        public readonly IFList InnerList = new IFList();

        /// <summary>
        /// creates a nested  statement
        /// </summary>
        public BlockIF()
            : base(Operation.Block)
        {
        }

        /// <summary>
        /// creates a nested statement
        /// </summary>
        public BlockIF(Operation oper)
            : base(oper)
        {
        }

        /// <summary>
        /// turns the statement into a string
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            // A block prints only its contents, with no line of its own for the Block operation.
            return InnerList.ToString(sb);
        }
    }

    /// <summary>
    /// represents a constant
    /// </summary>
    public class ConstantIF : IF
    {
        /// <summary>
        /// represents the element
        /// </summary>
        public ExpressionMetadata Constant;

        /// <summary>
        /// creates a constant element
        /// </summary>
        public ConstantIF(ExpressionMetadata constant)
            : base(Operation.Constant)
        {
            Constant = constant;
        }

        /// <summary>
        /// turns an element into a string
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            ConstantNode cons = Constant.ConstantValue;
            sb.Append(Op.ToString());
            sb.Append("\t");
            // The first value present wins, in this order: floating point, integer, string, then
            // enum. The integer is only checked when there is no floating-point value.
            sb.Append(cons.FPValue.HasValue
                                  ? cons.FPValue.ToString()
                                  : cons.IntegerValue.HasValue
                                   ? cons.IntegerValue.ToString()
                                   : cons.StringValue != null
                                   ? cons.StringValue
                                   : cons.EnumValue);
            sb.AppendLine("\t" + Constant.ExpressionType.FullNameIdentifier.CanonicalForm.EscapedValue);
            return sb;
        }
    }

    /// <summary>
    /// represents an evaluation which expects an argument before it starts
    /// </summary>
    public class ArgumentProvidedIF : BlockIF
    {
        /// <summary>
        /// returns all arguments
        /// </summary>
        public IEnumerable<ArgumentBlock> Arguments
        {
            get
            {
                foreach (var innerstmt in InnerList.Statements)
                {
                    if (innerstmt is ArgumentBlock)
                    {
                        yield return innerstmt as ArgumentBlock;
                    }
                }
            }
        }

        /// <summary>
        /// returns the last statement unless it is an argument block
        /// </summary>
        public IF Target
        {
            get
            {
                // The target is the last statement only when it is not an argument block, so a
                // node holding only arguments has no target and returns null.
                IF last = InnerList.Statements.LastOrDefault();
                if (last != null && !(last is ArgumentBlock))
                {
                    return last;
                }
                return null;
            }
        }

        public ArgumentProvidedIF(Operation operation)
            : base(operation)
        {
        }
    }

    /// <summary>
    /// generates array access
    /// </summary>
    public class ArrayAccessIF : ArgumentProvidedIF
    {
        /// <summary>
        /// represents the array type
        /// </summary>
        public readonly ArrayType Type;

        /// <summary>
        /// creates array access
        /// </summary>
        public ArrayAccessIF(ArrayType type)
            : base(Operation.ArrayAccess)
        {
            Type = type;
        }

        /// <summary>
        /// prints the array access
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            // The argument blocks are printed first and the operation line after them, matching
            // evaluation order: arguments, then access.
            base.ToString(sb);
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(Type.ToString("p", null));
            return sb;
        }
    }

    /// <summary>
    /// represents a function call
    /// </summary>
    public class CallIF : ArgumentProvidedIF
    {
        /// <summary>
        /// the functino invocation descripton;
        /// </summary>
        public readonly FunctionInvocationDesc Invocation;


        public CallIF(FunctionInvocationDesc invocation)
            : base(Operation.Call)
        {
            Invocation = invocation;
        }


        /// <summary>
        /// This constructor leaves Invocation null, so ToString on such a node would throw when it
        /// reads Invocation.Call.
        /// </summary>
        public CallIF(ICallable call, int argCount)
            : base(Operation.Call)
        {
        }

        /// <summary>
        /// prints the call argument
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            // As with array access, the arguments are printed before the call line.
            base.ToString(sb);
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(((LibraryElement)Invocation.Call).FullNameIdentifier.CanonicalForm.EscapedValue);
            return sb;
        }
    }

    /// <summary>
    /// loads the address of a given element
    /// </summary>
    public class LoadAddressIF : IF
    {
        /// <summary>
        /// this helps ensure the type is correct
        /// </summary>
        public readonly LibraryElement Element;

        /// <summary>
        /// creates load address
        /// </summary>
        public LoadAddressIF(LibraryElement element)
            : base(Operation.LoadAddress)
        {
            Element = element;
        }

        /// <summary>
        /// prints the element
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(Element.FullNameIdentifier.CanonicalForm.EscapedValue);
            return sb;
        }
    }

    /// <summary>
    /// stores the value to a given value
    /// </summary>
    public class StoreIF : IF
    {
        public readonly Type Type;

        public StoreIF(Type type)
            : base(Operation.Store)
        {
            Type = type;
        }

        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(Type.ToString("p", null));
            return sb;
        }
    }

    /// <summary>
    /// casts the values accordingly
    /// </summary>
    public class CastIF : IF
    {
        /// <summary>
        /// casts the value to
        /// </summary>
        public readonly Type To;

        /// <summary>
        /// casts from
        /// </summary>
        public readonly Type From;

        /// <summary>
        /// indicates a cast from type to type. this is possibly dependent on whether or not the data is on the stack
        /// </summary>
        public CastIF(Type from, Type to)
            : base(Operation.Cast)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// returns a string
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.Append(From.ToString("p", null));
            sb.Append("\t");
            sb.Append(" -> ");
            sb.Append("\t");
            sb.AppendLine(To.ToString("p", null));
            return sb;
        }
    }

    /// <summary>
    /// represents a label, all labels are globally unique on a per-threadbasis
    /// </summary>
    public class LabelIF : IF
    {
        /// <summary>
        /// used to perform thread-safe increments
        /// </summary>
        [ThreadStatic]
        static long m_Label = default(long);

        /// <summary>
        /// refers to the given label, this is forced to be globally unique
        /// </summary>
        public readonly long Label;

        /// <summary>
        /// creates a label and updates the counter
        /// </summary>
        public LabelIF()
            : base(Operation.Label)
        {
            // The post-increment gives this label the current counter value, so the first label on
            // a thread is 0.
            long ret = m_Label++;
            Label = ret;
        }

        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(Label.ToString(CultureInfo.InvariantCulture));
            return sb;
        }
    }

    /// <summary>
    /// represents a conditional or non-conditional jump to a given label, possibly negated
    ///     conditional +  negated -&gt; jump if false
    ///     conditional + not negated -&gt; jump if true
    ///     not conditional + negated is not possible
    ///     not conditional + not negated -&gt; jump always
    /// </summary>
    public class JumpIF : IF
    {
        /// <summary>
        /// denotes the address of the label. this must be of element 'LabelIF', otherwise the encoding fails
        /// </summary>
        public readonly LabelIF To;

        /// <summary>
        /// these conditions hold for branching
        /// 
        /// not conditional -&gt; always branch
        /// not conditional + not negated -&gt; always branch
        /// conditional + not negated -&gt; branch when true
        /// and conditional + negated -&gt; branch when false
        /// </summary>
        public JumpIF(LabelIF to, bool conditional = false, bool negated = false)
            : base(conditional ? (negated ? Operation.JumpIfNot : Operation.JumpIf) : Operation.Jump)
        {
            To = to;
        }

        /// <summary>
        /// returns the label's hash, this is used to find it in the dictionary,
        /// this is for debugging only
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            // The printed value is the hash of the target label object, not its Label number, so
            // the text cannot be matched to the label's own printout.
            sb.AppendLine(To.GetHashCode().ToString(CultureInfo.InvariantCulture));
            return sb;
        }
    }

    /// <summary>
    /// pops a value off the stack
    /// </summary>
    public class DiscardIF : IF
    {
        /// <summary>
        /// creates an discard value
        /// </summary>
        public DiscardIF()
            : base(Operation.Discard)
        {

        }
    }


    /// <summary>
    /// marks an instancee test
    /// </summary>
    public class TestIF : IF
    {
        public TestIF()
            : base(Operation.Test)
        {

        }

    }


    /// <summary>
    /// marks a range test
    /// </summary>
    public class TestRangeIF : IF
    {
        public TestRangeIF()
            : base(Operation.TestRange)
        {
        }
    }


    /// <summary>
    /// marks a duplication
    /// </summary>
    public class DuplicateIF : IF
    {
        /// <summary>
        /// creates
        /// </summary>
        public DuplicateIF()
            : base(Operation.Duplicate)
        {
        }
    }


    /// <summary>
    /// marks a return
    /// </summary>
    public class ReturnIF : IF
    {
        /// <summary>
        /// creates
        /// </summary>
        public ReturnIF()
            : base(Operation.Return)
        {
        }
    }

    /// <summary>
    /// given a reference to a referencetype, dereference it
    /// </summary>
    public class DerefIF : IF
    {
        /// <summary>
        /// needed
        /// </summary>
        public readonly Type Type;

        /// <summary>
        /// required information
        /// </summary>
        public DerefIF(Type type)
            : base(Operation.Deref)
        {
            Type = type;
        }

        /// <summary>
        /// returns a string
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(Type.ToString("p", null));
            return sb;
        }
    }

    /// <summary>
    /// represents an argument block
    /// </summary>
    public class ArgumentBlock : BlockIF
    {
        /// <summary>
        /// returns true if no instructions have been generated for this block
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Count() runs the flattening enumerator, so a block holding only empty nested
                // blocks also counts as empty.
                return InnerList.Count() == 0;
            }
        }

        /// <summary>
        /// what argument we are
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        /// <summary>
        /// the argument type (so we can access it if necessary)
        /// </summary>
        public Type ArgumentType
        {
            get;
            private set;
        }

        /// <summary>
        /// the invocation block
        /// </summary>
        public ArgumentProvidedIF InvocationBlock
        {
            get;
            private set;
        }
       
        
        /// <summary>
        /// construct an argument block
        /// </summary>
        public ArgumentBlock(int index, Type argumentType, ArgumentProvidedIF invocationblock)
            : base(Operation.Argument)
        {
            Index = index;
            ArgumentType = argumentType;
            InvocationBlock = invocationblock;
        }
    }


    /// <summary>
    /// represents a this pointer
    /// </summary>
    public class ThisIF : IF
    {
        public ThisIF(ICallable scope)
            : base(Operation.This)
        {
            Scope = scope;
        }


        /// <summary>
        /// the scope which is builidng this if
        /// </summary>
        public ICallable Scope
        {
            get;
            private set;
        }

        /// <summary>
        /// prints the call argument
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            sb.AppendLine(((LibraryElement)Scope).ToString("p", null));
            return sb;
        }
    }

    /// <summary>
    /// this denotes the source code for debugging, used for stepping
    /// </summary>
    public class DebugInfoIF : IF
    {
        public DebugInfoIF(string source, int line)
            : base(Operation.DebugInfo)
        {
            SourceName = source;
            Line = line;
        }

        /// <summary>
        /// the name of the source file we are mapping
        /// </summary>
        public string SourceName
        {
            get;
            private set;
        }


        /// <summary>
        /// the line in the source file
        /// </summary>
        public int Line
        {
            get;
            private set;
        }


        /// <summary>
        /// returns a string representing the debug information
        /// </summary>
        public override StringBuilder ToString(StringBuilder sb)
        {
            sb.Append(Op.ToString());
            sb.Append("\t");
            // The line number is formatted with the invariant culture so the debug text does not
            // change with the locale.
            sb.AppendLine(string.Format("{0}:\t{1}", SourceName, Line.ToString(CultureInfo.InvariantCulture)));
            return sb;
        }
    }
}
