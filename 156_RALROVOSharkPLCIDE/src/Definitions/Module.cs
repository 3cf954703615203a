/*
 * Registers this module's views at startup. It first fills the XML serializer's abstract-type
 * table, then maps a DpTableTemplate to the data point table editor and solution items of kind
 * dp_table_template to their solution explorer view.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Populating xml serialization generic type dictionary.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            ApplicationModel.View.ViewsManager.RegisterView<DpTableTemplate, Views.DataPointTableEditor>("editor");
            // Keyed by object kind rather than by CLR type, because the view is registered for the
            // generic Item class.
            ApplicationModel.View.ViewsManager.RegisterView<ApplicationModel.Infrastructure.Document.Item
                                    , Views.SolutionExplorer.DataPointTableEditorSolutionItemView>(
                                viewkey: "default",
                                objectkey: "dp_table_template");
        }
    }
}
