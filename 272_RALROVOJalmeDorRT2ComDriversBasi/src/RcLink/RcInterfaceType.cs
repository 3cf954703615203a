namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    /// <summary>
    /// offical available interface types supported in RCLink
    /// from version 2.x (iface_interactive = zasuvny modul prilozen v 4.7 a pozzeje pri zakaznickych zakazkac)
    /// data types and direction are fixed
    /// </summary>
    public enum RcInterfaceType
    {
        /// <summary>
        /// read only signed analog value, order &lt;int 24&gt;&lt;int 8&gt;
        /// </summary>
        Analog,
        /// <summary>
        /// read only digital value, write_bit. data are coded first bit of 8 bit Int
        /// </summary>
        Digital,
        /// <summary>
        /// 'register/time', write only
        /// </summary>
        RegTime,
        /// <summary>
        /// 'TPG', read only
        /// </summary>
        TPG,
        /// <summary>
        /// 'text', write
        /// </summary>
        String,
        /// <summary>
        /// 'maska analogu', write only
        /// </summary>
        Mask,
        /// <summary>
        /// custom data type, read only
        /// </summary>
        ByteArray,
        /// <summary>
        /// logický typ stisk-uvolnění tlačítka
        /// </summary>
        Button,
    }
}
