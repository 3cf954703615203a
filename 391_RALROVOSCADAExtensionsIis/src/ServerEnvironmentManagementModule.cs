using System;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Access.Client;


namespace RALROVO.SCADA.Extensions.Iis
{
    /// <summary>
    /// HTTP module that builds one ServerEnvironment per process, shared by every HttpApplication
    /// instance ASP.NET creates.
    /// </summary>
    public class ServerEnvironmentManagementModule: IHttpModule
    {
        internal static ServerEnvironment Environment;

        /// <summary>
        /// Read outside the lock as a fast path; set only after Environment is assigned.
        /// </summary>
        private static bool m_EnvironmentInitialized = false;
        private static object m_Lock = new object();

        /// <summary>
        /// Invoked from the HTTPApplication hosting this module to start this module.
        /// </summary>
        public void Init(HttpApplication context)
        {
            // Init runs once per pooled HttpApplication, so this check is hit many times per
            // process.
            if( ! m_EnvironmentInitialized)
            {
                lock(m_Lock)
                {
                    // Re-checked under the lock so two applications initializing at once cannot
                    // each build an environment.
                    if( ! m_EnvironmentInitialized)
                    {
                        ServerEnvironmentManagementModule.Environment = new ServerEnvironment();

                        m_EnvironmentInitialized = true;
                    }
                }
            }
        }


        /// <summary>
        /// Called from the HTTPApplication to allow the module to tear down an object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
