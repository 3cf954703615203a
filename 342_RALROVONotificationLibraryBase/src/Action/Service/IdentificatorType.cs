namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    /// <summary>
    /// Kind of identifier asked of the notification gate (GetIdentifierRequest.IdentifierType, sent as int).
    /// Written from AckCodeManager, its only caller: an acknowledge code the gate may invalidate after ValidTo.
    /// </summary>
    public enum IdentificatorType
    {
        Invalidatable
    }
}
