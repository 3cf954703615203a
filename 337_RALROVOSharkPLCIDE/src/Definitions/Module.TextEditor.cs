/*
 * Registers the text editor's parts at startup. Two theme resources are offered through
 * composition exports. Initialize fills the XML serializer's abstract object table, then maps
 * StDocument to an editing view and a printable view.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal class Module : IModule
    {
        /// <summary>
        /// Each theme pairs a relative XAML resource URI with its display name. The field is
        /// private, so other parts reach it only through the export.
        /// </summary>
        [Export]
        private Theme lightTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light", null);
        [Export]
        private Theme darkTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark", null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // The same document type is registered twice, under the distinct keys "editor" and
            // "printableview".
            ViewsManager.RegisterView<StDocument, CodeEditorView>("editor", null, false);
            ViewsManager.RegisterView<StDocument, CodePrintableView>("printableview", null, false);
        }
    }
}
