/*
 * A string dictionary of key-value pairs, with value equality and a merge that builds a new set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
// Ignore Spelling: Kvp, Kvps

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents set of key value pairs in raw payload.
/// </summary>
public class RawKeys : Dictionary<string, string?>, IEquatable<RawKeys?>
{
    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return Equals(obj as RawKeys);
    }

    /// <inheritdoc/>
    public bool Equals(RawKeys? other)
    {
        // Keys and values are compared in enumeration order, so the same pairs added in a
        // different order can compare unequal.
        return other is not null &&
               Keys.SequenceEqual(other.Keys) &&
               Values.SequenceEqual(other.Values);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        HashCode hashKeys = new HashCode();
        // Pairs are hashed in the same order in which Equals compares them.
        foreach (var kvp in Keys.Zip(Values))
        {
            hashKeys.Add(kvp);
        }

        return hashKeys.ToHashCode();
    }

    /// <summary>
    /// Merge raw keys with other keys.
    /// </summary>
    /// <param name="otherKeys">Other key to merge with..</param>
    /// <returns>New merged keys.</returns>
    public RawKeys Merge(RawKeys otherKeys)
    {
        // Neither input changes, and entries from otherKeys overwrite equal keys. For example,
        // {a=1,b=2} merged with {b=3} gives {a=1,b=3}.
        RawKeys newKeys = new RawKeys();
        foreach (var kvp in this)
        {
            newKeys[kvp.Key] = kvp.Value;
        }

        foreach (var kvp in otherKeys)
        {
            newKeys[kvp.Key] = kvp.Value;
        }

        return newKeys;
    }
}
