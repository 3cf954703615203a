/*
 * A type with no members and only a parameterless constructor, so every instance is alike.
 */
namespace RALROVO.Core.Rest.RemoteData
{
    public class EmptyData
    {
        public EmptyData()
        {
        }
    }
}
