/*
 * Immutable pair of store key and connection string, set once in the constructor and read-only
 * from outside.
 */
namespace RALROVO.NotificationLibrary.Shared.Store {    
    public class StoreInitializer {
        public string StoreKey { get; private set; }
        public string ConnectionString { get; private set; }
        public StoreInitializer(string storeKey, string connectionString) {
            this.StoreKey = storeKey;
            this.ConnectionString = connectionString;
        }
    }
}
