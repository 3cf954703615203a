/*
 * Copies model objects through XML. ToXml wraps them in a PersistentValueList written as the root
 * element "copy" in "model-copy-namespace", and FromXml reads that root back. Both directions
 * build new SerializationParameters with "CopyIdentParam" set to "Copy", which IsCopying checks so
 * serialization code can tell a copy from an ordinary save or load.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Xml;
using RALROVO.Core.Persistence.Xml;
using System.IO;
using SerializationHelpers = RALROVO.Core.Persistence.SerializationHelpers;

namespace RALROVO.DataModel
{
  public static class CopyHelper
  {
    public const string CopyIdentParam = "Copy";
    /// <summary>
    /// True only for a RalrovoXmlSerializer whose parameters hold the copy marker; a missing entry
    /// falls back to an empty string, so ordinary reads give false.
    /// </summary>
    public static bool IsCopying(this IReader reader)
    {
      return reader is RalrovoXmlSerializer && reader.SerializationParameters.GetData<string>("CopyIdentParam", string.Empty) == CopyIdentParam;
    }
    /// <summary>
    /// Writer-side counterpart of the check above, true while ToXml is writing.
    /// </summary>
    public static bool IsCopying(this IWriter reader)
    {
      return reader is RalrovoXmlSerializer && reader.SerializationParameters.GetData<string>("CopyIdentParam", string.Empty) == CopyIdentParam;
    }
    public static string ToXml(this IEnumerable<IRalrovoSerializable> data)
    {
      string result = null;
      using (StringWriter output = new StringWriter())
      {
        using (XmlWriter writer = new XmlTextWriter(output))
        {
          SerializationParameters parameters = new SerializationParameters();
          parameters.SetData("CopyIdentParam", CopyIdentParam);
          IWriter ralrovoWriter = new RalrovoXmlSerializer(writer, parameters);
          data.ToWriter(ralrovoWriter);
          result = output.ToString();
        }
      }
      return result;
    }
    /// <summary>
    /// Gathers the sequence into one PersistentValueList so the serializer receives a single root
    /// object.
    /// </summary>
    public static void ToWriter(this IEnumerable<IRalrovoSerializable> root, IWriter writer)
    {
      SerializationHelpers.PersistentValueList<IRalrovoSerializable> roots = new SerializationHelpers.PersistentValueList<IRalrovoSerializable>();
      roots.AddRange(root);
      writer.WriteRoot<SerializationHelpers.PersistentValueList<IRalrovoSerializable>>("model-copy-namespace", "copy", roots);
    }
    public static IEnumerable<IRalrovoSerializable> FromXml(string data)
    {
      IEnumerable<IRalrovoSerializable> result = null;
      using (StringReader input = new StringReader(data))
      {
        // DTD processing is prohibited and no resolver is set, so input containing a DOCTYPE
        // throws an XmlException.
        using (XmlReader writer = new XmlTextReader(input) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
        {
          SerializationParameters parameters = new SerializationParameters();
          parameters.SetData("CopyIdentParam", CopyIdentParam);
          IReader ralrovoWriter = new RalrovoXmlSerializer(writer, parameters);
          result = FromReader(ralrovoWriter);
        }
      }
      return result;
    }
    /// <summary>
    /// The namespace and element name must match those written by ToWriter.
    /// </summary>
    public static IEnumerable<IRalrovoSerializable> FromReader(IReader root)
    {
      SerializationHelpers.PersistentValueList<IRalrovoSerializable> result = root.ReadRoot<SerializationHelpers.PersistentValueList<IRalrovoSerializable>>("model-copy-namespace", "copy");
      return result;

    }
  }
}
