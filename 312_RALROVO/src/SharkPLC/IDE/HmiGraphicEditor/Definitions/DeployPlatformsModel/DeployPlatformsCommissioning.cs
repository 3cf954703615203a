/*
 * Defines a Modbus commissioning deploy platform and exports it through MEF as a DeployPlatform.
 * Its target filter accepts only "device" items that are not in the HMI role and whose parameters
 * are ModbusDeviceParameters. Every target gets the same capabilities object, which is parsed once
 * from an embedded XML resource and cached in a thread-safe Lazy.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.DeployPlatformsModel
{
    public static class DeployPlatformsCommissioning
    {
        public const string ModbusCommissioningPlatformKey = "modbuscommissioning";

        /// <summary>
        /// Filter: Modbus-capable device that is NOT the HMI role.
        /// </summary>
        private static bool IsModbusClientDeviceFilter(Item item)
        {
            if (!item.IsItem("device"))
            {
                return false;
            }
            // The role is checked first, so an HMI device with Modbus parameters is still
            // rejected.
            if (DeviceProperties.DeviceRoleProperty.Get(item) == DeviceRole.HmiDeviceRole)
            {
                return false;
            }
            return DeviceProperties.DeviceParameters.Get(item) is ModbusDeviceParameters;
        }

        private static ControllerHwCapabilities StaticCapabilitiesResolver(Item item)
        {
            // The item is ignored, so every target shares one instance, which is null if the
            // resource is missing.
            return s_StaticModbusCommissioningCapabilities.Value;
        }

        private static ControllerHwCapabilities LoadCapabilities()
        {
            using (var rs = typeof(DeployPlatformsCommissioning).Assembly
                .GetManifestResourceStream("capabilities.modbus_commissioning.xml"))
            {
                if (rs == null)
                {
                    return null;
                }

                var doc = new XmlDocument();
                doc.Load(rs);

                var caps = new ControllerHwCapabilities();
                // Only the walk is guarded: a parse error from Load propagates, while a failure
                // partway through the walk returns the capabilities read so far.
                try
                {
                    foreach (XmlNode childNode in doc.ChildNodes)
                    {
                        if (childNode.NodeType == XmlNodeType.Element)
                        {
                            // Non-element top-level nodes, such as the XML declaration or
                            // comments, are skipped.
                            caps.WalkCapabilitiesXml(childNode, string.Empty);
                        }
                    }
                }
                catch (Exception)
                {
                    /* ignored */
                }

                return caps;
            }
        }

        /// <summary>
        /// In thread-safe mode, concurrent first reads run LoadCapabilities only once, and any
        /// exception it throws is cached and rethrown on every later read.
        /// </summary>
        private static readonly Lazy<ControllerHwCapabilities> s_StaticModbusCommissioningCapabilities =
            new Lazy<ControllerHwCapabilities>(LoadCapabilities, isThreadSafe: true);

        [Export(typeof(DeployPlatform))]
        public static readonly DeployPlatform ModbusCommissioningPlatform =
            new DeployPlatform(
                ModbusCommissioningPlatformKey,
                GT._("Modbus Commissioning"),
                "capabilities.hmi.modbuscommissioning",
                "capabilities.hmi.modbuscommissioning")
            {
                IsCommissioningPlatform = true,
                TargetFilter = IsModbusClientDeviceFilter,
                CapabilitiesResolver = StaticCapabilitiesResolver
            };
    }
}
