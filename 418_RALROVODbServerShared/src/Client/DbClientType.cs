/*
 * Lists three client kinds, Soap, Raw and Json, with default numbering 0, 1 and 2.
 */
namespace RALROVO.Db.Server.Shared.Client;

public enum DbClientType
{
    Soap,
    Raw,
    Json
}
