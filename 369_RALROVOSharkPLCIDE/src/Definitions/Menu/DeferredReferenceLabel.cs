/*
 * Builds the display strings for a deferred reference: its full display name, its module name and,
 * only for variable elements, the plain full name of the variable's type.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using Compiler = RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public class DeferredReferenceLabel
    {
        private string m_Name;
        private string m_Module;
        private string m_Type;
        
        public string Name => m_Name;
        public string Module => m_Module;
        public string Type => m_Type;

        public DeferredReferenceLabel(DeferredReference deferredReference)
        {
            // Each underscore is doubled, so "a_b" becomes "a__b"; the module and type strings get
            // the same treatment.
            m_Name = deferredReference.GetFullDisplayName().Replace("_", "__");
            m_Module = deferredReference.GetModuleName().Replace("_", "__");

            // For any other kind of element no type is set, so Type stays null.
            if (deferredReference.Element is Compiler.STLib.Variable variableElement)
                m_Type = variableElement.Type.GetFullNamePlain().Replace("_", "__");
        }
    }
}
