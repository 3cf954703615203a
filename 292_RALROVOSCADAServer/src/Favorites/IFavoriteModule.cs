/*
 * Describes a favorites entity: its type name, its columns, a unique index and other indices as
 * string arrays, plus an access check for an identity and a key.
 */
using System.Collections.Generic;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Server.Favorites
{
    public interface IFavoriteModule
    {
        string EntityType { get; }
        FavoriteColumn[] Columns { get; }
        string[] UniqueIndex { get; }
        string[][] OtherIndices { get; }

        bool HasAccess(IRalrovoIdentity identity, IDictionary<string, string> favoriteKey);
    }
}
