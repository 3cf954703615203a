/*
 * Adapts the connected-principal state collection for SCADA. Each new state records whether the
 * principal is in the predefined SCADA server administrators group. GetStats gives a snapshot of
 * how many states are held.
 */
using RALROVO.DomainWrapper.Client;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Logging;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.RemoteAccess;


namespace RALROVO.SCADA.Server.RemoteAccess
{
  internal class ScadaConnectedPrincipalStates : ConnectedPrincipalStates<ScadaConnectedPrincipalState>
  {
    public ScadaConnectedPrincipalStates(ConnectedPrincipals connectedPrincipals) : base(connectedPrincipals)
    { }


    internal ScadaConnectedPrincipalState EnsurePrincipalState_NoLockNeeded(ConnectedPrincipal connectedPrincipal)
    {
      // The delegate builds a state from the principal passed to it: group membership is read from
      // the principal, while the rights table and the last argument are left null.
      return base.EnsurePrincipalState(connectedPrincipal,
                                       delegate (ConnectedPrincipal connPrinc)
                                       {
                                         EffectiveRightsTable rights = null;

                                         bool isInScadaAdminsGroup = connPrinc.Principal.IsInGroup(DomainWrapperClient.Predefined.ScadaServerAdministratorsGroupName);

                                         return new ScadaConnectedPrincipalState(connPrinc, isInScadaAdminsGroup, rights, null);
                                       });
    }


    /// <summary>
    /// A copy of the figures taken at one moment; it does not track later changes.
    /// </summary>
    internal struct Stats
    {
      public int PrincipalStateCount;
    }

    internal Stats GetStats()
    {
      Stats stats = new Stats ();

      // Reads the count under the lock on the inherited collection, so the count is not read
      // midway through an update made by code that locks the same object.
      lock (m_PrincipalStates)
      {
        stats.PrincipalStateCount = m_PrincipalStates.Count;
      }

      return stats;
    }
  }
}
