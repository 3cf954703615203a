using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	internal static class PropertyGridRulesInterfaceUsersParameters
	{
		/// <summary>
		/// No target type is given here, unlike the controller view generator, so these rules are
		/// registered for the parameters type as a whole.
		/// </summary>
		[ItemDefinition]
		[Definition]
		private static SimplePropertyGridPart m_InterfaceUsersParametersRules = new InterfaceUsersParametersPropertyGenerator();

		public class InterfaceUsersParametersPropertyGenerator : SimplePropertyGridRulesGenerator
		{
			/// <summary>
			/// Sets property grid rules for interface users parameters
			/// </summary>
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(InterfaceUsersParameters.EngineeringUserProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								// This uses the DataAnnotations ValidationException, while the
								// controller-view rules use the application-model
								// ValidationException for the same purpose.
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}

							// Value is valid, return null
							return null;
						}
					};
				}

				if (prop.Equals(InterfaceUsersParameters.EngineeringPassProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}

							// Value is valid, return null
							return null;
						}
					};
				}

				if (prop.Equals(InterfaceUsersParameters.FullControlUserProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}

							// Value is valid, return null
							return null;
						}
					};
				}

				if (prop.Equals(InterfaceUsersParameters.FullControlPassProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}

							// Value is valid, return null
							return null;
						}
					};
				}

				if (prop.Equals(InterfaceUsersParameters.ReadOnlyUserProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}

							// Value is valid, return null
							return null;
						}
					};
				}

				if (prop.Equals(InterfaceUsersParameters.ReadOnlyPassProperty))
				{
					return new SimplePropertyGridRules<string>
					{
						Validation = (x, val) =>
						{
							// Check if the value contains leading or trailing whitespace
							if (val?.Trim() != val)
							{
								return new System.ComponentModel.DataAnnotations.ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}


							// Value is valid, return null
							return null;
						}
					};
				}

				// Properties other than the six user and password fields get the generator's
				// default rules.
				return EmptyRules<T>();
			}
		}
	}
}
