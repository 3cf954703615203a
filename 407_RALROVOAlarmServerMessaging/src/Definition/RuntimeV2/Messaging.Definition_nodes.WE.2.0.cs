/*
 * Defines the node types of a runtime messaging definition and the checks run on them after
 * loading. Each node reads and writes its own XML attributes, calling the base first so the id and
 * the child id list come before type-specific values. After a definition is read, FillMapRefs
 * indexes nodes by id, ResolveRefs turns each child id into a node in ChildrenResolved, and
 * Validate walks every node with Validator1 and then Validator2. The typed child properties on the
 * nodes only filter ChildrenResolved, so they stay empty until ResolveRefs has run. Problems found
 * here go into the definition's Errors list instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.VisitorPattern;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    static class Constants
    {
        /// <summary>
        /// Every attribute and list of every node, and the root element, is read and written in
        /// this one namespace.
        /// </summary>
        public const string XML_Namespace_default = @"http://dev.example-vendor.example/config/alarm-server-client/messaging";
    }


    /// <summary>
    /// Shared by every node: its id, the child ids read from XML and the nodes those ids resolve
    /// to. The explicit interface members forward to protected virtuals, so a subclass extends
    /// reading and writing by overriding them and calling base first.
    /// </summary>
    public class NodeBase : IRalrovoSerializable
    {

        /// <summary>
        /// Key in DefinitionsMap. A missing id reads as empty, and when two nodes share an id only
        /// the first is kept in the map.
        /// </summary>
        public string Id = string.Empty;
        /// <summary>
        /// Child ids exactly as read; filled by ReadFrom and written back by WriteTo, while
        /// resolution only reads it.
        /// </summary>
        public readonly List<string> ChildrenRef = new List<string>();
        /// <summary>
        /// Filled by DefinitionProcessing.ResolveRefs in the same order as ChildrenRef, minus ids
        /// that did not resolve; the typed child properties of the subclasses filter this list.
        /// </summary>
        internal readonly List<NodeBase> ChildrenResolved = new List<NodeBase>();

        public override string ToString()
        {
            return Id;
        }

        string IRalrovoSerializable.DefaultName
        {
            get { return DefaultName; }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            this.ReadFrom(reader);
        }

        /// <summary>
        /// The type id comes from the SerializationGuid attribute on the runtime type, so each
        /// serialized subclass carries its own.
        /// </summary>
        Guid IRalrovoSerializable.TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            this.WriteTo(writer);
        }

        protected virtual void ReadFrom(IReader reader)
        {
            this.Id = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "id", string.Empty);
            IEnumerable<ValueTypeSerializableBox<string>> lst = reader.ReadListOfObjects<ValueTypeSerializableBox<string>>(Constants.XML_Namespace_default, "ch");
            // The "ch" list holds child ids as boxed strings; they are appended, so any ids
            // already in ChildrenRef stay in front.
            this.ChildrenRef.AddRange(ValueTypeSerializableBox<string>.ToList(lst));
        }

        protected virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "id", this.Id);
            // Writes ChildrenRef, not ChildrenResolved, so ids that failed to resolve survive a
            // round trip.
            writer.WriteListOfObjects<ValueTypeSerializableBox<string>>(Constants.XML_Namespace_default, "ch", ValueTypeSerializableBox<string>.FromList(this.ChildrenRef));
        }

        protected virtual string DefaultName
        {
            get
            {
                // A type that does not override this throws when its name is asked for.
                throw new NotImplementedException();
            }
        }
    }

    [SerializationGuid("D1D02A34-7E81-4249-9DB9-70455FF4C049")]
    public class ReactionDelay : NodeBase
    {
        public TimeSpan Delay;


        public IEnumerable<Reaction> Reactions
        {
            // Filters resolved children to Reactions; Validator1 reports any other kind of child
            // of a ReactionDelay.
            get { return this.ChildrenResolved.OfType<Reaction>(); }
        }

        protected override string DefaultName
        {
            get
            {
                return "del";
            }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            this.Delay = reader.ReadValueAsAttribute<TimeSpan>(Constants.XML_Namespace_default, "delay", TimeSpan.Zero);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<TimeSpan>(Constants.XML_Namespace_default, "delay", this.Delay);
        }

    }

    /// <summary>
    /// Common base of LinearReaction and SendReaction, the kind of child a ReactionBinding and a
    /// ReactionDelay accept.
    /// </summary>
    public abstract class Reaction : NodeBase
    {


        protected Reaction()
        {
        }
    }

    [SerializationGuid("2038DB95-3876-4543-8ED5-3FE67E3740C8")]
    public class LinearReaction : Reaction
    {


        public int RepeatCount;
        public TimeSpan RepeatDelay;
        public bool TrimByTrigger;
        public bool RestartAfterTriggerChange;

        public IEnumerable<ReactionDelay> Reactions
        {
            get
            {
                // Steps are the ReactionDelay children; Validator1 requires at least one.
                return this.ChildrenResolved.OfType<ReactionDelay>();
            }
        }

        public IEnumerable<Variable> EnableCondition
        {
            get
            {
                // Any Variable child, whatever its Type; Validator1 accepts only Boolean ones
                // here.
                return this.ChildrenResolved.OfType<Variable>();
            }
        }

        protected override string DefaultName
        {
            get
            {
                return "invoke";
            }
        }



        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Absent attributes fall back to no repeats, zero delay, trimming on and restart off.
            // WriteTo always writes all four, so these defaults matter only when an attribute is
            // missing from the input.
            this.RepeatCount = reader.ReadValueAsAttribute<Int32>(Constants.XML_Namespace_default, "rep", 0);
            this.RepeatDelay = reader.ReadValueAsAttribute<TimeSpan>(Constants.XML_Namespace_default, "delay", TimeSpan.Zero);
            this.TrimByTrigger = reader.ReadValueAsAttribute<Boolean>(Constants.XML_Namespace_default, "trim", true);
            this.RestartAfterTriggerChange = reader.ReadValueAsAttribute<Boolean>(Constants.XML_Namespace_default, "restart_trig", false);
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<Int32>(Constants.XML_Namespace_default, "rep", this.RepeatCount);
            writer.WriteValueAsAttribute<TimeSpan>(Constants.XML_Namespace_default, "delay", this.RepeatDelay);
            writer.WriteValueAsAttribute<Boolean>(Constants.XML_Namespace_default, "trim", this.TrimByTrigger);
            writer.WriteValueAsAttribute<Boolean>(Constants.XML_Namespace_default, "restart_trig", this.RestartAfterTriggerChange);
        }
    }

    public enum ReactionSendKind
    {
        Sms,
        Mail,
        Twitter,
        Skype,
        TelrirelWs
    };


    [SerializationGuid("7A28C3E1-F839-4602-8FA0-FFA8A1D96097")]
    public class SendReaction : Reaction
    {
        public ReactionSendKind Kind;
        public List<Guid> GroupOrUserIds = new List<Guid>();
        public string MessageTemplate = string.Empty;
        /// <summary>
        /// Kept as text from the "channel" attribute, not as the Channel enum.
        /// </summary>
        public string PreferredChannel;
        public string To;

        public IEnumerable<Variable> EnableCondition
        {
            get { return this.ChildrenResolved.OfType<Variable>(); }
        }

        protected override string DefaultName
        {
            get
            {
                return "send";
            }
        }

        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // A missing kind reads as Mail; missing texts read as empty strings, not null.
            this.Kind = reader.ReadValueAsAttribute<ReactionSendKind>(Constants.XML_Namespace_default, "kind", ReactionSendKind.Mail);
            this.MessageTemplate = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "tmp", string.Empty);
            this.PreferredChannel = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "channel", string.Empty);
            this.To = reader.ReadValueAsAttribute<string>(Constants.XML_Namespace_default, "to", string.Empty);
            var lst = reader.ReadListOfObjects<ValueTypeSerializableBox<Guid>>(Constants.XML_Namespace_default, "rec");
            // Recipients come from the "rec" list of GUIDs and are appended to GroupOrUserIds.
            this.GroupOrUserIds.AddRange(ValueTypeSerializableBox<Guid>.ToList(lst));
        }

        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<ReactionSendKind>(Constants.XML_Namespace_default, "kind", this.Kind);
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "tmp", this.MessageTemplate);
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "channel", this.PreferredChannel);
            writer.WriteValueAsAttribute<string>(Constants.XML_Namespace_default, "to", this.To);
            writer.WriteListOfObjects<ValueTypeSerializableBox<Guid>>(Constants.XML_Namespace_default, "rec", ValueTypeSerializableBox<Guid>.FromList(this.GroupOrUserIds));
        }
    }

    [SerializationGuid("760BF6B1-4050-4a92-9142-574D1038827B")]
    public class ReactionBinding : NodeBase
    {

        /// <summary>
        /// Reactions and triggers share ChildrenResolved; each property filters it by type, so
        /// their order follows the child ids.
        /// </summary>
        public IEnumerable<Reaction> Reactions
        {
            get { return this.ChildrenResolved.OfType<Reaction>(); }
        }

        public IEnumerable<Variable> Trigger
        {
            get { return this.ChildrenResolved.OfType<Variable>(); }
        }

        protected override string DefaultName
        {
            get
            {
                return "binding";
            }
        }
    }

    public enum ElementaryExpressionKind
    {
        And,
        Or,
        Not
    }


    public static class DefinitionProcessing
    {
        /// <summary>
        /// Indexes nodes by Id in list order. The first node with a given Id wins; each later one
        /// is reported in Errors and left out of the map, so references to that Id resolve to the
        /// first. Must run before ResolveRefs, which looks children up in this map.
        /// </summary>
        public static void FillMapRefs(RuntimeDefinition def)
        {
            foreach (var nd in def.Definitions)
            {
                if (def.DefinitionsMap.ContainsKey(nd.Id))
                {
                    def.Errors.Add(string.Format("node of the same Id ({0}) already exists", nd.Id));
                }
                else
                {
                    def.DefinitionsMap[nd.Id] = nd;
                }
            }
        }

        /// <summary>
        /// Looks each child id up through GetByName and appends the node to ChildrenResolved. An id
        /// not in the map is reported and skipped, and processing goes on with the remaining
        /// children.
        /// </summary>
        public static void ResolveRefs(RuntimeDefinition def)
        {
            foreach (var nd in def.Definitions)
            {
                foreach (var cr in nd.ChildrenRef)
                {
                    var chld = def.GetByName(cr);
                    if (chld != null)
                    {
                        nd.ChildrenResolved.Add(chld);
                    }
                    else
                    {
                        def.Errors.Add(string.Format("unresolved ref on {0}, child {1}", nd.Id, cr));
                    }
                }
            }



        }

        /// <summary>
        /// Runs Validator1 to settle types and check child kinds, then Validator2, each for at most
        /// three passes over a shared work list. A visitor that meets a child whose Type is still
        /// Unknown puts the node back on the list for the next pass. Example with order [E1, E2,
        /// V], where E1 and E2 are And expressions of Unknown Type, E1 over E2 and E2 over a
        /// Boolean V: pass one defers E1 and sets E2 to Boolean; pass two sets E1 to Boolean. A
        /// node still deferred after the third pass gets neither a Type nor an error.
        /// </summary>
        public static void Validate(RuntimeDefinition def)
        {
            var nodesToProcess = new List<NodeBase>(def.Definitions);
            var vis1 = new Validator1(def, nodesToProcess);
            int i = 0;
            // i++ < 3 lets i take 0, 1 and 2, so at most three passes; the loop ends earlier once
            // a pass defers nothing.
            while ((nodesToProcess.Count > 0) && (i++ < 3))
            {
                // The pass iterates a snapshot so visitors can insert deferred nodes into the live
                // list without disturbing this foreach.
                var prev = nodesToProcess.ToList();
                nodesToProcess.Clear();
                foreach (var e in prev)
                {
                    vis1.OnVisited(e);
                }
            }
            nodesToProcess.Clear();
            // Validator2 starts again from every node, not only from those Validator1 left over.
            nodesToProcess.AddRange(def.Definitions);
            var vis2 = new Validator2(def, nodesToProcess);
            i = 0;
            while ((nodesToProcess.Count > 0) && (i++ < 3))
            {
                var prev = nodesToProcess.ToList();
                nodesToProcess.Clear();
                foreach (var e in prev)
                {
                    vis2.OnVisited(e);
                }
            }
        }



    }

    /// <summary>
    /// Type-checks each node's resolved children. Each overload scans children in order: an
    /// accepted child sets a flag, an Unknown Variable defers the whole node and returns before any
    /// missing-children error, and any other child logs an error and stops the scan, leaving later
    /// children unchecked.
    /// </summary>
    class Validator1 : VisitorBase
    {

        RuntimeDefinition m_definition;
        List<NodeBase> m_NodesToProcess;
        public Validator1(RuntimeDefinition def, List<NodeBase> ntp)
            : base(true)
        {

            m_definition = def;
            // Holds the same list Validate loops over, so an Insert here feeds the next pass.
            m_NodesToProcess = ntp;
        }



        /// <summary>
        /// All three kinds are handled alike and need at least one Boolean Variable child; Not is
        /// not limited to one. The node's Type becomes Boolean only once its children check out,
        /// which lets expressions that refer to it stop deferring. A wrong first child logs two
        /// errors: the reference error and, since no Boolean child was seen, the missing-children
        /// one.
        /// </summary>
        public void OnVisited(ElementaryExpression o)
        {
            bool hasChildren = false;
            switch (o.Kind)
            {
                case ElementaryExpressionKind.And:
                case ElementaryExpressionKind.Or:
                case ElementaryExpressionKind.Not:
                    {
                        foreach (NodeBase nd in o.ChildrenResolved)
                        {
                            if (nd is Variable && ((Variable)nd).Type == VariableType.Boolean)
                            {
                                hasChildren = true;
                            }
                            else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                            {
                                // Front of the list, so deferred nodes are revisited next pass in
                                // reverse order of deferral.
                                m_NodesToProcess.Insert(0, o);
                                return;
                            }
                            else
                            {
                                m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0} (it is not of bool type)", o.Id, nd.Id));
                                break;
                            }

                        }
                        break;
                    }
            }
            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any children", o.Id));
            }
            else
            {
                // Also reached when a Boolean child came before a wrong one, so the node is marked
                // Boolean even though an error was logged.
                o.Type = VariableType.Boolean;
            }

        }

        /// <summary>
        /// Infers the type from the text: a value bool.TryParse accepts, such as "true" or "False",
        /// makes it Boolean, while numbers and any other text leave it Unknown. Null text fails
        /// both parses and stays Unknown.
        /// </summary>
        public void OnVisited(Constant o)
        {

            double Dbl;
            bool Bool;

            if (bool.TryParse(o.Value, out Bool))
            {
                o.Type = VariableType.Boolean;
                return;
            }
            if (double.TryParse(o.Value, out Dbl))
            {
                o.Type = VariableType.Unknown;
                return;
            }

            o.Type = VariableType.Unknown;
            return;



        }

        /// <summary>
        /// Needs at least one Collection-typed Variable child. CollectionFilter applies the same
        /// rule, and ChannelErrorCondition the same rule with the Channel type.
        /// </summary>
        public void OnVisited(CollectionNotEmptyCondition o)
        {
            bool hasChildren = false;
            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Variable && ((Variable)nd).Type == VariableType.Collection)
                {
                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any children", o.Id));
            }



        }

        public void OnVisited(ChannelErrorCondition o)
        {
            bool hasChildren = false;
            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Variable && ((Variable)nd).Type == VariableType.Channel)
                {
                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any children", o.Id));
            }



        }

        public void OnVisited(CollectionFilter o)
        {
            bool hasChildren = false;
            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Variable && ((Variable)nd).Type == VariableType.Collection)
                {
                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any children", o.Id));
            }



        }

        /// <summary>
        /// Needs at least one Boolean Variable child as enable condition; any non-Variable child is
        /// a reference error.
        /// </summary>
        public void OnVisited(SendReaction o)
        {
            bool hasChildren = false;
            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Variable && ((Variable)nd).Type == VariableType.Boolean)
                {

                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any enable conditions", o.Id));
            }
        }

        /// <summary>
        /// Needs ReactionDelay children as steps and Boolean Variables as enable conditions, and
        /// reports each missing group separately, so a node with neither logs two errors.
        /// </summary>
        public void OnVisited(LinearReaction o)
        {
            bool hasChildren = false;
            bool trigger = false;

            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is ReactionDelay)
                {
                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Boolean)
                {
                    trigger = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any reactions", o.Id));
            }
            if (!trigger)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any enable conditions", o.Id));
            }
        }

        /// <summary>
        /// Needs at least one Reaction child, of either subtype, and one Boolean Variable trigger;
        /// like LinearReaction it logs one error per missing group.
        /// </summary>
        public void OnVisited(ReactionBinding o)
        {
            bool hasChildren = false;
            bool trigger = false;

            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Reaction)
                {
                    hasChildren = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Boolean)
                {
                    trigger = true;
                }
                else if (nd is Variable && ((Variable)nd).Type == VariableType.Unknown)
                {
                    m_NodesToProcess.Insert(0, o);
                    return;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any reactions", o.Id));
            }
            if (!trigger)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any enable conditions", o.Id));
            }
        }

        /// <summary>
        /// Accepts only Reaction children. No Variable child is accepted here, so this check never
        /// defers and finishes in the first pass.
        /// </summary>
        public void OnVisited(ReactionDelay o)
        {
            bool hasChildren = false;
            foreach (NodeBase nd in o.ChildrenResolved)
            {

                if (nd is Reaction)
                {
                    hasChildren = true;
                }
                else
                {
                    m_definition.Errors.Add(string.Format("node {1} can't be referenced from {0}", o.Id, nd.Id));
                    break;
                }

            }

            if (!hasChildren)
            {
                m_definition.Errors.Add(string.Format("node {0} doesn't have defined any children", o.Id));
            }



        }






    }



}
