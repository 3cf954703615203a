/*
 * Declares the abstract serialization contracts, under which an IRalrovoSerializable object writes
 * itself through an IWriter and reads itself back through an IReader. Every entry is addressed by
 * a namespace and a key name. Reader and writer offer paired members for values as attributes or
 * elements, root and nested objects, abstract forms typed only as IRalrovoSerializable, and lists
 * of objects or values. Both expose SerializationParameters, but only the writer lets callers set
 * them.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Contract for self-serializing types: a Guid TypeId and a DefaultName identify the type, and
    /// WriteTo and ReadFrom move its state through the abstract writer and reader.
    /// </summary>
    public interface IRalrovoSerializable
    {
        string DefaultName { get; }
        Guid TypeId { get; }
        void WriteTo(IWriter writer);
        void ReadFrom(IReader reader);
    }


    #region abstract reader

    public interface IReader
    {
        SerializationParameters SerializationParameters { get; }

        /// <summary>
        /// Both overloads take a default value; the second serves nullable structs, so T? is passed
        /// in and returned.
        /// </summary>
        T ReadValueAsAttribute<T>(string ns, string keyName, T defaultValue);
        T? ReadValueAsAttribute<T>(string ns, string keyName, T? defaultValue) where T : struct;

        T ReadValueAsElement<T>(string ns, string keyName, T defaultValue);

        /// <summary>
        /// Root, object and object-property reads each come as a generic form returning T and an
        /// abstract form returning IRalrovoSerializable, all taking a params array ctorParams.
        /// </summary>
        T ReadRoot<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractRoot(string ns, string keyName, params object[] ctorParams);

        T ReadObject<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObject(string ns, string keyName, params object[] ctorParams);

        T ReadObjectProperty<T>(string ns, string propertyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObjectProperty(string ns, string propertyName, params object[] ctorParams);

        /// <summary>
        /// List reads come in two overload sets: one naming both the list key and the element key,
        /// the other naming only the list key.
        /// </summary>
        IList<T> ReadListOfObjects<T>(string ns, string listKeyName, string elementKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, string elementKeyName, params object[] ctorParams);

        IList<T> ReadListOfValues<T>(string ns, string listKeyName, string elementKeyName);

        IList<T> ReadListOfObjects<T>(string ns, string listKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, params object[] ctorParams);

        T CreateReader<T>()
            where T : class;

    }

    #endregion


    #region writers


    /// <summary>
    /// Writer interface for Ralrovo.Core.Serialization
    /// </summary>
    public interface IWriter
    {

        /// <summary>
        /// Unlike IReader, the writer's parameters are settable; TryGetSerializationParameter
        /// follows the Try pattern, returning a bool and the typed value through serParam.
        /// </summary>
        SerializationParameters SerializationParameters { get; set; }

        bool TryGetSerializationParameter<T>(string key, out T serParam);

        void WriteValueAsAttribute<T>(string ns, string keyName, T value);
        void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue);
        void WriteValueAsAttribute<T>(string ns, string keyName, T? value) where T : struct;

        void WriteValueAsElement<T>(string ns, string keyName, T value);
        void WriteValueAsElement<T>(string ns, string keyName, T value, T defaultValue);

        void WriteRoot(string ns, string keyName, IRalrovoSerializable obj);
        void WriteAbstractRoot(string ns, string keyName, IRalrovoSerializable obj);

        void WriteObject(string ns, string keyName, IRalrovoSerializable obj);
        void WriteObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj);
        void WriteAbstractObject(string ns, string keyName, IRalrovoSerializable obj);
        void WriteAbstractObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj);
        /// <summary>
        /// This overload takes separate namespaces for the property and for the key, where the
        /// previous overload shares one ns.
        /// </summary>
        void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj);


        void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfValues<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals);


        void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;

        T CreateWriter<T>()
            where T : class;
    }
    #endregion
}
