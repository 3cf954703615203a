using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using System;

namespace RALROVO.NotificationLibrary.Shared.Prototype {
   
    /// <summary>
    /// Common base of prototype wrappers: identity, version and timestamps plus the concrete object
    /// of type T.
    /// </summary>
    public abstract class PrototypeDefinition<T> : IPrototypeBase, RALROVO.NotificationLibrary.Shared.Data.Persistence.IJsonType
        where T : IPrototypeImpl {
         
        public abstract string PrototypeType { get; }
        
        // objekt reprezentující vlastní konkrétní command, trigger, chain, ... podle jeho typu
        public abstract T PrototypeObject { get; set; }

        /// <summary>
        /// Implementations must also copy PrototypeObject so the copy does not share it with the
        /// source.
        /// </summary>
        public abstract PrototypeDefinition<T> Copy();

        // ------------- IPrototypeBase ----------
        public Guid PrototypeId { get; set; }
        public string PrototypeName { get; set; }
        public string PrototypeVersion { get; set; }
        // Kdy byl proto vytvořen
        public DateTime Created { get; set; }
        // Kdy proto naposledy změněn
        public DateTime LastUpdate { get; set; }

    }
}
