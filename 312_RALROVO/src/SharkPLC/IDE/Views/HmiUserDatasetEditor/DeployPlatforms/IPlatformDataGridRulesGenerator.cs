/*
 * Generator contract producing data grid column rules for an instance editor view.
 */
using System.Collections.Generic;

using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.DeployPlatforms
{
    public interface IPlatformDataGridRulesGenerator
    {
        IEnumerable<SimpleDataGridColumnRules> Generate(InstanceEditorView target);
    }
}
