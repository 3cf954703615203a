/*
 * TimeSpan converter whose only behavior is passing "ISO8601" to its base converter's constructor.
 */
namespace RALROVO.Core.Rest.Converters
{
    public class TimeSpanConverter : RALROVO.Core2.Rest.TimeSpanConverter
    {
        public TimeSpanConverter() : base("ISO8601")
        {
        }
    }
}
