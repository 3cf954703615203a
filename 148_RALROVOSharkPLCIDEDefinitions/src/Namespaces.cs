// A namespace the Zalrator module's files import and no part it references declares (declared empty here:
// an empty namespace of another assembly is not seen).
namespace RALROVO.SharkPLC.IDE.Definitions.Resources { }
