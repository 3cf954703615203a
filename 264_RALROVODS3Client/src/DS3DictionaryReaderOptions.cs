/*
 * Holds a single settable Count value for a DS3 dictionary reader.
 */
namespace RALROVO.DS3.Client
{
    public class DS3DictionaryReaderOptions
    {
        public int Count { get; set; }
    }
}
