/*
 * Holds the model for 1-Wire detection. OneWireSensor stores a raw 64-bit sensor id and splits it
 * into family, address and CRC bytes. It uses the family byte to find device prototypes whose
 * 1-Wire link parameters declare the same family code. DetectOneWireResult carries the detected
 * sensors and the chosen one between the detection task and the dialogs.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class OneWireSensor
    {
        public uint BusMasterId
        {
            get;
            set;
        }

        public ulong SensorId
        {
            get;
            set;
        }

        public bool Import
        {
            get;
            set;
        }

        public bool AlreadyPresent
        {
            get;
            set;
        }

        /// <summary>
        /// Bits 8 to 55 of SensorId, which is 48 bits. For example, with SensorId
        /// 0xAB0000000000CD28, FamilyId is 0x28, Crc is 0xAB and Address is 0xCD.
        /// </summary>
        public ulong Address
        {
            get
            {
                return (SensorId >> 8) & 0xFFFFFFFFFFFF;
            }
        }

        public byte Crc
        {
            get
            {
                return (byte)(SensorId>>56);
            }
        }

        public byte FamilyId
        {
            get
            {
                return (byte)(SensorId & 0xFF);
            }
        }

        ApplicationModel.Infrastructure.Document.Item m_SelectedPrototype;

        IEnumerable<ApplicationModel.Infrastructure.Document.Item> m_CompatiblePrototypes;
        public IEnumerable<ApplicationModel.Infrastructure.Document.Item> CompatiblePrototypes
        {
            get
            {
                return m_CompatiblePrototypes;
            }
        }

        /// <summary>
        /// Lazily defaults to the last compatible prototype. FillCompatiblePrototypes must run
        /// first, because this reads m_CompatiblePrototypes. Setting null makes the next read pick
        /// the default again.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item SelectedPrototype
        {
            get
            {
                if(m_SelectedPrototype == null)
                {
                    m_SelectedPrototype = m_CompatiblePrototypes.LastOrDefault();
                }

                return m_SelectedPrototype;
            }
            set
            {
                m_SelectedPrototype = value;
            }
        }

        /// <summary>
        /// Replaces the list with the prototypes for the platform IO protocol key. It keeps only
        /// those whose link parameters are DeviceOneWireLinkParameters with a family code equal to
        /// FamilyId. It does not reset SelectedPrototype, so an earlier pick survives the reload.
        /// </summary>
        public void FillCompatiblePrototypes(bool useOnlyReleaseStatus)
        {
            m_CompatiblePrototypes = Definitions.SolutionModel.DevicePrototypeFactory.Current.GetDevicesWithVersion(
                SharkPLC.IDE.Definitions.Hw.PlatformIOProtocol.Key, y =>
                {
                    var linkParams =
                        Definitions.SolutionModel.DeviceProperties.DeviceLinkParameters.Get(y) as
                            SharkPLC.IDE.Definitions.Hw.DeviceOneWireLinkParameters;

                    return linkParams != null && Definitions.Hw.DeviceOneWireLinkParameters.FamilyCodeProperty.Get(linkParams) == FamilyId;
                }, uint.MaxValue, useOnlyReleaseStatus);
        }
    }

    public class DetectOneWireResult : DriverCommandCommissioningResult
    {
        public IEnumerable<OneWireSensor> DetectedSensors
        {
            get; set;
        }

        public OneWireSensor SelectedSensor
        {
            get; set;
        }
    }
}
