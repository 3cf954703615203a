// Stand-in for the Windows Installer DTF (Microsoft.Deployment.WindowsInstaller): the installed-product
// query the SharkPLC IDE launcher (252) and the solution module (419) call: the products
// msi.dll lists (MsiEnumProducts) with their name, version and install location (MsiGetProductInfo).
// msi.dll is Windows-only: here the enumeration ends in DllNotFoundException.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class ProductInstallation
    {
        public ProductInstallation(string productCode)
        {
            ProductCode = productCode;
        }

        public string ProductCode { get; private set; }

        public string ProductName => this["ProductName"];

        public Version ProductVersion
        {
            get
            {
                Version version;
                return Version.TryParse(this["VersionString"], out version) ? version : null;
            }
        }

        public string InstallLocation => this["InstallLocation"];

        public string this[string propertyName]
        {
            get
            {
                uint size = 0;
                var value = new StringBuilder();
                uint error = ProductMsi.MsiGetProductInfo(ProductCode, propertyName, value, ref size);
                if (error == 234) // ERROR_MORE_DATA: the size without the terminating null
                {
                    size++;
                    value = new StringBuilder((int)size);
                    error = ProductMsi.MsiGetProductInfo(ProductCode, propertyName, value, ref size);
                }
                return error == 0 ? value.ToString() : null;
            }
        }

        public static IEnumerable<ProductInstallation> AllProducts
        {
            get
            {
                var code = new StringBuilder(39);
                for (uint i = 0; ProductMsi.MsiEnumProducts(i, code) == 0; i++)
                {
                    yield return new ProductInstallation(code.ToString());
                }
            }
        }
    }

    internal static class ProductMsi
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiEnumProducts(uint index, StringBuilder productCode);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiGetProductInfo(string product, string property, StringBuilder value, ref uint size);
    }
}
