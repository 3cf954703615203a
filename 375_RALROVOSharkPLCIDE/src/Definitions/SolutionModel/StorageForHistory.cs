/*
 * Chooses history storage: internal, SD falling back to internal, or SD only.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum StorageForHistory
    {
        Internal = 0,
        SdWithIntFallback = 1,
        SdOnly = 2,
    }

}
