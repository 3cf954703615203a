using System;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ConnectionProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.ExternalApplications;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary>
    /// Library of all cores in this SCADA Server Extension - no hard static references should be exposed by this assembly outside - all required references are here
    /// </summary>
    public class CoresLibrary : ModuleLibrary<DPCoreDescription>
    {
        #region static fields

        /// <summary>
        /// Fixed identity of this library; changing it makes previously stored references to it
        /// unresolvable.
        /// </summary>
        private readonly static Guid m_LibraryGuid = new Guid("ECBD1527-B55B-4EC6-8949-6C43D09B884D");

        /// <summary>
        /// Since we have only cores as our content, shared namespace is useful (since is will be destroyed on library unload by garbage collector yet)
        /// </summary>
        public const string AlvoTixCoresXmlNamespace = "http://dev.vendor.example/scada/datapoints/alvotix-cores";

        #endregion

        /// <summary>
        /// Creator of list to fill.
        /// </summary>
        public CoresLibrary()
            : base("AlvoTix datapoint cores library")
        {
            //create datapoint cores that are ment to be processed by all AlvoTix servers (all platforms)
            m_ModuleDescriptions.Add(new TPGInputOutputDescription());
            // Only the descriptions registered here are offered by the library. A core whose
            // description is not added cannot be created through it.
            m_ModuleDescriptions.Add(new AlvoTixAlarmDescription());
            m_ModuleDescriptions.Add(new PlanningCalendarForAlvoTixTpgDescription());
            m_ModuleDescriptions.Add(new Rt2AlarmDescription());
        }

        #region overrides

        public override Guid LibraryGuid
        {
            // Returns the fixed GUID so the library identity stays the same across loads.
            get { return m_LibraryGuid; }
        }
        #endregion
    }
}
