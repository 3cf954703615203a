using System.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.View
{
	public partial class EnumeratedSimpleDataGridRulesGenerator
	{
		/// <summary>
		/// The target's column rules (Rules), made again whenever the target's sensitivity
		/// reports a change.
		/// </summary>
		public override IObservableEnumerable<SimpleDataGridColumnRules> GenerateRulesFor( object target )
		{
			var result = new MyWrapper();
			result.Wrapped = Rules == null ? new SimpleDataGridColumnRules[0] : Rules( target ).ToArray();
			if (Sensitivity != null)
			{
				result.SensitivitySubscriprion = Sensitivity( target, () =>
				{
					result.Wrapped = Rules == null ? new SimpleDataGridColumnRules[0] : Rules( target ).ToArray();
				} );
			}
			return result;
		}
	}
}
