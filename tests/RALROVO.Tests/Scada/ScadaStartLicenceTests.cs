using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The SCADA server's start (423) as far as the library holds it: the logging section of the
    /// host's shipped config sets up the SCADA trace source, whose licence check (AutoLicenceCheck)
    /// refuses without the vendor's licence (none is made), and every SCADA data class the kernel
    /// would create holds the same static check.
    /// </summary>
    public class ScadaStartLicenceTests
    {
        static string FindRepoFile(string relative)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, relative)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }

        [Fact]
        public void StartWithShippedConfigRefusesWithoutLicence()
        {
            // As 423's NetCoreConfigUtils: only <appSettingsNetCore> of the config, its logging
            // section for the console and file loggers, then the trace source.
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(FindRepoFile("423_RALROVOSCADAServerHost/App.config"));
            foreach (var node in xmlDoc.DocumentElement.ChildNodes.OfType<XmlNode>().Where(x => x.Name != "appSettingsNetCore").ToArray())
                xmlDoc.DocumentElement.RemoveChild(node);
            var ms = new MemoryStream();
            xmlDoc.Save(ms);
            ms.Position = 0;
            var config = new ConfigurationBuilder().AddXmlStream(ms).Build();
            var loggingSection = config.GetSection("appSettingsNetCore:logging");
            Assert.Equal("logs/scada.log", loggingSection["file:path"]);

            var loggerFactory = new LoggerFactory();
            loggerFactory.AddRalrovoConsole(loggingSection);
            var ex = Assert.Throws<TypeInitializationException>(() => ScadaServerTraceSource.Initialize(loggerFactory));
            var refusal = Assert.IsType<UnauthorizedAccessException>(ex.InnerException);
            Assert.Equal("The product is not correctly licensed.", refusal.Message);
            // The trace source is set before the check, so the host's error paths can still log.
            Assert.NotNull(ScadaServerTraceSource.Engine);

            // The kernel's data classes refuse alike: no project or data point can be created.
            Assert.Throws<TypeInitializationException>(() => new Project());
        }

        [Fact]
        public void StartDiagnosticsKeepAnErrorRecordedWhileStarting()
        {
            // As 423's OnStart: the root goes to Configure, a system module fails to load
            // (SystemModules records it on the root), the kernel starts a project, and the root's
            // status is read on the way (CheckCancelation reads every ancestor) before Running.
            var scada = new DiagScada(null, "SCADA");
            scada.SetStatus(DiagStatus.Configure);
            scada.AddError("Loading SystemModule[m][x] failed.");
            scada.Projects[Guid.NewGuid()].SetStatus(DiagStatus.InProgress);
            Assert.Equal(DiagStatus.Starting, scada.Status);
            scada.SetStatus(DiagStatus.Running);
            Assert.Equal(DiagStatus.StartFailed, scada.Status);
        }
    }
}
