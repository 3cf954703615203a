/*
 * Storage settings for deletion, temporary-user and device validity, and name uniqueness; only
 * DeviceValidTillShiftDays has a default, 30, while the rest start false or zero.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using Newtonsoft.Json;

namespace RALROVO.Domain2.Shared.Config {
    public class StoreConfig {
        public bool PermanentlyDeleteUserOrDomain { get; set; }
        public int MaxDaysToPermanentDeleteUserOrDomain { get; set; }
        public uint MaxTmpUserValidity { get; set; }
        public int DeviceValidTillShiftDays { get; set; }
        public bool IsLoginAndGroupNameUniqueOnSystemLayer { get; set; }

        public StoreConfig() {
            DeviceValidTillShiftDays = 30;
        }
    }
}
