/*
 * Registers the basic datapoint core descriptions in a module library and reports a fixed library
 * GUID.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    #region Using Directives

    using System;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;

    #endregion

    public class CoresLibrary : ModuleLibrary<DPCoreDescription>
    {
        public const string BasicCoresXmlNamespace = "http://dev.example/scada/datapoints/basic-cores";

        /// <summary>
        /// It is static, so every instance reports the same identity through LibraryGuid.
        /// </summary>
        private static readonly Guid m_LibraryGuid = new Guid("{9DD47027-7EF6-4cb1-A970-40605D9AE30F}");

        /// <summary>
        /// Ten descriptions are added to the inherited list in this order at construction, among
        /// them the TPG, DateTime and client script cores.
        /// </summary>
        public CoresLibrary() : base("Basic datapoint cores library")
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
