/*
 * Lists the column types a favorite entry can use, numbered 0 to 3.
 */
namespace RALROVO.SCADA.Server.Favorites
{
    public enum FavoriteColumnType
    {
        StringGuid = 0,
        String50 = 1,
        String100 = 2,
        String200 = 3
    }
}
