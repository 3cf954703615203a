/*
 * Snapshot of a product's registration, read from the registry once in the constructor, with
 * ready-made display strings for each value. When the registry reports the product as installed,
 * its date and both versions come from the registry, and any missing value displays as "-".
 * Otherwise the version of the MSI package passed in is shown, and the date and product version
 * strings are "-".
 */
using System;
using WpfSetup.Controller;

namespace WpfSetup.Model
{
    public class ProductRegistryModel
    {
        public bool? Installed { get; set; }

        private readonly string _InstalledDisplayString;

        public DateTime? InstalledDate { get; set; }

        private readonly string _InstalledDateString;

        public Version MsiPackageVersion { get; set; }

        private readonly string _MsiPackageVersionString;

        public string MsiPackageName { get; set; }

        public Version ProductVersion { get; set; }

        private readonly string _ProductVersionString;

        public string ProductName { get; set; }

        public string InstalledDisplayString
        {
            get { return _InstalledDisplayString; }
        }

        public string InstalledDateString
        {
            get { return _InstalledDateString; }
        }

        public string MsiPackageVersionString
        {
            get { return _MsiPackageVersionString; }
        }

        public string ProductVersionString
        {
            get { return _ProductVersionString; }
        }

        public ProductRegistryModel(string productName, string msiName, Version msiPackageVersion)
        {
            ProductName = productName;
            // Null when the registry gives no answer; _InstalledDisplayString then stays null, and
            // the else branch below runs as it does for a product that is not installed.
            Installed = RegistryController.GetProductIsInstalled(productName);
            MsiPackageName = msiName;
            if (Installed.HasValue)
                _InstalledDisplayString = Installed.Value ? "Installed" : "-";
            if (Installed.HasValue && Installed.Value)
            {
                InstalledDate = RegistryController.GetInstalledDateTime(productName);
                if (InstalledDate.HasValue)
                    _InstalledDateString = InstalledDate.ToString();
                else
                    _InstalledDateString = "-";
                MsiPackageVersion = RegistryController.GetMsiPackageVersion(productName);
                if (MsiPackageVersion != null)
                    _MsiPackageVersionString = MsiPackageVersion.ToString();
                else
                    _MsiPackageVersionString = "-";
                ProductVersion = RegistryController.GetProductVersion(productName);
                if (ProductVersion != null)
                    _ProductVersionString = ProductVersion.ToString();
                else
                    _ProductVersionString = "-";
            }
            else
            {
                // On this branch msiPackageVersion must not be null, because ToString is called on
                // it.
                MsiPackageVersion = msiPackageVersion;
                _MsiPackageVersionString = msiPackageVersion.ToString();
                _InstalledDateString = "-";
                _ProductVersionString = "-";
            }
        }
    }
}
