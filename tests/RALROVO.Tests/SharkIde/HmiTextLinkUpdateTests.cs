using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The text editor's old-link fix (262's TextHmiLinkUpdateFix over 312's HmiLinkUpdateFix), which the solution
    /// validator, a text template's load and a paste run on a template document: a gadget property that still holds a
    /// variable address (Url) is taken out and replaced by the link the address stands for; an address of no known
    /// form builds no link, and the property stays out. (Building a link needs 419's solution model: its ItemProperties
    /// class holds WPF-typed fields and doesn't load under Mono.) Run in a domain based in the shell's folder, where
    /// the IDE loads 262 from.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class HmiTextLinkUpdateTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Address_of_no_known_form_leaves_the_property_out()
        {
            const string template = @"<HmiTextTemplate xmlns='http://dev.vendor.example/shark-ide-2'><HmiTextMenuEntry><TextGadget>
                <LinkedObject><Url>opc://server/Pump.Speed</Url><ModuleName>Main</ModuleName></LinkedObject><Text>Pump</Text></TextGadget></HmiTextMenuEntry></HmiTextTemplate>";
            var domain = AppDomain.CreateDomain("SharkPLC IDE HMI text editor", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (HmiTextLinkUpdateJob)domain.CreateInstanceFromAndUnwrap(typeof(HmiTextLinkUpdateJob).Assembly.Location, typeof(HmiTextLinkUpdateJob).FullName);
                var gadget = XDocument.Parse(job.Fix(template, "PLC")).Descendants().Single(e => e.Name.LocalName == "TextGadget");
                Assert.Equal(new[] { "Text" }, gadget.Elements().Select(e => e.Name.LocalName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Property_without_an_address_is_kept()
        {
            const string template = @"<HmiTextTemplate xmlns='http://dev.vendor.example/shark-ide-2'><HmiTextMenuEntry><TextGadget>
                <LinkedObject><VariableModelLink><Module>Main</Module></VariableModelLink></LinkedObject><Text>Pump</Text></TextGadget></HmiTextMenuEntry></HmiTextTemplate>";
            var domain = AppDomain.CreateDomain("SharkPLC IDE HMI text editor", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (HmiTextLinkUpdateJob)domain.CreateInstanceFromAndUnwrap(typeof(HmiTextLinkUpdateJob).Assembly.Location, typeof(HmiTextLinkUpdateJob).FullName);
                var gadget = XDocument.Parse(job.Fix(template, "PLC")).Descendants().Single(e => e.Name.LocalName == "TextGadget");
                Assert.Equal(new[] { "LinkedObject", "Text" }, gadget.Elements().Select(e => e.Name.LocalName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class HmiTextLinkUpdateJob : MarshalByRefObject
    {
        /// <summary>The fix the text editor's module exports, over the template document, for a template of the given type.</summary>
        public string Fix(string templateXml, string templateType)
        {
            var editor = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.HmiEditor.dll"));
            var fixType = editor.GetType("RALROVO.SharkPLC.IDE.Infrastructure.TextHmiLinkUpdateFix");
            var fix = fixType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(null, null);
            var document = XDocument.Parse(templateXml);
            var fixTemplate = fixType.GetMethod("FixTemplate");
            fixTemplate.Invoke(fix, new[] { document, Enum.Parse(fixTemplate.GetParameters()[1].ParameterType, templateType) });
            return document.ToString();
        }
    }
}
