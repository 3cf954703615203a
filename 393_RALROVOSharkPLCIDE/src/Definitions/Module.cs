/*
 * Registers LegacyWebDefinitionValidator as a solution validator through an exported static field;
 * Initialize itself does nothing.
 */
namespace RALROVO.SharkPLC.IDE.Definitions {
  using System.Runtime.CompilerServices;
  using RALROVO.SharkPLC.IDE.Infrastructure;

  class Module : RALROVO.ApplicationModel.Infrastructure.IModule {
    [SolutionValidatorExport("LegacyWebDefinitionValidator")]
    static readonly SolutionValidatorTask m_WebDefinitionRefactor = LegacyWebDefinitionValidator.Create();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize() {

    }
  }
}
