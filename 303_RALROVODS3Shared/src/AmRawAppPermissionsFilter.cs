/*
 * Models a filter over raw application permissions: two lists of strings and a nested
 * ConditionFilter, converted to and from JSON. AmRawAppPermissionsFilter_Def provides the names
 * and indices shared by Read, Write and GetDefinition. The lists go through the context's
 * list-of-scalars helpers, with StjScalarRW doing the per-value reading and writing. Reduce
 * returns NoValue when none of the three properties reports a sub-value.
 */
using System;
using System.Collections.Generic;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace RALROVO.DS3.Shared;

public static class AmRawAppPermissionsFilter_Def
{
    public const string Name = "AmRawAppPermissionsFilter";

    public const int ApplicationFilter_Index = 0;
    public const string ApplicationFilter_JsonName = "applicationFilter";

    public const int PermissionFilter_Index = 1;
    public const string PermissionFilter_JsonName = "permissionFilter";

    public const int ConditionsFilter_Index = 2;
    public const string ConditionsFilter_JsonName = "conditionsFilter";

    /// <summary>
    /// Indices 0 to 2 follow the order in which Write emits the properties.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, int> Properties = new(new Dictionary<string, int>
    {
        { ApplicationFilter_JsonName, ApplicationFilter_Index },
        { PermissionFilter_JsonName,  PermissionFilter_Index },
        { ConditionsFilter_JsonName,  ConditionsFilter_Index }
    });
}

public class AmRawAppPermissionsFilter : IStjSerializable, IReducible<AmRawAppPermissionsFilter>
{
    /// <summary>
    /// A list of strings read from a JSON array. Each element is read with
    /// StjScalarRW.ReadStringNullable.
    /// </summary>
    public virtual NullableStruct<List<string>> ApplicationFilter
    {
        get;
        set;
    }

    public virtual NullableStruct<List<string>> PermissionFilter
    {
        get;
        set;
    }

    /// <summary>
    /// A nested ConditionFilter object, read and written through the context's object helpers.
    /// </summary>
    public virtual NullableStruct<ConditionFilter> ConditionsFilter
    {
        get;
        set;
    }

    #region IReducible

    public virtual bool HasAnySubValue
    {
        get
        {
            // True as soon as either list or the nested filter reports a sub-value.
            return ApplicationFilter.HasAnySubValue
                || PermissionFilter.HasAnySubValue
                || ConditionsFilter.HasAnySubValue;
        }
    }

    public virtual NullableStruct<AmRawAppPermissionsFilter> Reduce()
    {
        if (HasAnySubValue)
        {
            // Each list and the nested filter go through their own Reduce, so a filter that sets
            // only ConditionsFilter still comes back as a new instance.
            return new AmRawAppPermissionsFilter
                {
                    ApplicationFilter = ApplicationFilter.Reduce(),
                    PermissionFilter = PermissionFilter.Reduce(),
                    ConditionsFilter = ConditionsFilter.Reduce()
                };
        }

        return NullableStruct<AmRawAppPermissionsFilter>.NoValue;
    }
    #endregion // IReducible

    #region IStjSerializable

    public AmRawAppPermissionsFilter()
    {
    }

    public virtual string GetAlias() => AmRawAppPermissionsFilter_Def.Name;

    public virtual ReadOnlyDictionary<string, int> GetDefinition() => AmRawAppPermissionsFilter_Def.Properties;

    public virtual void Read(ref Utf8JsonReader reader, StjReadContext context)
    {
        string property = null;

        try
        {
            /* {
             */
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Expected {JsonTokenType.StartObject} token but found {reader.TokenType}.");

            reader.Read();

            /* property: value
             * or: }
             */
            while (reader.TokenType == JsonTokenType.PropertyName)
            {
                property = reader.GetString();

                reader.Read();

                switch (property)
                {
                    case AmRawAppPermissionsFilter_Def.ApplicationFilter_JsonName:
                        // DeserializeListOfScalars takes the element reader as a delegate. The two
                        // list properties are read the same way and differ only in the field they
                        // fill.
                        ApplicationFilter = context.DeserializeListOfScalars(ref reader, StjScalarRW.ReadStringNullable);
                        break;

                    case AmRawAppPermissionsFilter_Def.PermissionFilter_JsonName:
                        PermissionFilter = context.DeserializeListOfScalars(ref reader, StjScalarRW.ReadStringNullable);
                        break;

                    case AmRawAppPermissionsFilter_Def.ConditionsFilter_JsonName:
                        // The nested object is read from the reader positioned on its value. Its
                        // own errors reach the catch below under "conditionsFilter".
                        ConditionsFilter = context.DeserializeObject<ConditionFilter>(ref reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }

                property = null;

                // Advances past the value's last token to the next property name, or to the
                // closing brace that ends the loop.
                reader.Read();
            }
        }
        catch (Exception e)
        {
            context.RethrowException(e, "AmRawAppPermissionsFilter", property);
        }
    }

    public virtual void Write(Utf8JsonWriter writer, StjWriteContext context)
    {
        writer.WriteStartObject();

        // The lambda given with each list is StjScalarRW.Write, matching the string reader used in
        // Read.
        context.SerializeListOfScalarsProperty(
                    writer,
                    AmRawAppPermissionsFilter_Def.ApplicationFilter_JsonName,
                    AmRawAppPermissionsFilter_Def.ApplicationFilter_Index,
                    ApplicationFilter,
                    v => StjScalarRW.Write(writer, context, v));

        context.SerializeListOfScalarsProperty(
                    writer,
                    AmRawAppPermissionsFilter_Def.PermissionFilter_JsonName,
                    AmRawAppPermissionsFilter_Def.PermissionFilter_Index,
                    PermissionFilter,
                    v => StjScalarRW.Write(writer, context, v));

        // The nested filter goes last, at index 2, through SerializeObjectProperty.
        context.SerializeObjectProperty(writer, AmRawAppPermissionsFilter_Def.ConditionsFilter_JsonName, AmRawAppPermissionsFilter_Def.ConditionsFilter_Index, ConditionsFilter);

        writer.WriteEndObject();
    }
    #endregion // IStjSerializable
}
