using System;
using System.Runtime.Serialization;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.Licenses.Feature
{
  /// <summary>
  /// Represents a product feature in the provisioning data.
  /// </summary>
  [DataContract]
  [SerializationGuid("3E0A8724-FA3C-44BA-889A-C9F616A5DA14")]
  public class ProductFeature : IRalrovoSerializable
  {
    #region Fields

    /// <summary>
    /// The XML attributes and the DataContract members share the short names "k" and "v". Both must
    /// be renamed together to stay consistent.
    /// </summary>
    private string m_Key;
    private string m_Value;

    #endregion
    #region Properties

    /// <summary>
    /// The DataMember name "k" is what the data contract form uses. Renaming the property does not
    /// change the serialized name.
    /// </summary>
    [DataMember( Name = "k" )]
    public string Key
    {
      get { return m_Key; }
      set { m_Key = value; }
    }
    [DataMember( Name = "v" )]
    public string Value
    {
      get { return m_Value; }
      set { m_Value = value; }
    }
    #endregion
    #region (De-)Serialization

    /// <summary>
    /// Constructor for serialization.
    /// </summary>
    public ProductFeature()
    { }

    /// <summary>
    /// Constructor for object creation.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public ProductFeature( string key, string value )
    {
      m_Key = key;
      m_Value = value;
    }
    public override string ToString()
    {
      return $"{m_Key}: {m_Value}";
    }

    /// <summary>
    /// Default XML name for this class.
    /// </summary>
    public string DefaultName
    {
      get { return "prodFeature"; }
    }

    /// <summary>
    /// Returns the type is for this class.
    /// </summary>
    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
    }

    /// <summary>
    /// Writes this class' data using the given writer.
    /// </summary>
    public void WriteTo( IWriter writer )
    {
      // write attributes
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "k", m_Key );
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "v", m_Value );
    }

    /// <summary>
    /// Reads the data from the given reader and fills this class' properties.
    /// </summary>
    public void ReadFrom( IReader reader )
    {
      // read attributes
      m_Key = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "k", string.Empty );
      m_Value = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "v", string.Empty );
    }
    #endregion
  }
}
