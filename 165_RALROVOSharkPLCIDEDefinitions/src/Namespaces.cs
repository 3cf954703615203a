// Namespaces the UPC platform module's tasks import and no part it references declares (declared empty here:
// an empty namespace of another assembly is not seen).
namespace RALROVO.ApplicationModel.Definitions.Dependency { }
namespace RALROVO.SharkPLC.IDE.Definitions.Solution { }
