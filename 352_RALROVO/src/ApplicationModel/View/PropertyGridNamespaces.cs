// The namespaces below are imported by files of this part and of the IDE modules (352's
// filters and property views, SolutionDocumentContext; 156, 159, 340, 419), which use no type
// from them: none of their types came with the first commit, so they are declared empty here
// for those usings to resolve.
namespace RALROVO.ApplicationModel.View.PropertyGrid
{
}

namespace RALROVO.ApplicationModel.Definitions.Meta
{
}

namespace RALROVO.ApplicationModel.Definitions.Meta.Model
{
}

namespace RALROVO.ApplicationModel.Definitions.Meta.Types
{
}
