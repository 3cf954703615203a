using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// Job 1 of issue 19 (HMI text panel exported as the HMI data the device reads): the IDE side
    /// (the text editor 262, the text page 346 and its exporters) is WPF and doesn't build yet, so
    /// only its last step runs here: the menu the text page's CreateExportMenu builds from its
    /// exporters' gadgets (each entry's children as its SubItems), written by 399's writer.
    /// </summary>
    public class HmiTextExportTests
    {
        [Fact]
        public void ExportMenuIsWrittenWithEachEntrysChildrenInsideIt()
        {
            var indicator = new DigitalIndicator { Text = "Pump", StringFormat = "Pump %1s", VariableReference = new Uri("sscp://plc/pump") };
            var entry = new StaticText { Text = "Heating" };
            entry.SubItems.Add(indicator);
            var menu = new LcdMenu();
            menu.Menu.Add(entry);

            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream, null).WriteRoot("http://dev.vendor.example/xml/lcd", LcdMenu.XML_ELEMENT_lcdMenu, menu);
            var root = XDocument.Parse(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')).Root;

            XElement Child(XElement e, string name) => e.Elements().Single(c => c.Name.LocalName == name);
            Assert.Equal("lcdMenu", root.Name.LocalName);
            Assert.Equal("30", Child(root, "backlightDelay").Value);
            var heating = Child(Child(root, "menu"), "staticText");
            Assert.Equal("Heating", Child(heating, "text").Value);
            var pump = Child(Child(heating, "subItems"), "digitalIndicator");
            Assert.Equal("Pump %1s", Child(pump, "stringFormat").Value);
            Assert.Equal("sscp://plc/pump", Child(pump, "variable").Value);
        }
    }
}
