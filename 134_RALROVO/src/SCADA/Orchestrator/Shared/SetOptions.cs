using System;

using RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Rest.Validation;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Options for setting set entity (project storage, scada, structured storage)
    /// </summary>
    public class SetOptions : IEquatable<SetOptions>
    {
        /// <summary>
        /// Specifies how an existing entity will be handled
        /// </summary>
        public SetMode Mode { get; set; }

        #region IEquatable impl
        public bool Equals(SetOptions other)
        {
            // A null other is never equal; only Mode is compared.
            return other != null && Mode.Equals(other.Mode);
        }
        #endregion
    }
}
