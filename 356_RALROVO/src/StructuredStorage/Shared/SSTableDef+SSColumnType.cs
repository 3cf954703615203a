/*
 * Defines the column type codes and the helpers that classify them: auto-increment keys map to
 * their base integer types, and only key, string and binary types may hold null.
 */
using System;
using RALROVO.Core.Persistence.Fingerprint;

namespace RALROVO.StructuredStorage.Shared
{
    // ----------------------------------------------------------------------
    // SSColumnType

    public enum SSColumnType : byte
    {
        //Note: Numbers are applied in database, do not change them
        AutoIncrementedPrimaryKeyInt32 = 2,
        Int32 = 1,
        AutoIncrementedPrimaryKeyInt64 = 16,
        Int64 = 3,
        ShortString = 4,
        Boolean = 5,
        Double = 6,
        Guid = 7,
        DateTime = 8,
        LongString = 9,
        Binary = 10,
        TimeSpan = 11
    }

    public static class SSColumnTypeExtensions
    {
        // Je základní datový typ auto-increment klíč (nullable)
        public static bool IsAutoIncrementedPrimaryKey(this SSColumnType value)
        {
            return (value == SSColumnType.AutoIncrementedPrimaryKeyInt32 || value == SSColumnType.AutoIncrementedPrimaryKeyInt64);
        }

        // Vrátí základní datový typ
        public static SSColumnType GetBaseColumnType(this SSColumnType value)
        {
            if (value == SSColumnType.AutoIncrementedPrimaryKeyInt32)
                return SSColumnType.Int32;
            else if (value == SSColumnType.AutoIncrementedPrimaryKeyInt64)
                return SSColumnType.Int64;
            else
                return SSVerification.ValidateColumnType(value);
        }

        // Může obsahovat NULL
        public static bool IsNullable(this SSColumnType value)
        {
            // Every other type, including DateTime and Guid, is non-nullable, so GetValueOrDefault
            // replaces a null with that type's zero value.
            value = SSVerification.ValidateColumnType(value);
            return (IsAutoIncrementedPrimaryKey(value) || value == SSColumnType.ShortString || value == SSColumnType.LongString || value == SSColumnType.Binary);
        }
    }
}
