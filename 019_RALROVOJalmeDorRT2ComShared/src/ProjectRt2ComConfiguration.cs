/*
 * Holds the project's list of communication drivers and stores it as a list of abstract objects;
 * when reading, it keeps only the entries that are drivers. A module license check runs in the
 * static constructor before the type is used. Merge joins driver lists, so configurations from
 * several sources combine into one.
 */
using RALROVO.Core;
using RALROVO.Core.Extensibility;
using RALROVO.Core.License;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    [SerializationGuid("33CAA72A-B104-49C9-AE7E-7CCCC3472AC5")]
    public struct ProjectRt2ComConfiguration : IMergeableAndSerializable
    {
        static ProjectRt2ComConfiguration()
        {
            // This runs at most once per application domain, when the runtime first initializes
            // the type.
            ProductLicense.CheckModuleLicense((RalrovoTraceSource)null, true, true);
        }

        /// <summary>
        /// Reads the configuration from reader.
        /// </summary>
        /// <param name="reader">Reader from which the configuration is read.</param>
        public void ReadFrom(IReader reader)
        {
            IList<IRalrovoSerializable> tmpDrivers = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "drivers", "driver");
            if (tmpDrivers != null)
            {
                // OfType drops entries that are not AsyncDriverBase, so the array can be shorter
                // than the stored list.
                this.Drivers = tmpDrivers.OfType<AsyncDriverBase>().ToArray();
            }
            else
            {
                this.Drivers = null;
            }
        }

        /// <summary>
        /// Stores the configuration with writer.
        /// </summary>
        /// <param name="writer">Writer with which the configuration should be saved.</param>
        public void WriteTo(IWriter writer)
        {
            // When Drivers is null, nothing is written.
            if (this.Drivers != null)
            {
                writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/rt2com", "drivers", "driver", this.Drivers);
            }
        }

        public AsyncDriverBase[] Drivers;

        #region IDefaultName Members

        public string DefaultName
        {
            get { return "rt2ComCfg"; }
        }

        #endregion IDefaultName Members

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            // GetType on this struct returns the struct's own type, so this value equals
            // PluginDataTypeId.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        #endregion IRalrovoSerializable Members

        #region IPluginData Members

        public static Guid PluginDataTypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(typeof(ProjectRt2ComConfiguration)); }
        }

        #endregion IPluginData Members

        #region IMergeable Members

        public bool Merge(IMergeable other)
        {
            if (other is ProjectRt2ComConfiguration)
            {
                ProjectRt2ComConfiguration otherAsPcc = (ProjectRt2ComConfiguration)other;
                // This instance's drivers come first, then the other's. For 2 and 3 drivers the
                // result holds 5, and duplicates are kept.
                List<AsyncDriverBase> drivers = new List<AsyncDriverBase>(this.Drivers ?? new AsyncDriverBase[0]);
                if (otherAsPcc.Drivers != null) { drivers.AddRange(otherAsPcc.Drivers); }

                // Because this is a struct, only this instance, or the boxed copy Merge is called
                // through, gets the new array.
                this.Drivers = drivers.ToArray();

                return true;
            }

            // For any other type, Drivers stays unchanged.
            return false;
        }

        #endregion IMergeable Members
    }
}
