/*
 * Row shape for contact types, pairing a ContactInfoData type enum value with its name as a
 * DbTableRowBase cache row.
 */
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using Microsoft.Extensions.Logging;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    internal class TableData_CContactType: DbTableRowBase
    {
        public ContactInfoData.ContactInfoDataKeys_Type Id;
        public string Name;
    }
}
