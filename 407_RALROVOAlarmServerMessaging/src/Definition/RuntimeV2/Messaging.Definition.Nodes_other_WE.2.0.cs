using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Persistence.SerializationHelpers;
using System.Xml;
using System.IO;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    public enum VariableType
    {
        Unknown = 0,
        Boolean,
        Collection,
        Channel,
        // the names RuntimeDefinition.cs, Validator2 and the loader (347) use
        Invalid = Unknown,
        Logical = Boolean
    }
#if MESSAGING_WE20_NODES // the WE 2.0 node classes: RuntimeDefinition.cs, CollectionFilter.cs hold the versions the loader (347) and the editors read


    /// <summary>
    /// Value is kept as text; its type is inferred later by Validator1.
    /// </summary>
    public class Constant : NodeBase
    {
        public string Value;
        public VariableType Type;

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Read without a default, unlike the other string attributes.
            this.Value = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "value");
            this.Type = reader.ReadValueAsAttribute<VariableType>(Constants.XML_Namespace_default, "type", VariableType.Unknown);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "value", Value);
            // Type is written only when known, so Unknown stays implicit and reads back as the
            // default.
            if (Type != VariableType.Unknown)
            {
                writer.WriteValueAsAttribute<VariableType>(Constants.XML_Namespace_default, "type", Type);
            }

        }


        protected override string DefaultName
        {
            get
            {
                return "const";
            }
        }
    }
    /// <summary>
    /// Path is read with an empty-string default. Type defaults to Unknown, which makes Validator1
    /// defer the nodes that refer to this one.
    /// </summary>
    [SerializationGuid("DA5C8898-2DB9-470d-B253-F9EDB228D6BF")]
    public class Variable : NodeBase
    {
        public VariableType Type;
        public string Path;



        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Type = reader.ReadValueAsAttribute<VariableType>(Constants.XML_Namespace_default, "type", VariableType.Unknown);
            Path = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "path", string.Empty);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<VariableType>(Constants.XML_Namespace_default, "type", Type);
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "path", Path);
        }

    }


    [SerializationGuid("B912E94B-7E82-4481-A659-2CFB167C98C1")]
    public class CollectionNotEmptyCondition : NodeBase
    {
        public string Path;



        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Path = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "path", string.Empty);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "path", Path);
        }

        protected override string DefaultName { get { return "ce"; } }
    }

    [SerializationGuid("001B38AD-2433-4400-8BCE-CD89C173804F")]
    public class ChannelErrorCondition : NodeBase
    {
        [XmlConvert(typeof(Channel))]
        public Channel Channel;

        protected override string DefaultName
        {
            get
            {
                return "ce";
            }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing "channel" attribute reads as Channel.Email.
            this.Channel = reader.ReadValueAsAttribute<Channel>(Constants.XML_Namespace_default, "channel", Channel.Email);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<Channel>(Constants.XML_Namespace_default, "channel", this.Channel);
        }


    }

    /// <summary>
    /// Derives from Variable so it can be used wherever a Boolean Variable is required. Its Type is
    /// set by Validator1 once its children check out.
    /// </summary>
    [SerializationGuid("E3F265B4-EFFA-418f-9D59-B5CE12F433FA")]
    public class ElementaryExpression : Variable
    {

        [XmlConvert(typeof(ElementaryExpressionKind))]
        public ElementaryExpressionKind Kind;

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing "kind" attribute reads as And.
            this.Kind = reader.ReadValueAsAttribute<ElementaryExpressionKind>(Constants.XML_Namespace_default, "kind", ElementaryExpressionKind.And);

        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute<ElementaryExpressionKind>(Constants.XML_Namespace_default, "kind", this.Kind);
        }

        protected override string DefaultName
        {
            get
            {
                return "expr";
            }
        }
    }

    [SerializationGuid("683F480E-FF39-431b-8F51-EF0780003023")]
    public class CollectionFilter : NodeBase
    {




        protected override string DefaultName
        {
            get
            {
                return "filter";
            }
        }
    }
#endif
}

namespace RALROVO.AlarmServer.Messaging
{
    public enum Channel
    {
        SMS,
        Email,
        Skype,
        Twitter
    };

    public enum DeliveryReceipt
    {
        Sent,
        Received,
        Delivered // the message log of the engine (347): a message handed to a user
    };
}
