/*
 * Reads and writes installer state in the current user's hive, under the fixed chain Software,
 * then a company key, then a product-line key, with one subkey per product. The parent key holds
 * the installation root path and the source package version. Product subkeys hold string values
 * such as Installed, Installed Date, Version, Msi Package Name and Msi Package Version. Writers
 * and deleters create any missing key in the chain, catch every exception and report it as false.
 * Readers open keys without creating them and return null, an empty string or false when a link is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using WpfSetup.Model;

namespace WpfSetup.Controller
{
    /// <summary>
    /// Registre počítača.
    /// </summary>
    public static class RegistryController
    {
        /// <summary>
        /// Formát dátumu do registrov.
        /// </summary>
        public static readonly string RegistryDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Zapíše root adresár a verziu inštalácie.
        /// </summary>
        /// <param name="path"></param>
        public static bool WriteRegistryDirectoryInstallation(string path)
        {
            // Every registry writer rebuilds the path Software\Caldelio Control System
            // s.r.o.\Zalnofen SCADA under the current user; CreateSubKey leaves an existing key
            // untouched, so the chain works on both the first and later runs.
            try
            {
                // The key is opened writable because CreateSubKey is called on it next; if it is
                // null, the exception that follows is caught and reported as false.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                key.CreateSubKey("Caldelio Control System s.r.o.");
                key = key.OpenSubKey("Caldelio Control System s.r.o.", true);

                key.CreateSubKey("Zalnofen SCADA");
                key = key.OpenSubKey("Zalnofen SCADA", true);
                // The path is lowercased with the invariant culture before it is stored, so
                // GetRegistryDirectoryInstallation returns it in lower case: "C:\Apps\Setup" comes
                // back as "c:\apps\setup".
                key.SetValue("Installation Path Root", path.ToLowerInvariant());

                return true;
            }
            catch
            {
                // Every exception, including access denied or a null path, is reported only as
                // false, with no detail kept.
                return false;
            }
        }

        /// <summary>
        /// Načíta verziu root inštalácie.
        /// </summary>
        /// <returns></returns>
        public static Version GetRegistryInstallationPackageVersion()
        {
            // Software is opened writable even though this method only reads; the keys below it
            // are opened read-only.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            if (caldelioKey != null)
            {
                RegistryKey zalnofenKey = caldelioKey.OpenSubKey("Zalnofen SCADA");
                if (zalnofenKey != null)
                {
                    // This method has no catch, so a malformed version text, or an absent value
                    // giving a null argument, makes the Version constructor throw to the caller.
                    return new Version((String)zalnofenKey.GetValue("Source Package Version"));
                }
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// Načíta root aresár inštalácie.
        /// </summary>
        /// <returns></returns>
        public static string GetRegistryDirectoryInstallation()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            if (caldelioKey != null)
            {
                RegistryKey zalnofenKey = caldelioKey.OpenSubKey("Zalnofen SCADA");
                if (zalnofenKey != null)
                {
                    // When the key exists but has no "Installation Path Root" value, the cast
                    // yields null; an empty string comes back only when a key in the chain is
                    // missing.
                    return (String)zalnofenKey.GetValue("Installation Path Root");
                }
                else return String.Empty;
            }
            else return String.Empty;
        }

        /// <summary>
        /// Skontorluje či sú nainštalované nejaké produkty zo strany Caldelio Control Systemu.
        /// </summary>
        /// <returns></returns>
        public static bool GetIsInstalled()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            if (caldelioKey != null)
            {
                RegistryKey zalnofenKey = caldelioKey.OpenSubKey("Zalnofen SCADA");
                if (zalnofenKey != null)
                {
                    // Any product subkey counts, whatever its Installed value, so a product tree
                    // whose Installed is not "True" still makes this return true.
                    if (zalnofenKey.SubKeyCount > 0) return true;
                }
                // The product-line key exists but has no product subkeys.
                return false;
            }
            else return false;
        }

        /// <summary>
        /// Skontroluje či je nainštalovaný daný produkt k danému názvu.
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        public static bool GetProductIsInstalled(string productName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            if (caldelioKey != null)
            {
                RegistryKey zalnofenKey = caldelioKey.OpenSubKey("Zalnofen SCADA");
                if (zalnofenKey != null)
                {
                    RegistryKey productKey = zalnofenKey.OpenSubKey(productName);
                    if (productKey != null)
                    {
                        object value = productKey.GetValue("Installed");
                        if (value != null)
                        {
                            // The cast needs a string registry value, and other registry types
                            // make it throw; the comparison is ordinal, so only the exact text
                            // "True" (what bool.ToString gives) counts, and "true" does not.
                            if ((string)value == "True")
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Načíta dátum a čas inštalácie jedného produktu Caldelio Control Systemu.
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        public static DateTime? GetInstalledDateTime(string productName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            // A missing company key is treated like a missing product key and gives null.
            RegistryKey zalnofenKey = caldelioKey != null ? caldelioKey.OpenSubKey("Zalnofen SCADA") : null;
            if (zalnofenKey != null)
            {
                RegistryKey productKey = zalnofenKey.OpenSubKey(productName);
                if (productKey != null)
                {
                    object value = productKey.GetValue("Installed Date");
                    if (value != null)
                    {
                        // ParseExact accepts only the yyyy-MM-dd HH:mm:ss layout with a 24-hour
                        // clock, and anything else throws FormatException; dates written with
                        // RegistryDateTimeFormat round-trip exactly.
                        return DateTime.ParseExact((string)value, RegistryDateTimeFormat, CultureInfo.InvariantCulture);
                    }
                }
            }
            // Null covers a missing company, product-line or product key, or a missing "Installed
            // Date" value.
            return null;
        }

        /// <summary>
        /// Načíta verziu Msi balíčka produktu.
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        public static Version GetMsiPackageVersion(string productName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            RegistryKey zalnofenKey = caldelioKey != null ? caldelioKey.OpenSubKey("Zalnofen SCADA") : null;
            if (zalnofenKey != null)
            {
                RegistryKey productKey = zalnofenKey.OpenSubKey(productName);
                if (productKey != null)
                {
                    object value = productKey.GetValue("Msi Package Version");
                    if (value != null)
                    {
                        // This is the per-product MSI version; the parent key's "Source Package
                        // Version" is read separately by GetMsiPackageVersionRoot.
                        return new Version((string)value);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Načíta verziu říadiaceho Msi balíčka.
        /// </summary>
        /// <returns></returns>
        public static Version GetMsiPackageVersionRoot()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            RegistryKey zalnofenKey = caldelioKey != null ? caldelioKey.OpenSubKey("Zalnofen SCADA") : null;
            if (zalnofenKey != null)
            {
                object value = zalnofenKey.GetValue("Source Package Version");
                if (value != null)
                {
                    // This reads the same value as GetRegistryInstallationPackageVersion, but here
                    // a missing value gives null rather than reaching the Version constructor.
                    return new Version((string)value);
                }
            }
            return null;
        }

        /// <summary>
        /// Načíta verziu nainštalovaného produktu.
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        public static Version GetProductVersion(string productName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            RegistryKey zalnofenKey = caldelioKey != null ? caldelioKey.OpenSubKey("Zalnofen SCADA") : null;
            if (zalnofenKey != null)
            {
                RegistryKey productKey = zalnofenKey.OpenSubKey(productName);
                if (productKey != null)
                {
                    object value = productKey.GetValue("Version");
                    if (value != null)
                    {
                        // Malformed text still makes the Version constructor throw; only a missing
                        // key or value gives null.
                        return new Version((string)value);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Zapíše záznam do registra produktu Caldelio Control Systemu.
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static bool WriteToProductRegistry(string productName, string key, string value)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey.CreateSubKey("Caldelio Control System s.r.o.");
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);

                regeditKey.CreateSubKey("Zalnofen SCADA");
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);

                // The product subkey is created on first use, so writing any value also makes the
                // product count for GetIsInstalled.
                regeditKey.CreateSubKey(productName);
                regeditKey = regeditKey.OpenSubKey(productName, true);

                // SetValue with a string stores a REG_SZ value, which is what the string casts in
                // the readers expect.
                regeditKey.SetValue(key, value);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zmaže záznam z registra produktu CaldeLio control Systemu.
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="key"></param>
        public static bool DeleteFromProductRegistry(string productName, string key)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey.CreateSubKey("Caldelio Control System s.r.o.");
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);

                regeditKey.CreateSubKey("Zalnofen SCADA");
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);

                regeditKey.CreateSubKey(productName);
                regeditKey = regeditKey.OpenSubKey(productName, true);

                // DeleteValue throws when the value does not exist, so deleting an absent value
                // returns false.
                regeditKey.DeleteValue(key);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Vymaže strom z registrov daného produktu.
        /// </summary>
        /// <param name="productName"></param>
        public static bool DeleteProductFromRegistry(String productName)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey.CreateSubKey("Caldelio Control System s.r.o.");
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);

                regeditKey.CreateSubKey("Zalnofen SCADA");
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);

                // DeleteSubKeyTree removes the product key with all its values and subkeys, and
                // throws when that key is missing, which is reported as false.
                regeditKey.DeleteSubKeyTree(productName);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zapíše záznam do hlavného registra inštalácie.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static bool WriteToParentRegistry(string key, string value)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey.CreateSubKey("Caldelio Control System s.r.o.");
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);

                regeditKey.CreateSubKey("Zalnofen SCADA");
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);

                // Values written here sit beside "Installation Path Root" and "Source Package
                // Version", which the root readers take from this same key.
                regeditKey.SetValue(key, value);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zmaže záznam z hlavného registra inštalácie.
        /// </summary>
        /// <param name="key"></param>
        public static bool DeleteFromParentRegistry(string key)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey.CreateSubKey("Caldelio Control System s.r.o.");
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);

                regeditKey.CreateSubKey("Zalnofen SCADA");
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);

                // As with the product-level delete, an absent value name throws inside DeleteValue
                // and gives false.
                regeditKey.DeleteValue(key);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Najde cestu k súboru s hosts záznamami.
        /// </summary>
        /// <returns></returns>
        public static string GetHostFileLocation()
        {
            string hostsPathRegistry = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters";
            string hostsPath = String.Empty;

            object result = Registry.LocalMachine.GetValue(hostsPathRegistry);

            return hostsPath;
        }

        /// <summary>
        /// Vráti nainštalované produkty a ich registry hodnoty v modeli.
        /// </summary>
        /// <returns></returns>
        public static List<ProductRegistryModel> GetInstalledProductsRegistryModels()
        {
            var products = new List<ProductRegistryModel>();
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);

            RegistryKey caldelioKey = key.OpenSubKey("Caldelio Control System s.r.o.");
            if (caldelioKey != null)
            {
                RegistryKey zalnofenKey = caldelioKey.OpenSubKey("Zalnofen SCADA");
                if (zalnofenKey != null)
                {
                    // With no product subkeys the method returns null rather than an empty list,
                    // so callers must handle both null and an empty list (when every subkey is
                    // skipped).
                    if (zalnofenKey.SubKeyCount > 0)
                    {
                        string[] subKeysNames = zalnofenKey.GetSubKeyNames();

                        // všetky subkey
                        foreach (var keyName in subKeysNames)
                        {
                            // Each subkey name becomes the product name in its model.
                            RegistryKey countryKeys = zalnofenKey.OpenSubKey(keyName);
                            // Product subkeys lacking "Msi Package Name" or "Msi Package Version"
                            // are skipped.
                            object packageName = countryKeys.GetValue("Msi Package Name");
                            object packageVersion = countryKeys.GetValue("Msi Package Version");
                            if (packageName == null || packageVersion == null) continue;
                            // Both values go through ToString, so any registry type is accepted,
                            // but a malformed version text still makes the Version constructor
                            // throw.
                            ProductRegistryModel model = new ProductRegistryModel(keyName, packageName.ToString(), new Version(packageVersion.ToString()));
                            products.Add(model);
                        }
                        return products;
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }

        /// <summary>
        /// Returns one product value as text. A missing company or product-line key causes a null
        /// dereference, which the catch turns into an empty string; a missing product key is
        /// checked explicitly.
        /// </summary>
        public static string GetFromProductRegistry(string productName, string key)
        {
            try
            {
                RegistryKey regeditKey = Registry.CurrentUser.OpenSubKey("Software", true);
                regeditKey = regeditKey.OpenSubKey("Caldelio Control System s.r.o.", true);
                regeditKey = regeditKey.OpenSubKey("Zalnofen SCADA", true);
                regeditKey = regeditKey.OpenSubKey(productName, true);

                if (regeditKey != null)
                {
                    object value = regeditKey.GetValue(key);
                    // Non-string registry values are converted with ToString instead of being
                    // cast.
                    if (value != null)
                        return value.ToString();
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
