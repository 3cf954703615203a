/*
 * Registers a fixed set of datapoint core descriptions with a module library and gives the library
 * a constant identifier. The constructor fills the inherited m_ModuleDescriptions collection once
 * per instance, and LibraryGuid returns the same static Guid for every instance.
 */
using System;

using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    public class CoresLibrary: ModuleLibrary<DPCoreDescription>
    {
        /// <summary>
        /// Static and read-only, so every CoresLibrary instance reports this same identifier.
        /// </summary>
        private static readonly Guid m_LibraryGuid = new Guid("ECBD1527-B55B-4EC6-8949-6C43D09B884D");

        public const string AlvoTixCoresXmlNamespace = "http://dev.vendor.example/scada/datapoints/alvotix-cores";

        public CoresLibrary()
            : base("AlvoTix datapoint cores library")
        {
            // Each library instance creates its own new description objects.
            m_ModuleDescriptions.Add(new TPGInputOutputDescription());
            m_ModuleDescriptions.Add(new AlvoTixAlarmDescription());
            m_ModuleDescriptions.Add(new PlanningCalendarForAlvoTixTpgDescription());
            m_ModuleDescriptions.Add(new Rt2AlarmDescription());
            m_ModuleDescriptions.Add(new Rt2AlarmPointDescription());
        }

        public override Guid LibraryGuid
        {
            get 
            {
                return m_LibraryGuid;
            }
        }

    }
}
