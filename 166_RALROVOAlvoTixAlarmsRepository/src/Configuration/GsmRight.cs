/*
 * Pairs a phone number with the GSMAccessRight granted to it, and writes or reads that pair as a
 * single Right element whose Number and Access attributes carry the two values.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
  public class GSMRight
  {
    private string mNumber;
    private GSMAccessRight mRights;

    public string Number
    {
      get
      {
        return mNumber;
      }
      set
      {
        mNumber = value;
      }
    }
    
    public GSMAccessRight Rights
    {
      get
      {
        return mRights;
      }
      set
      {
        mRights = value;
      }
    }

    public GSMRight(string number, GSMAccessRight rights)
    {
      mNumber = number;
      mRights = rights;
    }

    internal void SaveToXml(XmlWriter writer)
    {
      writer.WriteStartElement("Right");
      writer.WriteAttributeString("Number", mNumber);
      writer.WriteAttributeString("Access", mRights.ToString());
      writer.WriteEndElement();
    }
    
    /// <summary>
    /// Returns null instead of throwing when the Access text cannot be turned into a
    /// GSMAccessRight; CommonGsmModemParameters skips such nulls when loading.
    /// </summary>
    internal static GSMRight LoadFromXml(XmlNode node)
    {
      string number = Auxiliary.StringFromXMLAttribute(node.Attributes["Number"]);
      GSMAccessRight rights = GSMAccessRight.None;
      try
      {
        rights = (GSMAccessRight)Auxiliary.EnumParse(typeof(GSMAccessRight),
          Auxiliary.StringFromXMLAttribute(node.Attributes["Access"]));
        return new GSMRight(number, rights);
      }
      catch
      {
      }
      return null;
    }

    public override string ToString()
    {
      // Gives the number, a tab, then the access member name.
      return mNumber + "\t" + mRights.ToString();
    }
  }
}
