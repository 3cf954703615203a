using System;

// The code-analysis marker the dataset editor puts on parameters ([NotNull]) through this
// namespace, as 340 declares it for its own callers (internal there). A marker only.
namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class NotNullAttribute : Attribute { }
}
