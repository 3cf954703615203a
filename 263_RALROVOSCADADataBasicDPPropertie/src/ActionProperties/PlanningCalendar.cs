/*
 * Models the set action of a planning calendar as serializable value types. An event change pairs
 * a command with an event definition, a layer groups named changes, and the wrapper value carries
 * either plain changes or layers. PlanningCalendarSetActionPropertySerializationWrapper holds one
 * wrapper value and reads and writes it as a nested object named value. The whole payload
 * therefore nests as wrapper, then changes or layers, then each change's cmd attribute and def
 * object. Each struct reports a type id taken from its SerializationGuid attribute.
 */
using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Stored as the cmd attribute of a change; Undefined (0) is the fallback passed when that
    /// attribute is read.
    /// </summary>
    public enum PlanningEventCommand
    {
        Undefined = 0,
        Create = 1,
        Update = 2,
        Delete = 3
    }

    /// <summary>
    /// Change of planning event
    /// </summary>
    [SerializationGuid("6EAE1458-EAE2-48B7-8EE2-B802DECE7A31")]
    public struct PlanningCalendarEventChange : IRalrovoSerializable
    {
        public PlanningEventCommand Command;
        public PlanningCalendarEventDefinition Definition;

        public Guid TypeId
        {
            // Looked up from the struct's own SerializationGuid attribute through GetType, so each
            // struct type yields its own fixed id.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "planCalEvents"; }
        }

        public void ReadFrom(IReader reader)
        {
            Command = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "cmd",
                PlanningEventCommand.Undefined);
            // The definition is read as a nested object, and unlike the command no fallback is
            // passed here.
            Definition = reader.ReadObject<PlanningCalendarEventDefinition>(
                "http://dev.jalmedor.eu/scada/basic-props", "def");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "cmd", Command);
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "def", Definition);
        }
    }

    [SerializationGuid("54FCA102-2A9D-42CD-ADB0-45C80B8B43B0")]
    public struct PlanningCalendarLayer : IRalrovoSerializable
    {
        public static readonly PlanningCalendarSetActionWrapperValue Empty =
            new PlanningCalendarSetActionWrapperValue();

        /// <summary>
        /// List of changes of event definitions.
        /// </summary>
        public PlanningCalendarEventChange[] Changes;

        public string Name;

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "planCalLayer"; }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing name falls back to the empty string, which matches WriteTo writing an
            // empty string for a null Name.
            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "name", "");
            var changes = reader.ReadListOfObjects<PlanningCalendarEventChange>(
                "http://dev.jalmedor.eu/scada/basic-props", "changes", "ch");
            // When no list is read, Changes keeps its previous value, which is null on a fresh
            // struct.
            if (changes != null) Changes = changes.ToArray();
        }

        public void WriteTo(IWriter writer)
        {
            // The name is always written; the changes list is written only when Changes holds entries.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "name", Name ?? "");
            if (Changes is not { Length: > 0 }) return;
            writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch", Changes);
        }
    }

    /// <summary>
    /// Object used for set action.
    /// </summary>
    [SerializationGuid("E26BB628-00D8-4CA8-A4CB-EF34B642B5E7")]
    public struct PlanningCalendarSetActionWrapperValue : IRalrovoSerializable
    {
        public static readonly PlanningCalendarSetActionWrapperValue Empty =
            new PlanningCalendarSetActionWrapperValue();

        /// <summary>
        /// List of changes of event definitions.
        /// </summary>
        public PlanningCalendarEventChange[] Changes;

        /// <summary>
        /// List of layers.
        /// </summary>
        public PlanningCalendarLayer[] Layers;

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "planCalSetActionWrapperVal"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Changes is reset so that only a list read below can fill it.
            Changes = null;
            // Both lists are sought under the same changes element and told apart by item name:
            // layer items fill Layers and ch items fill Changes.
            var layers = reader.ReadListOfObjects<PlanningCalendarLayer>("http://dev.jalmedor.eu/scada/basic-props",
                "changes", "layer");
            if (layers != null) Layers = layers.ToArray();
            var changes = reader.ReadListOfObjects<PlanningCalendarEventChange>(
                "http://dev.jalmedor.eu/scada/basic-props", "changes", "ch");
            if (changes != null) Changes = changes.ToArray();
        }

        public void WriteTo(IWriter writer)
        {
            // Both are read from the one "changes" list, so Layers, when they hold entries, are
            // written in place of Changes; Changes only when it holds entries.
            if (Layers is { Length: > 0 })
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "changes", "layer", Layers);
            else if (Changes is { Length: > 0 })
                writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "changes", "ch", Changes);
        }
    }

    [SerializationGuid("0066EB7A-4118-4DA0-9E98-ECDE203CA945")]
    public class PlanningCalendarSetActionPropertySerializationWrapper : ActionParameterSerializationWrapper
    {
        /// <summary>
        /// Held by value, so Value returns a boxed copy, and changes made to that copy do not reach
        /// this wrapper.
        /// </summary>
        private PlanningCalendarSetActionWrapperValue m_Value;

        public PlanningCalendarSetActionPropertySerializationWrapper()
            : this(PlanningCalendarSetActionWrapperValue.Empty)
        {
        }

        public PlanningCalendarSetActionPropertySerializationWrapper(PlanningCalendarSetActionWrapperValue value)
        {
            m_Value = value;
        }

        public override Type WrappedValueType
        {
            get { return typeof(PlanningCalendarSetActionWrapperValue); }
        }

        public override object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Accepts only a boxed PlanningCalendarSetActionWrapperValue; null or any other type
        /// returns false and leaves the held value unchanged.
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value is PlanningCalendarSetActionWrapperValue wrapperValue)
            {
                m_Value = wrapperValue;
                return true;
            }

            return false;
        }

        public override void ReadFrom(IReader reader)
        {
            // Reading replaces the whole held value with the nested value object.
            m_Value = reader.ReadObject<PlanningCalendarSetActionWrapperValue>(
                "http://dev.jalmedor.eu/scada/basic-props", "value");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
        }
    }
}
