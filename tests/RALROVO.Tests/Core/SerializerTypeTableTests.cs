using System;
using System.IO;
using System.Reflection;
using RALROVO.Core.Persistence.Json;
using RALROVO.Core.Persistence.Xml;
using Xunit;

namespace RALROVO.Tests.Core
{
    /// <summary>
    /// The XML (324) and JSON (380) serializers fill their type table from every assembly of the domain when
    /// first used, in a domain based in the SharkPLC IDE shell's folder that holds the HMI base: it refers to
    /// WPF, which Mono lacks, so not all of its types load.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class SerializerTypeTableTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        [Fact]
        public void Serializers_start_beside_an_assembly_whose_types_do_not_all_load()
        {
            var domain = AppDomain.CreateDomain("HMI base loaded", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                var job = (SerializerStartJob)domain.CreateInstanceFromAndUnwrap(typeof(SerializerStartJob).Assembly.Location, typeof(SerializerStartJob).FullName);
                Assert.Null(job.Start(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll")));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class SerializerStartJob : MarshalByRefObject
    {
        /// <summary>Loads the assembly, then makes both serializers; the error, if any.</summary>
        public string Start(string assemblyPath)
        {
            Assembly.LoadFrom(assemblyPath);
            try
            {
                new RalrovoXmlSerializer(new MemoryStream(), null);
                new RalrovoJsonSerializer(new MemoryStream());
                return null;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
    }
}
