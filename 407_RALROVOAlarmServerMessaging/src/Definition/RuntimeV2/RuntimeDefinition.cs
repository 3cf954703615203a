/*
 * Defines the node types of a messaging runtime definition. Variable carries a VariableType that
 * starts as Invalid; only code in this assembly can change it, and here the subclass constructors
 * do so. ExpressionVariable lists its resolved child nodes that are Variables as its inputs, which
 * is how expressions and conditions are nested. The concrete classes save their few settings as
 * attributes in the shared namespace, calling the base class first, and fall back to fixed
 * defaults when an attribute is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.VisitorPattern;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    public abstract class Variable : NodeBase
    {
        /// <summary>
        /// Starts as Invalid. Validator2 turns any variable still holding this value into an entry
        /// in the definition's Errors list.
        /// </summary>
        private VariableType m_Type = VariableType.Invalid;
        public VariableType Type
        {
            get { return m_Type; }
            // The internal setter lets only code in this assembly assign the type, here through
            // the subclass constructors.
            internal set { m_Type = value; }
        }

        protected Variable()
        { }
    }

    public abstract class ExpressionVariable : Variable
    {
        public IEnumerable<Variable> Inputs
        {
            get
            {
                // Skips resolved children that are not Variables. The result is lazy, so each
                // enumeration reflects the children as they are at that moment.
                return ChildrenResolved.OfType<Variable>();
            }
        }

        protected ExpressionVariable()
        { }
    }

    [SerializationGuid("BED0167F-C837-4ee0-9B03-F3F6E38ECEAF")]
    public class ElementaryExpression : ExpressionVariable
    {
        public ElementaryExpressionKind Kind;

        protected override string DefaultName { get { return "expr"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // When "kind" is missing, the expression is read as And.
            Kind = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "kind", ElementaryExpressionKind.And);
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "kind", Kind);
        }
    }

    [SerializationGuid("01225100-865E-4373-9578-D2B9A8FCBBF7")]
    public class Constant : Variable
    {
        public string Value;
        protected override string DefaultName { get { return "const"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Kept as a string. A missing "value" is read as "0".
            Value = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "value", "0");
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "value", Value);
        }
    }


    [SerializationGuid("913C1BEE-C7DB-4563-8E5C-E801E6C6CD69")]
    public class SimpleDateTimeCondition : Variable
    {
        /// <summary>
        /// FromTime and ToTime are times of day saved as TimeSpans. When missing they are read as
        /// zero, and the day is read as Monday.
        /// </summary>
        public TimeSpan FromTime;
        public TimeSpan ToTime;
        public DayOfWeek DayOfWeek;
        public SimpleDateTimeCondition()
        {
            Type = VariableType.Boolean;
        }

        protected override string DefaultName
        {
            get { return "isTimeDay"; }
        }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            FromTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "from", TimeSpan.Zero);
            ToTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "to", TimeSpan.Zero);
            DayOfWeek = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "dow", System.DayOfWeek.Monday);
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "from", FromTime);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "to", ToTime);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "dow", DayOfWeek);
        }
    }

    [SerializationGuid("510A0B95-9844-4fed-AF57-F572F1845CD7")]
    public class ChannelErrorCondition : Variable
    {
        /// <summary>
        /// Has no settings. Its Type is Boolean, so Validator2 lets it through when it appears
        /// under a reaction.
        /// </summary>
        public ChannelErrorCondition()
        {
            Type = VariableType.Boolean;
        }

        protected override string DefaultName
        {
            get { return "isFaulted"; }
        }
    }

    [SerializationGuid("F4D20D60-98AE-4a06-9E3A-62CC2DED3AF5")]
    public class ConditionChangedCondition : ExpressionVariable
    {
        /// <summary>
        /// Has the same default name, "changed", as CollectionChangedCondition. Only the class and
        /// its SerializationGuid tell them apart.
        /// </summary>
        public ConditionChangedCondition()
        {
            Type = VariableType.Boolean;
        }
        protected override string DefaultName
        {
            get { return "changed"; }
        }
    }
    [SerializationGuid("90E40268-83E9-4873-9667-61A329954F50")]
    public class CollectionChangedCondition : ExpressionVariable
    {
        public CollectionChangedCondition()
        {
            Type = VariableType.Boolean;
        }
        protected override string DefaultName
        {
            get { return "changed"; }
        }
    }
    /// <summary>
    /// Boolean-typed. Its collection comes from its inputs, that is, its resolved child Variables.
    /// </summary>
    [SerializationGuid("A6503564-6249-45d4-8B81-3F758287096C")]
    public class CollectionNotEmptyCondition : ExpressionVariable
    {
        public CollectionNotEmptyCondition()
        {
            Type = VariableType.Boolean;
        }
        protected override string DefaultName { get { return "isNotEmpty"; } }
    }
}
