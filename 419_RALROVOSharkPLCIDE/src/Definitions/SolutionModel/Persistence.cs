using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Written from its one caller, <see cref="DataPointProperties"/>, whose saved data-point settings
    /// add <c>Persistence.ExternalFile</c> to their <see cref="PropertyFlags"/> (stored in a file of their own).
    /// Like the other flags 419's properties carry that no 352 bit means, it is a bit of its own after
    /// PropertyFlags' last; nothing reads it yet.
    /// </summary>
    public static class Persistence
    {
        public const PropertyFlags ExternalFile = (PropertyFlags)(1UL << 45);
    }
}
