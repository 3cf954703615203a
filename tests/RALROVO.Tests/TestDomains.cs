using System;
using System.IO;
using System.Reflection;

namespace RALROVO.Tests
{
    /// <summary>
    /// A domain based in another program's folder. Mono keeps one list of loaded assemblies for all domains: an
    /// assembly such a domain loads from its folder is later taken by this domain too, beside this domain's own
    /// copy (two Newtonsoft.Json, two Northwoods.Go: a gadget no GoObject of the view's). The other domain loads
    /// the libraries both folders hold from this one first. The project's own assemblies stay its folder's: the
    /// IDE's need WPF there, which its serializer must not meet.
    /// </summary>
    static class TestDomains
    {
        public static AppDomain Create(string name, AppDomainSetup setup)
        {
            AppDomain domain = AppDomain.CreateDomain(name, null, setup);
            foreach (string file in Directory.GetFiles(setup.ApplicationBase, "*.dll"))
            {
                string own = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(file));
                if (!Path.GetFileName(file).StartsWith("RALROVO") && File.Exists(own))
                    try { domain.Load(new AssemblyName { CodeBase = own }); } catch (Exception) { }
            }
            return domain;
        }
    }
}
