/*
 * Two locales: English (0, the default) and Czech (1).
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal enum Locale
    {
        English,
        Czech,
    }
}
