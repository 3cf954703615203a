// Namespaces this module imports that no part declares (some of the solution module's, the
// framework's or the hardware base's, of later versions). Declared empty here (an empty namespace is not
// seen from another assembly) so the usings stand; what the module needs from them shows as undeclared names.
namespace Bindable.Linq.Helpers { }
namespace RALROVO.ApplicationModel.Commands { }
namespace RALROVO.ApplicationModel.Infrastructure.Commands { }
namespace RALROVO.ApplicationModel.Infrastructure.Extensions { }
namespace RALROVO.ApplicationModel.Services { }
namespace RALROVO.ApplicationModel.ViewModel { }
namespace RALROVO.ApplicationModel.ViewModel.Binding { }
namespace RALROVO.ApplicationModel.ViewModel.Commands { }
namespace RALROVO.ApplicationModel.Views { }
namespace RALROVO.ApplicationModel.Views.SolutionTree { }
namespace RALROVO.Core.Collections.Generic { }
namespace RALROVO.Core.Text { }
namespace RALROVO.SharkPLC.IDE.Definitions.Architecture { }
namespace RALROVO.SharkPLC.IDE.Definitions.Base { }
namespace RALROVO.SharkPLC.IDE.Definitions.Csv { }
namespace RALROVO.SharkPLC.IDE.Definitions.Document { }
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Base.DataModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Collections { }
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Declarations.X509 { }
namespace RALROVO.SharkPLC.IDE.Properties { }
