/*
 * Describes the "project" favorite entity to FavoritesService: a single pId column of type
 * StringGuid, which is also the whole unique index, with no other indices. Each read of Columns or
 * UniqueIndex builds a new array.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Plugins;
using System.Collections.Generic;

namespace RALROVO.SCADA.Server.Favorites
{
    public class FavoriteProjectModule : IFavoriteModule
    {
        private IServerEnvironment m_ServerEnvironment;

        public string EntityType => "project";

        public FavoriteColumn[] Columns => new FavoriteColumn[]
        {
            new FavoriteColumn("pId", FavoriteColumnType.StringGuid),
        };

        public string[] UniqueIndex => new string[] { "pId" };

        public string[][] OtherIndices => null;

        public FavoriteProjectModule(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
        }

        /// <summary>
        /// Returns true for every identity and key, so no project favorite is ever filtered out or
        /// rejected for rights.
        /// </summary>
        public bool HasAccess(IRalrovoIdentity identity, IDictionary<string, string> favoriteKey)
        {
            return true;
        }
    }
}
