using System.Collections.Generic;

namespace RALROVO.Core.Logging
{
	public sealed partial class TraceTags
	{
		/// <summary>A tag set of the given tags (each string one tag).</summary>
		public static TraceTags Create(params string[] tags)
		{
			var ret = new TraceTags();
			ret.m_TagSet.UnionWith(tags);
			return ret;
		}

		/// <summary>A new tag set with the same tags, free to be changed.</summary>
		private TraceTags Clone()
		{
			var ret = new TraceTags();
			ret.m_TagSet = new HashSet<string>(m_TagSet);
			return ret;
		}
	}
}
