using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.Licenses.HwInfo
{
  /// <summary>
  /// Represents a license request item in the provisioning data.
  /// </summary>
  [SerializationGuid( "A21086C6-71A0-4AB1-8D1A-09CCD0EF77BC" )]
  public class LicenseRequest : IRalrovoSerializable
  {
    #region Fields

    private string m_LicenseNumber;

    #endregion
    #region Properties

    public string LicenseNumber
    {
      get { return m_LicenseNumber; }
    }

    #endregion
    #region (De-)Serialization

    /// <summary>
    /// Constructor for serialization.
    /// </summary>
    public LicenseRequest()
    { }

    /// <summary>
    /// Constructor for object creation.
    /// </summary>
    /// <param name="licenseNumber"></param>
    public LicenseRequest( string licenseNumber )
    {
      m_LicenseNumber = licenseNumber;
    }

    public static string CreateNewLicenseNumber( byte[] fixedPrefix )
    {
      // Sixteen random bytes: fifteen become base-36 digits and the last becomes the check digit.
      byte[] licNrBytes = new byte[ 16 ];
      using ( var rng = RandomNumberGenerator.Create() )
        rng.GetBytes( licNrBytes );

      int sum = 0;
      for ( int i = 0; i < licNrBytes.Length - 1; i++ )
      {
        // Reduce to 0..35 so each byte maps to one character in 0-9 or A-Z. Prefix bytes are
        // placed as given, without this reduction.
        licNrBytes[ i ] %= 36;
        if ( fixedPrefix != null && i < fixedPrefix.Length )
          licNrBytes[ i ] = fixedPrefix[ i ];
        // The checksum covers the fifteen payload digits, including any prefix digits.
        sum += licNrBytes[ i ];
      }
      // Check digit = sum mod 36. For example, a digit sum of 100 gives 100 % 36 = 28, which is
      // written as 'S'.
      licNrBytes[ licNrBytes.Length - 1 ] = (byte) ( sum % 36 );

      var sb = new StringBuilder();
      for ( int i = 0; i < licNrBytes.Length; i++ )
      {
        // Values 0..9 become '0'..'9', and values 10..35 become 'A'..'Z'.
        if ( licNrBytes[ i ] < 10 )
          sb.Append( (char) ( licNrBytes[ i ] + '0' ) );
        else
          sb.Append( (char) ( licNrBytes[ i ] + 'A' - 10 ) );
      }

      return sb.ToString();
    }

    /// <summary>
    /// Returns true only for a 16-character string whose last digit equals the mod-36 sum of the
    /// first fifteen digits.
    /// </summary>
    public static bool CheckLicenseNumber( string licenseNumber )
    {
      byte[] licNrBytes = Encoding.ASCII.GetBytes( licenseNumber );
      if ( licNrBytes != null && licNrBytes.Length == 16 )
      {
        int sum = 0;
        for ( int i = 0; i < licNrBytes.Length; i++ )
        {
          // Reverses the encoding in CreateNewLicenseNumber: characters from 'A' up count as 10
          // and higher, and anything below 'A' is read as a decimal digit.
          if ( licNrBytes[ i ] >= 'A' )
            licNrBytes[ i ] -= (byte) ( 'A' - 10 );
          else
            licNrBytes[ i ] -= (byte) '0';
          if ( i < licNrBytes.Length - 1 )
            sum += licNrBytes[ i ];
          else
            return licNrBytes[ i ] == sum % 36;
        }
      }
      return false;
    }

    /// <summary>
    /// Loads the license request from file.
    /// </summary >
    public static LicenseRequest LoadFromFile( string fileName )
    {
      using ( var stream = new FileStream( fileName, FileMode.Open ) )
      {
        var serializer = new RalrovoXmlSerializer( stream );
        return serializer.ReadRoot< LicenseRequest >( "http://licensing.example/licensing", "licenseRequest" );
      }
    }

    public void Save( string fileName )
    {
      using ( var stream = new FileStream( fileName, FileMode.Create ) )
        Save( stream );
    }

    /// <summary>
    /// Saves a license request to a stream.
    /// </summary>
    public void Save( Stream stream )
    {
      var serializer = new RalrovoXmlSerializer( stream );
      serializer.WriteRoot( "http://licensing.example/licensing", "licenseRequest", this );
    }

    /// <summary>
    /// Default XML name for this class.
    /// </summary>
    public string DefaultName
    {
      get { return "licenseRequest"; }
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
      writer.WriteValueAsAttribute( "http://licensing.example/licensing", "licNr", m_LicenseNumber );
    }

    /// <summary>
    /// Reads the data from the given reader and fills this class' properties.
    /// </summary>
    public void ReadFrom( IReader reader )
    {
      // A missing licNr attribute reads as an empty string, which CheckLicenseNumber rejects.
      m_LicenseNumber = reader.ReadValueAsAttribute( "http://licensing.example/licensing", "licNr", string.Empty );
    }
    #endregion
  }
}
