using System.IO;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// (no part declares it; written from the channel export, its only caller, and the import
    /// beside it): a prototype in the form of a hardware definition file, the "template" root in the
    /// namespace the channel import (OnChannelImport_Executed) reads .hw files with.
    /// </summary>
    internal sealed class FactoryPrototypeTemplate
    {
        private const string TemplateNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        private readonly FactoryPrototype m_Prototype;

        public FactoryPrototypeTemplate(FactoryPrototype prototype)
        {
            m_Prototype = prototype;
        }

        public void SaveToStream(Stream stream)
        {
            new RalrovoXmlSerializer(stream).WriteRoot(TemplateNamespace, "template", m_Prototype);
        }
    }

    internal static class FactoryPrototypeTemplateExtensions
    {
        /// <summary>The prototype's default file form (as a .hw template).</summary>
        public static FactoryPrototypeTemplate GenerateDefault(this FactoryPrototype prototype)
        {
            return new FactoryPrototypeTemplate(prototype);
        }
    }
}
