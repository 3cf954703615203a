// Namespaces 419's files import and use nothing from: declared empty.
namespace RALROVO.SharkPLC.IDE.Controllers.AccessManager.Definitions { }
