/*
 * Reads or writes a value of type T from or to a stream with the data-contract serializers, as
 * JSON in one generic class and as XML in the other. Each call builds a new serializer for
 * typeof(T), so no state is kept between calls.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace RALROVO.Db.Server.Engine.Administration
{
    public static class JsonSerializer<T>
    {
        public static T Deserialize( Stream stream )
        {
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            // Lets the JSON serializer include types whose members are read-only; the XML helpers
            // build their serializer without any settings.
            settings.SerializeReadOnlyTypes = true;

            DataContractJsonSerializer ser
                = new DataContractJsonSerializer( typeof( T ), settings );

            return (T)ser.ReadObject( stream );
        }


        public static void Serialize( Stream stream, T obj )
        {
            DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
            settings.SerializeReadOnlyTypes = true;

            DataContractJsonSerializer ser
                = new DataContractJsonSerializer( typeof( T ), settings );

            ser.WriteObject( stream, obj );
        }
    }


    public static class XmlSerializer<T>
    {
        public static T Deserialize( Stream stream )
        {
            DataContractSerializer ser
                = new DataContractSerializer( typeof( T ) );

            return (T)ser.ReadObject( stream );
        }


        public static void Serialize( Stream stream, T obj )
        {
            DataContractSerializer ser
                = new DataContractSerializer( typeof( T ) );

            ser.WriteObject( stream, obj );
        }
    }
}
