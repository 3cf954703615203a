/*
 * Defines a message type with no members, for calls that send or return no data.
 */
using Newtonsoft.Json;

using RALROVO.Core.Extensions.Collections;


namespace RALROVO.SCADA.Orchestrator.Shared
{
    /// <summary>
    /// Empty message (input and output)
    /// </summary>
    public class EmptyMessage : System.IEquatable<EmptyMessage>
    {
        #region System.IEquatable impl
        public bool Equals(EmptyMessage other)
        {
            // Always true, even when other is null.
            return true;
        }
        #endregion
    }
}
