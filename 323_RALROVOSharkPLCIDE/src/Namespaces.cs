// Namespaces this module imports that no part declares (some of later framework versions).
// Declared empty here (an empty namespace is not seen from another assembly) so the usings stand; what
// the module needs from them shows as undeclared names. RALROVO.SharkPLC.IDE.Definitions.Task is not
// declared: it would hide System.Threading.Tasks.Task in the module's Definitions namespaces.
namespace RALROVO.ApplicationModel.Infrastructure.Members { }
namespace RALROVO.ApplicationModel.ViewModelWizard { }
namespace RALROVO.Core.Text { }
namespace RALROVO.SharkPLC.Compiler.Abstraction { }
namespace RALROVO.SharkPLC.Compiler.Library { }
namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Library.Hw { }
namespace RALROVO.SharkPLC.IDE.Definitions.Nodes { }
namespace RALROVO.SharkPLC.IDE.Definitions.Properties { }
namespace RALROVO.SharkPLC.IDE.Definitions.ResourceFile { }
namespace RALROVO.SharkPLC.IDE.Views.DialogViewModel { }
