/*
 * Types for user store records. UserStoreKvp is a key and value pair that works both as a data
 * contract and through IRalrovoSerializable, UserStoreGetRecords carries key and value arrays, and
 * UserStoreSetRecords carries an array of pairs. In ReadFrom and WriteTo the key is an attribute
 * and the value a child element, both in the user-store namespace.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;


namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Marked obsolete, so each use of this type raises a build warning.
    /// </summary>
    [Obsolete("Pouzit misto toho RALROVO.Core...SimpleKeyValuePair. Domluvit s Janem K. deserializaci.")]
    /// <summary>
    /// Key - value pair of User store.
    /// </summary>
    [SerializationGuid( "DBD7CDD4-5D6A-4232-94A6-E030A3BB4419" ) ]
    [DataContract( Name = "userStoreKvp" )]
    public struct UserStoreKvp : IRalrovoSerializable
    {
        #region Fields
        [DataMember( Name = "key" )]
        public String Key;

        [DataMember( Name = "value" )]
        public String Value;
        #endregion
        #region Constructors

        public UserStoreKvp( String key, String value )
        {
            Key = key;
            Value = value;
        }

        #endregion
        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "usKvp"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( this.GetType() ); }
        }

        /// <summary>
        /// A missing key or value reads as an empty string, so a pair written with null parts comes
        /// back with "" instead of null.
        /// </summary>
        public void ReadFrom( IReader reader )
        {
            Key = reader.ReadValueAsAttribute<String>( "http://schemas.example/scada/user-store", "key" , "" );
            Value = reader.ReadValueAsElement<String>( "http://schemas.example/scada/user-store", "value" , "" );
        }

        /// <summary>
        /// Null parts are left out entirely rather than written as empty values.
        /// </summary>
        public void WriteTo( IWriter writer )
        {
            if ( Key != null )
            {
                writer.WriteValueAsAttribute<String>( "http://schemas.example/scada/user-store", "key", Key );
            }
            if ( Value != null )
            {
                writer.WriteValueAsElement<String>( "http://schemas.example/scada/user-store", "value", Value );
            }
        }

        #endregion

        /// <summary>
        /// Formats the pair as key:value, so Key "lang" and Value "en" give "lang:en".
        /// </summary>
        public override string ToString()
        {
            return string.Format( "{0}:{1}", Key, Value );
        }
    }

    /// <summary>
    /// Represents a request for get records from User store.
    /// </summary>
    [DataContract( Name = "userStoreGetRecordsRequest" )]
    public class UserStoreGetRecords : RequestBase
    {
        [DataMember( Name = "keys" )]
        public String[] Keys;

        [DataMember( Name = "values" )]
        public String[] Values;
    }

    /// <summary>
    /// Represents a request for set records in User store.
    /// </summary>
    [DataContract( Name = "userStoreSetRecordsRequest" )]
    public class UserStoreSetRecords : RequestBase
    {
        [DataMember( Name = "records" )]
        public UserStoreKvp[] Records;
    }
}
