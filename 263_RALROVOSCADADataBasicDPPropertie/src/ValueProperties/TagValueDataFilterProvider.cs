/*
 * Turns a TagValueDataFilterParameter and an optional reference id into a TagValueDataFilter.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	using RALROVO.SCADA.Shared.Data;
	internal class TagValueDataFilterProvider : IDataFilterProvider
	{
		public IDataFilter CreateFilter(DataFilterParameter parameter, int? referenceId)
		{
			// Null or any other parameter type fails the pattern match and throws
			// ArgumentException.
			if (!(parameter is TagValueDataFilterParameter tagValueDataFilterParameter))
			{
				throw new System.ArgumentException("Invalid filter parametr type.");
			}
			return new TagValueDataFilter(tagValueDataFilterParameter, referenceId);
		}
	}
}
