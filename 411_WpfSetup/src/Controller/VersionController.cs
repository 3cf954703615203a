using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WpfSetup.Helpers;
using WpfSetup.Model;

namespace WpfSetup.Controller
{
    public class VersionController
    {
        private XDocument _VersionFile;

        /// <summary>
        /// Kontruktor inicializuje nevyhnutné veci na načítanie informácií o verziách inštalátora a produktov.
        /// </summary>
        public VersionController()
        {
            // The name must match the manifest name of the embedded resource exactly.
            _VersionFile = XDocument.Load(EmbedResourceReader.ReadEmbedResourceStream("WpfSetup.Version.xml"));
        }

        /// <summary>
        /// Načíta verziu inštalačného balíčka.
        /// </summary>
        /// <returns></returns>
        public Version GetInstallerVersion()
        {
            string version = _VersionFile.Root.Element("installerVersion").Attribute("version").Value;
            if (!String.IsNullOrEmpty(version))
            {
                return new Version(version);
            }
            else return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Načíta dátum vydania inštalačného balíčka.
        /// </summary>
        /// <returns></returns>
        public string GetInstallerReleaseDate()
        {
            string releaseDate = _VersionFile.Root.Element("installerVersion").Attribute("releaseDate").Value;
            DateTime date;
            // TryParse uses the current culture, and a successful parse is formatted again with
            // the current culture's default format.
            bool OK = DateTime.TryParse(releaseDate, out date);
            if (OK)
            {
                return date.ToString();
            }
            else
            {
                // A value marked with a leading "@" is returned as plain text without the marker,
                // so "@unreleased" becomes "unreleased".
                if (releaseDate.StartsWith("@"))
                {
                    string replaced = releaseDate.Remove(0, 1);
                    return replaced;
                }
                else
                    return "Not Specified";
            }
        }

        /// <summary>
        /// Načíta verziu konkrétneho produktu.
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public Version GetVersion(ProductBase product)
        {
            // Only types declared directly in WpfSetup.Model are looked up; a product type from
            // any other namespace gets 0.0.0.0.
            if (product.GetType().Namespace == "WpfSetup.Model")
            {
                var productVersion = _VersionFile.Root.Elements("productVersions").FirstOrDefault();
                // Matching compares the full type name, so a product of type WpfSetup.Model.X
                // needs productType="WpfSetup.Model.X"; when several match, the first one wins.
                var productList = productVersion.Elements("product").Where(a => a.Attribute("productType").Value == product.GetType().FullName);
                   
                if (productList.Any())
                    return new Version(productList.Select(b => b.Attribute("version").Value).First());
            }
            return new Version(0, 0, 0, 0);
        }
    }
}
