using System.Linq;
using System.Xml;
using Xunit;

namespace RALROVO.Tests.Core
{
    /// <summary>324's WBXmlDocument: a document written to WBXML with its string table and read back.</summary>
    public class WBXmlDocumentTests
    {
        static WBXmlDocument NewDocument()
        {
            var doc = new WBXmlDocument { StringTableGeneration = WBXmlDocument.StringTable.Automatic };
            doc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 5, "metadata");
            doc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 6, "device");
            doc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x45, "name");
            return doc;
        }

        // Attributes whose token id is 0x40 or above, the values sharing a string-table
        // entry that holds a markup character
        [Fact]
        public void A_written_document_loads_back_with_its_attributes()
        {
            var doc = NewDocument();
            var root = doc.AppendChild(doc.CreateElement("metadata"));
            foreach (string name in new[] { "Boiler & pump 1", "Boiler & pump 2" })
                root.AppendChild(doc.CreateElement("device")).Attributes.Append(doc.CreateAttribute("", "name", "", name));
            byte[] bytes = doc.GetBytes();

            var back = NewDocument();
            back.Load(bytes);
            Assert.Equal(new[] { "Boiler & pump 1", "Boiler & pump 2" },
                back.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("name")).ToArray());
        }
    }
}
