/*
 * A quota definition and its limit type enum. Equals compares Id, client list, type, default limit
 * and description.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.Orchestrator.Shared
{
    #region QuotaLimitType

    /// <summary>
    /// Values start at 1, so a type left at 0 is undefined and fails Enum.IsDefined checks.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum QuotaLimitType
    {
        Exact = 1,
        Max = 2,
        Allow = 3
    }
    #endregion

    #region QuotaDefinition

    public class QuotaDefinition : IEquatable<QuotaDefinition>
    {
        public string Id;
        public List<string> Clients;
        public QuotaLimitType Type;
        public int? DefaultLimit;
        public string Description;

        #region IEquatable<QuotaDefinition>

        public bool Equals(QuotaDefinition other)
        {
            // Clients go through EqualsSorted with each string as its own key. DefaultLimit uses
            // object.Equals on boxed nullables, so null equals null but null differs from 0.
            // other?.Type == Type is false when other is null.
            if (this.Id.Equals(other?.Id) &&
                this.Clients.EqualsSorted(other?.Clients, o => o) &&
                other?.Type == this.Type &&
                Equals(other?.DefaultLimit, this.DefaultLimit) &&
                string.Equals(other?.Description, this.Description))
            {
                return true;
            }
            return false;
        }
        #endregion IEquatable<QuotaDefinition>
    }

    #endregion QuotaDefinition
}
