/*
 * Describes the MSI packages in the MSI folder next to the application. The static constructor
 * runs once, on first use of MsiController, and reads each package's version, features, product
 * code and installed state through WindowsInstallerController. GetVersions then hands out that
 * same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using WpfSetup.Helpers;
using WpfSetup.View;
using WpfSetup.ViewModel;

namespace WpfSetup.Controller
{
    public class MsiSource
    {
        public System.Version Version { get; set; }

        public FileInfo MsiFileInfo { get; set; }

        public List<string> Features { get; set; }

        public string ProductCode { get; set; }

        public bool IsInstalled { get; set; }

        public MsiSource() { }

        /// <summary>
        /// IsInstalled is read only at load time; call this after installing or removing the
        /// package to refresh it.
        /// </summary>
        public void UpdateIsInstalled()
        {
            IsInstalled = Controller.WindowsInstallerController.IsInstalled(MsiFileInfo.FullName);
        }
    }

    public static class MsiController
    {
        private static List<MsiSource> _MsiVersions;
        private static string _BaseDir;
        private static FileInfo[] _SourceList;

        static MsiController()
        {
            _BaseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MSI");
                        
            // Creates the folder if it is missing, so an empty folder gives an empty list instead
            // of an error.
            var dir = Directory.CreateDirectory(_BaseDir);

            // Dohledadni adresare
            _SourceList = dir.GetFiles("*.msi");
            _MsiVersions = new List<MsiSource>();

            foreach (var item in _SourceList)
            {
                // ProductVersion must parse as System.Version. A failure here throws inside the
                // static constructor, which surfaces as TypeInitializationException on every later
                // use of MsiController.
                _MsiVersions.Add(new MsiSource()
                {
                    MsiFileInfo = item,
                    Version = new System.Version(Controller.WindowsInstallerController.Get(item.FullName, "ProductVersion")),
                    Features = Controller.WindowsInstallerController.GetFeatures(item.FullName),
                    ProductCode = Controller.WindowsInstallerController.GetProductCode(item.FullName),
                    IsInstalled = Controller.WindowsInstallerController.IsInstalled(item.FullName),
                });
            }
        }

        /// <summary>
        /// Metoda v danem adresari dohleda dany MSI balicky.
        /// </summary>
        /// <returns></returns>
        public static List<MsiSource> GetVersions()
        {            
            // Returns the shared list itself, so changes made by one caller are seen by every
            // later caller.
            return _MsiVersions;
        }
    }
}
