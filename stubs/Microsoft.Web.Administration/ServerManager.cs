// Plain stand-in for Microsoft.Web.Administration (the IIS configuration API, Windows-only): only the
// members the installer 411 calls. The lists start empty (no IIS here) and are kept in memory;
// CommitChanges, which writes applicationHost.config on Windows, throws PlatformNotSupportedException,
// so the installer's IIS error paths are what runs here.
using System;
using System.Collections.Generic;
using System.Net;

namespace Microsoft.Web.Administration
{
    public enum ObjectState { Starting, Started, Stopping, Stopped, Unknown }

    public enum ManagedPipelineMode { Integrated, Classic }

    public class ServerManager : IDisposable
    {
        public SiteCollection Sites { get; } = new SiteCollection();
        public ApplicationPoolCollection ApplicationPools { get; } = new ApplicationPoolCollection();

        public void CommitChanges()
        {
            throw new PlatformNotSupportedException("IIS configuration can be written only on Windows.");
        }

        public void Dispose() { }
    }

    public class ConfigurationCollection<T> : List<T>
    {
    }

    public class SiteCollection : ConfigurationCollection<Site>
    {
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            var site = new Site { Name = name, Id = Count + 1 };
            site.Bindings.Add(new Binding { Protocol = bindingProtocol, BindingInformation = bindingInformation });
            site.Applications.Add("/", physicalPath);
            Add(site);
            return site;
        }
    }

    public class Site
    {
        public string Name { get; set; }
        public long Id { get; set; }
        public ObjectState State { get; private set; } = ObjectState.Started;
        public BindingCollection Bindings { get; } = new BindingCollection();
        public ApplicationCollection Applications { get; } = new ApplicationCollection();
        public ApplicationDefaults ApplicationDefaults { get; } = new ApplicationDefaults();

        /// <summary>
        /// Stop here only sets the stored state and returns Stopped, so a site is always Started
        /// until this call. The real Site.Stop asks the running IIS to stop the site.
        /// </summary>
        public ObjectState Stop()
        {
            State = ObjectState.Stopped;
            return State;
        }
    }

    public class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    public class BindingCollection : ConfigurationCollection<Binding>
    {
    }

    public class Binding
    {
        public string Protocol { get; set; }

        /// <summary>"ip:port:host", as IIS writes it.</summary>
        public string BindingInformation { get; set; }

        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = (BindingInformation ?? string.Empty).Split(':');
                if (parts.Length < 2 || !int.TryParse(parts[1], out int port))
                    return null;
                IPAddress address;
                if (parts[0] == "*" || !IPAddress.TryParse(parts[0], out address))
                    address = IPAddress.Any;
                return new IPEndPoint(address, port);
            }
        }
    }

    public class ApplicationCollection : ConfigurationCollection<Application>
    {
        public Application Add(string path, string physicalPath)
        {
            var application = new Application { Path = path };
            application.VirtualDirectories.Add("/", physicalPath);
            Add(application);
            return application;
        }
    }

    public class Application
    {
        public string Path { get; set; }
        public string ApplicationPoolName { get; set; }
        public VirtualDirectoryCollection VirtualDirectories { get; } = new VirtualDirectoryCollection();
    }

    public class VirtualDirectoryCollection : ConfigurationCollection<VirtualDirectory>
    {
        public VirtualDirectory Add(string path, string physicalPath)
        {
            var directory = new VirtualDirectory { Path = path, PhysicalPath = physicalPath };
            Add(directory);
            return directory;
        }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class ApplicationPoolCollection : ConfigurationCollection<ApplicationPool>
    {
        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool { Name = name };
            Add(pool);
            return pool;
        }
    }

    public class ApplicationPool
    {
        public string Name { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
    }
}
