/*
 * Sets up the IDE module and contributes exported parts to the composition container. Initialize
 * fills the XML serializer's abstract-object table and registers GlobalSearchResultView as the
 * view for GlobalSearchResult under the key "SimpleSearchResultsView". The fields are picked up
 * through their composition attributes: a solution validator task for reserved global names, and
 * the light and dark themes. Each theme pairs a relative XAML resource path with its display name.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Xml;

using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  /// <summary>
  /// Class Module
  /// </summary>
  class Module : IModule
  {
    /// <inheritdoc/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
      // Fills the serializer's table of abstract object identifications as part of module
      // initialization, before the view registration below.
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
      ViewsManager.RegisterView<GlobalSearchResult, GlobalSearchResultView>("SimpleSearchResultsView");
    }

    /// <summary>Reserved variable names for global variables.</summary>
    [SolutionValidatorExport("ReservedGlobalNameFix")]
    SolutionValidatorTask reservedGlobalNameFix = ReservedGlobalNameFix.Create();

    /// <summary>
    /// Light theme definition, exported the same way as the dark theme below.
    /// </summary>
    [Export]
    Theme lightTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative), "Light");

    /// <summary>
    /// Dark theme definition
    /// </summary>
    [Export]
    Theme darkTheme = new Theme(new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative), "Dark");
  }
}
