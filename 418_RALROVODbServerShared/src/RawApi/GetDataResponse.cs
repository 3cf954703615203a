/*
 * Describes the metadata returned for a get-data body: the ID keys and other keys of the series,
 * and the offsets at which the next value and the next variable start. Reading and writing mirror
 * GetDataRequest: AssignMetadataValue parses the same key names that WriteTo emits after the base
 * keys.
 */
#nullable disable


// ReSharper disable once CheckNamespace, IdentifierTypo
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents a raw get data response.
/// </summary>
public class GetDataResponse : RawMetadata
{
    /// <summary>
    /// Gets or sets ID keys for time series data in response.
    /// </summary>
    /// <example>
    /// "Entity=Moście-1;SourceEnvironment=PROD;SourceType=NT;SourceTimeZone=Etc/GMT0;SourceDataset=CounterPricesCalculator_AvgYearlyFuturesPrices;Dataset=default;IsSource=True;">
    /// </example>
    public RawKeys IdKeys { get; set; }

    /// <summary>
    /// Gets or sets keys for time series data in response.
    /// </summary>
    /// <example>
    /// "Classifier=PriceOnFuelCostCurve:CommissariedPlanInDevelopmentSolar4;CurveName=CommissariedPlanInDevelopmentSolar4;DateType=Month;Derived=True;Hydrologies=None;ns=Pro2;Status=Update;TimeSeriesType=Flat;Unit=EURpMWh;Unit=EURpMWh;UnitType=Price;VariableName=NordPoolCzechPriceOnSolarFuel".
    /// </example>
    public RawKeys Keys { get; set; }

    /// <summary>
    /// Gets or sets the offset of the next record which was not requested.
    /// </summary>
    public int NextValueOffset { get; set; }

    /// <summary>
    /// Gets or sets the offset of the next variable which was not seen yet from the response.
    /// </summary>
    public int NextVariableOffset { get; set; }

    internal override void WriteTo(WriteContext cx)
    {
        base.WriteTo(cx);
        // Keys are written through the write context, and Helper.ReadKeys turns an empty value
        // back into null.
        cx.WriteKeyValue("id_keys", IdKeys);
        cx.WriteKeyValue("keys", Keys);
        cx.WriteKeyValue("next_value_offset", NextValueOffset);
        cx.WriteKeyValue("next_variable_offset", NextVariableOffset);
    }

    internal override void AssignMetadataValue(string key, string value, ReadContext cx)
    {
        if (key == "id_keys")
        {
            // The value is a comma-separated list of key=value pairs with backslash-escaped
            // delimiters; an empty value yields null.
            IdKeys = Helper.ReadKeys(value);
        }
        else if (key == "keys")
        {
            Keys = Helper.ReadKeys(value);
        }
        else if (key == "next_value_offset")
        {
            // Offsets are parsed with int.Parse and the invariant culture, so an offset above
            // int.MaxValue throws, even though the request side counts in long.
            NextValueOffset = Helper.ReadInt(value);
        }
        else if (key == "next_variable_offset")
        {
            NextVariableOffset = Helper.ReadInt(value);
        }
        else
        {
            base.AssignMetadataValue(key, value, cx);
        }
    }
}
