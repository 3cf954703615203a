/*
 * Option classes for the system statistics sender. CreateFromConfig binds a configuration section
 * onto a new instance, so any setting missing from the configuration keeps its default: a
 * 60-second check period and every component disabled. The component classes share the Enabled
 * flag, and only the disk component adds a list of drives.
 */
using Microsoft.Extensions.Configuration;
using System;

namespace RALROVO.Service.Server.Stats_Newtonsoft {
    public abstract class SystemStatsComponentConfigurationBase {
        public bool Enabled { get; set; }

        public SystemStatsComponentConfigurationBase(bool enabled) {
            Enabled = enabled;
        }
    }

    public class SystemStatsCpuConfiguration : SystemStatsComponentConfigurationBase {
        public SystemStatsCpuConfiguration(bool enabled) : base(enabled) {
        }
    }

    public class SystemStatsMemoryConfiguration : SystemStatsComponentConfigurationBase {
        public SystemStatsMemoryConfiguration(bool enabled) : base(enabled) {
        }
    }

    public class SystemStatsDiskConfiguration : SystemStatsComponentConfigurationBase {
        /// <summary>
        /// Stays null unless the configuration supplies drive entries.
        /// </summary>
        public string[] Drives { get; set; }

        public SystemStatsDiskConfiguration(bool enabled) : base(enabled) {
        }
    }

    public class SystemStatsGcConfiguration : SystemStatsComponentConfigurationBase {
        public SystemStatsGcConfiguration(bool enabled) : base(enabled) {
        }
    }

    public class SystemStatsSenderConfiguration {
        public static SystemStatsSenderConfiguration CreateFromConfig(IConfigurationSection statsCfgSection) {
            var sysStatsCfg = new SystemStatsSenderConfiguration();
            // Bind only overwrites properties present in the section and leaves the initializer
            // values below in place.
            statsCfgSection.Bind(sysStatsCfg);
            return sysStatsCfg;
        }

        /// <summary>
        /// Read from configuration as a TimeSpan string; for example, "00:05:00" gives five
        /// minutes.
        /// </summary>
        public TimeSpan CheckPeriod { get; set; } = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Each component starts as a non-null, disabled instance, so binding can set Enabled on
        /// the existing object.
        /// </summary>
        public SystemStatsCpuConfiguration Cpu { get; set; } = new SystemStatsCpuConfiguration(false);
        public SystemStatsMemoryConfiguration Memory { get; set; } = new SystemStatsMemoryConfiguration(false);
        public SystemStatsGcConfiguration GarbageCollector { get; set; } = new SystemStatsGcConfiguration(false);
        public SystemStatsDiskConfiguration Disk { get; set; } = new SystemStatsDiskConfiguration(false);
    }
}
