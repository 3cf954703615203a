/*
 * File access outcome, either Abort or Sucess, spelled exactly as declared.
 */
namespace RALROVO.Core.Utility
{
    public enum FileAccessResult
    {
        Abort, Sucess
    }
}
