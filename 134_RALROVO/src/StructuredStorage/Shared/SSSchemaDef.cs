/*
 * Describes a database schema: its name, token, table definitions keyed case-insensitively and a
 * version key. The version key pairs a caller-supplied main version with a fingerprint hash of all
 * table definitions. Construction clones each table definition for this schema, rejects duplicate
 * names, and only then computes the fingerprint so it covers the final table set.
 * GetDiffForUpdateFrom checks that a previous schema has the same name and token and builds a new
 * schema holding only new or changed tables. It returns null when nothing differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;
using System.Security.Cryptography;
using RALROVO.Core.Persistence.Fingerprint;

namespace RALROVO.StructuredStorage.Shared
{
  public class SchemaVersionKey : IEquatable<SchemaVersionKey>, IRalrovoValidatable
  {
    [JsonProperty]
    public readonly uint MainVersion;

    [JsonProperty]
    public readonly string AutoVersion;

    public SchemaVersionKey(uint mainVersion, string autoVersion)
    {
      this.MainVersion = mainVersion;
      this.AutoVersion = autoVersion;
    }

    public override string ToString()
    {
      return string.Format("{0}-{1}", MainVersion, AutoVersion);
    }

    public bool Equals(SchemaVersionKey other)
    {
      // For example, 3-"AbC" equals 3-"abc", while a different MainVersion or a null other is
      // never equal.
      return other != null && this.MainVersion == other.MainVersion && string.Equals(this.AutoVersion, other.AutoVersion, StringComparison.InvariantCultureIgnoreCase);
    }

    public void RegisterValidators(RalrovoValidationContext ctx)
    {
    }

    public void Validate(RalrovoValidationContext ctx)
    {
      ctx.ValidateValue("autoVersion", string.IsNullOrWhiteSpace(AutoVersion), "Cannot be empty.");
    }
  }

  public class SchemaVersionKeyEqualityComparer : IEqualityComparer<SchemaVersionKey>
  {
    public bool Equals(SchemaVersionKey x, SchemaVersionKey y)
    {
      // A null x gives false even when y is also null.
      return x != null && x.Equals(y);
    }

    public int GetHashCode(SchemaVersionKey obj)
    {
      if (obj == null) return 0;
      // XORs the hash of the main version with a case-insensitive hash of the auto version, so
      // keys equal under Equals produce equal hashes.
      return obj.MainVersion.GetHashCode() ^ (obj.AutoVersion == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.AutoVersion));
    }
  }

  public class SSSchemaDef
  {
    [JsonProperty]
    public readonly string Name;

    [JsonProperty]
    public readonly Guid Token;

    [JsonProperty]
    public readonly SchemaVersionKey VersionKey;

    [JsonProperty("tableDefs")]
    private Dictionary<string, SSTableDef> m_TableDefs;

    /// <summary>
    /// Used when deserializing; Name, Token, VersionKey and tableDefs are then filled from their
    /// JsonProperty entries.
    /// </summary>
    [JsonConstructor]
    private SSSchemaDef()
    {
      m_TableDefs = new Dictionary<string, SSTableDef>(StringComparer.OrdinalIgnoreCase);
    }

    public SSSchemaDef(string name, Guid token, uint mainVersion, params SSTableDef[] tableDefs)
      : this()
    {
      Name = SSVerification.ValidateDatabaseName(name);
      Token = token;

      if (tableDefs != null)
      {
        foreach (var td in tableDefs)
        {
          // Each table definition is cloned with this schema as parent, so the caller's
          // definitions are not attached. The duplicate check ignores case, so "Users" and "users"
          // collide.
          var tdm = td.CloneForParent(this);
          if (m_TableDefs.ContainsKey(tdm.Name))
            throw new StructuredStorageException("Table of the name '{0}' cannot exists multiple times in the schema '{1}'.", tdm.Name, name);

          m_TableDefs.Add(tdm.Name, tdm);
        }
      }

      // Computed last so the fingerprint covers every table added above.
      VersionKey = new SchemaVersionKey(mainVersion, ComputeSchemaVersion());
    }

    [JsonIgnore]
    public IEnumerable<SSTableDef> TableDefs { get { return m_TableDefs.Values.AsEnumerable(); } }

    public SSTableDef GetTable(string name, bool throwIfNotExists = true)
    {
      SSTableDef result = null;
      // With throwIfNotExists false, a missing table yields null instead of an exception.
      if (!m_TableDefs.TryGetValue(name, out result) && throwIfNotExists) throw new StructuredStorageException("Requested definition of table '{0}' not exists.", name);

      return result;
    }

    private string ComputeSchemaVersion()
    {
      var gen = new FingerprintGenerator();

      // Every table adds its data to one generator, and the Base64 hash of the result becomes
      // AutoVersion.
      foreach (var kvp in m_TableDefs)
        kvp.Value.AddDataToFingeprint(gen);

      return gen.Finish().ResultAsBase64Hash;
    }

    public SSSchemaDef GetDiffForUpdateFrom(SSSchemaDef prevSchema)
    {
      if (prevSchema == null)
        throw new StructuredStorageException("Previous schema cannot be null.");

      // The name is compared ignoring case; the token must match exactly.
      if (!this.Name.Equals(prevSchema.Name, StringComparison.OrdinalIgnoreCase))
        throw new StructuredStorageException("Mismatch schema name.");
      if (this.Token != prevSchema.Token)
        throw new StructuredStorageException("Mismatch schema token.");


      var tableDefs = new List<SSTableDef>();

      foreach (var kvp in m_TableDefs)
      {
        SSTableDef prev;
        // TryGetValue leaves prev null when the table is absent from the previous schema.
        prevSchema.m_TableDefs.TryGetValue(kvp.Key, out prev);

        // Tables that did not exist before are included whole, and existing ones are replaced by
        // their diff or dropped when that diff is null. Tables found only in prevSchema are never
        // visited.
        if (prev == null)
        {
          tableDefs.Add(kvp.Value);
        }
        else
        {
          var diffTableDef = kvp.Value.GetDiffForUpdateFrom(prev);
          if (diffTableDef != null) tableDefs.Add(diffTableDef);
        }
      }

      // The result keeps this schema's main version, but its auto version is recomputed from only
      // the differing tables.
      if (tableDefs.Count != 0)
        return new SSSchemaDef(Name, Token, VersionKey.MainVersion, tableDefs.ToArray());

      return null;
    }

  }

  public class SSSchemaDefDiff
  {
    public List<SSTableDef> TableDefs;

    /// <summary>
    /// Copies the source's tables into a list; a null source gives a null list.
    /// </summary>
    public SSSchemaDefDiff(SSSchemaDef source)
    {
      TableDefs = source == null ? null : source.TableDefs.ToList();
    }
  }
}
