namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// Written from its caller (HmiCommissioningSession): the state of an HMI commissioning session. The
    /// debug channel's CommunicationState (371) is another enum.
    /// </summary>
    public enum CommunicationState
    {
        Active,
        Paused,
        Disconnected
    }
}
