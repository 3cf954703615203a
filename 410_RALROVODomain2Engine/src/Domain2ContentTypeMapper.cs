/*
 * Supplies the fixed JSON media type used as the response message format.
 */
namespace RALROVO.Domain2.Engine
{
    public class Domain2ContentTypeMapper
    {
        public static string GetDS2ResponseMessageFormat()
        {
            string ds2ResponseMessageFormat = "application/json";
            return ds2ResponseMessageFormat;
        }

    }
}
