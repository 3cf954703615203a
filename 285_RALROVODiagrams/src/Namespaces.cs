// Namespaces the diagram files import and use nothing from: declared empty so the
// usings stand. The application model's ones (RALROVO.ApplicationModel...) are RALROVO.AppCore's;
// the diagram files use no type of theirs that this assembly or the library doesn't hold.
namespace RALROVO.Commons { }
namespace RALROVO.Qweb.Base { }
namespace RALROVO.Qweb.Base.Persistence { }
namespace RALROVO.Diagrams.Wpf.ShapeTypes { }
namespace RALROVO.Diagrams.Wpf.XmlHelpers { }
namespace RALROVO.Diagrams.Wpf.Templates { }
namespace RALROVO.Diagrams.Wpf.Util { }
namespace RALROVO.Diagrams.Wpf.Constraints { }
namespace RALROVO.Diagrams.Wpf.Connections { }
namespace RALROVO.Diagrams.Wpf.View { }

namespace RALROVO.ApplicationModel.Extensions { }
namespace RALROVO.ApplicationModel.Infrastructure { }
namespace RALROVO.AppCore.Objects { }
