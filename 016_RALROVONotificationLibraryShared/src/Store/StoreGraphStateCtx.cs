/*
 * Wraps a graph state context as a serialized string, either built from a GraphStateCtx or taken
 * as given, and restores it into a GraphStateCtx through InitializeFromStore.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;
using System;


namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StoreGraphStateCtx
    {
        private string m_SerializedGraphStateCtx;

        /// <summary>
        /// Private, so the only parameterless construction is the object initializer in Copy.
        /// </summary>
        private StoreGraphStateCtx()
        { }

        public StoreGraphStateCtx(GraphStateCtx graphStateCtx)
            : this()
        {
            m_SerializedGraphStateCtx = graphStateCtx.GetSerializedObjectForStore();
        }

        public StoreGraphStateCtx(string serializedGraphStateCtx)
            : this()
        {
            m_SerializedGraphStateCtx = serializedGraphStateCtx;
        }

        public String GetSerializedGraphState()
        {
            return m_SerializedGraphStateCtx;
        }

        public void FillGraphStateCtxFromSerialized(GraphStateCtx graphStateCtx)
        {
            graphStateCtx.InitializeFromStore(m_SerializedGraphStateCtx);
        }

        /// <summary>
        /// Copies only the string; strings are immutable, so sharing it makes a full copy.
        /// </summary>
        public StoreGraphStateCtx Copy() =>
            new StoreGraphStateCtx { m_SerializedGraphStateCtx = GetSerializedGraphState() };
    }
}
