/*
 * Describes favorites of entity type "datapoint": each favorite is keyed by two GUID-string
 * columns, pId and dpId, with the pair declared unique and pId also indexed on its own.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Plugins;
using System.Collections.Generic;

namespace RALROVO.SCADA.Server.Favorites
{
	public class FavoriteDatapointModule : IFavoriteModule
	{
		public string EntityType { get { return "datapoint"; } }

		public FavoriteColumn[] Columns { get { return new FavoriteColumn[] { new FavoriteColumn("pId", FavoriteColumnType.StringGuid), new FavoriteColumn("dpId", FavoriteColumnType.StringGuid) }; } }

		/// <summary>
		/// The unique index spans both columns, so one pId can hold many dpId values. Each getter
		/// here builds a new array on every access.
		/// </summary>
		public string[] UniqueIndex { get { return new string[] { "pId", "dpId" }; } }

		public string[][] OtherIndices { get { return new string[][] { new string[] { "pId" } }; } }

		private IServerEnvironment m_ServerEnvironment;

		public FavoriteDatapointModule(IServerEnvironment serverEnvironment)
		{
			m_ServerEnvironment = serverEnvironment;
		}

		public bool HasAccess(IRalrovoIdentity identity, IDictionary<string, string> favoriteKey)
		{
			return true;
		}
	}
}
