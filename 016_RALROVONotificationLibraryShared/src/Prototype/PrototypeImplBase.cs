/*
 * Base for objects that can be built from a prototype, keeping the prototype's identity, whether
 * the object is prototyped or referenced, and whether a prototype has been applied.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public abstract class PrototypeImplBase: IPrototypeImpl, IPrototypeBase, IJsonType
    {
        public static string PrototypeType { get; }

        public Guid PrototypeId { get; set; }
        public string PrototypeName { get; set; }
        public string PrototypeVersion { get; set; }

        public bool IsPrototyped { get; set; }
        public bool IsReferenced { get; set; }

        /// <summary>
        /// Only subclasses can set this. Graph sets it when applying a prototype, and Graph's
        /// Validate then skips its reserved-id check.
        /// </summary>
        public bool IsPrototypeEvaluated { get; protected set; } = false;

        public abstract void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef) where T : PrototypeImplBase;
    }
}
