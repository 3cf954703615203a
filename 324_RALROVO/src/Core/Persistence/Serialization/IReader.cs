#region

using System.Collections.Generic;

#endregion

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Defines the API for deserializing values and <see cref="IRalrovoSerializable"/> implementing objects from any phyiscal devices.
    /// </summary>
    /// <remarks>
    /// The protocol and pattern is strictly typed. E.g. to read an element one has to call <c>ReadXXX</c> methods
    /// To read an object one has to call <c>ReadObject</c>.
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
    public interface IReader
    {
        /// <summary>
        /// Parameters passed to the serializer or type handlers; the reader can only read them.
        /// </summary>
        SerializationParameters SerializationParameters { get; }

        /// <summary>
        /// Reads the value of the attribute with the name <paramref name="keyName"/> of the current element and returns it casted to <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The target type of the returned value (Note: conversion from string to <typeparamref name="T"/> must be possible)</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the attribute</param>
        /// <param name="defaultValue">A default value if the attribute does not exist</param>
        /// <returns>The value of the attribute casted to <typeparamref name="T"/> or <paramref name="defaultValue"/> if the attribute does not exist<</returns>
        T ReadValueAsAttribute<T> (string ns, string keyName, T defaultValue);

        /// <summary>
        /// Reads the value of the attribute with the name <paramref name="keyName"/> of the current element and returns it casted to <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The target type of the returned value (Note: conversion from string to <typeparamref name="T"/> must be possible)</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the attribute</param>
        /// <param name="defaultValue">A default value if the attribute does not exist</param>
        /// <returns>The value of the attribute casted to <typeparamref name="T"/> or <paramref name="defaultValue"/> if the attribute does not exist<</returns>
        T? ReadValueAsAttribute<T> (string ns, string keyName, T? defaultValue) where T : struct;

        /// <summary>
        /// Reads the value of the next child element and returns it casted to <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">The target type of the returned value (Note: conversion from string to <typeparamref name="T"/> must be possible)</typeparam>
        /// <param name="ns">element namespace</param> 
        /// <param name="keyName">The name of the node</param>        
        /// <param name="defaultValue">The default value if the element does not exist</param>
        /// <returns>The node's value casted to <typeparamref name="T"/> or <paramref name="defaultValue"/> if the element does not exist</returns>
        T ReadValueAsElement<T> (string ns, string keyName, T defaultValue);

        /// <summary>
        /// Reads an object from the next child element independately of its actual type
        /// </summary>
        /// <typeparam name="T">The type of the object to read. <typeparamref name="T"/> should be agree with the actual type of the serialized object</typeparam>
        /// <param name="ns">element namespace</param>
        /// <param name="keyName">The name of the element which is expected</param>
        /// <param name="ctorParams">an optional list of additional constructor parameters which may be required to create the expected object</param>
        T ReadRoot<T> (string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;

        /// <summary>
        /// Reads a root object whose concrete type is taken from the stored data, not from a type
        /// argument.
        /// </summary>
        IRalrovoSerializable ReadAbstractRoot (string ns, string keyName, params object[] ctorParams);

        /// <summary>
        /// Each Abstract variant needs type information written by the matching WriteAbstract call;
        /// reading with the other family does not match the stored layout.
        /// </summary>
        T ReadObject<T> (string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObject (string ns, string keyName, params object[] ctorParams);
        /// <summary>
        /// The Property variants pair with WriteObjectProperty and WriteAbstractObjectProperty.
        /// </summary>
        T ReadObjectProperty<T> (string ns, string propertyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObjectProperty (string ns, string propertyName, params object[] ctorParams);

        /// <summary>
        /// The elementKeyName must equal the one given when writing; the overloads without it pair
        /// with the writer overloads that also omit it.
        /// </summary>
        IList<T> ReadListOfObjects<T> (string ns, string listKeyName, string elementKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects (string ns, string listKeyName, string elementKeyName, params object[] ctorParams);
        /// <summary>
        /// Pairs with WriteListOfValues using the same list and element names.
        /// </summary>
        IList<T> ReadListOfValues<T> (string ns, string listKeyName, string elementKeyName);
        IList<T> ReadListOfObjects<T> (string ns, string listKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects (string ns, string listKeyName, params object[] ctorParams);

        /// <summary>
        /// Returns a reader of the requested kind, or whatever the implementation gives for an
        /// unsupported T.
        /// </summary>
        T CreateReader<T>() where T : class;
    }
}
