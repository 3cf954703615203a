/*
 * Saves gadget panels to XML and loads them back through GadgetsContainer. One test fills a panel
 * with a clone of every library gadget and checks that the gadget types come back in order and
 * that the indicator's format string prints its unit. The other edits saved XML to look like an
 * older file without DefinedFormatString and Unit. It then checks that FormatString survives a
 * load, and a second save and load.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using Xunit;

namespace RALROVO.Tests.ScadaGui
{
    public class GadgetsTests
    {
        [Fact]
        public void PanelOfLibraryGadgetsSavesAndLoadsBack()
        {
            var panel = new GadgetsContainer();
            // Each factory gadget is cloned with VirtualClone, so the panel holds its own
            // instances rather than the library's.
            foreach (GadgetDescription d in new LibraryManipulation().Gadgets)
                panel.AddGadget(d.FactoryGadget.VirtualClone());
            // Single also asserts that the library yields exactly one indicator.
            var indicator = panel.OfType<IndicatorGadget>().Single();
            indicator.Unit = "%RH";

            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
                panel.SaveToXML(w);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            GadgetsContainer loaded = GadgetsContainer.LoadFromXML(doc.DocumentElement, null);

            // Compares the gadget type sequences, so both the count and the order must survive the
            // round trip.
            Assert.Equal(panel.Select(g => g.GetType()), loaded.Select(g => g.GetType()));
            // the unit's percent sign is escaped: the value is shown, not multiplied by 100
            var loadedIndicator = loaded.OfType<IndicatorGadget>().Single();
            // The loaded format string must print 21.46 as 21.5 followed by a space and the unit,
            // rounding to one decimal in the invariant culture.
            Assert.Equal("21.5 %RH", 21.46.ToString(loadedIndicator.FormatString, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void IndicatorOfAnOldProjectKeepsItsFormatString()
        {
            var panel = new GadgetsContainer();
            panel.AddGadget(IndicatorGadget.GetDefaultInstance());
            var doc = new XmlDocument();
            doc.LoadXml(Saved(panel));
            // an old project file: the gadget has a FormatString but no DefinedFormatString nor Unit
            XmlNode gadget = doc.SelectSingleNode("//DefinedFormatString/..");
            gadget.RemoveChild(gadget.SelectSingleNode("DefinedFormatString"));
            gadget.RemoveChild(gadget.SelectSingleNode("Unit"));
            // FormatString is overwritten, so the loaded value can only have come from this
            // element.
            gadget.SelectSingleNode("FormatString").InnerText = "0.00 bar";

            GadgetsContainer loaded = GadgetsContainer.LoadFromXML(doc.DocumentElement, null);
            Assert.Equal("0.00 bar", loaded.OfType<IndicatorGadget>().Single().FormatString);
            // saved again and loaded back, it keeps it
            doc.LoadXml(Saved(loaded));
            Assert.Equal("0.00 bar", GadgetsContainer.LoadFromXML(doc.DocumentElement, null).OfType<IndicatorGadget>().Single().FormatString);
        }

        static string Saved(GadgetsContainer panel)
        {
            var sb = new StringBuilder();
            // The writer is disposed before the builder is read, which flushes all the XML into
            // it.
            using (XmlWriter w = XmlWriter.Create(sb))
                panel.SaveToXML(w);
            return sb.ToString();
        }
    }
}
