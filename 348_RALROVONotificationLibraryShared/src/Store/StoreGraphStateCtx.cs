/*
 * Wraps a graph context in its serialized string form for storage. It is filled either from a live
 * GraphStateCtx or from a string already read from a store. FillGraphStateCtxFromSerialized pushes
 * that string back into a context through InitializeFromStore.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StoreGraphStateCtx {
        private string m_SerializedGraphStateCtx;

        private StoreGraphStateCtx() {
            
        }
        public StoreGraphStateCtx(GraphStateCtx graphStateCtx) : this() {
            m_SerializedGraphStateCtx = graphStateCtx.GetSerializedObjectForStore();
        }

        public StoreGraphStateCtx(string serializedGraphStateCtx) : this() {
            m_SerializedGraphStateCtx = serializedGraphStateCtx;
        }

        public string GetSerializedGraphState() {
            return m_SerializedGraphStateCtx;
        }

        public void FillGraphStateCtxFromSerialized(GraphStateCtx graphStateCtx) {
            graphStateCtx.InitializeFromStore(m_SerializedGraphStateCtx);
        }

        public StoreGraphStateCtx Copy() {
            // Sharing the string is enough because strings are immutable; the private constructor
            // lets the copy be built without a GraphStateCtx.
            return new StoreGraphStateCtx() { m_SerializedGraphStateCtx = this.GetSerializedGraphState() };
        }
    }
}
