/*
 * Registers property-grid validators that check whether the data point gadget chosen for an FBD
 * node or a variable model suits the type of the variable behind it, plus two validators for state
 * mappings. Each default-gadget validator is bound to one gadget definition and one type predicate
 * from PropertyGridRulesValidationDpTableGadget. When validating, it ignores any other gadget
 * value, works out the variable type from the target, and lets the predicate decide between OK and
 * an unsupported-value error. All validators are static readonly fields created once with the
 * class and exported through MEF, with metadata for FbdNode and VariableModel in the default
 * validator group.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View {
	/// <summary>
	/// Holds no callable members; its only job is to own the exported validator instances, so
	/// adding a gadget means adding another exported field with the same three attributes.
	/// </summary>
	internal static class PropertyGridRulesValidationVariableBrowser {
		#region Defaults
		
		/// <summary>
		/// Pairs one gadget definition with one type predicate, so each gadget gets its own
		/// validator instance instead of one validator switching over all gadgets.
		/// </summary>
		private class DefaultGadgetVariableTypeValidator : PropertyValueValidatorBase<DpTableGadgetDefinition> {
			/// <summary>
			/// The single gadget this instance judges; Validate returns Ignored for every other
			/// value.
			/// </summary>
			private DpTableGadgetDefinition m_TargetDefinition;
			/// <summary>
			/// Receives the resolved variable type, which can be null when the target is of another
			/// kind or its reference does not lead to a Variable, so predicates must accept null.
			/// </summary>
			private Func<Type, bool> m_TypePredicate;
			
			/// <summary>
			/// Returns true because Validate cannot decide without the target: the same gadget is
			/// valid or invalid depending on the variable type of the node or model being edited.
			/// </summary>
			public override bool CaresAboutTarget {
				get {
					return true;
				}
			}
			/// <summary>
			/// Binds the validator to the DataPointType_Internal property, so it runs on values of
			/// that property.
			/// </summary>
			public DefaultGadgetVariableTypeValidator(
			DpTableGadgetDefinition targetDefinition, Func<Type, bool> typePredicate
			)
			: base(ScadaTemporaryProperties.DataPointType_Internal) {
				m_TargetDefinition  = targetDefinition;
				m_TypePredicate     = typePredicate;
			}
			
			/// <inheritdoc />
			public override ValidationResult Validate(object target, DpTableGadgetDefinition value) {
				// All exported instances see the same property value, so this filter lets exactly
				// the instance built for that gadget answer. For example, when AnalogInput is
				// selected, the AlarmPoint instance returns Ignored and the AnalogInput instance
				// applies AnalogGadgetPredicate.
				if(value != m_TargetDefinition) return ValidationResult.Ignored;
				
				#region Get Variable Type
				
				// Stays null if the target is neither an FbdNode nor a VariableModel, and that
				// null is still handed to the predicate.
				Type variableType = null;
				
				// An FBD node takes its type either from a referenced element or, when it has no
				// reference, from GetVariableType on the node itself.
				if(target is FbdNode) {
					FbdNode bdNode = (FbdNode)target;
					
					// With a reference present, GetVariableType is not consulted even if the
					// referenced element turns out not to be a Variable; the type then remains
					// null.
					if(bdNode.VariableRef != null) {
						Variable variable = bdNode.VariableRef.Element as Variable;
						
						if(variable != null) variableType = variable.Type;
					}
					else variableType = bdNode.GetVariableType();
				}
				else if (target is VariableModel) {
					// The as cast yields null when the model's type is not a compiler STLib Type,
					// again leaving the predicate to handle null.
					variableType = ((VariableModel)target).Type as Type;
				}
				
				#endregion
				
				#region Test Variable Type
				// The predicate is the whole type rule; the code above only gathers its input.
				if(m_TypePredicate(variableType)) return ValidationResult.OK;
				#endregion
				
				// Any predicate rejection ends here, and the error carries the gadget name so the
				// message points at the chosen gadget rather than at the variable.
				return HmiTemplateValidationErrors.CreateUnsupportedValueError(value.Name);
			}
		}
		
		
		/// <summary>
		/// One exported instance per gadget definition; the pairs below differ only in the
		/// definition and the predicate passed to the constructor.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_AlarmPointDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.AlarmPoint          , PropertyGridRulesValidationDpTableGadget.AlarmPointGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_AlarmStatusDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.AlarmStatus         , PropertyGridRulesValidationDpTableGadget.AlarmStatusGadgetPredicate);
		
		
		/// <summary>
		/// AnalogInput and AnalogOutput share AnalogGadgetPredicate, so both directions accept the
		/// same variable types.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_AnalogInputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.AnalogInput         , PropertyGridRulesValidationDpTableGadget.AnalogGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_AnalogOutputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.AnalogOutput        , PropertyGridRulesValidationDpTableGadget.AnalogGadgetPredicate);
		
		
		/// <summary>
		/// Input and output gadgets share a predicate here as well, as they do for the string,
		/// date-time and time-span pairs below.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_DigitalInputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.DigitalInput        , PropertyGridRulesValidationDpTableGadget.DigitalGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_DigitalOutputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.DigitalOutput       , PropertyGridRulesValidationDpTableGadget.DigitalGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_StringInputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.StringInput         , PropertyGridRulesValidationDpTableGadget.StringGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_StringOutputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.StringOutput        , PropertyGridRulesValidationDpTableGadget.StringGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_DateTimeInputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.DateTimeInput       , PropertyGridRulesValidationDpTableGadget.DateTimeGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_DateTimeOutputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.DateTimeOutput      , PropertyGridRulesValidationDpTableGadget.DateTimeGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_TimeSpanInputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.TimeSpanInput       , PropertyGridRulesValidationDpTableGadget.TimeSpanGadgetPredicate);
		
		
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_TimeSpanOutputDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.TimeSpanOutput      , PropertyGridRulesValidationDpTableGadget.TimeSpanGadgetPredicate);
		
		
		/// <summary>
		/// The TPG gadget has its own predicate and no input/output pair.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly PropertyValueValidatorBase<DpTableGadgetDefinition> m_TPGDefaultGadget
		= new DefaultGadgetVariableTypeValidator(DpTableGadgetDefinitions.Tpg                 , PropertyGridRulesValidationDpTableGadget.TPGGadgetPredicate);
		#endregion
		
		/// <summary>
		/// Checks the StateMappings property by passing only the value to ValidateStates; the
		/// lambda ignores the target, so the result does not depend on the node or model being
		/// edited.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly ValidatorImplementation<StateMappings<ScadaStateMapping>> m_StateMappings_StatesValidator
		=	new ValidatorImplementation<StateMappings<ScadaStateMapping>>(
		ScadaTemporaryProperties.StateMappings
		, (target, value) =>
		PropertyGridRulesValidationDpTableGadget.ValidateStates(value), false
		);
		
		/// <summary>
		/// Applies the same ValidateStates check to the separate TpgStateMappings property, so
		/// ordinary and TPG mappings obey identical state rules.
		/// </summary>
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(FbdNode), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		[PropertyValueValidatorMetadata(typeof(VariableModel), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly ValidatorImplementation<StateMappings<ScadaStateMapping>> m_TpgStateMappings_StatesValidator
		=	new ValidatorImplementation<StateMappings<ScadaStateMapping>>(
		ScadaTemporaryProperties.TpgStateMappings
		, (target, value) =>
		PropertyGridRulesValidationDpTableGadget.ValidateStates(value), false
		);
	}
}
