/*
 * Keeps the bytes and file name of a licence file read by Initialize. It can later hand them out
 * as a stream, write them into a folder under the original name, or delete that file again.
 * Initialize must succeed before the copy or remove methods can work.
 */
using System;
using System.IO;

namespace WpfSetup.Controller
{
    /// <summary>
    /// Holds the licence file chosen in the wizard in memory, so it can be written into the product's
    /// folder after the package has created it.
    /// </summary>
    public class MemoryLicenceFileService : ILicenceFileService
    {
        private byte[] _Licence;
        private string _FileName;

        public bool Initialize(string licenceFilePath)
        {
            try
            {
                // If reading fails, the previous bytes and name stay as they were.
                _Licence = File.ReadAllBytes(licenceFilePath);
                _FileName = Path.GetFileName(licenceFilePath);
                return true;
            }
            catch (Exception ex)
            {
                LogController.Error("Cannot read the licence file " + licenceFilePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Before a successful Initialize, this returns null. Otherwise each call returns a new
        /// read-only stream over the same bytes.
        /// </summary>
        public MemoryStream GetLicence() => _Licence == null ? null : new MemoryStream(_Licence, false);

        public bool RemoveLicence(string directoryPath)
        {
            try
            {
                // Before Initialize the file name is null, so Path.Combine throws and the method
                // returns false. File.Delete does not throw when the file is already gone, so that
                // case returns true.
                File.Delete(Path.Combine(directoryPath, _FileName));
                return true;
            }
            catch (Exception ex)
            {
                LogController.Error("Cannot remove the licence file from " + directoryPath, ex);
                return false;
            }
        }

        public bool CopyLicenceToDirectory(string directoryPath)
        {
            try
            {
                // Overwrites a file of the same name. Before Initialize this fails and is logged,
                // since name and bytes are still null.
                File.WriteAllBytes(Path.Combine(directoryPath, _FileName), _Licence);
                return true;
            }
            catch (Exception ex)
            {
                LogController.Error("Cannot copy the licence file to " + directoryPath, ex);
                return false;
            }
        }
    }
}
