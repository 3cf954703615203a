#region

using System;

#endregion

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// All classes wich can be persisted must implement this interface. 
    /// </summary>
    /// <remarks>
    /// Why a new serialization mechanism? Simple .net serializer has the following limitations:
    /// <list type="unordered">
    /// <item>inflexible: serialization of a class's implementation, not interface</item>
    /// <item>serialized classes can only be used as .net-objects</item>
    /// <item>serialized file can only be deserialized by .net</item>
    /// <item>reading XML files which are not created via .net serializer is an effort</item>
    /// <item>the .net serializer creates very odd XML schemas for all .net-elements</item>
    /// </list>
    /// The RALROVO serializer is modeled after the NAV converter Lib and inspired by .NET 3.0 serialization.
    /// References:
    /// <list type="numbered">
    /// <item>A logical reference: http://docs.microsoft.com/en-us/dotnet/framework/wcf/feature-details/data-contract-serializer-settings</item>
    /// </list>
    /// </remarks>
    public interface IRalrovoSerializable
    {
        /// <summary>
        /// Defines the default element name of the appropriate xml element (e.g. "ELEM")
        /// </summary>
        string DefaultName { get; }

        /// <summary>
        /// A Guid which can be used to identify the type inside a serialization.
        /// Hence this value should not be changed once released!
        /// </summary>
        Guid TypeId { get; }

        /// <summary>
        /// Writes the content of this persistence class to the <see cref="IWriter"/> <paramref name="writer"/>
        /// </summary>
        void WriteTo (IWriter writer);

        /// <summary>
        /// Reads the content of this persistence class from the <see cref="IReader"/> <paramref name="reader"/>
        /// </summary>
        void ReadFrom (IReader reader);
    }
}
