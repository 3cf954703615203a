// A namespace the PlatformIO module's files import and no part it references declares (declared empty here:
// an empty namespace of another assembly is not seen).
namespace RALROVO.SharkPLC.IDE.View.Dialog { }
