// Namespaces the FenteVo module's files import and no part it references declares (declared empty here:
// an empty namespace of another assembly is not seen).
namespace RALROVO.ApplicationModel.Controls.Document { }
namespace RALROVO.ApplicationModel.Infrastructure.Document.Composite { }
namespace RALROVO.Controls.FormattedText { }
namespace RALROVO.Core.Data { }
namespace RALROVO.Core.Metadata { }
namespace RALROVO.Core.Persistence.Xml.Attributes { }
namespace RALROVO.Core.Text { }
namespace RALROVO.Core.XMLExtensions { }
namespace RALROVO.SharkPLC.IDE.Definitions.Controllers { }
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.CanLink { }
namespace RALROVO.SharkPLC.IDE.Definitions.ServerChannelDeployModel { }
namespace RALROVO.SharkPLC.IDE.Definitions.Solution { }
namespace RALROVO.SharkPLC.IDE.Definitions.ViewModel.TaskParameter { }
namespace RALROVO.SharkPLC.IDE.Extensions { }
