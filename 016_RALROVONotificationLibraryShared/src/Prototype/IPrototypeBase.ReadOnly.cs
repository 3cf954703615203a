/*
 * Read-only identity of a prototype, its id, name and version, serializable through IJsonType.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public interface IPrototypeBase: IJsonType
    {
        Guid PrototypeId { get; }
        string PrototypeName { get; }
        string PrototypeVersion { get; }
    }
}
