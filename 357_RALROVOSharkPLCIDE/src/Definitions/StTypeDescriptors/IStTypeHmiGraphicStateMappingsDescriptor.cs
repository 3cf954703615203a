/*
 * Produces default HmiGraphicStateMappings for a type, looked up either by its Type object or by
 * an IIdentifier name. A resources folder Item is passed alongside in both cases.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    public interface IStTypeHmiGraphicStateMappingsDescriptor
    {
        HmiGraphicStateMappings GetDefaultHmiGraphicStateMappings(Type type, Item resourcesFolder);
        HmiGraphicStateMappings GetDefaultHmiGraphicStateMappings(IIdentifier typeName, Item resourcesFolder);
    }
}
