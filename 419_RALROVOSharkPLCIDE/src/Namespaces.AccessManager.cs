// Namespaces 419's files import and use nothing from (issue 17): declared empty.
namespace RALROVO.SharkPLC.IDE.Controllers.AccessManager.Definitions { }
