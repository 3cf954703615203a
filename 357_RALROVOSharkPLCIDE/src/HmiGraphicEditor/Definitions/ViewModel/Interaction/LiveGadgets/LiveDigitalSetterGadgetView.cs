/*
 * Shows the current state of a state-mapped variable and, on click, writes the value of the next
 * state in mapping order, wrapping from the last state back to the first. InitializeView layers a
 * border, a background, an optional image and a switch view, and a state evaluator drives that
 * switch view. Each state's panel is wrapped with the action that moves to the following state,
 * and the unknown-value state gets the forbidden action.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	using RALROVO.Core.Utility;
	using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
	using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

	public sealed class LiveDigitalSetterGadgetView : LiveStateMappedGadgetViewBase
	{
		private IStateEvaluator<LiveSwitchView, String> m_StateEvaluator;

		public LiveDigitalSetterGadgetView(GadgetBase definition, Object parent, HmiCommissioningContext context)
			: base(definition, parent, context)
		{
			this.InitializeView();
		}

		/// <summary>
		/// Looks the resource up from the definition's source property on every access.
		/// </summary>
		public HmiImageResource ImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.SourceProperty.Get(this.Definition));


		public override void Dispose()
		{
			base.Dispose();
			DisposeHelpers.Cleanup(ref m_StateEvaluator);
		}

		protected override void InitializeView()
		{

			var container = new LayoutPanelView
			{
				MetadataTooltip = this.Tooltip,
				Width = this.Width,
				Height = this.Height,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};

			var border = new RectangleView
			{
				Fill = LiveGadgetBaseView.GetBrush(this.BorderColor),
				Width = this.Width,
				Height = this.Height,
				CornerRadius = this.CappedCornerRadius
			};

			var background = new RectangleView
			{
				Fill = LiveGadgetBaseView.GetBrush(this.Background),
				Width = this.ContentWidth,
				Height = this.ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				CornerRadius = this.ContentCappedCornerRadius
			};

			container.AddChildren(border, background);

			//size and alignment are updated in update image size to parent container width 
			//switch view size are image size
			//therefore image size gets updated initially
			var imageResource = this.ImageResource;
			// The image is added only when a resource is found for the source property.
			if(imageResource != null)
			{
				var image = new ImageView()
				{
					HorizontalAlignment = this.ImageHorizontalAlignment,
					VerticalAlignment = this.ImageVerticalAlignment,
					ImageStretch = this.Stretch.IsStretch(),
					Source = imageResource.Source,
					ShowAlternateText = false
				};
				LiveGadgetBaseView.UpdateImageSize(image, this.ContentWidth, this.ContentHeight, imageResource, this.Stretch, ImageRotation.Degrees0);
				container.AddChild(image);
			}

			// The unknown and default state ids come back through out parameters from building the
			// states, so these are filled before the switch view is constructed.
			var switchView = new LiveSwitchView(this.CreateSwitchStates(out String unknownValueState, out String defaultState), unknownValueState, defaultState)
			{
				Width = this.ContentWidth,
				Height = this.ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};

			// The evaluator sets the switch view's State to the state id matching the segment's
			// value.
			this.m_StateEvaluator = StateEvaluatorFactory.Create(this.StateMappings, this.Segment, switchView,
					(target, value) => target.State = value
					);

			container.AddChild(switchView);
			this.View = container;
		}

		private IEnumerable<LiveSwitchView.SwitchState> CreateSwitchStates(out String unknownValueState, out String defaultState)
		{
			var states = new List<LiveSwitchView.SwitchState>();
			unknownValueState = null;
			defaultState = null;

			var stateActions = this.CreateStateActions();

			foreach(var mapping in this.StateMappings)
			{
				var state = StateMappingHelper.GetStateId(mapping, this.VariableType);
				// Any state id without an entry in the dictionary falls back to the forbidden
				// action.
				IVariableAction action = stateActions.ContainsKey(state) ? stateActions[state] : VariableActionFactory.Forbidden;
				if(mapping.IsUnknownValue)
				{
					unknownValueState = state;
				}
				if(mapping.IsDefaultState)
				{
					defaultState = state;
				}

				states.Add(new LiveSwitchView.SwitchState()
				{
					StateId = state,
					ViewFactory = () => this.CreateStateView(mapping, action)
				});
			}
			return states;
		}

		/// <summary>
		/// Maps each state id to the action applied when that state is clicked. With states A, B
		/// and C, the result is A→B, B→C and C→A, and a single state maps to itself. With no
		/// non-unknown states the loop never runs, so the modulo is never taken with a zero length.
		/// </summary>
		private Dictionary<String, IVariableAction> CreateStateActions()
		{
			HmiGraphicStateMapping unknownValueMapping = null;
			// The filter records the unknown-value mapping as a side effect while ToArray
			// enumerates; if there are several, the last one is kept.
			var readyMappings = this.StateMappings.Where(m => { if(m.IsUnknownValue) { unknownValueMapping = m; return false; } return true; }).ToArray();
			var resultMappings = new Dictionary<String, IVariableAction>(readyMappings.Length + 1);
			if(unknownValueMapping != null)
			{
				// Clicking while the value is unknown gets the forbidden action rather than a
				// transition.
				resultMappings[StateMappingHelper.GetStateId(unknownValueMapping, this.VariableType)] = VariableActionFactory.Forbidden;
			}

			for(int i = 0; i < readyMappings.Length; i++)
			{
				var current = StateMappingHelper.GetStateId(readyMappings[i], this.VariableType);
				var nextMapping = readyMappings[(i + 1) % readyMappings.Length];
				// Indexer assignment means that, for duplicate state ids, the later mapping's
				// action replaces the earlier one.
				resultMappings[current] = VariableActionFactory.CreateMappingAction(this.Segment, nextMapping);
			}

			return resultMappings;
		}

		private IHmiElementView CreateStateView(HmiGraphicStateMapping mapping, IVariableAction action)
		{
			// The panel's click runs the action that writes the next state's value.
			return new InteractionWrapper(this.CreateStatePanel(mapping), action);
		}
	}
}
