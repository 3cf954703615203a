namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// Tells a delegate whether it runs while a lock is held, so it must not take the same lock
    /// again.
    /// </summary>
    public enum DelegateCallOrigin
    {
        FromWithinOfLock = 0,
        OutsideOfLock,
        // who calls (server 292): these run within the lock, as FromWithinOfLock
        Backend,
        RemoteClient,
        UserAction,
        KernelLocal,
        Application,
        ProjectCall,
        // the modules' (234) REST endpoints
        ApiEndpoint
    }
}
