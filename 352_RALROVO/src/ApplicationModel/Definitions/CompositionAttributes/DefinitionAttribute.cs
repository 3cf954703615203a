using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Names the item types (type ids, or a type's full name) an exported definition chunk is
    /// registered for; several may stand on one export, so the metadata reads string[][].
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class DefinitionAttribute : Attribute
    {
        public DefinitionAttribute(params string[] itemType)
        {
            ItemType = itemType ?? new string[0];
        }

        public DefinitionAttribute(Type itemType)
            : this(itemType.FullName)
        {
        }

        public DefinitionAttribute(Type[] itemTypes)
            : this(itemTypes.Select(x => x.FullName).ToArray())
        {
        }

        public string[] ItemType { get; private set; }
    }
}
