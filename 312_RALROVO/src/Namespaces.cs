// Namespaces 312's files import and no part declares (or only empty, in another module).
// (the terminal module 284 is referenced under an alias, beside 419's classes of its names). Declared empty here (an empty namespace is not seen from another assembly) so the usings stand.
namespace RALROVO.ApplicationModel.Extensions { }
namespace Microsoft.Practices.Composite.Logging { }
namespace Microsoft.Practices.Composite.Notification { }
namespace RALROVO.SharkPLC.IDE.Definitions.Terminal.Base { }
