using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.View
{
	public abstract partial class SimpleDataGridRulesGenerator
	{
		/// <summary>
		/// (written from 419's table export, as AlarmChannelsView gathers its columns): the column
		/// rules every given generator makes for the target, generator by generator.
		/// </summary>
		public static IEnumerable<SimpleDataGridColumnRules> GenerateRulesFor( IEnumerable<SimpleDataGridRulesGenerator> generators, object target )
		{
			return generators.SelectMany( generator => generator.GenerateRulesFor( target ) ).ToArray();
		}
	}
}
