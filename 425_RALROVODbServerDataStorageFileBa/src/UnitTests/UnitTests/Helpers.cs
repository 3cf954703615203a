/*
 * Test helpers for files: one deletes the files whose names start with a prefix, the other
 * compares two files block by block from a given offset.
 */
using System.IO;

namespace RALROVO.Db.Server.DataStorage.FileBackend.UnitTests.UnitTests
{
    partial class Helpers
    {
        #region Methods

        /// <summary>
        /// The search pattern is the prefix plus "*" in the top directory only, so an empty prefix
        /// deletes every file there.
        /// </summary>
        internal static void DeleteAllFiles(string filePath, string fileNamePrefix)
        {
            foreach (string fileName in Directory.GetFiles(filePath, fileNamePrefix + "*"))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Files of different length are unequal at once. Otherwise both are read in 4096-byte
        /// blocks from startingOffset; a mismatch in read count or in CompareArrays returns false,
        /// and the loop ends after the first short block.
        /// </summary>
        internal static bool CompareFiles(string indexFile, string indexCopy, long startingOffset)
        {
            var buffer1 = new byte[4096];
            var buffer2 = new byte[4096];

            using (var fs1 = new FileStream(indexFile, FileMode.Open))
            using (var fs2 = new FileStream(indexCopy, FileMode.Open))
            {
                fs1.Position = startingOffset;
                fs2.Position = startingOffset;
                if (fs1.Length != fs2.Length)
                    return false;
                int read;
                do
                {
                    read = fs1.Read(buffer1, 0, 4096);
                    int read2 = fs2.Read(buffer2, 0, 4096);
                    if (read != read2)
                        return false;
                    if (!CompareArrays(buffer1, buffer2))
                        return false;
                } while (read == 4096);
            }
            return true;
        }

        #endregion Methods
    }
}
