/*
 * Abstract base for objects built from a prototype: it carries the prototype's id, name and
 * version and flags for prototyped and referenced use, and it requires subclasses to update
 * themselves from a PrototypeDefinition.
 */
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Shared.Prototype {
    public abstract class PrototypeImplBase : IPrototypeImpl, IPrototypeBase, RALROVO.NotificationLibrary.Shared.Data.Persistence.IJsonType {
        // -------------------- IPrototypeBase ---------------
        public Guid PrototypeId { get; set; }
        public string PrototypeName { get; set; }
        public string PrototypeVersion { get; set; }

        public bool IsPrototyped { get; set; }
        public bool IsReferenced { get; set; }

        /// <summary>
        /// Only subclasses can set this flag.
        /// </summary>
        public bool IsPrototypeEvaluated { get; protected set; }
    
        // -------------------- IPrototypeImpl ---------------
        public abstract void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef) where T : PrototypeImplBase;


        /// <summary>
        /// Static and get-only with no initializer here, so it reads null on this class; being
        /// static, it is not overridden by subclasses.
        /// </summary>
        public static string PrototypeType { get; }
    }
}
