/*
 * Classifies a variable model by the base of its declared type. Each method casts model.Type to
 * Type, resolves GetTypeBaseType, and uses as to test whether the result is elementary, string or
 * enumerated.
 */
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.Core.Extensions.HmiEditor
{
    public static class VariableModelExtensions
    {
        public static bool IsElementaryTypeVariableModel(this VariableModel model)
        {
            return ((Type)model.Type).GetTypeBaseType() as ElementaryType != null;
        }

        public static bool IsStringTypeVariableModel(this VariableModel model)
        {
            return ((Type)model.Type).GetTypeBaseType() as StringType != null;
        }

        public static bool IsEnumeratedTypeVariableModel(this VariableModel model)
        {
            return ((Type)model.Type).GetTypeBaseType() as EnumeratedType != null;
        }
    }
}
