/*
 * Declares a lookup from a name to an integer id and a conversion from KeyValuePair arrays to
 * KeyIdValue arrays.
 */
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure.Variables {
    public interface INameCache {
        int GetIdByName(string name, bool mustExist);
        KeyIdValue[] ConvertKeys(KeyValuePair[] keys, bool removeInnerId);
    }
}
