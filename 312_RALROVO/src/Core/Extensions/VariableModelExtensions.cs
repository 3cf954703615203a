/*
 * Classifies a variable model by the base type that GetTypeBaseType returns for its declared type,
 * rather than by the declared type itself. Each check returns true only for one base type class:
 * elementary, string or enumerated.
 */
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.Core.Extensions
{
    public static class VariableModelExtensions
    {
        public static bool IsElementaryTypeVariableModel(this VariableModel model)
        {
            // The model and its Type must be non-null, since both are dereferenced here.
            Type baseType = model.Type.GetTypeBaseType();
            return baseType is ElementaryType;
        }

        public static bool IsStringTypeVariableModel(this VariableModel model)
        {
            Type baseType = model.Type.GetTypeBaseType();
            return baseType is StringType;
        }

        public static bool IsEnumeratedTypeVariableModel(this VariableModel model)
        {
            Type baseType = model.Type.GetTypeBaseType();
            return baseType is EnumeratedType;
        }
    }
}
