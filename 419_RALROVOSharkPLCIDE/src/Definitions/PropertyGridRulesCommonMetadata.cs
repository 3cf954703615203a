/*
 * Defines the editable property-grid rules for variable models that expose shared display
 * metadata: texts for TRUE and FALSE, a description, a time-zone source, decimal places, and
 * recommended minimum, maximum and step. Every entry resolves its target through the same lambda,
 * which walks from the selected VariableModel to VariableModelParentOrSelf, then its Variable,
 * then that variable's writable metadata, and yields null when any link is missing. Every setter
 * routes through VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction, so each edit enters the
 * undo history. The entries are registered in two option groups, the text and choice fields first
 * and the numeric fields second.
 */
using System;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class PropertyGridRulesCommonMetadata
	{
		/// <summary>
		/// Editable PG settings
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CodeModel.VariableModel))]
#pragma warning disable 414
		private static SimplePropertyGridPart m_VariableBrowserGridRules = new CommonMetadataRules();
#pragma warning restore 414

		/// <summary>
		/// Rule generator that registers all of its entries in its constructor; the static field
		/// above holds an instance of it.
		/// </summary>
		public class CommonMetadataRules : SimplePropertyGridRulesGenerator
		{
			/// <summary>
			/// Builds a reset action that writes UnsetValue into the given property through the
			/// same undo-aware helper the setters use, passing the same two true flags.
			/// </summary>
			Action<object> CreateResetPropertyDelegate<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop)
			{
				return o => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, o, ApplicationModel.Infrastructure.Document.PropertyDefinitionBase.UnsetValue, true, true);
			}

			/// <summary>
			/// Accepts every object; nothing in this class narrows writability.
			/// </summary>
			static bool CommonWritabilityPredicate(object obj) { return true; }

			/// <summary>
			/// Returns no sensitivity callback, so each Sensitive call below receives null for
			/// every property.
			/// </summary>
			static Func<object, Action, IDisposable> CreateSensitivityDelegate(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase prop)
			{
				return null;
			}

			public CommonMetadataRules()
			{
				// The first options object carries the string and option fields, each tagged with
				// a category string such as BINARY or COMMENT passed to the builder.
				Add<VariableModel>(new SimplePropertyGridOptions(
					MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
					.String(CommonMetadataProperties.TrueTextProperty, "BINARY", (object obj, string value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.TrueTextProperty, obj, value, true, true))
					.Readonly
					.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.TrueTextProperty))
					.Description(GT._("Associate text with TRUE"))
					.Build,
					MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
					.String(CommonMetadataProperties.FalseTextProperty, "BINARY", (object obj, string value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.FalseTextProperty, obj, value, true, true))
					.Readonly
					.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.FalseTextProperty))
					.Description(GT._("Associate text with FALSE"))
					.Build,
					MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
					.Description(CommonMetadataProperties.DescriptionProperty, (object obj, string value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.DescriptionProperty, obj, value, true, true), "COMMENT")
					.Readonly
					.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.DescriptionProperty))
					.Description(GT._("Suplementary descriptions"))
					.Build,
					MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
					.Option(CommonMetadataProperties.TimeZoneSource, x => m_TimeZoneSources,
									(object obj, string value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.TimeZoneSource, obj, value, true, true))
					.Readonly
					.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.TimeZoneSource))
					.Description(GT._("Source TimeZone defines which source has been used to set PLC time. All timezone conversions will use this information to compute exact times."))
					.Build
				),
					MakeSimplePropertyGridOptions(
						MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
						.Number(CommonMetadataProperties.DecimalPlaces, typeof(ushort),
							(object obj, ushort value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.DecimalPlaces, obj, value, true, true))
						.Readonly
						.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.DecimalPlaces))
						.Description(GT._("Number of digits displayed after decimal place."))
						.Build,
						MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
						.Number(CommonMetadataProperties.MinProperty, typeof(double),
							(object obj, double value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.MinProperty, obj, value, true, true))
						.Readonly
						.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.MinProperty))
						.Description(GT._("Recommended minimum value"))
						.Build,
						MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
						.Number(CommonMetadataProperties.MaxProperty, typeof(double),
							(object obj, double value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.MaxProperty, obj, value, true, true))
						.Readonly
						.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.MaxProperty))
						.Description(GT._("Recommended maximum value"))
						.Build,
						MetdataGroupBuilder((t, m) => (t as VariableModel)?.VariableModelParentOrSelf?.Variable?.GetMetadataWritable())
						.Number(CommonMetadataProperties.StepProperty, typeof(double),
							(object obj, double value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(CommonMetadataProperties.StepProperty, obj, value, true, true),
							(object obj, double value) =>
							{
								// The step validator reads the stored minimum and maximum from the
								// same target object that is being edited.
								double min = CommonMetadataProperties.MinProperty.Get(obj);
								double max = CommonMetadataProperties.MaxProperty.Get(obj);
								// A step larger than the span between them is rejected; for
								// example with min 2 and max 10 the span is 8, so a step of 8
								// passes and 9 returns a warning quoting the range 0 to 8.
								if(value > max - min)
								{
									return new System.ComponentModel.WarningException(SH.Format(GT._("Given value is out of allowed {0} to {1} range."), 0, max - min));
								}

								// Null signals that the value is acceptable.
								return null;
							})
						.Readonly
						.Sensitive(CreateSensitivityDelegate(CommonMetadataProperties.StepProperty))
						.Description(GT._("Recommended step value for UI element"))
						.Build
					)
				);
			}

			/// <summary>
			/// Fixed choices offered for the time-zone source field; the selected string is what
			/// the setter stores.
			/// </summary>
			static string[] m_TimeZoneSources = { "unknown", "utc", "plc" };
		}
	}
}
