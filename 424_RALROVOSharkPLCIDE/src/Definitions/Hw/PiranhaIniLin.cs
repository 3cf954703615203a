namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PiranhaIniLin
    {
        /// <summary>
        /// The values are explicit because they are stored in the device settings.
        /// </summary>
        DoNothing = 0,
        Shift = 1,
        SendMessage = 2,
        SendMessageAndShift = 3,
        // The contents 424's Modbus server deploy gives the devices of a Piranha tree (the built-in modules
        // after a top-level gateway, the master thread's gateway, system data deeper down); new values
        BuildInModules = 4,
        MasterThreadGateway = 5,
        SystemData = 6
    }
}
