/*
 * Registers the module with the application and publishes its parts through composition attributes
 * on private fields. Initialize fills the XML serializer's abstract-object identification table.
 * The fields export two solution validator tasks and two themes, Light and Dark. The class itself
 * never reads these fields.
 */
using RALROVO.SharkPLC.IDE.Infrastructure;
using System.ComponentModel.Composition;
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
   class Module : IModule
   {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Initialize()
      {
         RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
      }
      /// <summary>
      /// The two suppressions stop the analyzers from marking these fields readonly or removing
      /// them as unused. The class never reads them; they exist only to be exported.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Dependency")]
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Dependency")]
      [SolutionValidatorExport("HmiStateMappingsRefactorFix")]
      private SolutionValidatorTask hmiStateMappingsRefactorFix = HmiStateMappingsRefactorFix.Create();

      /// <summary>
      /// Exported under the key StateMappingsMoveAsmFix. The array names two other validator keys,
      /// one of which is HmiStateMappingsRefactorFix, exported just above.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Dependency")]
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Dependency")]
      [SolutionValidatorExport("StateMappingsMoveAsmFix", new[] { "HmiStateMappingsRefactorFix", "ScadaStateMappingsDefinitionFix" })]
      private StateMappingsMoveAsmFix stateMappingsMoveAsmFix = StateMappingsMoveAsmFix.Create();


      /// <summary>
      /// Each theme pairs a relative resource URI for its XAML dictionary with a display name; the
      /// third argument is passed as null.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Dependency")]
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Dependency")]
      [Export]
      private Theme lightTheme = new Theme(
                new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative),
                "Light",
                null);

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Dependency")]
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Dependency")]
      [Export]
      private Theme darkTheme = new Theme(
                new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative),
                "Dark",
                null);
   }
}
