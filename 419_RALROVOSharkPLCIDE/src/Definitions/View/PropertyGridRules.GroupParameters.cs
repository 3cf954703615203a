/*
 * Hides the ChangesOnly and DoLogicalOrOverlapped settings of group parameters unless every parent
 * group reached through the GroupParameters property has the WriteOnly group type. The
 * CheckParentGroupTypes helpers perform that parent check.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View {
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure.Document;
	using ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	public static class PropertyGridRulnorvaTiaParameters
	{
		/// <summary>
		/// Returns true only when at least one parent target exists and all of them have
		/// expectedType. An empty parent set returns false, as do two parents where only the first
		/// matches.
		/// </summary>
		public static bool CheckParentGroupTypes(object compoundTarget, PropertyDefinitionBase parentProperty, GroupTypeEnum expectedType)
		{
			object[] parentTargets = ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GetParentTargets(compoundTarget, parentProperty);

			if (parentTargets.Length > 0)
			{
				if (DataPointProperties.GroupTypeProperty.Get(parentTargets[0]) == expectedType)
				{
					for (int i = 0; i < parentTargets.Length; i++)
					{
						if (DataPointProperties.GroupTypeProperty.Get(parentTargets[i]) != expectedType)
							return false;
					}
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Performs the same check, but collects the parents through the two given properties.
		/// </summary>
		public static bool CheckParentGroupTypes(object compoundTarget, PropertyDefinitionBase parentProperty1, PropertyDefinitionBase parentProperty2, GroupTypeEnum expectedType)
		{
			object[] parentTargets = ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GetParentTargets(compoundTarget, parentProperty1, parentProperty2);

			if (parentTargets.Length > 0)
			{
				if (DataPointProperties.GroupTypeProperty.Get(parentTargets[0]) == expectedType)
				{
					for (int i = 0; i < parentTargets.Length; i++)
					{
						if (DataPointProperties.GroupTypeProperty.Get(parentTargets[i]) != expectedType)
							return false;
					}
					return true;
				}
			}
			return false;
		}

		[ItemDefinition]
		[Definition("group")]
		private static SimplePropertyGridPart m_GroupWriteOnlyPropertiesHide =
			SimplePropertyGridPart.CreateHide((target, compoundTarget, property) =>
			{
				// The nested if has no braces. Targets that are not GroupParameters, and any other
				// property, reach the final return false.
				if (target is GroupParameters)

					if (property.Equals(GroupParameters.ChangesOnlyProperty)
						|| property.Equals(GroupParameters.DoLogicalOrOverlapped))
						return !(CheckParentGroupTypes(compoundTarget, DataPointProperties.GroupParameters, GroupTypeEnum.WriteOnly));

				return false;
			});
	}
}
