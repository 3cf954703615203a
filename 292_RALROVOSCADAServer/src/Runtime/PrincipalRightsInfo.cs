/*
 * Pairs an effective rights table with a Guid revision hash in one value.
 */
using RALROVO.Core.Access.Control;
using System;

namespace RALROVO.SCADA.Server.Runtime
{
    internal struct PrincipalRightsInfo
    {
        public GenericEffectiveRightsTable RightsTable;
        public Guid RevisionHash;
    }
}
