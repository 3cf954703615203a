/*
 * Reports whether a load found the file and carries its output; the two flags test progressively
 * more of the chain from Exists through File and its stream, HasData also requiring a non-zero
 * length.
 */
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct LoadFileResult
    {
        public bool Exists;
        public LoadFileOutput File;

        public bool ExistsAndNotEmpty => (Exists && File != null && File.FileStream != null);

        public bool HasData => (Exists && File != null && File.FileStream != null && File.FileStream.Length > 0);

        public string ToStringLog()
        {
            // Only this branch reads File, and it goes on to read File.FileInfo.Variation, so a
            // result with Exists set must also carry File and its FileInfo.
            if (Exists)
                return $"FileDataLength: {(File.FileStream == null ? 0 : File.FileStream.Length)}, Variation: { (string.IsNullOrEmpty(File.FileInfo.Variation.Variation) ? "<default>" : $"'{File.FileInfo.Variation.Variation}'") }";
            else
                return "Not exists.";
        }
    }
}
