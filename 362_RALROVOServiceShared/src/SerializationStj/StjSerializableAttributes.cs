using System;

namespace RALROVO.Service.Shared.SerializationStj
{
    /// <summary>
    /// Marks a class whose IStjSerializable members (and, with GenerateDefinitionClass, its _Def class of wire names)
    /// a source generator writes; here they are written beside the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class StjSerializableObjectAttribute : Attribute
    {
        public bool GenerateDefinitionClass { get; set; }
    }

    /// <summary>Marks a property that goes on the wire, under its name in camel case.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class StjSerializablePropertyAttribute : Attribute
    {
    }
}
