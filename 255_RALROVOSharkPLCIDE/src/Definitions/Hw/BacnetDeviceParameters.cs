/*
 * Declares the BACnet settings a device carries: the kind of network address it uses, the address
 * itself and its device object instance number. DefiningProtocol ties these parameters to the
 * single BacnetProtocol.Key instance.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class BacnetDeviceParameters : DeviceParameters
    {
        #region Constructor

        public BacnetDeviceParameters()
        {
        }

        #endregion Constructor

        public override Protocol DefiningProtocol => BacnetProtocol.Key;

        #region Properties

        [ItemDefinition]
        [Definition(typeof(BacnetDeviceParameters))]
        public static readonly PropertyDefinitionBase<NetworkAddressType> NetworkAddressTypeProperty = PropertyDefinitions.DefineAggregable("Device.Bacnet.NetworkAddressType", NetworkAddressType.None);

        /// <summary>
        /// The default is null. The lambda builds the address from the item t it is given, using
        /// that item's NetworkAddressTypeProperty as its type. For NetworkAddressType.None this
        /// gives the id NetworkAddressTypeKeys.NoneKey.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(BacnetDeviceParameters))]
        public static readonly PropertyDefinitionBase<BacnetNetworkAddress> NetworkAddressProperty = PropertyDefinitions.DefineAggregable("Device.Bacnet.NetworkAddress", null, t => new BacnetNetworkAddress(NetworkAddressTypeProperty.Get(t)));

        [ItemDefinition]
        [Definition(typeof(BacnetDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint> DeviceObjectInstanceProperty = PropertyDefinitions.DefineAggregable("Device.Bacnet.DeviceObjectInstance", 0u);

        #endregion Properties
    }
}
