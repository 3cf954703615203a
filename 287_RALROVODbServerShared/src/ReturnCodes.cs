/*
 * Status strings returned by the service, each a number and a text both followed by a semicolon,
 * as in "0;OK;"; callers compare the whole string.
 */
namespace RALROVO.Db.Server.Shared
{
    public static class ReturnCodes
    {
        public const string OK = "0;OK;";
        public const string NoData = "10;No data;";
        public const string UnknownError = "100;Unknown error;";
        public const string RepHubError = "101;Replication hub encountered error;";
        public const string NoKeys = "110;No keys;";
        public const string BadTimeSpec = "111;Bad time specification;";
        public const string InvalidCredentials = "112;Invalid credentials;";
        public const string ReadOnlyMode = "113;Read only mode;";
        public const string UnauthorizedUser = "114;Unauthorized user;";
        public const string DataOwnerMismatch = "115;Data owner mismatch;";
        public const string UserAccountExpired = "116;User account expired;";
        public const string InvalidDurationPattern = "117;Invalid duration pattern;";
        public const string InvalidTimeZone = "118;Invalid time-zone;";

        /// <summary>
        /// Codes from 300 up describe invalid arguments; DataReader.GetAllData treats 300 as the
        /// end of paging rather than an error.
        /// </summary>
        public const string BadParam = "300;Bad parameter;";
        public const string NullParam = "301;NULL parameter;";
        public const string NegativeParam = "302;Negative parameter;";
        public const string ZeroParam = "303;Zero parameter;";
        public const string KeysAlreadyUsed = "304;Keys already used;";
    }
}
