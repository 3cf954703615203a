// Namespaces this module imports that no part declares (some of later framework versions).
// Declared empty here (an empty namespace is not seen from another assembly) so the usings stand; what
// the module needs from them shows as undeclared names.
namespace RALROVO.ApplicationModel.Infrastructure.StandardExtensions { }
namespace RALROVO.ApplicationModel.Service { }
namespace RALROVO.ApplicationModel.Services { }
namespace RALROVO.Core.Text { }
namespace RALROVO.SharkPLC.Compiler.CodeDom { }
namespace RALROVO.SharkPLC.IDE.Definitions.DeviceTasks { }
namespace RALROVO.SharkPLC.IDE.Definitions.Protocols { }
namespace RALROVO.SharkPLC.IDE.Definitions.Rri.Commands { }
namespace RALROVO.SharkPLC.IDE.Impl { }
namespace RALROVO.SharkPLC.IDE.Impl.Providers { }
namespace RALROVO.SharkPLC.IDE.Views.Messaging { }
namespace RALROVO.ExecutableImage.SmaNet { }
namespace RALROVO.SharkPLC.IDE.Definitions.ProjectTree { }
