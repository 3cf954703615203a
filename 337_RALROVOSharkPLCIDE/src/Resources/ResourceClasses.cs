// The ST editor's resource classes (their .resx and classes never came), each with the one key its
// caller reads; embedded under these class names (RALROVO.SharkPLC.IDE.TextEditor.csproj).
using System.Globalization;
using System.Resources;

namespace RALROVO.SharkPLC.IDE.Resources.Other
{
    public static class Resource1
    {
        static readonly ResourceManager m_Manager = new ResourceManager("RALROVO.SharkPLC.IDE.Resources.Other.Resource1", typeof(Resource1).Assembly);

        /// <summary>The ST highlighting definition (XSHD) StDocument registers.</summary>
        public static string StructuralLibFormatTemplate_xshd => m_Manager.GetString("StructuralLibFormatTemplate_xshd", CultureInfo.InvariantCulture);
    }
}

namespace RALROVO.SharkPLC.IDE.Resources.StringTemplate
{
    public static class StringTemplateDefinitions
    {
        static readonly ResourceManager m_Manager = new ResourceManager("RALROVO.SharkPLC.IDE.Resources.StringTemplate.StringTemplateDefinitions", typeof(StringTemplateDefinitions).Assembly);

        /// <summary>The template group of the code-unit starter texts (StCodeTemplates).</summary>
        public static string CodeTemplates => m_Manager.GetString("CodeTemplates", CultureInfo.InvariantCulture);
    }
}
