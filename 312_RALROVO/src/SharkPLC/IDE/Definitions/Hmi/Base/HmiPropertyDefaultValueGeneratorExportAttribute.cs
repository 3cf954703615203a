using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Metadata of an exported <see cref="IHmiGadgetPropertyDefaultValueGenerator"/> (read through
    /// <see cref="IHmiPropertyDefaultValueGeneratorExportMetadata"/>): the gadget type or type id it
    /// serves and its priority. Put several on one member; each fills one index of the parallel
    /// arrays, the other of ItemTypes/TypeIds being null there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class HmiPropertyDefaultValueGeneratorExportAttribute : Attribute
    {
        public HmiPropertyDefaultValueGeneratorExportAttribute(Type itemType, int order = 100)
        {
            ItemTypes = itemType ?? throw new ArgumentNullException(nameof(itemType));
            Priority = order;
        }

        public HmiPropertyDefaultValueGeneratorExportAttribute(string typeId, int order = 100)
        {
            TypeIds = typeId ?? throw new ArgumentNullException(nameof(typeId));
            Priority = order;
        }

        public Type ItemTypes { get; private set; }

        public string TypeIds { get; private set; }

        public int Priority { get; private set; }
    }
}
