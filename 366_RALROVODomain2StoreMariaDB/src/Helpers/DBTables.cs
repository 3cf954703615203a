namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    /// <summary>
    /// The table names StoreData.ResetLinksAndTokens's token and reset-link statements build from (DBTables.t_token.ToString()…),
    /// as the schema names them.
    /// </summary>
    internal enum DBTables
    {
        t_reset_link,
        t_token,
    }
}
