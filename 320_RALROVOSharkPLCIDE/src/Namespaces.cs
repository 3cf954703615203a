// Namespaces the text-parser module's files import and no part declares (declared empty here: an
// empty namespace of another assembly is not seen).
namespace RALROVO.App.Types.Infrastructure.Attributes { }
namespace RALROVO.ApplicationModel.Collections { }
namespace RALROVO.ApplicationModel.Extensions.Json { }
namespace RALROVO.ApplicationModel.Infrastructure.Device { }
namespace RALROVO.ApplicationModel.Infrastructure.Type { }
namespace RALROVO.Core.Persistence.Document { }
namespace RALROVO.Core.Text { }
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Channels.Text { }
namespace RALROVO.SharkPLC.ExecutableImage.Devices.Members.RootIO { }
namespace RALROVO.SharkPLC.ExecutableImage.Repository { }
namespace RALROVO.SharkPLC.IDE.Definitions.Base { }
namespace RALROVO.SharkPLC.IDE.Devices.Infrastructure { }
namespace RALROVO.SharkPLC.IDE.Editor { }
namespace RALROVO.SharkPLC.IDE.Infrastructure.Document { }
namespace RALROVO.SharkPLC.IDE.Infrastructure.ValueEditors { }
namespace RALROVO.SharkPLC.IDE.ValueEditors.Serialization.Data { }
