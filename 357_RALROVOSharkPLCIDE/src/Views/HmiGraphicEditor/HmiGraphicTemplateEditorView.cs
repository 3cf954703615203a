using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: the editor of a graphic HMI template (or of a device's
    /// commissioning template). Its children are the views of the template's pages.
    /// </summary>
    public class HmiGraphicTemplateEditorView : ListViewModelBase<IGraphicEditorPageView>
    {
        public const string DefaultViewKey = "HmiGraphicTemplateEditorView_Default";
        public const string InteractiveViewKey = "HmiGraphicTemplateEditorView_Interactive";

        public HmiGraphicTemplateEditorView(HmiGraphicTemplate template)
        {
        }
    }
}
