/*
 * Holds one project's data points together with their data version string.
 */
using System;

namespace RALROVO.SCADA.Server.Data
{
    class CurrentDataSaveItem
    {
        public Guid ProjectId;
        public string DataVersion;
        public Shared.Data.DataPoint[] DataPoints;
    }
}
