using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  /// <summary>
  /// TPG SETUP Value
  /// </summary>
  [SerializationGuidAttribute("9F812EBF-1F97-471B-8434-ECE128AD203C")]
  public struct TPGSetupValue : IRalrovoSerializable
  {
    /// <summary>
    /// Default value for TPG items for SSCP Server
    /// </summary>
    public static int DEFAULT_SSCP_MAX_TPG_ITEMS = 42;

    /// <summary>
    /// Default value for exceptions for SSCP Server
    /// </summary>
    public static int DEFAULT_SSCP_MAX_EXCEPTIONS = 10;

    /// <summary>
    /// Default value for TPG items for SPLC
    /// </summary>
    public static int DEFAULT_SPLC_MAX_TPG_ITEMS = 199;

    /// <summary>
    /// Default value for exceptions for SPLC
    /// </summary>
    public static int DEFAULT_SPLC_MAX_EXCEPTIONS = 199;

    /// <summary>
    /// Default constructor
    /// </summary>
    /// <param name="tpgType">TPG Type</param>
    /// <param name="hasExceptions">True, if has exceptions, false otherwise</param>
    /// <param name="maxTpgItems">Maximum TPG items</param>
    /// <param name="maxExceptions">Maximum exceptions</param>
    public TPGSetupValue(TPGType tpgType, bool hasExceptions, int maxTpgItems, int maxExceptions)
    {
      Type = tpgType;
      // The full double range, so a new value imposes no analog limits.
      Max = double.MaxValue;
      Min = double.MinValue;
      // The field takes hasExceptions as it is given. Serialization stores the negated value under
      // "noExc".
      NoExceptions = hasExceptions;
      MaxTpgItems = maxTpgItems;
      MaxExceptions = maxExceptions;
      Items = new List<TPGSetupItem>();
      Metadata = new List<TPGSetupMetadataKeyValuePair>();
    }

    /// <summary>
    /// TPG Setup items
    /// </summary>
    public List<TPGSetupItem> Items;

    /// <summary>
    /// Max Analog Value
    /// </summary>
    public double Max;

    /// <summary>
    /// Min Analog Value
    /// </summary>
    public double Min;

    /// <summary>
    /// TPG Value Type
    /// </summary>
    public TPGType Type;

    /// <summary>
    /// True, if has exceptions, false otherwise
    /// </summary>
    public bool NoExceptions;

    /// <summary>
    /// Contains additional metadata that can be used by protocols
    /// </summary>
    public List<TPGSetupMetadataKeyValuePair> Metadata;

    /// <summary>
    /// Max TPG action items
    /// </summary>
    public int MaxTpgItems;

    /// <summary>
    /// Max number of exceptions
    /// </summary>
    public int MaxExceptions;

    /// <summary>
    /// Empty TPG Setup value
    /// </summary>
    public static readonly TPGSetupValue Empty = new TPGSetupValue();

    /// <summary>
    /// Clone
    /// </summary>
    public TPGSetupValue Clone()
    {
      TPGSetupValue ret;
      ret.Type = this.Type;
      ret.NoExceptions = this.NoExceptions;
      // Items gets its own list. The items are structs, so changes to the clone's items leave this
      // value alone.
      ret.Items = new List<TPGSetupItem>(Items);
      ret.Max = Max;
      ret.Min = Min;
      ret.MaxTpgItems = MaxTpgItems;
      ret.MaxExceptions = MaxExceptions;
      ret.Metadata = Metadata;
      return ret;
    }

    /// <summary>
    /// Equality operator
    /// </summary>        
    public static bool operator ==(TPGSetupValue x, TPGSetupValue y)
    {
      return
        (x.Type == y.Type) &&
        (x.Max == y.Max) &&
        (x.Min == y.Min) &&
        (x.NoExceptions == y.NoExceptions) &&
        (x.MaxTpgItems == y.MaxTpgItems) &&
        (x.MaxExceptions == y.MaxExceptions) &&
        ((x.Items == null && y.Items == null) || ((x.Items != null && y.Items != null && x.Items.SequenceEqual(y.Items))));
    }

    /// <summary>
    /// Inequality operator.
    /// </summary>        
    public static bool operator !=(TPGSetupValue x, TPGSetupValue y)
    {
      return !(x == y);
    }

    /// <summary>
    /// Equals.
    /// </summary>
    /// <param name="obj">Object to compare with</param>
    /// <returns>True, if equal, false otherwise</returns>
    public override bool Equals(object obj)
    {
      if (!(obj is TPGSetupValue))
      {
        return false;
      }
      return (this == (TPGSetupValue)obj);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <inheritdoc/>
    public override string ToString()
    {
      return string.Format("Type: {0} Items: {1}", Type, Items != null ? Items.Count : 0);
    }

    /// <summary>
    /// Get item label in TPG setup value given int,doubl,bool value
    /// </summary>
    /// <param name="intValue">int TPG value</param>
    /// <param name="doubleValue">double TPG value</param>
    /// <param name="boolValue">bool TPG value</param>
    public string GetItemLabel(long intValue, double doubleValue, bool boolValue)
    {
      // The first item that matches wins, so with duplicate values the earlier item's label is
      // returned.
      foreach (TPGSetupItem item in Items)
      {
        // Type decides which field is compared. Any type not handled here never matches.
        switch (Type)
        {
          case TPGType.Bool:
            {
              if (item.BoolValue == boolValue)
              {
                return item.Label;
              }
              break;
            }
          case TPGType.Double:
            {
              // Exact comparison, so a value that differs by rounding does not match.
              if (item.DoubleValue == doubleValue)
              {
                return item.Label;
              }
              break;
            }
          case TPGType.Int:
            {
              if (item.IntValue == intValue)
              {
                return item.Label;
              }
              break;
            }
          // Universal matches only when all three values agree.
          case TPGType.Universal:
            {
              if (item.BoolValue == boolValue && item.DoubleValue == doubleValue && item.IntValue == intValue)
              {
                return item.Label;
              }
              break;
            }
        }
      }
      // No match, including an empty list, gives an empty string.
      return String.Empty;
    }

    #region IRalrovoSerializable

    /// <summary>
    /// Default name of the item once serialized
    /// </summary>
    public string DefaultName { get { return "TPGSetupValue"; } }

    /// <summary>
    /// Type ID
    /// </summary>
    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    /// <summary>
    /// Read from the reader
    /// </summary>
    /// <param name="reader">Reader to use</param>
    public void ReadFrom(IReader reader)
    {
      // The attribute holds the negated NoExceptions. WriteTo negates it again, so a round trip
      // keeps the field's value.
      NoExceptions = !reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "noExc", false);

      // A missing attribute gives Universal and Max and Min of 0, not the constructor's values.
      Type = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "t", TPGType.Universal);
      Max = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "max", 0.0);
      Min = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "min", 0.0);
      MaxTpgItems = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "maxItems", 0);
      MaxExceptions = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "maxExc", 0);
      Items = (List<TPGSetupItem>)reader.ReadListOfObjects<TPGSetupItem>("http://dev.jalmedor.eu/scada/basic-props", "items");

      IList<TPGSetupMetadataKeyValuePair> metadata = (IList<TPGSetupMetadataKeyValuePair>)reader.ReadListOfObjects<TPGSetupMetadataKeyValuePair>("http://dev.jalmedor.eu/scada/basic-props", "metadata");
      // With no metadata read, Metadata keeps whatever it held before.
      if (metadata != null)
        Metadata = new List<TPGSetupMetadataKeyValuePair>(metadata);
    }

    /// <summary>
    /// Written to the writer
    /// </summary>
    /// <param name="writer">Writer to use</param>
    public void WriteTo(IWriter writer)
    {
      // The value is negated to match ReadFrom.
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "noExc", !NoExceptions, false);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "t", Type);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "max", Max);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "min", Min);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "maxItems", MaxTpgItems);
      writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "maxExc", MaxExceptions);

      // A null list is not written at all.
      if (Items != null)
      {
        writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "items", Items);
      }
      if (Metadata != null)
      {
        writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/basic-props", "metadata", Metadata);
      }
    }
    #endregion // IRalrovoSerializable

    #region Helper classes

    /// <summary>
    /// TPG Setup item
    /// </summary>
    [SerializationGuidAttribute("1F684C09-1162-4C51-8EC1-8EE3ACC59087")]
    public struct TPGSetupItem : IRalrovoSerializable
    {
      /// <summary>
      /// Int value 
      /// </summary>
      public long IntValue;

      /// <summary>
      /// Double value
      /// </summary>
      public double DoubleValue;

      /// <summary>
      /// Bool value
      /// </summary>
      public bool BoolValue;

      /// <summary>
      /// Label
      /// </summary>
      public string Label;

      /// <summary>
      /// Color
      /// </summary>
      public Color Color;

      #region IRalrovoSerializable

      /// <summary>
      /// Default name of the item once serialized
      /// </summary>
      public string DefaultName { get { return "i"; } }

      /// <summary>
      /// Read from the reader
      /// </summary>
      /// <param name="reader">Reader to use</param>
      public void ReadFrom(IReader reader)
      {
        IntValue = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "iv", 0L);
        DoubleValue = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "dv", 0.0);
        BoolValue = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "bv", false);
        Label = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "l", "");
        // A missing colour falls back to the string default given here.
        Color = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "c", "#FFFFFFFF").ColorFromHexString();
      }

      /// <summary>
      /// Type ID
      /// </summary>
      public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

      /// <summary>
      /// Written to the writer
      /// </summary>
      /// <param name="writer">Writer to use</param>
      public void WriteTo(IWriter writer)
      {
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "iv", IntValue);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "dv", DoubleValue);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "bv", BoolValue);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "l", Label);
        writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "c", Color.ColorToHexString());
      }
      #endregion // IRalrovoSerializable
    }

    /// <summary>
    /// Key/value pair stored in Metadata. Both parts are written as elements, not attributes.
    /// </summary>
    [SerializationGuidAttribute("756399DC-B93A-64A9-4CD9-24E84E13B0D6")]
    public struct TPGSetupMetadataKeyValuePair : IRalrovoSerializable
    {
      /// <summary>
      /// Key
      /// </summary>
      public string Key { get; set; }

      /// <summary>
      /// Value
      /// </summary>
      public string Value { get; set; }

      #region IRalrovoSerializable

      /// <summary>
      /// Default name of the item once serialized
      /// </summary>
      public string DefaultName { get { return "kvp"; } }

      /// <summary>
      /// Type ID
      /// </summary>
      public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

      /// <summary>
      /// Read from the reader
      /// </summary>
      /// <param name="reader">Reader to use</param>
      public void ReadFrom(IReader reader)
      {
        Key = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/basic-props", "key", null);
        Value = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/basic-props", "val", null);
      }

      /// <summary>
      /// Written to the writer
      /// </summary>
      /// <param name="writer">Writer to use</param>
    public void WriteTo(IWriter writer)
      {
        // A null Key or Value is not written.
        if (Key != null)
          writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "key", Key);
        if (Value != null)
          writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "val", Value);
      }
      #endregion // IRalrovoSerializable
    }

    #endregion // Helper classes
  }
}
