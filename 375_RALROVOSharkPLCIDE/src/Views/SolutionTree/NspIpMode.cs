namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    /// <summary>
    /// How NspIP address should be used
    /// </summary>
    public enum NspIpMode
    {
        /// <summary>
        /// NspIP should use DHCP to obtain address
        /// </summary>
        Dhcp,
        /// <summary>
        /// NspIP should use it's defined properties for communication
        /// </summary>
        Static,
        /// <summary>
        /// NspIP is not used for direct bindings but used through routing interface
        /// </summary>
        RoutingTable,
        /// <summary>
        /// No address set (the network item's DNS mode when no DNS server is given); a new value
        /// </summary>
        Disabled
    }
}
