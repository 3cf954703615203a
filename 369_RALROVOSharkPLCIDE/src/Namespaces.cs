// issue 18: namespaces of the later diagram API that this editor imports and the built diagrams
// (RALROVO.Diagrams) don't have; none of the names it takes from the built diagrams stand in them.
// Declared empty here (an empty namespace is not seen from another assembly) so the usings stand;
// what the editor would need from them shows as undeclared types once it compiles further.
namespace RALROVO.Diagrams.Graphs.Model.Attributes { }
namespace RALROVO.Diagrams.Graphs.Model.Attributes.BuildInAttributePair { }
namespace RALROVO.Diagrams.Graphs.Models.Base { }
namespace RALROVO.Diagrams.Wpf.ActionsCommon { }
namespace RALROVO.Diagrams.Wpf.ActionsCommon.KeyboardActions { }
namespace RALROVO.Diagrams.Wpf.Commands { }
namespace RALROVO.Diagrams.Wpf.Diagram { }
namespace RALROVO.Diagrams.Wpf.Drawings.DrawingsBase { }
namespace RALROVO.Diagrams.Wpf.Event { }
namespace RALROVO.Diagrams.Wpf.EventTypes { }
namespace RALROVO.Diagrams.Wpf.ExtensionMethods { }
namespace RALROVO.Diagrams.Wpf.Helpers { }
namespace RALROVO.Diagrams.Wpf.Markings { }
namespace RALROVO.Diagrams.Wpf.Presenter { }
namespace RALROVO.Diagrams.Wpf.VisualStates { }
