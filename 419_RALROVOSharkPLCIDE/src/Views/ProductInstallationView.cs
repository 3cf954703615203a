/*
 * Wraps a Windows Installer ProductInstallation for display. It passes through the product's name
 * and version, and derives the install folder from the executable that
 * IdeVersion.GetInstallationExeFile finds for it.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions;
using Microsoft.Deployment.WindowsInstaller;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class ProductInstallationView
    {
        public ProductInstallation WrappedItem { get; private set; }

        /// <summary>
        /// Both of these read-throughs yield null when no installation is wrapped.
        /// </summary>
        public string ProductName => WrappedItem?.ProductName;
        public Version ProductVersion => WrappedItem?.ProductVersion;

        public string FullInstallationDirectory
        {
            get
            {
                var exe = IdeVersion.GetInstallationExeFile(this.WrappedItem);

                if (exe != null)
                {
                    return exe.DirectoryName;
                }

                // When no executable is found, this returns an empty string, not null.
                return string.Empty;
            }
        }

        public ProductInstallationView(ProductInstallation product)
        {
            WrappedItem = product;
        }
    }
}
