using System;

// The code-analysis annotations the editor registrations use without importing any
// namespace (NotNull, CanBeNull, ItemNotNull on parameters, NoReorder on classes and constructors);
// no part declares them, and the JetBrains.Annotations package's NoReorder is not valid on a
// constructor, so they are written here, where their callers stand. Markers only.
namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class ItemNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class NoReorderAttribute : Attribute { }
}
