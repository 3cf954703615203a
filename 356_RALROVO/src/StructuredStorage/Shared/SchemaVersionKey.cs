/*
 * Identifies a schema version as a numeric main version plus an automatic version string. It
 * compares keys by both parts, with the text compared case-insensitively, and validates that the
 * string is not blank.
 */
using RALROVO.Core2.Rest.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.StructuredStorage.Shared
{
  public class SchemaVersionKey : IEquatable<SchemaVersionKey>, RALROVO.Core2.Rest.Validation.IRalrovoValidatable
  {
    [JsonProperty]
    public readonly uint MainVersion;

    [JsonProperty]
    public readonly string AutoVersion;

    public SchemaVersionKey(uint mainVersion, string autoVersion)
    {
      MainVersion = mainVersion;
      AutoVersion = autoVersion;
    }

    public override string ToString()
    {
      // Main version 3 with automatic version "abc" prints as "3-abc".
      return string.Format("{0}-{1}", MainVersion, AutoVersion);
    }

    public bool Equals(SchemaVersionKey other)
    {
      // AutoVersion is compared with invariant culture ignoring case, so "AbC" and "abc" match
      // when MainVersion is equal.
      return other != null && this.MainVersion == other.MainVersion && 
             string.Equals(this.AutoVersion, other.AutoVersion, StringComparison.InvariantCultureIgnoreCase);
    }

    public void RegisterValidators(RalrovoValidationContext ctx)
    {
    }

    public void Validate(RalrovoValidationContext ctx)
    {
      // The check is true for a null, empty or whitespace-only AutoVersion.
      ctx.ValidateValue("autoVersion", string.IsNullOrWhiteSpace(AutoVersion), "Cannot be empty.");
    }    
  }

  public class SchemaVersionKeyEqualityComparer : IEqualityComparer<SchemaVersionKey>
  {
    public bool Equals(SchemaVersionKey x, SchemaVersionKey y)
    {
      return x != null && x.Equals(y);
    }

    /// <summary>
    /// This hash uses case-insensitive string hashing, matching Equals. Keys that differ
    /// only in letter case are equal and hash the same.
    /// </summary>
    public int GetHashCode(SchemaVersionKey obj)
    {
      // Main version and text hashes are combined by XOR, and a null AutoVersion adds 0.
      return obj == null ? 0 : obj.MainVersion.GetHashCode() ^ (obj.AutoVersion == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.AutoVersion));
    }
  }
}
