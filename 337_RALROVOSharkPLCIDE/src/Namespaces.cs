// Namespaces this module imports that no part declares (some are the solution module's or the
// compiler's, some of later framework versions). Declared empty here (an empty namespace is not seen from
// another assembly) so the usings stand; what the module needs from them shows as undeclared names.
namespace RALROVO.ApplicationModel.Definitions.BuildEngineModel { }
namespace RALROVO.ApplicationModel.Definitions.MenuGrouping { }
namespace RALROVO.ApplicationModel.Definitions.Refactor { }
namespace RALROVO.ApplicationModel.Infrastructure.Design { }
namespace RALROVO.SharkPLC.Compiler.CodeAnalysis { }
namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Filters { }
namespace RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy { }
namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Items { }
namespace RALROVO.SharkPLC.IDE.Definitions.Communication.CodesysOpcUa { }
namespace RALROVO.SharkPLC.IDE.Definitions.Communication.OpcUa { }
namespace RALROVO.SharkPLC.IDE.Definitions.ConfigurationFile { }
namespace RALROVO.SharkPLC.IDE.Definitions.DeviceIoMapping { }
namespace RALROVO.SharkPLC.IDE.Definitions.ExceptionModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.RefactorModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.SimulationConfiguration { }
namespace RALROVO.SharkPLC.IDE.Definitions.UserMessageModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.ValidationModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.VariableImporter { }
namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service { }
