/*
 * Prepares the module by filling the XML serializer's abstract object identification table and
 * then registering the "editor" view for "controller" items. The registered factory picks between
 * the simple-mode controller editor and the standard controller editor.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;

using RALROVO.ApplicationModel.View;

using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Xml;

using RALROVO.SharkPLC.IDE.Views.ControllerEditor;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Module for simple mode
    /// </summary>
    internal class Module : IModule
    {
        /// <summary>
        /// The serializer table is filled before the view is registered. The factory calls
        /// SimpleMode.IsCurrent on every call, so the editor type follows the mode current when an
        /// editor is opened, not the mode current when Initialize runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
           
            // serializer
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
            
            // VIEWS
                       
            ViewsManager.RegisterView<ApplicationModel.Infrastructure.Document.Item, ControllerEditor>("editor", (model) => GuiModesSimpleMode.SimpleMode.IsCurrent()? new ControllerEditorSimpleMode((ApplicationModel.Infrastructure.Document.Item)model) : new ControllerEditor((ApplicationModel.Infrastructure.Document.Item)model),
                "controller", false);               
        }
    }
}
