using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.Licenses.Feature
{
  
  /// <summary>
  /// Defines how a hardware value set is compared with the license.
  /// </summary>
  public enum ValueSetOperationKind
  {
    /// <summary>
    /// The overlap of both values gives a license count, i.e. a concrete
    /// final number value.
    /// </summary>
    IntersectionCount,

    /// <summary>
    /// Value set must exactly be specified, no more and no less.
    /// e.g. the system serial number must match the license.
    /// </summary>
    ExactSpecification,

    /// <summary>
    /// Optional value set. May either not specified in the license file
    /// or must be an exact match.
    /// </summary>
    OptionalIgnoreInLicense
  }

  /// <summary>
  /// Special feature of a SharkPLC license.
  /// </summary>
  [SerializationGuid("2F92B5C4-0EC8-4229-84A7-9A24875CA811")]
  public class HwInfoLicenseFeature : IRalrovoSerializable
  {
    #region Fields

    private string m_Category;
    private string m_HwIdentification;
    private string m_CollectionName;
    private List<string> m_ValueSet;
    private int m_IntersectionCount;
    private string m_ConstValue;
    private ValueSetOperationKind m_SetOperation;
    private bool m_IncludeInMetadata;

    #endregion
    #region Properties

    public string Category
    {
      get { return m_Category; }
      set { m_Category = value; }
    }

    public string HwIdentification
    {
      get { return m_HwIdentification; }
      set { m_HwIdentification = value; }
    }

    public string CollectionName
    {
      get { return m_CollectionName; }
      set { m_CollectionName = value; }
    }

    public List< string > ValueSet
    {
      get { return m_ValueSet; }
      set { m_ValueSet = value; }
    }

    public int IntersectionCount
    {
      get { return m_IntersectionCount; }
      set { m_IntersectionCount = value; }
    }

    public string ConstValue
    {
      get { return m_ConstValue; }
      set { m_ConstValue = value; }
    }

    public ValueSetOperationKind SetOperation
    {
      get { return m_SetOperation; }
      set { m_SetOperation = value; }
    }

    public bool IncludeInMetadata
    {
      get { return m_IncludeInMetadata; }
      set { m_IncludeInMetadata = value; }
    }
    #endregion
    #region (De-)Serialization

    /// <summary>
    /// Constructor for serialization.
    /// </summary>
    public HwInfoLicenseFeature()
    { }

    /// <summary>
    /// Creates a new instance of the type RALROVO.SharkPLC.Licenses.Feature.HwInfoLicenseFeature.
    /// </summary>
    /// <param name="category"></param>
    /// <param name="collectionName"></param>
    /// <param name="hwIdentification"></param>
    public HwInfoLicenseFeature( string category, string collectionName, string hwIdentification )
    {
      m_Category = category;
      m_CollectionName = collectionName;
      m_HwIdentification = hwIdentification;
      m_ValueSet = new List< string >();
    }

    public override string ToString()
    {
      // Handles a null ValueSet, which the parameterless constructor leaves in place.
      return $"{m_Category}/{m_CollectionName}/{m_HwIdentification}: {((m_ValueSet != null) ? string.Join(", ", m_ValueSet) : string.Empty)}";
    }

    /// <summary>
    /// Default XML name for this class.
    /// </summary>
    public string DefaultName
    {
      get { return "hwFeature"; }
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
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "category", m_Category );
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "collectionName", m_CollectionName );
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "hwIdentification", m_HwIdentification );
      // IntersectionCount and SetOperation are written on every save, so a round trip keeps them
      // even when they hold default values.
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "intersectionCount", m_IntersectionCount );
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "setOperation", m_SetOperation );

      // write elements
      writer.WriteListOfValues( "http://licensing.example/licensing", "values", "v", m_ValueSet );
    }

    /// <summary>
    /// Reads the data from the given reader and fills this class' properties.
    /// </summary>
    public void ReadFrom( IReader reader )
    {
      // read attributes
      m_Category = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "category", string.Empty );
      m_CollectionName = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "collectionName", string.Empty );
      m_HwIdentification = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "hwIdentification", string.Empty );
      // When the attribute is absent, the count defaults to int.MaxValue rather than 0, so no
      // limit is applied by default.
      m_IntersectionCount = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "intersectionCount", int.MaxValue );
      // An absent setOperation is read as ExactSpecification, which is the strictest kind.
      m_SetOperation = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "setOperation", ValueSetOperationKind.ExactSpecification );

      // read elements
      var values = reader.ReadListOfValues< string >( "http://licensing.example/licensing", "values", "v" );
      // An absent values element yields an empty list, so callers never see null after reading.
      if ( values != null )
        m_ValueSet = new List< string >( values );
      else
        m_ValueSet = new List< string >();
    }
    #endregion
  }
}
