/*
 * Pairs an interface number with a property name and a flag telling whether that property is an
 * action, and serializes the pair as three short attributes. Equality compares all three fields.
 * AreTheSame uses that equality to compare two arrays of mappings without regard to order, and
 * LegacyRcAddressingValue builds its own equality on it.
 */
using System;
using System.Globalization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties
{
  [SerializationGuid("F5E6A8CC-BEBF-4ECD-AA3E-991DCE45D532")]
  public struct InterfaceNumberPropertyMapping
  : IRalrovoSerializable
  {

    public int InterfaceNumber;
    public bool ActionProperty;
    public string PropertyName;

    /// <summary>
    /// Konstruktor struktury obiektu.
    /// </summary>
    /// <param name="interfaceNumber">Numer interfejsu związany z właściwością <paramref name="propertyName"/>.</param>
    /// <param name="actionProperty"><c>Prawda</c> jeśli <paramref name="propertyName"/> określa akcję.</param>
    /// <param name="propertyName">Nazwa właściwości, z którą kojarzony będzie numer interfejsu.</param>
    public InterfaceNumberPropertyMapping(int interfaceNumber, bool actionProperty, string propertyName)
    {
      this.InterfaceNumber = interfaceNumber;
      this.ActionProperty = actionProperty;
      this.PropertyName = propertyName;
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0}: {1} action: {2}", this.InterfaceNumber, this.PropertyName, this.ActionProperty);
    }

    #region Equals/GetHashCode/==/!=

    public static bool operator ==(InterfaceNumberPropertyMapping x, InterfaceNumberPropertyMapping y)
    {
      // PropertyName is compared with string ==, which compares by value, so two null names count
      // as equal.
      return x.InterfaceNumber == y.InterfaceNumber && x.ActionProperty == y.ActionProperty && x.PropertyName == y.PropertyName ;
    }

    public static bool operator !=(InterfaceNumberPropertyMapping x, InterfaceNumberPropertyMapping y)
    {
      return !(x == y);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is InterfaceNumberPropertyMapping))
        return false;

      return this == (InterfaceNumberPropertyMapping)obj;
    }

    public override int GetHashCode()
    {
      // ActionProperty is left out of the hash, so mappings that differ only in that flag share a
      // hash but still compare unequal. PropertyName must not be null here, because its
      // GetHashCode is called directly. The sum wraps on overflow in the default unchecked
      // context.
      return this.InterfaceNumber + this.PropertyName.GetHashCode();
    }

    #endregion

    #region IRalrovoSerializable Members
    public string DefaultName
    {
      get
      {
        return "inpm"; // skrót od InterfaceNumberPropertyMapping
      }
    }

    public void ReadFrom(IReader reader)
    {
      // Missing attributes fall back to 0, false and an empty string, so a missing "p" attribute
      // gives an empty name, not null.
      this.InterfaceNumber = reader.ReadValueAsAttribute<int>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "i", 0);
      this.ActionProperty = reader.ReadValueAsAttribute<bool>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "a", false);
      this.PropertyName = reader.ReadValueAsAttribute<string>(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "p", string.Empty);
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "i", this.InterfaceNumber);
      // The trailing false matches the default that ReadFrom uses for a missing "a" attribute.
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "a", this.ActionProperty, false);
      writer.WriteValueAsAttribute(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "p", this.PropertyName);
    }
    #endregion

    /// <summary>
    /// Two nulls are the same, one null is not, and different lengths are not. Otherwise each
    /// element of x must have an equal somewhere in y, found by a nested scan. Order is ignored, so
    /// [A,B] and [B,A] are the same. Counts of duplicates are not checked, so [A,A] and [A,B] also
    /// return true.
    /// </summary>
    public static bool AreTheSame(InterfaceNumberPropertyMapping[] x, InterfaceNumberPropertyMapping[] y)
    {
      if (x == null && y == null)
        return true;

      if (x == null || y == null)
        return false;

      if (x.Length != y.Length)
        return false;

      int ctr = x.Length;
      for (int i = 0; i < ctr; i++)
      {
        bool foundSame = false;
        int ctr2 = y.Length;
        for (int j = 0; j < ctr2; j++)
        {
          if (x[i] == y[j])
          {
            foundSame = true;
            break;
          }
        }

        if (!foundSame)
          return false;
      }

      return true;    
    }
  }

}
