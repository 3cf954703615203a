using System;

namespace RALROVO.SCADA.Shared
{
    public static class ScadaObjectIdExtensions
    {
        /// <summary>
        /// Whether the id names a base sub-object of a data point, which notification orders may
        /// reach without rights on a data point of its own. No part of this server makes
        /// sub-objects of data points, so no id names one.
        /// </summary>
        public static bool IsBaseSubObject(this Guid id)
        {
            return false;
        }
    }
}
