/*
 * Holds one column's name and FavoriteColumnType; favorite modules return arrays of these, which
 * FavoritesService validates at registration.
 */
namespace RALROVO.SCADA.Server.Favorites
{
    public class FavoriteColumn
    {
        public string ColumnName;
        public FavoriteColumnType ColumnType;

        public FavoriteColumn(string columnName, FavoriteColumnType columnType)
        {
            ColumnName = columnName;
            ColumnType = columnType;
        }
    }
}
