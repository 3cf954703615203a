/*
 * Manages IIS configuration through Microsoft.Web.Administration: sites and their bindings,
 * applications, virtual directories and the shared application pool. Each instance keeps one
 * ServerManager, which holds an in-memory view of the configuration, and edits take effect only
 * when CommitChanges runs, so modifying methods commit before returning. Methods that receive a
 * Site look it up again by Id in this instance's ServerManager, so the edit is staged and
 * committed through the same manager. CreateNewApplicationPool and CreateNewSite both use
 * ApplicationPoolName, so new sites go into the pool this class creates.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using WpfSetup.Helpers;

namespace WpfSetup.Controller
{
    public class InternetInformationServiceController
    {
        #region Attributes

        /// <summary>
        /// CreateNewApplicationPool finds its pool by this name, so changing it makes the next run
        /// create a second pool instead of reusing the first.
        /// </summary>
        public static readonly string ApplicationPoolName = "ZalnofenScada_Net45_Int";

        /// <summary>
        /// Configuration snapshot shared by all methods of this instance; changes staged on it are
        /// written only by CommitChanges.
        /// </summary>
        private ServerManager _ServerManager;
        private string m_HostsFilePath;

        #endregion

        #region Constructor

        public InternetInformationServiceController()
        {
            this._ServerManager = new ServerManager();
            this.m_HostsFilePath = StaticPaths.InstallerLib_Hosts;
        }

        #endregion

        #region Sites - GET
        public SiteCollection GetSites()
        {
            return _ServerManager.Sites;
        }

        public Site GetSite(string siteName)
        {
            // Returns null when no site has exactly this name; the comparison is case-sensitive.
            return GetSites()?.Where(a => a.Name == siteName)?.FirstOrDefault();
        }
        #endregion

        #region Sites - MANIPULATION

        public void StopAllSitesBindedToPort(int port)
        {
            // Sites with a null Bindings collection are filtered out before the inner loop
            // enumerates them.
            IEnumerable<Site> sites = GetSites().Where(a => a.Bindings != null);

            foreach (Site item in sites)
            {
                foreach (Binding binding in item.Bindings)
                {
                    // Only bindings with a resolved endpoint are compared, and only Started sites
                    // are stopped, so sites already stopped are left alone.
                    if (binding.EndPoint != null && binding.EndPoint.Port == port)
                    {
                        if (item.State == ObjectState.Started)
                        {
                            item.Stop();
                        }
                    }
                }
            }
            _ServerManager.CommitChanges();
        }

        public Site CreateNewSite(string siteName, string path, string ip = "*", string port = "80", string hostname = "*")
        {
            try
            {
                if (this._ServerManager.Sites != null)
                {
                    // An existing site with the same name is returned as is, without checking its
                    // path, binding or pool, so calling this twice creates only one site.
                    Site exists = this._ServerManager.Sites.FirstOrDefault(s => s.Name == siteName);
                    if (exists != null)
                    {
                        return exists;
                    }

                    // The binding format is IP:port:host; the defaults give "*:80:*", meaning
                    // every address on port 80 with any host header.
                    string siteBinding = $"{ip}:{port}:{hostname}";

                    Site site = this._ServerManager.Sites.Add(siteName, "http", siteBinding, path);
                    // ApplicationDefaults sets the pool for applications of this site that do not
                    // name their own pool.
                    site.ApplicationDefaults.ApplicationPoolName = Controller.InternetInformationServiceController.ApplicationPoolName;

                    _ServerManager.CommitChanges();
                    return site;
                }

                LogController.Error("Error - Cannot load IIS Sites.");
                return null;
            }
            catch (System.Exception ex)
            {
                // Any failure, including a commit error, is logged and reported as null, the same
                // result as a missing Sites collection.
                LogController.Error($"Error in creating new Site.", ex);
                return null;
            }
        }

        public bool RemoveSite(string siteName)
        {
            // Removes only the first site with this exact name and commits at once; false means
            // nothing matched and nothing was committed.
            Site site = this._ServerManager.Sites.Where(a => a.Name == siteName).FirstOrDefault();

            if (site != null)
            {
                this._ServerManager.Sites.Remove(site);
                this._ServerManager.CommitChanges();
                return true;
            }
            return false;
        }

        public bool RemoveSite(long siteId)
        {
            // Works like the name overload but matches the numeric site Id.
            Site site = this._ServerManager.Sites.Where(a => a.Id == siteId).FirstOrDefault();

            if (site != null)
            {
                this._ServerManager.Sites.Remove(site);
                this._ServerManager.CommitChanges();
                return true;
            }
            return false;
        }
        #endregion
        #region VirtualDirectory/Application - GET

        public ApplicationCollection GetApplications(Site site)
        {
            return site?.Applications;
        }

        #endregion

        /// <summary>
        /// Uses its own new ServerManager, so it can run without creating the controller. Any
        /// exception, including one from CommitChanges, becomes false.
        /// </summary>
        public static bool StopSitesByPort(int port)
        {
            try
            {
                ServerManager manager = new Microsoft.Web.Administration.ServerManager();
                SiteCollection sites = manager.Sites;

                foreach (var item in sites)
                {
                    foreach (var bind in item.Bindings)
                    {
                        if (bind.EndPoint != null)
                        {
                            if (bind.EndPoint.Port == port)
                            {
                                if (item.State == ObjectState.Started)
                                    item.Stop();
                            }
                        }
                    }
                }


                manager.CommitChanges();
                return true;
            }
            catch
            {
                return false;
            }

        }

        #region VirtualDirectory/Application - Convert directory to application
        public void ConvertDirectoryToAplication(Site site, ApplicationPool applicationPool, string path, string physicalPath)
        {
            ConvertDirectoryToAplication(site, applicationPool.Name, path, physicalPath);
        }

        public void ConvertDirectoryToAplication(Site site, string applicationPoolName, string path, string physicalPath)
        {
            try
            {
                // Application paths must start with "/", so "Scada" becomes "/Scada"; a path that
                // already has the prefix is left unchanged.
                if (!path.StartsWith("/"))
                    path = "/" + path;

                // The passed site may come from another ServerManager, so it is resolved again by
                // Id; the change is then staged on _ServerManager, the manager that commits below.
                Site siteX = this._ServerManager.Sites.Where(a => a.Id == site.Id).FirstOrDefault();
                var item = siteX.Applications.Where(a => a.Path == path).FirstOrDefault();

                // An application already at this path is left untouched, including its physical
                // path and pool.
                if (item == null)
                {
                    Application application = siteX.Applications.Add(path, physicalPath);
                    application.ApplicationPoolName = applicationPoolName;
                    _ServerManager.CommitChanges();
                }
            }
            catch
            {
                // application is exists;
            }
        }
        #endregion
        #region VirtualDirectory - GET

        public VirtualDirectoryCollection GetVirtualDirectories(Application application)
        {
            return application?.VirtualDirectories;
        }
        #endregion

        #region VirtualDirectory - Manipulation
        public void CreateVirtualDirectory(Site site, string path, string physicalPath)
        {
            if (!path.StartsWith("/"))
                path = "/" + path;

            // Virtual directories are added to Applications[0], the site's first application; when
            // the path already exists, the commit is skipped.
            Site siteX = this._ServerManager.Sites.Where(a => a.Id == site.Id).FirstOrDefault();

            if (siteX.Applications[0].VirtualDirectories.Where(a => a.Path == path).FirstOrDefault() == null)
            {
                siteX.Applications[0].VirtualDirectories.Add(path, physicalPath);
            }
            else
                return;

            _ServerManager.CommitChanges();
        }

        /// <summary>
        /// Remove virtual directory from IIS server.
        /// </summary>
        /// <param name="path">Cesta ve tvaru /OpenScada2</param>
        /// <returns></returns>
        public bool RemoveVirtualDirectory(string siteName, string path)
        {
            Site site = this._ServerManager.Sites.Where(a => a.Name == siteName).FirstOrDefault();

            if (site != null)
            {
                // Unlike CreateVirtualDirectory, no leading "/" is added here, so the caller must
                // pass the path with it.
                VirtualDirectory virtualDirectory = site.Applications[0].VirtualDirectories.Where(a => a.Path == path).FirstOrDefault();
                site.Applications[0].VirtualDirectories.Remove(virtualDirectory);
                this._ServerManager.CommitChanges();
                return true;

            }
            return false;
        }
        #endregion

        #region ApplicationPool - Manipulation
        public ApplicationPool CreateNewApplicationPool()
        {
            try
            {
                if (this._ServerManager.ApplicationPools != null)
                {
                    // An existing pool with this name is returned without changing its settings,
                    // so the runtime, 32-bit and pipeline values below apply only to a newly
                    // created pool.
                    var _ApplicationPool = this._ServerManager.ApplicationPools.FirstOrDefault(a => a.Name == ApplicationPoolName);

                    if (_ApplicationPool != null)
                    {
                        return _ApplicationPool;
                    }

                    var applicationPool = this._ServerManager.ApplicationPools.Add(ApplicationPoolName);
                    // "v4.0" selects the .NET 4 CLR, Enable32BitAppOnWin64 lets 32-bit assemblies
                    // load on 64-bit Windows, and Integrated sets the pipeline mode.
                    applicationPool.ManagedRuntimeVersion = "v4.0";
                    applicationPool.Enable32BitAppOnWin64 = true;
                    applicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;

                    _ServerManager.CommitChanges();
                    return applicationPool;
                }

                LogController.Error("Error - Cannot load IIS Application pools.");
                return null;
            }
            catch (System.Exception ex)
            {
                LogController.Error($"Error in creating new ApplicationPool.", ex);
                return null;
            }
        }
        #endregion

        #region Hosts File

        public void AddToHostFile(string ip, string hostname)
        {
        }

        public void RemoveFromHostsFile(string ip, string hostname)
        {
        }

        #endregion

    }
}
