/*
 * Holds the data gathered while exploring one MBUS meter, from its address and identification to
 * its variables, together with the choice of a matching device prototype. FillCompatiblePrototypes
 * looks up prototypes by manufacturer, version and medium. SelectedPrototype defaults to the last
 * of those prototypes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExploreMbusMeterResult : DriverCommandCommissioningResult
    {
        public Boolean Import { get; set; }
        public Boolean Create { get; set; }
        public MbusAddressType AddressType { get; set; }
        public Byte Address { get; set; }
        public Int32 IdentNr { get; set; }
        public String Manufacturer { get; set; }
        public Byte Version { get; set; }
        public MbusMediumType Medium { get; set; }
        public String ManufacturerString { get; set; }
        public String ModelString { get; set; }
        public String VersionString { get; set; }

        public IEnumerable<MbusVariableModel> AvailableVariables { get; set; }
        public IEnumerable<Item> CompatiblePrototypes
        {
            get { return m_CompatiblePrototypes ?? Enumerable.Empty<RALROVO.ApplicationModel.Infrastructure.Document.Item>(); }
        }



        public void FillCompatiblePrototypes(Boolean useOnlyReleaseStatus)
        {
            // Without a manufacturer, a non-zero version and a known medium, no match is
            // attempted. CompatiblePrototypes then returns an empty sequence rather than null.
            if (String.IsNullOrEmpty(Manufacturer) || Version==0 || Medium == MbusMediumType.Unknown)
            {
                m_CompatiblePrototypes = null;
            }
            else
            {
                // A prototype matches only if its device parameters are MbusDeviceParameters and
                // its manufacturer, version and medium all equal this result's values.
                // useOnlyReleaseStatus is passed through unchanged.
                m_CompatiblePrototypes = DevicePrototypeFactory.Current.GetDevicesWithVersion(MbusProtocol.Key,
                                                                                              y => DeviceProperties.DeviceParameters.Get(y) is MbusDeviceParameters && MbusDeviceParameters.ManufacturerProperty.Get(DeviceProperties.DeviceParameters.Get(y) as MbusDeviceParameters) == Manufacturer && MbusDeviceParameters.VersionProperty.Get(DeviceProperties.DeviceParameters.Get(y) as MbusDeviceParameters) == Version && MbusDeviceParameters.MediumProperty.Get(DeviceProperties.DeviceParameters.Get(y) as MbusDeviceParameters) == Medium,
                                                                                              UInt32.MaxValue, useOnlyReleaseStatus);
            }
        }

        public Item SelectedPrototype
        {
            // The first read caches the last compatible prototype, so a later
            // FillCompatiblePrototypes does not replace it. With no prototypes, null is returned
            // and nothing is cached, so the next read tries again.
            get { return m_SelectedPrototype ?? (m_SelectedPrototype = CompatiblePrototypes.LastOrDefault()); }
            set { m_SelectedPrototype = value; }
        }

        IEnumerable<Item> m_CompatiblePrototypes;
        Item m_SelectedPrototype;
    }
}
