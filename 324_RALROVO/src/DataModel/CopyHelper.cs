/*
 * Turns a collection of serializable model objects into an XML string and back for copying. ToXml
 * and FromXml each build a RalrovoXmlSerializer whose parameters carry the copy marker. Both wrap
 * the items in a PersistentValueList under the same root name and namespace, so text written by
 * one can be read by the other. Serialization code can call IsCopying to tell a copy run from
 * other serializer use.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.DataModel
{
    public static class CopyHelper
    {
        public const string CopyIdentParam = "Copy";

        /// <summary>
        /// True only when the reader is a RalrovoXmlSerializer whose parameter under the key
        /// "CopyIdentParam" (the nameof result) equals "Copy". A missing parameter falls back to an
        /// empty string, giving false.
        /// </summary>
        public static bool IsCopying(this IReader reader)
        {
            return reader is RalrovoXmlSerializer && reader.SerializationParameters.GetData<string>(nameof(CopyIdentParam), string.Empty) == CopyIdentParam;
        }

        /// <summary>
        /// Same test, applied to writers.
        /// </summary>
        public static bool IsCopying(this IWriter reader)
        {
            return reader is RalrovoXmlSerializer && reader.SerializationParameters.GetData<string>(nameof(CopyIdentParam), string.Empty) == CopyIdentParam;
        }

        public static string ToXml(this IEnumerable<IRalrovoSerializable> data)
        {
            string content = null;
            using (var file = new StringWriter())
            using (var stream = new XmlTextWriter(file))
            {
                var baseParams = new SerializationParameters();
                baseParams.SetData(nameof(CopyIdentParam), CopyIdentParam);
                IWriter writer = new RalrovoXmlSerializer(stream, baseParams);
                data.ToWriter(writer);
                content = file.ToString();
            }
            return content;
        }

        public static void ToWriter(this IEnumerable<IRalrovoSerializable> root, IWriter writer)
        {
            var data = new PersistentValueList<IRalrovoSerializable>();
            data.AddRange(root);
            // The namespace and element name must match the ones FromReader reads.
            writer.WriteRoot("model-copy-namespace", "copy", data);
        }

        public static IEnumerable<IRalrovoSerializable> FromXml(string data)
        {
            IEnumerable<IRalrovoSerializable> content = null;
            using (var file = new StringReader(data))
            using (var stream = new XmlTextReader(file))
            {
                // DTDs are rejected and external resources are not resolved while parsing the
                // given text.
                stream.DtdProcessing = DtdProcessing.Prohibit;
                stream.XmlResolver = null;
                var baseParams = new SerializationParameters();
                baseParams.SetData(nameof(CopyIdentParam), CopyIdentParam);
                content = FromReader(new RalrovoXmlSerializer(stream, baseParams));
            }
            return content;
        }

        public static IEnumerable<IRalrovoSerializable> FromReader(IReader root)
        {
            return root.ReadRoot<PersistentValueList<IRalrovoSerializable>>("model-copy-namespace", "copy");
        }
    }
}
