using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Logging;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Kontejner pro objekt s právy
    /// </summary>
    public interface IContainerOfObjectWithPermission
    {
        /// <summary>
        /// Objekt s právy
        /// </summary>
        Object ObjectWithPermission { get; }
    }

    /// <summary>
    /// Objekt s právy
    /// </summary>
    public interface IObjectWithPermissions
    {
        /// <summary>
        /// Path of the object in the permission tree.
        /// </summary>
        string Path { get; }
    }
}
