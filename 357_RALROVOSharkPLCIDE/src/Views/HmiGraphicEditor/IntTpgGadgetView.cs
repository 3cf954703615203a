/*
 * Builds the integer "tpgint" gadget view: a layout panel that carries a set-value action and an
 * integer state evaluator. InitializeView creates the action, runs base initialization, then
 * derives linked variables from the gadget's Variable property and state definitions from its
 * state mappings. Property-change notifications rerun only the matching update step. GetHmiData
 * copies references from the link arrays filled by UpdateVariables into the evaluator and action,
 * and LinkedVariables enumerates those same arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public class IntTpgGadgetView: StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
	{

		/// <summary>
		/// Reads and writes the mapping stored on the wrapped item, so it is null when none has
		/// been set.
		/// </summary>
		public HmiGraphicIntTPGStateMappings StateMappings
		{
			get { return GadgetProperties.IntTpgStatesMappingProperty.Get(WrappedItem); }
			private set { GadgetProperties.IntTpgStatesMappingProperty.Set(WrappedItem, value); }
		}

		protected override bool ValueVisible
		{
			get { return GadgetProperties.ValueVisibleProperty.Get(WrappedItem); }
			set { GadgetProperties.ValueVisibleProperty.Set(WrappedItem, value); }
		}

		/// <summary>
		/// Starts from a new gadget named "tpgint", the same name later assigned to the layout
		/// panel.
		/// </summary>
		public IntTpgGadgetView(object parent)
			: this(new GadgetBase("tpgint"), parent)
		{
		}

		public IntTpgGadgetView(GadgetBase gadgetBase, object parent)
			: base(gadgetBase, parent)
		{ }

		protected override void InitializeView()
		{
			// The action is created before base initialization and kept for the view's lifetime;
			// later name changes retitle this same instance.
			m_Part_SetValueAction = CreateTpgSetValueAction();
			m_Part_SetValueAction.Title = Name;

			base.InitializeView();

			UpdateVariables();
			UpdateLocalStateMappings();
			// The as-cast falls back to DefaultWithoutImages both when no local copy exists and
			// when the local copy is of another mapping type.
			UpdateStateDefinitions(LocalStateMappings as HmiGraphicIntTPGStateMappings ?? HmiGraphicIntTPGStateMappings.DefaultWithoutImages);

			m_Part_LayoutPanel.GadgetName = "tpgint";
			m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_SetValueAction);
			View = m_Part_LayoutPanel;
		}

		protected virtual TpgSetValueActionBase CreateTpgSetValueAction()
		{
			return new TpgIntSetValueAction();
		}

		/// <summary>
		/// The cast requires the action to be a TpgIntSetValueAction, so an override of
		/// CreateTpgSetValueAction returning another type must also override this method or it
		/// throws InvalidCastException.
		/// </summary>
		protected virtual void UpdateStateDefinitions(HmiGraphicIntTPGStateMappings stateMappings)
		{
			var stateDefinitions = stateMappings.GetHmiData();
			((TpgIntSetValueAction) m_Part_SetValueAction).StateDefinitions = stateDefinitions;
		}

		protected override void UpdateLocalStateMappings()
		{
			var stateMappings = StateMappings;
			// Clones the content so edits to the local copy do not reach the mapping stored on the
			// wrapped item.
			LocalStateMappings = stateMappings == null
				? null
				: new HmiGraphicIntTPGStateMappings(HmiGraphicStateMappings.CloneContent(stateMappings));
		}

		protected override string GetStateId(IStateMapping stateMapping)
		{
			return stateMapping.GetStateId(Compiler.STLib.ElementaryType.Int, false);
		}

		public override HmiElement GetHmiData()
		{
			// Each reference is cleared before searching so a stale reference never survives an
			// export. The first link whose offset data is correct wins: with three out links where
			// only the second is correct, that link's Uri is used.
			m_Part_StateEvaluator.VariableReference = null;
			if (m_OutVariable != null)
				foreach (var variable in m_OutVariable)
					if (variable.OffsetData != null && variable.OffsetData.IsCorrect)
					{
						m_Part_StateEvaluator.VariableReference = variable.Uri;
						break;
					}

			m_Part_SetValueAction.SchedulesVarRef = null;
			if (m_TpgValueVariable != null)
				foreach (var variable in m_TpgValueVariable)
					if (variable.OffsetData != null && variable.OffsetData.IsCorrect)
					{
						m_Part_SetValueAction.SchedulesVarRef = variable.Uri;
						break;
					}

			// The exceptions link is a single variable, so it is checked directly instead of by a
			// loop.
			if (m_ExceptionsVariable != null && m_ExceptionsVariable.OffsetData != null && m_ExceptionsVariable.OffsetData.IsCorrect)
			{
				m_Part_SetValueAction.ExceptionsVarRef = m_ExceptionsVariable.Uri;
			}
			else
			{
				m_Part_SetValueAction.ExceptionsVarRef = null;
			}

			m_Part_SetValueAction.DefaultVarRef = null;
			if (m_DefaultValueVariable != null)
				foreach (var variable in m_DefaultValueVariable)
					if (variable.OffsetData != null && variable.OffsetData.IsCorrect)
					{
						m_Part_SetValueAction.DefaultVarRef = variable.Uri;
						break;
					}

			return m_Part_LayoutPanel.WrappedItem;
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// Keeps the action title in step with the gadget name.
			if (propertyName.Equals(GadgetProperties.NameProperty.Name))
				m_Part_SetValueAction.Title = Name;

			if (propertyName.Equals(GadgetProperties.IntTpgStatesMappingProperty.Name))
			{
				// Definitions come from the stored mappings or the default, and the local copy is
				// refreshed afterwards.
				UpdateStateDefinitions(StateMappings ?? HmiGraphicIntTPGStateMappings.DefaultWithoutImages);
				UpdateLocalStateMappings();
			}

			if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
				UpdateVariables();

			if (propertyName.Equals(GadgetProperties.ValueVisibleProperty.Name))
				RaisePropertyChanged(nameof(ValueVisible));
		}

		protected virtual void UpdateVariables()
		{
			// All five links are cleared first, so removing the bound variable leaves no derived
			// links behind.
			m_TpgValueVariable = null;
			m_OutVariable = null;
			m_ExceptionsVariable = null;
			m_DefaultValueVariable = null;
			m_TpgVariable = null;

			var transpGeneratorVariable = GadgetProperties.VariableProperty.Get(WrappedItem);

			if (transpGeneratorVariable != null)
			{
				// The bound variable keeps its own property and a false flag, while every derived
				// link below gets a prefixed name and a true flag.
				m_TpgVariable = new LinkedVariable(GadgetProperties.VariableProperty, transpGeneratorVariable, false);

				m_TpgValueVariable = HmiExportConstants.CreateTpgValueVariableLinks(transpGeneratorVariable)
					.Select(l =>
						new LinkedVariable(GadgetProperties.TpgValueLinkProperty, $"tpgValue_{l.PathPreview}", l, true)).ToArray();

				var exceptionsLink = HmiExportConstants.CreateTpgExceptionsVariablePath(transpGeneratorVariable);
				// The exceptions path may be absent, in which case no exceptions link exists.
				if (exceptionsLink != null) {
					m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty, $"exceptions_{exceptionsLink.PathPreview}", exceptionsLink, true);
				}

				m_OutVariable = HmiExportConstants.CreateTpgOutVariableLinks(transpGeneratorVariable)
					.Select(l =>
						new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, $"out_{l.PathPreview}", l, true)).ToArray();

				m_DefaultValueVariable = HmiExportConstants.CreateTpgDefaultValueVariableLinks(transpGeneratorVariable)
					.Select(l =>
						new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty, $"defaultValue_{l.PathPreview}", l, true)).ToArray();
			}
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			// Without local mappings, the default state is the id of a value mapping for 0.
			if (m_LocalStateMappings == null)
			{
				return new IntStateEvaluator
				{
					DefaultState = new HmiGraphicStateMapping
					{
						MappingType = StateMappingType.Value,
						Value = 0
					}.GetStateId(Compiler.STLib.ElementaryType.Int, false),
				};
			}

			return new IntStateEvaluator
			{
				DefaultState = m_LocalStateMappings.GetDefaultStateMapping().GetStateId(Compiler.STLib.ElementaryType.Int, false),
			};
		}

		public override IEnumerable<RelatedFileInfo> RelatedFiles
		{
			get
			{
				foreach (var file in base.RelatedFiles)
					yield return file;

				// Adds each mapping's image source, and OfType drops any null results from Create.
				var stateMappings = StateMappings;
				if (stateMappings != null)
					foreach (var file in stateMappings.Select(mapping =>
							RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.IntTpgStatesMappingProperty))
						.OfType<RelatedFileInfo>())
						yield return file;
			}
		}

		/// <summary>
		/// Yields the bound variable first, then the value, exceptions, out and default-value
		/// links, in that order.
		/// </summary>
		public IEnumerable<LinkedVariable> LinkedVariables
		{
			get
			{
				if (m_TpgVariable != null)
					yield return m_TpgVariable;

				if (m_TpgValueVariable != null)
					foreach (var variable in m_TpgValueVariable)
						yield return variable;

				if (m_ExceptionsVariable != null) {
					yield return m_ExceptionsVariable;
				}

				if (m_OutVariable != null)
					foreach (var variable in m_OutVariable)
						yield return variable;

				if (m_DefaultValueVariable != null)
					foreach (var variable in m_DefaultValueVariable)
						yield return variable;
			}
		}

		/// <summary>
		/// Shared by the state-definition, title and export steps; assigned only in InitializeView.
		/// </summary>
		protected TpgSetValueActionBase m_Part_SetValueAction;

		/// <summary>
		/// Link fields rebuilt together by UpdateVariables; each is null until a variable is bound.
		/// </summary>
		protected LinkedVariable m_ExceptionsVariable;
		protected LinkedVariable m_TpgVariable;
		protected LinkedVariable[] m_OutVariable;
		protected LinkedVariable[] m_TpgValueVariable;
		protected LinkedVariable[] m_DefaultValueVariable;
	}
}
