using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// HMI text panel exported through the export command: the command deploys the terminal, whose display
    /// exporter (346's GraphicalTextTaskBundleExporter) marks its parameters as a text export and runs 357's page
    /// steps; 346's text-page steps join them under the same task ids, and a text page's model is the LCD menu
    /// CreateExportMenu builds from its template's entries, which the page writer writes with 399's writer. Under
    /// Mono the page's view (a static ImageSource field) and its entries' gadget properties (DefinitionManager, over
    /// 419's ItemProperties with WPF-typed fields) don't load, so here the page bundles of a text export are built
    /// (in a domain based in the shell's folder) and a menu as the page step hands it on is written as the writer does.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class HmiTextExportTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Text_page_steps_join_the_page_steps_of_a_text_export()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE HMI text export", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (HmiTextExportJob)domain.CreateInstanceFromAndUnwrap(typeof(HmiTextExportJob).Assembly.Location, typeof(HmiTextExportJob).FullName);
                Assert.Equal(new[]
                {
                    "True",
                    "RegisterPagesImpl RegisterTextPagesImpl",
                    "RegisterPageVariablesImpl RegisterTextPageVariablesImpl",
                    "CreatePageModelsImpl CreateTextPageModelsImpl"
                }, job.PageStepsOfTextExport());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Related_files_of_one_name_keep_their_extension_and_a_missing_one_is_no_duplicate()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hmi-related-" + Guid.NewGuid().ToString("N"))).FullName;
            var domain = AppDomain.CreateDomain("SharkPLC IDE HMI related files", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (HmiTextExportJob)domain.CreateInstanceFromAndUnwrap(typeof(HmiTextExportJob).Assembly.Location, typeof(HmiTextExportJob).FullName);
                Assert.Equal(new[] { "pump_1.png", "b/pump.png -> a/pump.png" }, job.RelatedFiles(dir));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Page_model_menu_is_written_with_each_entrys_children_inside_it()
        {
            var indicator = new DigitalIndicator { Text = "Pump", StringFormat = "Pump %1s", VariableReference = new Uri("varref://plc/v1") };
            var entry = new StaticText { Text = "Heating" };
            entry.SubItems.Add(indicator);
            var menu = new LcdMenu();
            menu.Menu.Add(entry);

            // as the page writer writes a page model: its own element name, in the HMI namespace
            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream, null).WriteRoot("http://schemas.example/shark-hmi", menu.DefaultName, menu);
            var root = XDocument.Parse(Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')).Root;

            XElement Child(XElement e, string name) => e.Elements().Single(c => c.Name.LocalName == name);
            Assert.Equal("lcdMenu", root.Name.LocalName);
            Assert.Equal("30", Child(root, "backlightDelay").Value);
            var heating = Child(Child(root, "menu"), "staticText");
            Assert.Equal("Heating", Child(heating, "text").Value);
            var pump = Child(Child(heating, "subItems"), "digitalIndicator");
            Assert.Equal("Pump %1s", Child(pump, "stringFormat").Value);
            Assert.Equal("varref://plc/v1", Child(pump, "variable").Value);
        }

        [Fact]
        public void Real_text_input_action_reads_back_as_a_real_one()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(typeof(RALROVO.SharkPLC.IDE.HmiData.Canvas).Assembly); // loaded after the table was filled
            var canvas = new RALROVO.SharkPLC.IDE.HmiData.Canvas();
            canvas.Actions.Add(new RALROVO.SharkPLC.IDE.HmiData.TextInputRealSetValueAction { MaxValue = 1.5f });
            canvas.Actions.Add(new RALROVO.SharkPLC.IDE.HmiData.TextInputStringSetValueAction());

            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream, null).WriteAbstractRoot("http://schemas.example/shark-hmi", "canvas", canvas);
            var back = (RALROVO.SharkPLC.IDE.HmiData.Canvas)new RalrovoXmlSerializer(new MemoryStream(stream.ToArray()), null).ReadAbstractRoot("http://schemas.example/shark-hmi", "canvas");

            Assert.Equal(1.5f, Assert.IsType<RALROVO.SharkPLC.IDE.HmiData.TextInputRealSetValueAction>(back.Actions[0]).MaxValue);
            Assert.IsType<RALROVO.SharkPLC.IDE.HmiData.TextInputStringSetValueAction>(back.Actions[1]);
        }
    }

    public class HmiTextExportJob : MarshalByRefObject
    {
        const string Tasks = "RALROVO.SharkPLC.IDE.Definitions.Tasks.";

        /// <summary>
        /// The display exporter's parameters marked as a text export (as its CreateExportParameters does), then 357's
        /// page bundles (pages, their variables, their models) built through AppCore's task manager with the graphic
        /// and text export steps registered: the mark and the steps each bundle holds. (Running them needs the pages'
        /// views, which don't load here.)
        /// </summary>
        public string[] PageStepsOfTextExport()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var appCore = Assembly.LoadFrom(Path.Combine(dir, "RALROVO.AppCore.dll"));
            var graphic = Assembly.LoadFrom(Path.Combine(dir, "RALROVO.SharkPLC.IDE.HmiGraphicEditor.dll"));
            var text = Assembly.LoadFrom(Path.Combine(dir, "RALROVO.SharkPLC.IDE.HmiGraphicEditor.Text.dll"));
            var graphicSteps = graphic.GetType(Tasks + "HmiGraphicalTemplateExportTasks");
            var textSteps = text.GetType(Tasks + "HmiGraphicalTemplateExportTasksText");

            var parameters = graphic.GetType(Tasks + "BuildHmiGraphicTemplateBundleParameters").GetConstructors().Single().Invoke(new object[4]);
            textSteps.GetMethod("SetIsExportingText").Invoke(null, new[] { parameters });

            var taskManager = RefactorEngineJob.StartTaskManager(appCore, new[] { graphicSteps, textSteps });
            var build = taskManager.GetType().GetMethod("BuildInvocation", new[] { typeof(string), appCore.GetType("RALROVO.ApplicationModel.Infrastructure.TaskBundleParameters"), typeof(object[]) });
            var action = appCore.GetType("RALROVO.ApplicationModel.Infrastructure.TaskDefinitionBase").GetField("Action", BindingFlags.Instance | BindingFlags.NonPublic);
            var steps = new[] { "RegisterPagesTask", "RegisterPageVariablesTask", "CreatePageModelsTask" }.Select(step =>
            {
                var bundle = build.Invoke(taskManager, new[] { graphicSteps.GetField(step).GetValue(null), parameters, new object[0] });
                return string.Join(" ", ((System.Collections.IEnumerable)bundle.GetType().GetProperty("Subtasks").GetValue(bundle)).Cast<object>()
                    .Select(t => (Delegate)action.GetValue(t.GetType().GetField("Definition").GetValue(t)))
                    .Where(a => a.Method.DeclaringType == graphicSteps || a.Method.DeclaringType == textSteps).Select(a => a.Method.Name).OrderBy(n => n));
            });
            return new[] { textSteps.GetMethod("IsExportingText").Invoke(null, new[] { parameters }).ToString() }.Concat(steps).ToArray();
        }

        /// <summary>
        /// The page export's related-files helpers: the name a second "pump.png" from another folder is exported
        /// under, and the duplicates found among two equal images and one that no longer exists.
        /// </summary>
        public string[] RelatedFiles(string dir)
        {
            var steps = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.HmiGraphicEditor.dll")).GetType(Tasks + "HmiGraphicalTemplateExportTasks");
            foreach (var folder in new[] { "a", "b" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, folder)).FullName, "pump.png"), "png");
            var files = new[] { "a/pump.png", "b/pump.png", "gone.png" }.Select(f => new FileInfo(Path.Combine(dir, f))).ToArray();
            var name = (string)steps.GetMethod("GetValidUniqueFileName").Invoke(null, new object[] { new HashSet<string> { "pump.png" }, files[1] });
            var duplicates = (Dictionary<string, string>)steps.GetMethod("FindDuplicitFiles").Invoke(null, new object[] { files });
            return new[] { name }.Concat(duplicates.Select(d => d.Key.Substring(dir.Length + 1) + " -> " + d.Value.Substring(dir.Length + 1))).ToArray();
        }
    }
}
