/*
 * Exercises the EDE model's CSV handling: a round trip of a demo file with record lookups,
 * skipping of incomplete rows, version parsing under a comma culture, and a state-text import that
 * stops at a repeated reference number.
 */
using System.IO;
using System.Linq;
using RALROVO.Bacnet.Ede;
using Xunit;

namespace RALROVO.Tests.Ede
{
    public class EdeTests
    {
        [Fact]
        public void ImportsEdeFileAndExportsItBack()
        {
            var content = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Ede", "demo.ede.csv"));
            var model = new Model(string.Empty);
            model.CsvImportEde(content);

            Assert.Equal("Demo plant", model.ProjectName);
            var device = Assert.Single(model.GetDeviceRecords());
            Assert.True(device.TryGetValue(ParameterIds.KeyName, out string keyName));
            Assert.Equal("Boiler", keyName);
            var variables = model.GetVariableRecords(1234).ToArray();
            Assert.Equal(2, variables.Length);
            Assert.True(variables[0].TryGetValue(ParameterIds.ObjectName, out string objectName));
            // The object name contains the field separator, and the final assertion needs it
            // written back unchanged.
            Assert.Equal("Flow; supply", objectName);

            // Line endings are normalised on both sides, so only content and field order are
            // compared.
            Assert.Equal(content.Replace("\r\n", "\n"), model.CsvExportEde().Replace("\r\n", "\n"));
        }

        [Fact]
        public void RowsLackingAMandatoryValueAreSkipped()
        {
            var model = new Model(string.Empty);
            // Lines starting with # are headers. NoInstance has an empty object-instance and Short
            // has only two fields, so only Dev and Ok become records, in file order.
            model.CsvImportEde(string.Join("\n",
                "#Engineering-Data-Exchange",
                "PROJECT_NAME;P",
                "# keyname;device obj.-instance;object-name;object-type;object-instance",
                "Dev;1;Device;8;1",
                "NoInstance;1;Variable;0;",
                "Short;1",
                "Ok;1;Variable;0;7"));

            Assert.Equal(new[] { "Dev", "Ok" }, model.Records.Select(r => r.TryGetValue(ParameterIds.KeyName, out string k) ? k : null));
        }

        [Fact]
        public void VersionsReadTheSameUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so parsing bound to the culture would
            // misread 3.7. The old culture is restored in finally so later code on this thread is
            // unaffected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var model = new Model(string.Empty);
                model.CsvImportEde("#Engineering-Data-Exchange\nVERSION_OF_REFERENCEFILE;3.7\nVERSION_OF_LAYOUT;2.2");

                Assert.Equal(3.7, model.VersionOfReferenceFile);
                Assert.Equal(2.2, model.VersionOfLayout);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NonNumericObjectTypeThrowsWhenDevicesAreListed()
        {
            var model = new Model(string.Empty);
            model.CsvImportEde("# keyname;device obj.-instance;object-name;object-type;object-instance\nDev;1;Device;device;1");

            // The row with a non-numeric object type is still imported; the failure comes only
            // when device records are picked out by their type.
            Assert.Single(model.Records);
            Assert.ThrowsAny<System.Exception>(() => model.GetDeviceRecords());
        }

        [Fact]
        public void StateTextsClashStopsTheImport()
        {
            var model = new Model(string.Empty);
            model.CsvImportStateTexts("#State Text Reference;;\n#Reference Number;0;1;\n1;Off;On;\n2;Low;High;\n1;Aus;Ein;\n3;A;B;");

            // Reference 1 repeats on the fifth line, so the import stops there. Reference 3 is
            // never read, and the first texts for 1 are kept.
            Assert.Equal(new uint[] { 1, 2 }, model.StateTexts.Select(s => s.ReferenceNumber));
            Assert.Equal(new[] { "Off", "On" }, model.GetStateTexts(1).StateTexts);
        }
    }
}
