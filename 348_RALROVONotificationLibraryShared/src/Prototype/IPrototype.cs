/*
 * Declares the identity of a reusable prototype, namely its id, name and version, and gives
 * implementations two flags telling whether they are prototyped or referenced.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    #region ===!!! NEW FOR REUSE !!!===
    public interface IPrototypeBase : IJsonType
    {
        Guid PrototypeId { get; }
        string PrototypeName { get; }
        string PrototypeVersion { get; }
    }

    public interface IPrototypeImpl : IPrototypeBase, IJsonType
    {
        bool IsPrototyped { get; }
        bool IsReferenced { get; }
    }
    #endregion ---!!! NEW FOR REUSE !!!---
}
