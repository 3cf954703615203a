/*
 * Adds to the prototype identity two flags, IsPrototyped and IsReferenced, read by
 * implementations.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public interface IPrototypeImpl : IPrototypeBase,IJsonType
    {
        bool IsPrototyped { get; }
        bool IsReferenced { get; }
    }
}
