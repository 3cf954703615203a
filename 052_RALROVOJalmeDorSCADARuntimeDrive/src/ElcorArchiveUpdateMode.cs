/*
 * Names three modes for updating an archive: initialization, whole read, or incremental read.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
    public enum ElcorArchiveUpdateMode
    {
        Initialization,
        ReadWholeArchive,
        ReadIncrementaly
    }
}
