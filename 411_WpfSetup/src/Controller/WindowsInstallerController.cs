using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;

namespace WpfSetup.Controller
{
    public static class WindowsInstallerController
    {
        /// <summary>
        /// Metóda na získanie hodnoty z MSI databázy
        /// </summary>
        /// <param name="msi">Cesta k MSI databáze</param>
        /// <param name="name">Atribút</param>
        /// <returns></returns>
        public static string Get(string msi, string name)
        {
            using (Database database = new Database(msi))
            using (Record record = new Record((object)name))
            {
                // Returns null when the property is absent from the Property table.
                return database.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = ?", record) as string;
            }
        }

        /// <summary>
        /// Vráti všetky instalacne prvky v MSI balíčku
        /// </summary>
        /// <param name="msi"></param>
        /// <returns></returns>
        public static List<string> GetFeatures(string msi)
        {
            List<string> list = new List<string>();
            using (Database database = new Database(msi))
            {
                // Each row contributes its Title, so features with duplicate titles appear more
                // than once.
                System.Collections.IList features = database.ExecuteQuery("SELECT `Title` FROM `Feature`");
                foreach (var feat in features)
                    list.Add((string) feat);
            }
            return list;
        }

        /// <summary>
        /// Vráti ProductCode
        /// </summary>
        /// <param name="msi"></param>
        /// <returns></returns>
        public static string GetProductCode(string msi)
        {
           return Get(msi, "ProductCode");
        }

        /// <summary>
        /// Overi či je produkt nainštalovany k Productkodu
        /// </summary>
        /// <param name="msi"></param>
        /// <returns></returns>
        public static bool IsInstalled(string msi)
        {
            StringBuilder InstallDate = new StringBuilder(2048);
            uint Size = 2048;
            // 2048 characters is the buffer for the InstallDate text; only the error code is used.
            WindowsInstaller.MsiError error = WindowsInstaller.MsiInterop.MsiGetProductInfo(GetProductCode(msi), "InstallDate", InstallDate, ref Size);

            if (error == WindowsInstaller.MsiError.UnknownProduct)
                return false;
            else if (error == WindowsInstaller.MsiError.Success)
                return true;
            else
                throw new Exception(error.ToString());
        }

        /// <summary>
        /// Nastaví hodnotu v MSI databáze
        /// </summary>
        /// <param name="msi">cesta k MSI databáze</param>
        /// <param name="name">Atribút</param>
        /// <param name="value">Hodnota</param>
        public static void Set(string msi, string name, string value)
        {
            // Direct mode writes changes into the file as executed, with no separate commit.
            using (Database database = new Database(msi, DatabaseOpenMode.Direct))
            using (Record record = new Record((object)value, (object)name))
            {
                // Record fields follow the ? order: the value first, then the property name; an
                // absent property updates no rows without error.
                database.Execute("UPDATE `Property` SET `Value` = ? WHERE `Property` = ?", record);
            }
        }

    }
}
