using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System;
using System.IO;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
  /// <summary>
  /// Represents the implementation of a persistent hastable, that is treated as a document, which is part of a project.
  /// </summary>
  /// <typeparam name="TKey">The type of keys.</typeparam>
  /// <typeparam name="TValue">The type of values.</typeparam>
  public class PersistentHashtableDocument<TKey, TValue> : PersistentHashtable<TKey, TValue>, IPersistentDocument
  {
    private const string XML_ELEMENT_hashtable = "hashtable";
    private const string XML_NAMESPACE = "http://schemas.example/shark-ide-2";

    /// <summary>
    /// Adapter that exposes the owner's own IRalrovoSerializable implementation under the root
    /// element name.
    /// </summary>
    private class PersistentHashtableDocumentSerializer : IRalrovoSerializable
    {
      private PersistentHashtableDocument<TKey, TValue> m_Owner;

      public string DefaultName
      {
        get { return XML_ELEMENT_hashtable; }
      }

      public Guid TypeId
      {
        // Only DefaultName and the read and write calls are used for the root; asking for a type
        // id throws.
        get { throw new NotSupportedException(); }
      }

      public PersistentHashtableDocumentSerializer(PersistentHashtableDocument<TKey, TValue> owner)
      {
        m_Owner = owner;
      }

      public void ReadFrom(IReader reader)
      {
        ((IRalrovoSerializable)m_Owner).ReadFrom(reader);
      }

      public void WriteTo(IWriter writer)
      {
        ((IRalrovoSerializable)m_Owner).WriteTo(writer);
      }
    }

    public void LoadFrom(Stream documentData)
    {
      var s = new RalrovoXmlSerializer(documentData);
      // The root element name and namespace must match the ones StoreTo writes.
      s.ReadRoot<PersistentHashtableDocumentSerializer>(XML_NAMESPACE, XML_ELEMENT_hashtable, this);
    }

    public void StoreTo(Stream documentData)
    {
      var s = new RalrovoXmlSerializer(documentData);
      var hs = new PersistentHashtableDocumentSerializer(this);
      s.WriteRoot(XML_NAMESPACE, XML_ELEMENT_hashtable, hs);
    }
  }
}
