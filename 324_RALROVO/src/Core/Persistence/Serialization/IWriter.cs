#region

using System.Collections.Generic;

#endregion

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Defines the API for serializing values and <see cref="IRalrovoSerializable"/> implementing objects from any phyiscal devices.
    /// </summary>
    /// <remarks>
    /// The protocol and pattern is strictly typed. E.g. to read an element one has to call <c>WriteElement</c> and <c>WriteAbstractElement</c>,
    /// to read an object one has to call <c>WriteObject</c> and <c>WriteAbstractObject</c>.
    /// Each value or child element must be read for each element in the reverse order they where written.
    /// E.g.
    /// <code>
    /// writerInterface.WriteElement<int>("element1", 1);
    /// writerInterface.WriteElement<string>("element2", "bla");
    /// writerInterface.WriteObject(new SomeSerializableObject(), "element3");
    /// </code>
    /// then one has to read exactly in this manner:
    /// <code>
    /// readerInterface.ReadElement<int>("element1");
    /// readerInterface.ReadElement<string>("element2");
    /// readerInterface.ReadObject<SomeSerializableObject>("element3");
    /// </code>
    /// </remarks>
    public interface IWriter
    {
        /// <summary>
        /// Gets or Sets a dictionary of optional serialization parameters which are not part of the API but which can be passed to the serializer or type handlers.
        /// </summary>
        SerializationParameters SerializationParameters { get; set; }

        /// <summary>
        /// Returns false when the key is missing or, depending on the implementation, when the
        /// stored parameter is not a T.
        /// </summary>
        bool TryGetSerializationParameter<T> (string key, out T serParam);


        /// <summary>
        /// Writes an attribute with the value <paramref name="value"/>
        /// </summary>
        /// <typeparam name="T">The type of the attribute's content</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the attribute</param>
        /// <param name="value">The value to be written</param>
        void WriteValueAsAttribute<T> (string ns, string keyName, T value);

        /// <summary>
        /// Writes an attribute with the value <paramref name="value"/> if value is different from <paramref name="defaultValue"/>
        /// </summary>
        /// <typeparam name="T">The type of the attribute's content</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the attribute</param>
        /// <param name="value">The value to be written</param>
        /// <param name="defaultValue">If value is equal to this parameter no attribute is written.</param>
        void WriteValueAsAttribute<T> (string ns, string keyName, T value, T defaultValue);

        /// <summary>
        /// Writes an attribute with the value <paramref name="value"/> if value is different from <paramref name="defaultValue"/>
        /// </summary>
        /// <typeparam name="T">The type of the attribute's content</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the attribute</param>
        /// <param name="value">The value to be written</param>
        void WriteValueAsAttribute<T> (string ns, string keyName, T? value) where T : struct;

        /// <summary>
        /// Writes a value element with the name <paramref name="keyName"/> and the (casted) value of <paramref name="value"/>
        /// </summary>
        /// <typeparam name="T">Rhe type of the element's content</typeparam>
        /// <param name="keyName">The name of the element</param>
        /// <param name="value">The value to be written</param>
        void WriteValueAsElement<T> (string ns, string keyName, T value);

        /// <summary>
        /// Writes a value element with the name <paramref name="keyName"/> and the (casted) value of <paramref name="value"/> 
        /// if value is different from <paramref name="defaultValue"/>
        /// </summary>
        /// <typeparam name="T">Rhe type of the element's content</typeparam>
        /// <param name="keyName">The name of the element</param>
        /// <param name="value">The value to be written</param>
        /// <param name="defaultValue">If value is equal to this parameter, no element is written</param>
        void WriteValueAsElement<T> (string ns, string keyName, T value, T defaultValue);

        /// <summary>
        /// Writes an RALROVO serializable object with the name <paramref name="keyName"/> into a child element
        /// </summary>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the newly created child element</param>
        /// <param name="obj">The RALROVO serializable to be written</param>
        void WriteRoot (string ns, string keyName, IRalrovoSerializable obj);

        /// <summary>
        /// Writes type information with the object so that ReadAbstractRoot can recreate the
        /// concrete type.
        /// </summary>
        void WriteAbstractRoot (string ns, string keyName, IRalrovoSerializable obj);

        void WriteObject (string ns, string keyName, IRalrovoSerializable obj);
        /// <summary>
        /// The Property variants pair with the matching ReadObjectProperty calls.
        /// </summary>
        void WriteObjectProperty (string ns, string propertyKeyName, IRalrovoSerializable obj);

        void WriteAbstractObject (string ns, string keyName, IRalrovoSerializable obj);
        void WriteAbstractObjectProperty (string ns, string propertyKeyName, IRalrovoSerializable obj);
        /// <summary>
        /// Uses separate namespaces for the property element and for the object's key element.
        /// </summary>
        void WriteAbstractObjectProperty (string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj);

        /// <summary>
        /// Write and read must use the same pairing: Objects with Objects, Abstract with Abstract,
        /// and the same list and element names.
        /// </summary>
        void WriteListOfObjects<T> (string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T> (string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfValues<T> (string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals);

        /// <summary>
        /// Without an element name the element name is left to the writer; read back with the
        /// ReadList overloads that take no element name.
        /// </summary>
        void WriteListOfObjects<T> (string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T> (string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;

        /// <summary>
        /// Not read back by any reader method.
        /// </summary>
        void WriteComment (string comment);

        T CreateWriter<T>() where T : class;
    }
}
