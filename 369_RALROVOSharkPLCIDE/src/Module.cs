/*
 * Sets up the diagram module. Initialize registers the editor view and the printable view for
 * FbdGraph documents under "editor" and "printableview". It also gives GraphDefaultMultiTool a
 * lookup generator and fills the XML serializer's object identification table. Light and Dark
 * themes are exported for composition.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.FbdEditor;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE
{
    class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            ViewsManager.RegisterView<FbdGraph, Views.FbdEditor.FbdEditor>("editor");
            ViewsManager.RegisterView<FbdGraph, FbdPrintableView>("printableview");

            // The generator ignores its argument and returns a new CompositeLookup on every call.
            GlobalContext.LookupManager.RegisterLookupGenerator<GraphDefaultMultiTool, CompositeLookup>(x => new CompositeLookup());
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }

        /// <summary>
        /// Each exported theme pairs a relative XAML resource URI with its name; [Export] exposes
        /// the field to MEF composition.
        /// </summary>
        [Export]
        Theme lightTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light");

        [Export]
        Theme darkTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark");
    }
}
