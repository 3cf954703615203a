// Namespaces the shell's files import that no part declares and from which they use nothing that
// is declared elsewhere (the types they name stand in the namespaces RALROVO.AppCore and the
// solution module give them).
namespace RALROVO.ApplicationModel.Definitions.Services { }
namespace RALROVO.ApplicationModel.Infrastructure.Menu { }
namespace RALROVO.ApplicationModel.Infrastructure.View { }
namespace RALROVO.ApplicationModel.Infrastructure.CommandBarElement { }
namespace RALROVO.ApplicationModel.Utility { }
namespace RALROVO.ApplicationModel.Interactivity { }
namespace RALROVO.SharkPLC.IDE.Shell.Services { }
