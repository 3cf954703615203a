using RALROVO.Core.Nt.Access.Client;
using RALROVO.SCADA.Shared.Client;
using RALROVO.SCADA.Shared.Data.Enums;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// A default instance has setTargetState false.
    /// </summary>
    public struct SetProjectStateOptions
    {
        public bool setTargetState;
    }
}
