// Namespaces the OPC export's files import and no part declares (declared empty here: an empty namespace of
// another assembly is not seen).
namespace RALROVO.ApplicationModel.Services.HistoryEngine { }
namespace RALROVO.Core.Text { }
namespace RALROVO.SharkPLC.Compiler.Backend.LibraryManagement { }
namespace RALROVO.SharkPLC.Compiler.Semantics { }
namespace RALROVO.SharkPLC.IDE.Controls.VariableControls { }
