/*
 * Base for stored prototypes: identity and timestamps, plus the object a subclass exposes as
 * PrototypeObject, which instances are filled from.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;

namespace RALROVO.NotificationLibrary.Shared.Prototype
{
    public abstract class PrototypeDefinition<T> : IPrototypeBase, IJsonType
        where T : IPrototypeImpl
    {
        public abstract string PrototypeType { get; }
        public abstract T PrototypeObject { get; set; }

        /// <summary>
        /// Subclasses return a copy whose PrototypeObject is not shared with this definition.
        /// </summary>
        public abstract PrototypeDefinition<T> Copy();

        public Guid PrototypeId { get; set; }
        public string PrototypeName { get; set; }
        public string PrototypeVersion { get; set; }
        
        public DateTime Created { get; set; }
        public DateTime LastUpdate { get; set; }
    }
}
