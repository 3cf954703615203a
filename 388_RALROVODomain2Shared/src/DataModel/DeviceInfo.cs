using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Extensions;
using System.Security.Cryptography;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class DeviceInfo : KVDataBase<DeviceInfo, DeviceInfo.DeviceInfoKeys>
    {
        public enum DeviceInfoKeys
        {
            Guid,
            DeviceIdentifier,
            Enable,
            Description,
            Registered,
            LastActivity,
            Application,
            Platform,
            ValidTill,
        }

        public Nullable<Guid> Guid { get; set; }

        // unique device identifier in the one platform 
        public string DeviceIdentifier { get; set; }

        // specify if device has to access
        public Nullable<bool> Enable { get; set; }

        public string Description { get; set; }

        // internal value, set after create(registration) of record
        public Nullable<DateTime> Registered { get; set; }

        // last acces to the service by device
        public Nullable<DateTime> LastActivity { get; set; }

        // identification of app on devices
        public string Application { get; set; }

        // information about OS and/or device
        public string Platform { get; set; }

        // Period length for which record is valid. Information is internal and its value is not specified within Amplication level.
        public Nullable<DateTime> ValidTill { get; set; }

        /// <summary>
        /// ValidTill is read-only here, which fits its comment saying the value is set internally.
        /// </summary>
        public DeviceInfo()
        {
            m_ReadOnlyKeys.Add(DeviceInfoKeys.ValidTill);
        }
    }
}
