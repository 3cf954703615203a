/*
 * Key names for project and data point ids in favorites.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class FavoritesConstants
    {
        public const string ProjectIdKeyName = "pId";
        public const string DatapointIdKeyName = "dpId";
    }
}
