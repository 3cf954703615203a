// The SCADA deploy platform's validator as the export tasks call it (ScadaExport.GraphicalSchemas: the data
// model before the export, each graphical schema's data model and export model); DefaultScadaValidator implements it.
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Task;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public interface IScadaValidator
    {
        void ValidateDataModel(BuildScadaBundleParameters parameters);

        void ValidateSchemaDataModel(IValidationResultEmitter output, BuildScadaBundleParameters parameters, HmiGraphicTemplate template, HmiGraphicTemplateEditorView editorView);

        void ValidateSchemaExportModel(IValidationResultEmitter output, BuildScadaBundleParameters parameters, HmiGraphicTemplate template, HmiGraphicTemplateEditorView editorView);
    }
}
