namespace RALROVO.ApplicationModel.Infrastructure
{
    // Named by the server menus (424's Modbus server, 255's BACnet, 332's IEC 104); the server items'
    // types as the hardware definitions register them
    public static partial class IsItem
    {
        public static readonly MenuPredicate ServerDevice = OfType( "hw.server.device" );
        public static readonly MenuPredicate ServerChannel = OfType( "hw.server.channel" );
    }
}
