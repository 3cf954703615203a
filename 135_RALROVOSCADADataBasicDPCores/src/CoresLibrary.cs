/*
 * Groups the basic data point cores into one module library. The constructor adds one description
 * for each core type, and LibraryGuid identifies the library by a fixed GUID.
 */
using System;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Security;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Data.BasicDPCores;
using RALROVO.SCADA.Shared;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Data.BasicDPCores
{
	public class CoresLibrary : ModuleLibrary<DPCoreDescription>
	{
		public const string BasicCoresXmlNamespace = "http://dev.jalmedor.example/scada/datapoints/basic-cores";
		static readonly Guid m_LibraryGuid = new Guid("9DD47027-7EF6-4cb1-A970-40605D9AE30F");
		/// <summary>
		/// The static constructor runs once, before the first instance is created or a static
		/// member is used, so the module license check comes before any description is added.
		/// </summary>
		static CoresLibrary()
		{
			ProductLicense.CheckModuleLicense(ScadaServerTraceSource.Engine, true, true);
		}

		public CoresLibrary()
			: base("Basic datapoint cores library")
		{
			m_ModuleDescriptions.Add(new LinearAnalogInputDescription());
			m_ModuleDescriptions.Add(new LinearAnalogOutputDescription());
			m_ModuleDescriptions.Add(new DiscreteInputDescription());
			m_ModuleDescriptions.Add(new DiscreteOutputDescription());
			m_ModuleDescriptions.Add(new DateTimeInputOutputDescription());
			m_ModuleDescriptions.Add(new SimpleAnalogInputDescription());
			m_ModuleDescriptions.Add(new SimpleAnalogOutputDescription());
			m_ModuleDescriptions.Add(new BasicTpgInputOutputDescription());
			m_ModuleDescriptions.Add(new StringInputDescription());
			m_ModuleDescriptions.Add(new ClientScriptDescription());
		}
		
		public override Guid LibraryGuid
		{
			get { return m_LibraryGuid; }
		}
	}
}
