/*
 * Three access kinds, read, write and delete, numbered 0 to 2.
 */
namespace RALROVO.Db.Server.Engine
{
    public enum AccessType
    {
        Read   = 0,
        Write  = 1,
        Delete = 2
    }
}
