/*
 * Contract to load a licence file from a path, read it, copy it or remove it.
 */
using System.IO;

namespace WpfSetup.Controller
{    public interface ILicenceFileService
    {
        bool Initialize(string licenceFilePath);

        MemoryStream GetLicence();

        bool RemoveLicence(string directoryPath);

        bool CopyLicenceToDirectory(string directoryPath);
    } 
}
