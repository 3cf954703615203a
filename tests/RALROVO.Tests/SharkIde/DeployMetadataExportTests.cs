using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The deploy's metadata export (340's MetadataPropertyExportHelpers.WriteMetadataValue): a property exported as an
    /// element without a formatter (255's BACnet "stateText") is written as the element's text. Run in a domain based
    /// in the shell's folder, where the IDE loads 340 from (it refers to WPF, which Mono lacks; the export needs none).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class DeployMetadataExportTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void An_element_property_without_a_formatter_is_written_as_its_text()
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE metadata export", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (DeployMetadataExportJob)domain.CreateInstanceFromAndUnwrap(typeof(DeployMetadataExportJob).Assembly.Location, typeof(DeployMetadataExportJob).FullName);
                Assert.Equal("<v><stateText>Off</stateText></v>", job.WriteElement(ShellDir, "stateText", "Off"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class DeployMetadataExportJob : MarshalByRefObject
    {
        /// <summary>Writes a string value as a non-attribute part with no formatter key under an element v; gives v's XML.</summary>
        public string WriteElement(string shellDir, string partName, string value)
        {
            var engine = Assembly.LoadFrom(Path.Combine(shellDir, "RALROVO.SharkPLC.IDE.BuildEngine.dll"));
            var core = Assembly.LoadFrom(Path.Combine(shellDir, "RALROVO.AppCore.dll"));
            var param = FormatterServices.GetUninitializedObject(engine.GetType("RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters"));
            var extensions = param.GetType().GetProperty("MetadataExtensions");
            extensions.SetValue(param, Activator.CreateInstance(extensions.PropertyType), null);
            var prop = FormatterServices.GetUninitializedObject(core.GetType("RALROVO.ApplicationModel.Infrastructure.Document.SimplePropertyDefinition`1").MakeGenericType(typeof(string)));
            var info = new ElementPart(engine.GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.IVariableMetadataSectionPropertyMetadata"), partName).GetTransparentProxy();
            var document = new WBXmlDocument();
            var parent = document.AppendChild(document.CreateElement("v"));
            engine.GetType("RALROVO.SharkPLC.IDE.Definitions.Tasks.MetadataPropertyExportHelpers").GetMethod("WriteMetadataValue")
                .Invoke(null, new object[] { param, null, parent, document, prop, info, false, value });
            return parent.OuterXml;
        }

        /// <summary>The section metadata of a part written as an element, with no formatter key.</summary>
        class ElementPart : RealProxy
        {
            readonly string m_PartName;
            public ElementPart(Type metadata, string partName) : base(metadata) { m_PartName = partName; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = call.MethodName == "get_PartName" ? m_PartName : type.IsValueType ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
