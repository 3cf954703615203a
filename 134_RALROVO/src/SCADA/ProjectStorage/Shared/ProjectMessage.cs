/*
 * Project descriptor exchanged with the project storage: identity, domain, SCADA server, name,
 * time zone, last change, evaluation period, location, owner, startup command, path and rights.
 * Equals compares each of these in turn, hands nested objects to their own equality and compares
 * lists with EqualsSorted. ProjectMessageOwner also builds a hash code from the same fields as its
 * Equals. It adds a second comparison that matches on user id whenever this owner has one.
 */
using RALROVO.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class ProjectMessageList {
        public List<ProjectMessage> Projects { get; set; }
    }

    public class ProjectMessage : IEquatable<ProjectMessage>
    {
        public bool Enabled { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid ProjectId { get; set; }
        /// <remarks>Can be null</remarks>
        public String ScadaServerExecId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid DomainId { get; set; }
        /// <remarks>Can be null</remarks>
        public String Name { get; set; }
        /// <remarks>Can be null</remarks>
        public String TimeZone { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime LastChange { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan SuggestedEvalPeriod { get; set; }
        /// <remarks>Can be null</remarks>
        public ProjectMessageLocation Location { get; set; }
        /// <remarks>Can be null</remarks>
        public ProjectMessageOwner Owner { get; set; }
        public ProjectMessageRunCommand StartupRunCommand { get; set; }
        /// <remarks>Can be null</remarks>
        public List<String> Path { get; set; }
        /// <remarks>Can be null</remarks>
        public List<ProjectMessageRights> Rights { get; set; }

        /// <summary>
        /// Returns false at the first field that differs; strings are compared ordinally, and null
        /// matches only null.
        /// </summary>
        public bool Equals(ProjectMessage other) {
            if (other == null) { return false; }
            if (!Enabled.EqualsPair(other.Enabled)) { return false; }
            if (!ProjectId.EqualsPair(other.ProjectId)) { return false; }
            if (!DomainId.EqualsPair(other.DomainId)) { return false; }
            if (!String.Equals(ScadaServerExecId, other.ScadaServerExecId)) { return false; }
            if (!String.Equals(Name, other.Name)) { return false; }
            if (!String.Equals(TimeZone, other.TimeZone)) { return false; }
            // DateTime equality compares ticks only, so values with the same ticks but a different
            // Kind count as equal.
            if(!DateTime.Equals(LastChange, other.LastChange)) { return false; }
            if(!TimeSpan.Equals(SuggestedEvalPeriod, other.SuggestedEvalPeriod)) { return false; }
            if (!Location.EqualsPair(other.Location)) { return false; }
            if (!Owner.EqualsPair(other.Owner)) { return false; }
            if (!StartupRunCommand.Equals(other.StartupRunCommand)) { return false; }
            // Path and Rights go through EqualsSorted keyed on each element itself; other is
            // already known to be non-null here.
            if(!Path.EqualsSorted(other?.Path, o => o)) { return false; }
            if(!Rights.EqualsSorted(other?.Rights, o => o)) { return false; }
            return true;
        }
    }

    public class ProjectMessageLocation : IEquatable<ProjectMessageLocation>
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public bool Equals(ProjectMessageLocation other) {
            if (other == null) { return false; }
            if(!Latitude.EqualsPair(other.Latitude)) { return false; }
            if(!Longitude.EqualsPair(other.Longitude)) { return false; }
            return true;
        }
    }

    public class ProjectMessageOwner : IEquatable<ProjectMessageOwner>
    {
        /// <remarks>Can be null</remarks>
        public String Type { get; set; }
        /// <remarks>Can be null</remarks>
        public String Name { get; set; }
        /// <remarks>Can be null</remarks>
        public String Domain { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid UserId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid DomainId { get; set; }

        /// <summary>
        /// Uses exactly the fields Equals compares, and a null string contributes 0, so owners that
        /// are equal under Equals get equal hashes.
        /// </summary>
        public override int GetHashCode() {
            return CombineHashCodes(Type == null ? 0 : Type.GetHashCode(), Name == null ? 0 : Name.GetHashCode(), Domain == null ? 0 : Domain.GetHashCode(), UserId.GetHashCode(), DomainId.GetHashCode());
        }
        /// <summary>
        /// Inputs alternate between two accumulators: positions 0, 2 and 4 (Type, Domain, DomainId)
        /// go into hash1, and positions 1 and 3 (Name, UserId) go into hash2. Each step shifts the
        /// accumulator left by 5, adds the accumulator itself and its right shift by 27, then XORs
        /// in the input.
        /// </summary>
        private static int CombineHashCodes(params Int32[] hashCodes) {
            // Both accumulators start at 5381 * 65536 + 5381 = 352654597.
            var hash1 = (5381 << 16) + 5381;
            var hash2 = hash1;
            var i = 0;
            foreach (var hashCode in hashCodes) {
                if (i % 2 == 0) {
                    hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ hashCode;
                } else {
                    hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ hashCode;
                }
                i++;
            }
            // With no inputs the result is 352654597 + 352654597 * 1566083941, which wraps on
            // overflow in the default unchecked context.
            return hash1 + (hash2 * 1566083941);
        }

        public bool Equals(ProjectMessageOwner other) {
            if (other == null) { return false; }
            if (!String.Equals(Type, other.Type)) { return false; }
            if (!String.Equals(Name, other.Name)) { return false; }
            if (!String.Equals(Domain, other.Domain)) { return false; }
            if (!UserId.EqualsPair(other.UserId)) { return false; }
            if (!DomainId.EqualsPair(other.DomainId)) { return false; }
            return true;
        }

        /// <summary>
        /// Asymmetric: when this owner's UserId is set, only UserId decides; otherwise Type, Name
        /// and Domain decide and both ids are ignored. So a.EqualsDS1vsDS2(b) can differ from
        /// b.EqualsDS1vsDS2(a), for instance when only a has a UserId.
        /// </summary>
        public bool EqualsDS1vsDS2(ProjectMessageOwner other) {
            if (other == null) { return false; }
            if(UserId != Guid.Empty) {
                return UserId.EqualsPair(other.UserId);
            }
            if (!String.Equals(Type, other.Type)) { return false; }
            if (!String.Equals(Name, other.Name)) { return false; }
            if (!String.Equals(Domain, other.Domain)) { return false; }
            return true;
        }
    }

    /// <summary>
    /// One owner's set of named permissions on a project.
    /// </summary>
    public class ProjectMessageRights : IEquatable<ProjectMessageRights>
    {
        public ProjectMessageOwner Owner { get; set; }
        public List<ProjectMessagePermission> Permissions { get; set; }

        public bool Equals(ProjectMessageRights other) {
            if (other == null) { return false; }
            if(!Owner.EqualsPair(other.Owner)) { return false; }
            // Permissions are keyed by Name for EqualsSorted, while the owner goes through
            // EqualsPair.
            if(!Permissions.EqualsSorted(other?.Permissions, o => o?.Name)) { return false; }
            return true;
        }
    }

    public class ProjectMessagePermission : IEquatable<ProjectMessagePermission>
    {
        public string Name { get; set; }
        public bool Allow { get; set; }

        public bool Equals(ProjectMessagePermission other) {
            if (other == null) { return false; }
            if(!String.Equals(Name, other.Name)) { return false; }
            if(!Allow.Equals(other.Allow)) { return false; }
            return true;
        }
    }
}
