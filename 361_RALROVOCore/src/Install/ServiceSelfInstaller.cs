/*
 * Installs or removes the running executable as a Windows service. It first requires administrator
 * rights and then runs the framework installer helper on the entry assembly path with console
 * logging off. CreatePath and CreateCommandLineParamsAndEscapeThem build a quoted command line
 * from an executable path and name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using RALROVO.Core.Access;

namespace RALROVO.Core.Install
{
    /// <summary>
    /// Class for installing self as a service. Similar functionallity could be found in ServiceInstaller class of .NET, 
    /// but it is supporting installing only build-in services. 
    /// </summary>
    public static class ServiceSelfInstaller
    {
        /// <summary>
        /// Read once when the class is first used, from the assembly that started the process.
        /// </summary>
        private static readonly string m_ExePath = Assembly.GetEntryAssembly().Location; 



        public static void InstallMe()
        {
            // Throws UnauthorizedAccessException for a non-administrator before the installer
            // helper is invoked.
            WindowsIdentityHelpers.CheckAdminRights(true);
            // An empty /LogFile value and /LogToConsole=false keep the installer from writing its
            // own output.
            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                new[] {
                    "/LogFile=", 
                    "/LogToConsole=false", 
                    m_ExePath });
        }

        public static void UninstallMe()
        {
            WindowsIdentityHelpers.CheckAdminRights(true);
            System.Configuration.Install.ManagedInstallerClass.InstallHelper(
                new[] { "/u",
                    "/LogFile=", 
                    "/LogToConsole=false", 
                    m_ExePath });
        }

        public static string CreatePath(string assemblyPath, string parameters)
        {
            if (assemblyPath == null)
                throw new ArgumentNullException("assemblyPath");
            // Existing quotes are stripped before wrapping, so an already quoted path is not
            // double quoted. Example: C:\My App\svc.exe with " -x " gives "C:\My App\svc.exe" -x.
            assemblyPath = assemblyPath.Replace("\"", string.Empty);
            assemblyPath = "\"" + assemblyPath + "\"";

            if (parameters != null)
            {
                parameters = parameters.Trim();
                if (parameters.Length > 0)
                    return assemblyPath + " " + parameters;
            }
            return assemblyPath;
        }

        public static string CreateCommandLineParamsAndEscapeThem(IList<Tuple<string, string>> parms)
        {
            StringBuilder sb = new StringBuilder();
            if (parms != null)
            {
                for (int i = 0; i < parms.Count; i++)
                {
                    if (i > 0)
                        sb.Append(' ');
                    // Example: [("-name", "A B"), ("-v", null)] gives -name "A B" -v; a pair with
                    // a null or empty value contributes only its name.
                    if (!string.IsNullOrEmpty(parms[i].Item2))
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} \"{1}\"", parms[i].Item1, parms[i].Item2);
                    else
                        sb.Append(parms[i].Item1);
                }
            }
            return sb.ToString();
        }

    }
}
