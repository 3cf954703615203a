/*
 * Identity of a prototype, shared by prototype definitions and the instances made from them.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public interface IPrototypeBase
    {
        Guid PrototypeId { get; set; }
        string PrototypeName { get; set; }
        string PrototypeVersion { get; set; }
    }
}
