/*
 * Runs database update scripts that are embedded as resources against a MariaDB/MySQL database and
 * records each script's outcome in the product registry. The constructor collects the resource
 * names under the Update scripts prefix. GetValidScripts keeps those whose registry value is
 * missing or "False" and sorts them. ExecuteUpdateScripts runs that list in order over one
 * connection, while ExecuteScript runs a single named resource on its own connection. A script
 * marked "True" is skipped on later runs, so only failed or never-run scripts are retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfSetup.Helpers;
using MySql.Data.MySqlClient;
using System.Reflection;

namespace WpfSetup.Controller
{
    public class DomainServerDatabaseController
    {
        #region Attributes

        /// <summary>
        /// Registry value name of the script currently running; the catch blocks log this name and
        /// mark it "False".
        /// </summary>
        private string _ActualUpdateScipt = string.Empty;
        private List<string> _UpdateScripts = null;

        private string _ProductName = null;
        #endregion

        #region Constructors

        public DomainServerDatabaseController(string productName)
        {
            _ProductName = productName;
            LogController.Info($"Loading update scripts for {_ProductName}");

            // Resource names look like WpfSetup.Resources.Scripts.Update.<name>.<ext>, so
            // splitting on '.' puts the script name at index 4. For example,
            // "...Update.001_Init.sql" gives "001_Init", which becomes the registry value name.
            _UpdateScripts = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(a => a.StartsWith("WpfSetup.Resources.Scripts.Update.")).ToList();

            LogController.Info($"Loading update scripts for {_ProductName} - found {_UpdateScripts.Count}");
        }

        #endregion

        #region Public methods

        public bool ExecuteScript(string path)
        {
            bool output = false;
            MySqlConnection conn = null;

            try
            {
                _ActualUpdateScipt = path.Split('.')[4];
                string script = EmbedResourceReader.ReadEmbedResourceString(path);

                conn = new MySqlConnection(StaticPaths.MariaDatabase_DS2_ConnectionString_RootAccount);
                MySqlScript dbscripRunner = new MySqlScript(conn, script);

                conn.Open();
                dbscripRunner.Execute();

                // The script is marked done only after Execute returns; a throw jumps to the catch
                // instead, which stores "False" so the script is picked up again.
                RegistryController.WriteToProductRegistry(_ProductName, _ActualUpdateScipt, "True");
                LogController.Info($"Update script {_ActualUpdateScipt} was executed.");
                output = true;
            }
            catch (Exception ex)
            {
                LogController.Error($"Update script on path: {_ActualUpdateScipt} cannot be executed.", ex);
                RegistryController.WriteToProductRegistry(_ProductName, _ActualUpdateScipt, "False");
                output = false;
            }
            finally
            {
                conn?.Close();
            }

            return output;
        }

        /// <summary>
        /// DomainServer databasy update - pokud se nastavi state na false, vraci se chyba.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteUpdateScripts()
        {
            MySqlConnection conn = null;

            List<string> list = GetValidScripts();
            if (list != null)
                LogController.Info($"Found {list.Count} valid update scripts.");

            try
            {
                conn = new MySqlConnection(StaticPaths.MariaDatabase_DS2_ConnectionString_RootAccount);
                conn.Open();

                // Scripts run one after another on the same open connection. The first throw stops
                // the loop: earlier scripts stay "True", the failing one becomes "False" and later
                // ones stay unrecorded, so the next call resumes from the failed script.
                foreach (var item in list)
                {
                    _ActualUpdateScipt = item.Split('.')[4];
                    LogController.Info("Executing script: " + _ActualUpdateScipt);

                    string script = EmbedResourceReader.ReadEmbedResourceString(item);
                    MySqlScript dbscripRunner = new MySqlScript(conn, script);

                    // Executes the update on the database
                    int results = dbscripRunner.Execute();
                    RegistryController.WriteToProductRegistry(_ProductName, _ActualUpdateScipt, "True");
                }

                return true;
            }
            catch (Exception ex)
            {
                LogController.Error($"Update script on path: {_ActualUpdateScipt} cannot be executed.", ex);

                RegistryController.WriteToProductRegistry(_ProductName, _ActualUpdateScipt, "False");
                return false;
            }
            finally
            {
                conn?.Close();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Searching for unregister or failed update scripts in the registry.
        /// </summary>
        /// <returns></returns>
        private List<string> GetValidScripts()
        {
            List<string> list = new List<string>();
            string value = string.Empty;

            foreach (var item in _UpdateScripts)
            {
                // A missing value (never run) or "False" (failed) selects the script; any other
                // value, such as "True", skips it.
                value = RegistryController.GetFromProductRegistry(_ProductName, item.Split('.')[4]);

                if (string.IsNullOrEmpty(value) || value == "False")
                {
                    list.Add(item);
                }
            }

            // Execution order is plain string order of the full resource names, so "Update.10"
            // sorts before "Update.2".
            var items = list.OrderBy(a => a).ToList();

            return items;
        }

        #endregion
    }
}
