namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel
{
    /// <summary>
    /// Written from its callers (AddressViewSession, BlockSectionView): the state of an address view's
    /// communication session; a block section writing its values and its return to normal are told to the session
    /// as states too. The debug channel's CommunicationState (371) is another enum.
    /// </summary>
    public enum CommunicationState
    {
        Disconnected,
        Connecting,
        Connected,
        Reconnecting,
        Writing,
        Normal
    }
}
