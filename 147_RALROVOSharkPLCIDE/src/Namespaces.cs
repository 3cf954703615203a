// Namespaces the cloud access module's files import and no part declares (declared empty here: an
// empty namespace of another assembly is not seen).
namespace RALROVO.ApplicationModel.Presentation.DataManagement { }
namespace RALROVO.ApplicationModel.Utility { }
namespace RALROVO.Core.Validation { }
namespace RALROVO.SharkPLC.IDE.Documents { }
namespace RALROVO.SharkPLC.IDE.TemplateSolution { }
