/*
 * Device items get their property definitions here; most apply to both "device" and
 * "hw.server.device" items. Both parameter sets are built lazily by default getters that walk up
 * to the enclosing channel and ask DevicePrototypeFactory for parameters matching that channel's
 * protocol. The device role and the prototype reference together decide removal, paste support and
 * whether a device counts as generic.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DeviceProperties
    {
        [ItemDefinition]
        [Definition("device")]
        [Definition("hw.server.device")]
        public static readonly PropertyDefinitionBase<DeviceParameters> DeviceParameters = PropertyDefinitions.DefineSimple<DeviceParameters>("Device.DeviceParameters", null, 
            x =>
            {
                // A device with no parent has no channel to take a protocol from, so the default
                // stays null.
                if ((x.IsItem("device") || x.IsItem("hw.server.device")) && ((Item)x).Parent != null)
                {
                    // First picks the first ancestor that Parents() yields which is a channel
                    // item, and it throws if there is none. Its communication protocol selects the
                    // parameter prototype.
                    return DevicePrototypeFactory.Current.GetNewDeviceParams(ChannelProperties.CommunicationProtocol.Get(((Item)x).Parents().First(parent => parent.IsItem("channel") || parent.IsItem("hw.server.channel"))));
                }
                return null;
            }, PropertyFlags.Default | PropertyFlags.Aggregable);

        [ItemDefinition]
        [Definition("device")]
        [Definition("hw.server.device")]
        public static readonly PropertyDefinitionBase<DeviceParameters> DeviceLinkParameters = PropertyDefinitions.DefineAggregable<DeviceParameters>("Device.DeviceLinkParameters", null,
            x =>
            {
                if ((x.IsItem("device") || x.IsItem("hw.server.device")) && ((Item)x).Parent != null)
                {
                    // The "as Item" cast can yield null, which the next check turns into a null
                    // default.
                    var channel = ((Item)x).Parents().First(parent => parent.IsItem("channel") || parent.IsItem("hw.server.channel")) as Item;
                    if (channel != null)
                    {
                        // Parameters are created for the channel's link protocol. The
                        // communication protocol then initializes them, receiving the link
                        // protocol, the new object and this definition. This order lets the outer
                        // protocol adjust link settings before they are returned.
                        DeviceParameters ret = DevicePrototypeFactory.Current.GetNewDeviceParams(ChannelProperties.LinkProtocol.Get(channel));
                        ChannelProperties.CommunicationProtocol.Get(channel).InitializeParameters(ChannelProperties.LinkProtocol.Get(channel), ret, DeviceLinkParameters);
                        return ret;
                    }
                }
                return null;
            }, PropertyFlags.Default | PropertyFlags.Aggregable);

        /// <summary>
        /// Both the stored default and the computed default are DummyDeviceExtension, and the
        /// computed one builds a fresh instance on each call. This definition applies only to
        /// "device" items.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<IDeviceExtension> DeviceExtension = PropertyDefinitions.DefineSimple<IDeviceExtension>("Device.DeviceExtension", new DummyDeviceExtension(), x => new DummyDeviceExtension(), PropertyFlags.Default | PropertyFlags.Aggregable);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> IsPrototype = PropertyDefinitions.DefineSimple<bool>("Device.IsPrototype", false, null,
            PropertyFlags.ReadOnly | PropertyFlags.Persistent);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<string> PrototypeRef = PropertyDefinitions.DefineSimple<string>("Device.PrototypeRef", null, null,
            PropertyFlags.Persistent | PropertyFlags.ReadOnly | PropertyFlags.Aggregable);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<bool> IsGeneric = PropertyDefinitions.DefineGet<bool>("Device.IsGeneric", x => { return PrototypeRef.Get(x) == null; }, PropertyFlags.Default | PropertyFlags.Aggregable);

        [ItemDefinition]
        [Definition("device")]
        public static readonly PropertyDefinitionBase<DeviceRole> DeviceRoleProperty = PropertyDefinitions.DefineSimple<DeviceRole>("Device.DeviceRole", DeviceRole.Data, null, PropertyFlags.Default | PropertyFlags.Aggregable);

        [ItemDefinition]
        [Definition("device")]
        static readonly PropertyDefinitionBase<bool> m_NotRemovableProperty = PropertyDefinitions.OverrideGet(ItemProperties.NotRemovableProperty, x => (DeviceRole)DeviceRoleProperty.Get(x) != DeviceRole.Data);

        [ItemDefinition]
        [Definition("device")]
        static readonly PropertyDefinitionBase<bool> m_SupportsPasteProperty = PropertyDefinitions.OverrideGet(ItemProperties.SupportsPasteProperty, x => (DeviceRole)DeviceRoleProperty.Get(x) == DeviceRole.Data && IsGeneric.Get(x));
    }
}
