/*
 * Defines the serialization contracts. An IRalrovoSerializable object writes itself through an
 * IWriter and reads itself back through an IReader, and ILoadSaveSettings exchanges settings as
 * such objects. Every reader and writer member takes a namespace and a key name that address the
 * value. Plain values go as attributes or elements. Objects go as roots, nested objects,
 * properties or lists. The Abstract variants take or return IRalrovoSerializable where the other
 * variants use a type parameter T.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// Serializovatelný objekt
    /// </summary>
    public interface IRalrovoSerializable
    {
        /// <summary>
        /// Výchozí jméno
        /// </summary>
        string DefaultName { get; }
        /// <summary>
        /// Id typu
        /// </summary>
        Guid TypeId { get; }
        /// <summary>
        /// Zapíše objekt
        /// </summary>
        void WriteTo(IWriter writer);
        /// <summary>
        /// Načte objekt
        /// </summary>
        void ReadFrom(IReader reader);
    }

    /// <summary>
    /// Načítání a ukládání nastavení
    /// </summary>
    public interface ILoadSaveSettings
    {
        /// <summary>
        /// Uloží nastavení
        /// </summary>
        IRalrovoSerializable SaveSettings();
        /// <summary>
        /// Načte nastavení
        /// </summary>
        void LoadSettings(IRalrovoSerializable settings);
    }

    /// <summary>
    /// Čtečka serializovaných dat
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// Read-only here, whereas IWriter also has a setter for the same property.
        /// </summary>
        SerializationParameters SerializationParameters { get; }
        /// <summary>
        /// The caller passes a defaultValue of the same type T as the result.
        /// </summary>
        T ReadValueAsAttribute<T>(string ns, string keyName, T defaultValue);
        /// <summary>
        /// With an explicit T such as int, a null defaultValue can bind only to this overload,
        /// because an int cannot hold null.
        /// </summary>
        T? ReadValueAsAttribute<T>(string ns, string keyName, T? defaultValue) where T : struct;
        /// <summary>
        /// Same shape as the attribute read, but for a value stored as an element.
        /// </summary>
        T ReadValueAsElement<T>(string ns, string keyName, T defaultValue);
        /// <summary>
        /// ctorParams is a params array, so a caller may pass no arguments; T must implement
        /// IRalrovoSerializable.
        /// </summary>
        T ReadRoot<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractRoot(string ns, string keyName, params object[] ctorParams);
        T ReadObject<T>(string ns, string keyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObject(string ns, string keyName, params object[] ctorParams);
        /// <summary>
        /// Property variants identify the entry by propertyName rather than keyName.
        /// </summary>
        T ReadObjectProperty<T>(string ns, string propertyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IRalrovoSerializable ReadAbstractObjectProperty(string ns, string propertyName, params object[] ctorParams);
        /// <summary>
        /// This overload names each list element through elementKeyName; the overload further down
        /// omits that parameter.
        /// </summary>
        IList<T> ReadListOfObjects<T>(string ns, string listKeyName, string elementKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, string elementKeyName, params object[] ctorParams);
        /// <summary>
        /// Reads a list of plain values, so T carries no IRalrovoSerializable constraint.
        /// </summary>
        IList<T> ReadListOfValues<T>(string ns, string listKeyName, string elementKeyName);
        IList<T> ReadListOfObjects<T>(string ns, string listKeyName, params object[] ctorParams) where T : IRalrovoSerializable;
        IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, params object[] ctorParams);
        /// <summary>
        /// T is limited to reference types by the class constraint.
        /// </summary>
        T CreateReader<T>() where T : class;
    }

    /// <summary>
    /// Zapisovač serializovaných dat
    /// </summary>
    public interface IWriter
    {
        /// <summary>
        /// Has a setter, so the parameters can be replaced on an existing writer.
        /// </summary>
        SerializationParameters SerializationParameters { get; set; }
        /// <summary>
        /// Try pattern: the bool result reports the outcome and the value comes back through out
        /// serParam.
        /// </summary>
        bool TryGetSerializationParameter<T>(string key, out T serParam);
        void WriteValueAsAttribute<T>(string ns, string keyName, T value);
        /// <summary>
        /// Overload that takes a defaultValue alongside the value.
        /// </summary>
        void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue);
        /// <summary>
        /// Overload for nullable structs, such as an int? value.
        /// </summary>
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
        /// Takes separate namespace and key pairs for the property and for the object key.
        /// </summary>
        void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj);
        void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        /// <summary>
        /// Writes a list of plain values, the write side of ReadListOfValues.
        /// </summary>
        void WriteListOfValues<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals);
        void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : IRalrovoSerializable;
        /// <summary>
        /// T is limited to reference types, matching CreateReader on the reader side.
        /// </summary>
        T CreateWriter<T>() where T : class;
    }
}
