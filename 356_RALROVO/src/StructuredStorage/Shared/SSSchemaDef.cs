/*
 * Describes a named database schema as a set of table definitions keyed by case-insensitive name,
 * plus a token and a version key. The constructor clones each given table into this schema,
 * rejects duplicate names, and then fingerprints the tables in sorted name order to form the
 * automatic part of VersionKey. GetDiffForUpdateFrom compares against an earlier schema with the
 * same name and token and builds a smaller schema holding only added or changed tables.
 */
using RALROVO.Core.Persistence.Fingerprint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSSchemaDef
  {
    [JsonProperty]
    public readonly string Name;

    [JsonProperty]
    public readonly Guid Token;

    [JsonProperty]
    public readonly SchemaVersionKey VersionKey;

    [JsonProperty("tableDefs")]
    Dictionary<string, SSTableDef> m_TableDefs; //Used Object factory and must be deserializable

    [JsonConstructor]
    private SSSchemaDef()
    {
      // The case-insensitive comparer means names like "Orders" and "orders" collide in the
      // constructor, and both find the same table in GetTable.
      m_TableDefs = new Dictionary<string, SSTableDef>(StringComparer.OrdinalIgnoreCase);
    }

    public SSSchemaDef(string name, Guid token, uint mainVersion, params SSTableDef[] tableDefs)
      : this()
    {
      Name = SSVerification.ValidateDatabaseName(name);
      Token = token;

      if (tableDefs != null)
      {
        foreach (SSTableDef tableDef in tableDefs)
        {
          SSTableDef tableDef2Add = tableDef.CloneForParent(this);

          if (m_TableDefs.ContainsKey(tableDef2Add.Name))
            throw new StructuredStorageException("Table of the name '{0}' cannot exist multiple times in the schema '{1}'.", tableDef2Add.Name, name);

          m_TableDefs.Add(tableDef2Add.Name, tableDef2Add);
        }
      }

      // VersionKey is computed last because the fingerprint covers the tables added above.
      VersionKey = new SchemaVersionKey(mainVersion, ComputeSchemaVersion());
    }

    [JsonIgnore]
    public IEnumerable<SSTableDef> TableDefs
    {
      get { return m_TableDefs.Values.AsEnumerable(); }
    }

    public SSTableDef GetTable(string name, bool throwIfNotExists = true)
    {
      SSTableDef tableDef = null;
      // With throwIfNotExists false, a missing table returns null instead of throwing.
      if (!m_TableDefs.TryGetValue(name, out tableDef) && throwIfNotExists)
        throw new StructuredStorageException("Requested definition of table '{0}' does not exist.", name);
      return tableDef;
    }

    string ComputeSchemaVersion()
    {
      using (var fg = new FingerprintGenerator(null))
      {
        var sorted = new SortedDictionary<string, SSTableDef>(m_TableDefs);   // For constant sequence of input of fingerprint 'algorithm'.
        foreach (var kv in sorted)
          kv.Value.AddDataToFingeprint(fg);

        return fg.Finish().ResultAsBase64Hash;
      }
    }

    public SSSchemaDef GetDiffForUpdateFrom(SSSchemaDef prevSchema)
    {
      if (prevSchema == null)
        throw new StructuredStorageException("Previous schema cannot be null.");

      if (!this.Name.Equals(prevSchema.Name, StringComparison.OrdinalIgnoreCase))
        throw new StructuredStorageException("Mismatch schema name.");

      if (this.Token != prevSchema.Token)
        throw new StructuredStorageException("Mismatch schema token.");

      List<SSTableDef> newTableDefs = new List<SSTableDef>();
      // Only tables in this schema are visited, so a table present only in prevSchema does not
      // appear in the diff.
      foreach (KeyValuePair<string, SSTableDef> kv in m_TableDefs)
      {
        SSTableDef prevTableDef;
        prevSchema.m_TableDefs.TryGetValue(kv.Key, out prevTableDef);
        if (prevTableDef == null)   // New table was added.
        {
          newTableDefs.Add(kv.Value);
          continue;
        }

        SSTableDef diff = kv.Value.GetDiffForUpdateFrom(prevTableDef);
        if (diff != null)
          newTableDefs.Add(diff);
      }

      if (newTableDefs.Count > 0)
        return new SSSchemaDef(this.Name, this.Token, VersionKey.MainVersion, newTableDefs.ToArray());

      return null;
    }
  }

  public class SSSchemaDefDiff
  {
    public List<SSTableDef> TableDefs;

    public SSSchemaDefDiff(SSSchemaDef source)
    {
      TableDefs = source == null ? null : source.TableDefs.ToList();
    }
  }
}
