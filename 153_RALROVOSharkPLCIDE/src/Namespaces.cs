// Namespaces this module imports that no part declares (some of later framework versions).
// Declared empty here (an empty namespace is not seen from another assembly) so the usings stand; what
// the module needs from them shows as undeclared names.
namespace RALROVO.ApplicationModel.Definitions.Icons { }
namespace RALROVO.ApplicationModel.Definitions.MetadataNames { }
namespace RALROVO.ApplicationModel.Definitions.ResourceKeyProviders { }
namespace RALROVO.ApplicationModel.Resources { }
namespace RALROVO.ApplicationModel.Tasks { }
namespace RALROVO.Core.Diag { }
namespace RALROVO.Core.Value { }
namespace RALROVO.SharkPLC.Compiler.Metadata { }
namespace RALROVO.SharkPLC.Compiler.Metadata.CompositionAttributes { }
namespace RALROVO.SharkPLC.Compiler.Metadata.Types { }
namespace RALROVO.SharkPLC.Compiler.Tasks { }
namespace RALROVO.SharkPLC.IDE.Definitions.Metadata { }
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DocumentStructure { }
