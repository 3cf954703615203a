/*
 * Lists two storage options: a named database kind or plain file storage.
 */
namespace WpfSetup.Controller
{
    public enum DatabaseType
    {
        ZalnofenDB,
        FileStorage
    }
}
