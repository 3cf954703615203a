namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    /// <summary>
    /// enumerace modbus funkci
    /// </summary>
    public enum ModbusFunction : int
    {
        /// <summary>
        /// Čtení Cívek (Binární Výstup Režimu Čtení-Zápis) - FC1
        /// </summary>
        ReadCoils = 0x01,

        /// <summary>
        /// Čtení Diskrétních Vstupů - FC2
        /// </summary>
        ReadDiscreteInputs = 0x02,

        /// <summary>
        /// Zápis Jedné Cívky - FC5
        /// </summary>
        WriteSingleCoil = 0x05,

        /// <summary>
        /// Zápis Více Cívek - FC15
        /// </summary>
        WriteMultipleCoils = 0x0f,

        /// <summary>
        /// Čtení Vstupních Registrů - FC4
        /// </summary>
        ReadInputRegister = 0x04,

        /// <summary>
        /// Čtení Registrů Režimu Čtení-Zápis - FC3
        /// </summary>
        ReadHoldingRegister = 0x03,

        /// <summary>
        /// Zápis Jednoho Registru - FC6
        /// </summary>
        WriteSingleRegister = 0x06,

        /// <summary>
        /// Zápis Více Registrů - FC16
        /// </summary>
        WriteMultipleRegisters = 0x10
    }
}
