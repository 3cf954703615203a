/*
 * Serializes a named alarm channel. The definition stores its name as an attribute and passes its
 * parameter object, an AlarmChannelParameters subclass, to the property serializer under a fixed
 * element name.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [SerializationGuid("D79CC6D0-BC0C-4D67-8DBD-708670B55087")]
    public class AlarmChannelDefinition : Parameters
    {
        public string Name;

        public AlarmChannelParameters Parameters;

        protected override void WriteTo(IWriter writer)
        {
            // The namespace, the "name" key and the "channelParameters" key must stay identical in
            // ReadFrom, or saved channels will no longer load.
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", "name", Name);
            PropertySerializer.WriteObject(writer, Parameters, "channelParameters");
        }

        protected override void ReadFrom(IReader reader)
        {
            // A missing attribute leaves Name as an empty string rather than null.
            Name = reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", "name", string.Empty);
            Parameters = PropertySerializer.ReadObject<AlarmChannelParameters>(reader, "channelParameters");
        }
    }

    /// <summary>
    /// Base class for alarm channel types.
    /// </summary>
    public abstract class AlarmChannelParameters : Parameters
    {
        protected AlarmChannelParameters()
        {
        }

        /// <summary>
        /// Owner link with no default value, hidden from the property grid and browsing, not copied
        /// on clone, and not reachable from scripts.
        /// </summary>
        [ItemDefinition, Definition(typeof(AlarmChannelParameters))]
        public static readonly PropertyDefinitionBase<ItemReference> OwnerProperty = PropertyDefinitions.DefineSimple<ItemReference>("Controller.AlarmChannelParameters.Owner", null, null, PropertyFlags.Hidden | PropertyFlags.NonBrowsable | PropertyFlags.NoClone | PropertyFlags.InaccessibleFromScript);
    }
}
