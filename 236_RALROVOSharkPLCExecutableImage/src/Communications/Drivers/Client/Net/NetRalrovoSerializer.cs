using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net
{
  /// <summary>
  /// <para>
  ///   This class performs the <c>IReader/IWriter</c> interface
  ///   over the <see cref="System.IO.BinaryReader/Writer"/> class derived instances.
  /// </para>
  /// </summary>
  /// <remarks>
  /// <para>
  ///   For serializing of the <see cref="RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters"/>
  ///   (that are implemented by the <see cref="IRalrovoSerializable"/>).
  /// </para>
  /// </remarks>
  internal class NetRalrovoSerializer : IReader, IWriter
  {
    #region Constructors

    /// <summary>
    /// <para>
    ///   The public constructor <see cref="NetRalrovoSerializer(BinaryReader,Endianness)"/>.
    /// </para>
    /// </summary>
    /// <param name="br"> Instance of the binary reader. </param>
    /// <param name="endianess"> Endianess of the image. </param>
    public NetRalrovoSerializer(BinaryReader br, Endianness endianess)
    {
      m_Reader = br;
      m_ImageEndianess = endianess;
    }

    /// <summary>
    /// <para>
    ///   The public constructor <see cref="NetRalrovoSerializer(BinaryWriter,Endianness)"/>.
    /// </para>
    /// </summary>
    /// <param name="bw"> Instance of the binary writer. </param>
    /// <param name="endianess"> Endianess of the image. </param>
    public NetRalrovoSerializer(BinaryWriter bw, Endianness endianess)
    {
      m_Writer = bw;
      m_ImageEndianess = endianess;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IReader derived type.</typeparam>
    /// <returns>Instance of the reader.</returns>
    public T CreateReader<T>() where T : class
    {
      throw new NotSupportedException("CreateReader is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns><see cref="IRalrovoSerializable"/>.</returns>
    public IRalrovoSerializable ReadAbstractObject(string ns, string keyName, params object[] ctorParams)
    {
      throw new NotSupportedException("ReadAbstractObject is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="propertyName">propertyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IRalrovoSerializable.</returns>
    public IRalrovoSerializable ReadAbstractObjectProperty(string ns, string propertyName, params object[] ctorParams)
    {
      throw new NotSupportedException("ReadAbstractObjectProperty is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, params object[] ctorParams)
    {
      throw new NotSupportedException("ReadListOfAbstractObjects is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public IList<IRalrovoSerializable> ReadListOfAbstractObjects(string ns, string listKeyName, string elementKeyName, params object[] ctorParams)
    {
      throw new NotSupportedException("ReadListOfAbstractObjects is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IRalrovoSerializable type</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public IList<T> ReadListOfObjects<T>(string ns, string listKeyName, params object[] ctorParams) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("ReadListOfObjects using ns is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IRalrovoSerializable</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public IList<T> ReadListOfObjects<T>(string ns, string listKeyName, string elementKeyName, params object[] ctorParams) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("ReadListOfObjects with element key name is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired standard type</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <returns>IList</returns>
    public IList<T> ReadListOfValues<T>(string ns, string listKeyName, string elementKeyName)
    {
      throw new NotSupportedException("ReadListOfValues is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IRalrovoSerializable type</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public T ReadObject<T>(string ns, string keyName, params object[] ctorParams) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("ReadObject using ns is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IRalrovoSerializable type</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="propertyName">propertyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IList</returns>
    public T ReadObjectProperty<T>(string ns, string propertyName, params object[] ctorParams) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("ReadObjectProperty is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>IRalrovoSerializable</returns>
    public IRalrovoSerializable ReadAbstractRoot(string ns, string keyName, params object[] ctorParams)
    {
      throw new NotSupportedException("ReadAbstractRoot is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired ISerializable type</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="ctorParams">ctorParams</param>
    /// <returns>The instance of T desired type</returns>
    public T ReadRoot<T>(string ns, string keyName, params object[] ctorParams) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("ReadRoot is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired serialization type (can be standard type, or custom type)</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="defaultValue">defaultValue</param>
    /// <returns>Loaded value</returns>
    public T ReadValueAsAttribute<T>(string ns, string keyName, T defaultValue)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired serialization type (has to be value type, not standard type)</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="defaultValue">defaultValue</param>
    /// <returns>Nullable loaded value</returns>
    public T? ReadValueAsAttribute<T>(string ns, string keyName, T? defaultValue) where T : struct
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// <para>
    ///   Method which is implemented.
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired serialization type (has to be value type, not standard type)</typeparam>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="defaultValue">defaultValue, returned for unsupported types</param>
    /// <returns>Loaded value or the default value</returns>
    public T ReadValueAsElement<T>(string ns, string keyName, T defaultValue)
    {
      if (m_Reader == null)
      {
        // An instance made with the writer constructor has no reader, so reading from it fails
        // here.
        throw new InvalidOperationException("Invalid reader");
      }

      // Only Int32, Boolean and String are read from the stream; any other type consumes no bytes
      // and returns the default value. The writer supports the same three types, so the two stay
      // aligned.
      if (typeof(T) == typeof(Int32))
      {
        return (T)(object)GenericBitConverter.ReadInt32(m_ImageEndianess, m_Reader);
      }
      else if (typeof(T) == typeof(Boolean))
      {
        return (T)(object)GenericBitConverter.ReadBool(m_ImageEndianess, m_Reader);
      }
      else if (typeof(T) == typeof(String))
      {
        // Strings are terminated, not length-prefixed.
        return (T)(object)GenericBitConverter.ReadTerminatedString(m_ImageEndianess, false, m_Reader);
      }
      else
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// <para>
    ///   Method is not implemented, because no serialization parameters are really serialized by the Net driver.
    /// </para>
    /// </summary>
    public SerializationParameters SerializationParameters
    {
      get { throw new NotSupportedException("SerializationParameters are not implemented/used."); }
    }

    /// <summary>
    /// <para>
    ///   Method is not implemented, because no serialization parameters are really serialized by the Net driver.
    /// </para>
    /// </summary>
    /// <param name="key">Unknown serialization key</param>
    /// <param name="serParam">Unknown serialization parameter</param>
    /// <returns>False</returns>
    public bool TryGetSerializationParameter<T>(string key, out T serParam)
    {
      // Always reports that no parameter exists, so callers fall back to their own defaults
      // instead of failing.
      serParam = default(T);
      return false;
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <typeparam name="T">Desired IWrite type</typeparam>
    /// <returns>Instance of writer</returns>
    public T CreateWriter<T>() where T : class
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// <para>
    ///   Method is not implemented, because no serialization parameters are really serialized by the Net driver.
    /// </para>
    /// </summary>
    SerializationParameters IWriter.SerializationParameters
    {
      get { throw new NotSupportedException("SerializationParameters are not implemented/used."); }
      set { throw new NotSupportedException("SerializationParameters are not implemented/used."); }
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="obj">obj</param>
    public void WriteAbstractObject(string ns, string keyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteAbstractObject is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="propertyNs">propertyNs</param>
    /// <param name="propertyKeyName">propertyKeyName</param>
    /// <param name="keyNs">keyNs</param>
    /// <param name="keyName">keyName</param>
    /// <param name="obj">obj</param>
    public void WriteAbstractObjectProperty(string propertyNs, string propertyKeyName, string keyNs, string keyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteAbstractObjectProperty using keyNs is not implemented.");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="propertyKeyName">propertyKeyName</param>
    /// <param name="obj">obj</param>
    public void WriteAbstractObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteAbstractObjectProperty is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="objs">objs</param>
    public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("WriteListOfObjects is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <param name="objs">objs</param>
    public void WriteListOfAbstractObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("WriteListOfObjects is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="objs">objs</param>
    public void WriteListOfObjects<T>(string ns, string listKeyName, IEnumerable<T> objs) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("WriteListOfObjects is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <param name="objs">objs</param>
    public void WriteListOfObjects<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> objs) where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
      throw new NotSupportedException("WriteListOfObjects is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="listKeyName">listKeyName</param>
    /// <param name="elementKeyName">elementKeyName</param>
    /// <param name="vals">vals</param>
    public void WriteListOfValues<T>(string ns, string listKeyName, string elementKeyName, IEnumerable<T> vals)
    {
      throw new NotSupportedException("WritwListOfValue is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="obj">obj</param>
    public void WriteObject(string ns, string keyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteObject is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="propertyKeyName">propertyKeyName</param>
    /// <param name="obj">obj</param>
    public void WriteObjectProperty(string ns, string propertyKeyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteObjectProperty is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="obj">obj</param>
    public void WriteAbstractRoot(string ns, string keyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteAbstractRoot is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="obj">obj</param>
    public void WriteRoot(string ns, string keyName, IRalrovoSerializable obj)
    {
      throw new NotSupportedException("WriteRoot is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="value">value</param>
    /// <param name="defaultValue">defaultValue</param>
    public void WriteValueAsAttribute<T>(string ns, string keyName, T value, T defaultValue)
    {
      throw new NotSupportedException("WriteValueAsAttribute is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="value">value</param>
    public void WriteValueAsAttribute<T>(string ns, string keyName, T value)
    {
      throw new NotSupportedException("WriteValueAsAttribute is not implemented");
    }

    /// <summary>
    /// <para>
    ///   Method which is not implemented (however, it is also not being called in this use case).
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="value">value</param>
    public void WriteValueAsAttribute<T>(string ns, string keyName, T? value) where T : struct
    {
      // A null value writes nothing. The overload called here throws, so a value that is present
      // fails.
      if (value.HasValue)
        WriteValueAsAttribute(ns, keyName, value.Value);
    }

    /// <summary>
    /// <para>
    ///   Method which is implemented.
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="value">value</param>
    /// <param name="defaultValue">defaultValue (not used)</param>
    public void WriteValueAsElement<T>(string ns, string keyName, T value, T defaultValue)
    {
      if (m_Writer == null)
      {
        // An instance made with the reader constructor has no writer, so writing from it fails
        // here.
        throw new InvalidOperationException("Invalid reader");
      }

      // Unsupported types are skipped without writing bytes. The reader returns defaults for the
      // same types, so the stream stays in step.
      if (typeof(T) == typeof(Int32))
      {
        GenericBitConverter.WriteInt32(m_ImageEndianess, (Int32)(object)value, m_Writer);
      }
      else if (typeof(T) == typeof(Boolean))
      {
        GenericBitConverter.WriteBool(m_ImageEndianess, (Boolean)(object)value, m_Writer);
      }
      else if (typeof(T) == typeof(String))
      {
        GenericBitConverter.WriteTerminatedString(m_ImageEndianess, (String)(object)value, false, m_Writer);
      }
    }

    /// <summary>
    /// <para>
    ///   Method which is implemented.
    /// </para>
    /// </summary>
    /// <param name="ns">ns</param>
    /// <param name="keyName">keyName</param>
    /// <param name="value">value</param>
    public void WriteValueAsElement<T>(string ns, string keyName, T value)
    {
      // The default value is passed only to satisfy the overload and is not used.
      WriteValueAsElement(ns, keyName, value, default(T));
    }

    #endregion

    #region Private members and properties

    /// <summary>
    /// The instance of the reader.
    /// </summary>
    private BinaryReader m_Reader;

    /// <summary>
    /// The instance of the writer.
    /// </summary>
    private BinaryWriter m_Writer;

    /// <summary>
    /// Image endianess.
    /// </summary>
    private Endianness m_ImageEndianess = Endianness.LittleEndian;
    #endregion
  }
}
