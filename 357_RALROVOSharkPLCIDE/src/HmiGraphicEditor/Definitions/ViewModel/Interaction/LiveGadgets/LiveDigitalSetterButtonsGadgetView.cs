/*
 * Builds the live view for a row or column of setter buttons, one button per state mapping, each
 * able to switch between a matched look and an unmatched look. InitializeView stacks three layers:
 * a border rectangle, an inner background and a canvas of switches. It then creates a state
 * evaluator whose callback, DispatchStateChange, shows the matched panel on the switch keyed by
 * the evaluated state and the unmatched panel on every other switch. PlacementState is a mutable
 * cursor that splits the content length left after separators into equal buttons and gives spare
 * pixels to the first buttons; CreateSeparator advances the same cursor. Only the unmatched panel
 * is wrapped with the action built from its mapping.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using FontFamily = System.Windows.Media.FontFamily;
using GadgetProperties = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties;
using Math = System.Math;
using RALROVO.Core.Utility;


namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class LiveDigitalSetterButtonsGadgetView : LiveStateMappedGadgetViewBase
    {
		public const string KnownValue = "(KNOWN_VALUE)";
		public const string DefaultValue = "(DEFAULT_VALUE)";
		/// <summary>
		/// State id of each switch's inactive entry; DispatchStateChange assigns it to every switch
		/// that does not match the evaluated state.
		/// </summary>
		private const string UnmatchedState = "";

		/// <summary>
		/// Keyed by the state id from StateMappingHelper.GetStateId and filled by CreateSwitch;
		/// when two mappings share an id, only the last switch stays reachable from
		/// DispatchStateChange.
		/// </summary>
		private Dictionary<string, LiveSwitchView> m_StateSwitches;
		private IStateEvaluator<LiveDigitalSetterButtonsGadgetView, string> m_StateEvaluator;


		public LiveDigitalSetterButtonsGadgetView(GadgetBase definition,  object parent, HmiCommissioningContext context)
			: base(definition, parent, context)
		{
			InitializeView();
		}


		//
		// Properties
		//

		public override int CappedBorderThickness => Math.Min(BorderThickness,
															Math.Min(Orientation ? Width / Math.Max(1, StateCount) : Width,
																	 Orientation ? Height : Height / Math.Max(1, StateCount)));

		/// <summary>
		/// Caps the radius to one segment, where the length along the arrangement axis is split by
		/// StateCount (at least 1, so zero states never divides by zero); e.g. horizontal,
		/// ContentWidth 120, ContentHeight 30, 3 states gives min(CornerRadius, min(40, 30)).
		/// </summary>
		public override int CappedCornerRadius => Math.Min(CornerRadius,
														   Math.Min(Orientation ? ContentWidth / Math.Max(1, StateCount) : ContentWidth,
																	Orientation ? ContentHeight : ContentHeight / Math.Max(1, StateCount)));

		/// <summary>
		/// True arranges buttons side by side, as CalculatePlacementState and GetNextPlacement read
		/// it.
		/// </summary>
		public bool Orientation => GadgetProperties.OrientationProperty.Get(Definition);

		public int SeparatorThickness => GadgetProperties.SeparatorThicknessProperty.Get(Definition);

		/// <summary>
		/// Shrinks the radius by half the border so the inner background follows the border curve,
		/// floored at zero; e.g. capped radius 10 with border 4 gives 8.
		/// </summary>
		public int InnerCornerRadius => Math.Max(0, CappedCornerRadius - BorderThickness / 2);

		public int StateCount => StateMappings?.Count ?? 0;

		/// <summary>
		/// One separator between each adjacent pair of buttons, and none when the thickness is
		/// zero.
		/// </summary>
		public int SeparatorCount => SeparatorThickness > 0 ? Math.Max(0, StateCount - 1) : 0;


		//
		// User Interface
		//

        public override void Dispose()
        {
            base.Dispose();

			// Releases the evaluator so its callback no longer reaches this view's switches.
			DisposeHelpers.Cleanup(ref m_StateEvaluator);
        }


		/// <summary>
		/// The evaluator is created after CreateSwitches so m_StateSwitches is filled before its
		/// callback can run DispatchStateChange.
		/// </summary>
		protected override void InitializeView()
		{
			//
			// Instantiating the parent layout-panel
			//
			LayoutPanelView layout = new LayoutPanelView
			{
				Width = Width,
				Height = Height,
			};

			//
			// Instantiating the border
			// 
			RectangleView borderView = new RectangleView
			{
				Fill = GetBrush(BorderColor),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				CornerRadius = CappedCornerRadius,
			};

			//
			// Instantiating the background
			// 
			RectangleView backgroundView = new RectangleView
			{
				Fill = GetBrush(Background),
				Width = ContentWidth,
				Height = ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				CornerRadius = InnerCornerRadius,
			};

			//
			// Instantiating the switches
			// 
			IHmiElementView switchesView = CreateSwitches(StateMappings);


			//
			// Adding the children to the parent
			//
			layout.AddChildren(borderView, backgroundView, switchesView);

			//
			// Instantiating the state evaluator
			//
			m_StateEvaluator = StateEvaluatorFactory.Create(StateMappings,
															Segment,
															this,
															(target, value) => target.DispatchStateChange(value));

			View = layout;
		}


		/// <summary>
		/// Sets every switch, so at most one button shows its matched panel; a state matching no
		/// key leaves all buttons unmatched.
		/// </summary>
		private void DispatchStateChange(string state)
		{
			foreach (var keyValuePair in m_StateSwitches)
			{
				keyValuePair.Value.State = keyValuePair.Key == state
					? state
					: UnmatchedState;
			}
		}


		private IHmiElementView CreateSwitches(HmiGraphicStateMappings mappings)
		{
			// Rebuilt on each call, so only the switches of the latest layout are dispatched to.
			m_StateSwitches = new Dictionary<string, LiveSwitchView>(mappings.Count);
			CanvasView canvassView = new CanvasView
			{
				Width = ContentWidth,
				Height = ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
			};

			var fill = GetBrush(BorderColor);
			// A mutable struct held in a local so GetNextPlacement and CreateSeparator (by ref)
			// advance the same cursor.
			var info = CalculatePlacementState(Orientation);
			int separators = SeparatorCount;
			int i = 0;
			foreach (var mapping in mappings)
			{
				// The index is read before incrementing, so the first button gets index 0 and the
				// first-corner mask.
				var placement = info.GetNextPlacement(i, StateCount, InnerCornerRadius, Orientation);
				++i;

				var switchView = CreateSwitch(placement, mappings, mapping);
				canvassView.AddChild(switchView);

				// The countdown stops after StateCount - 1 separators, so none follows the last
				// button.
				if (separators > 0)
				{
					var separator = CreateSeparator(ref info, fill, Orientation);
					canvassView.AddChild(separator);
					--separators;
				}
			}

			return canvassView;
		}


		private LiveSwitchView CreateSwitch(Placement placement, HmiGraphicStateMappings mappings, HmiGraphicStateMapping targetMapping)
		{
			string targetStateId = StateMappingHelper.GetStateId(targetMapping, VariableType);
			var matchedEntry = new LiveSwitchView.SwitchState
			{
				StateId = targetStateId,
				ViewFactory = () => CreateMatchedPanel(placement, targetMapping)
			};

			var unmatchedEntry = new LiveSwitchView.SwitchState
			{
				StateId = UnmatchedState,
				ViewFactory = () => CreateUnmatchedPanel(placement, targetMapping)
			};

			// Each switch holds exactly two entries: the matched panel under the mapping's state
			// id and the clickable unmatched panel.
			LiveSwitchView view = new LiveSwitchView(new[] { matchedEntry, unmatchedEntry },
													 UnmatchedState,
													 UnmatchedState)
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Left = placement.X,
				Top = placement.Y,
				Width = placement.Width,
				Height = placement.Height,
			};
	
			// Indexer assignment, so a duplicate state id replaces the earlier switch here instead
			// of throwing.
			m_StateSwitches[targetStateId] = view;
			return view;
		}


		/// <summary>
		/// The background is drawn only when the mapping's color converts and is not fully
		/// transparent; otherwise the gadget background underneath shows through.
		/// </summary>
		private IHmiElementView CreateMatchedPanel(in Placement placement, HmiGraphicStateMapping mapping)
		{
			LayoutPanelView layoutView = new LayoutPanelView
			{
				Width = placement.Width,
				Height = placement.Height,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};

			//
			// Create the background
			//
			if (TryConvertColor(mapping.BackgroundColor) is Color color
				&& color.A > 0)
			{
				var view = new RectangleView
				{
					Fill = GetBrush(color),
					CornerRadius = placement.CornerRadius,
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Stretch,
				};

				// The mask limits rounding to the outer corners of the first and last buttons, so
				// inner edges stay square.
				view.SetCornerRadiusMask(placement.CornerRadiusMask);
				layoutView.AddChild(view);
			}


			//
			// Create the content
			//
			var contentView = CreateContent(placement, mapping);
			layoutView.AddChild(contentView);

			return layoutView;
		}


		/// <summary>
		/// Uses the gadget background, and unlike the matched panel it is wrapped with the
		/// mapping's action, so interaction is attached only to buttons that do not show the
		/// current state.
		/// </summary>
		private IHmiElementView CreateUnmatchedPanel(Placement placement, HmiGraphicStateMapping mapping)
		{
			LayoutPanelView layoutView = new LayoutPanelView
			{
				Width = placement.Width,
				Height = placement.Height,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};

			//
			// Create the background
			//
			var backgroundView = new RectangleView
			{
				Fill = GetBrush(Background),
				CornerRadius = placement.CornerRadius,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
			};

			backgroundView.SetCornerRadiusMask(placement.CornerRadiusMask);
			layoutView.AddChild(backgroundView);

			//
			// Create the content
			//
			var contentView = CreateContent(placement, mapping);
			layoutView.AddChild(contentView);


			//
			// Create the interactivity wrapper
			//
			IVariableAction action = VariableActionFactory.CreateMappingAction(Segment, mapping);

			//
			// Provide the complete UI
			//
			return new InteractionWrapper(layoutView, action);
		}
		
		
		/// <summary>
		/// Prefers the mapping's image when its resource resolves; a missing source or unresolved
		/// resource falls back to a text block.
		/// </summary>
		private IHmiElementView CreateContent(Placement placement, HmiGraphicStateMapping mapping)
		{
			if (mapping.ImageSource != null)
			{
				var resource = HmiResourcesManager.Current.GetImageResource(mapping.ImageSource);

				if (resource != null)
				{
					ImageView view = new ImageView
					{
						HorizontalAlignment = ImageHorizontalAlignment,
						VerticalAlignment = ImageVerticalAlignment,
						ImageStretch = GadgetImageStretchHelpers.IsStretch(Stretch),
						Source = resource.Source,
						ShowAlternateText = false
					};

					UpdateImageSize(view, placement.Width, placement.Height, resource, Stretch, ImageRotation.Degrees0);
					return view;
				}
			}

			// The mapping's foreground overrides the gadget Foreground only when it converts to a
			// color.
			Color color = TryConvertColor(mapping.ForegroundColor) is Color overrideColor
				? overrideColor
				: Foreground;

			return new TextBlockView
			{
				Text = mapping.Text,
				HorizontalAlignment = HorizontalAlignment,
				VerticalAlignment = VerticalAlignment,
				Color = GetBrush(color),
				FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(mapping.FontFamily ?? FontFamily),
				FontSize = mapping.FontSize,
				FontWeight = mapping.Bold ? FontWeights.Bold : FontWeights.Normal,
				FontStyle = mapping.Italic ? FontStyles.Italic : FontStyles.Normal,
			};
		}


		/// <summary>
		/// Drawn in the border brush at the cursor position, and it moves the cursor by the
		/// separator thickness along the arrangement axis so the next button starts after it.
		/// </summary>
		private RectangleView CreateSeparator(ref PlacementState info, Brush fill, bool isHorizontal)
		{
			var view = new RectangleView
			{
				Left = info.X,
				Top = info.Y,
				Fill = fill
			};

			if (isHorizontal)
			{
				view.Width = SeparatorThickness;
				view.Height = info.Height;
				info.X += SeparatorThickness;
			}
			else
			{
				view.Width = info.Width;
				view.Height = SeparatorThickness;
				info.Y += SeparatorThickness;
			}

			return view;
		}


		/// <summary>
		/// Splits the length left after separators evenly and keeps the remainder as Overlap; e.g.
		/// ContentWidth 101, 3 states, thickness 2: total 4, width 97 / 3 = 32, overlap 101 - 4 -
		/// 96 = 1.
		/// </summary>
		private PlacementState CalculatePlacementState(bool arrangeSwitchesHorizontally)
		{
			int totalSeparatorLength = SeparatorCount * SeparatorThickness;
			// Returning early avoids dividing by zero below when there are no mappings.
			if (StateCount == 0)
				return new PlacementState(0, 0, 0);
			if (arrangeSwitchesHorizontally)
			{
				int buttonWidth = Math.Max(0, ContentWidth - totalSeparatorLength) / StateCount;
				int buttonHeight = Math.Max(0, ContentHeight);
				int overlap = ContentWidth - totalSeparatorLength - StateCount * buttonWidth;

				return new PlacementState(buttonWidth, buttonHeight, overlap);
			}
			else
			{
				int buttonWidth = Math.Max(0, ContentWidth);
				int buttonHeight = Math.Max(0, ContentHeight - totalSeparatorLength) / StateCount;
				int overlap = ContentHeight - totalSeparatorLength - StateCount * buttonHeight;

				return new PlacementState(buttonWidth, buttonHeight, overlap);
			}
		}


		//
		// Utilities
		//

		private struct PlacementState
        {
            public PlacementState(int width, int height, int overlap)
            {
				Width = width;
				Height = height;
				Overlap = overlap;
				X = 0;
				Y = 0;
            }

			public int Width;
			public int Height;
			public int Overlap;
			public int X;
			public int Y;

			/// <summary>
			/// Mutates this struct, so it must be called on a variable, not a copy, for the cursor
			/// to advance.
			/// </summary>
			public Placement GetNextPlacement(int index, int totalCount, int cornerRadius, bool isHorizontal)
            {
				//
				// Obtain a placement according to the remaining space
				//
				var placement = new Placement(Width,
											  Height,
											  X,
											  Y,
											  GetCornerRadius(index, totalCount, cornerRadius),
											  GetCornerRadiusMask(index, totalCount, isHorizontal));

				//
				// prepare this placement info structure
				// for the next element
				//
				if (Overlap > 0)
				{
					if (isHorizontal)
					{
						placement.Width++;
						placement.X++;
					}
					else
					{
						placement.Height++;
						placement.Y++;
					}
					--Overlap;
				}

				if (isHorizontal)
					X += placement.Width;
				else
					Y += placement.Height;
				

				//
				// Return the calculated position
				//
				return placement;
			}


			/// <summary>
			/// Index 0 and count - 1 are both true for a single button, which therefore gets the
			/// full radius.
			/// </summary>
			private static int GetCornerRadius(int index, int count, int cornerRadius)
			{
				//
				// Only boundary buttons have
				// rounded corners (not rectangular)
				//
				return (index == 0) || (index == count - 1)
					? cornerRadius
					: 0;
			}


			private static string GetCornerRadiusMask(int index, int count, bool isHorizontal)
			{
				//
				// If the container is divided into two or
				// more segments....
				// 
				if (count > 1)
				{
					if (index == 0)
						return isHorizontal ? m_HorizontalMask_First : m_VerticalMask_First;
					else if (index == count - 1)
						return isHorizontal ? m_HorizontalMask_Last : m_VerticalMask_Last;
				}

				return string.Empty;
			}
		}


		private struct Placement
        {
            public Placement(int width, int height, int x, int y, int cornerRadius, string cornerRadiusMask)
            {
				Width = width;
				Height = height;
				X = x;
				Y = y;
				CornerRadius = cornerRadius;
				CornerRadiusMask = cornerRadiusMask;
            }

            public int Width;
            public int Height;
            public int X;
            public int Y;
            public int CornerRadius;
			public string CornerRadiusMask;
        }


		/// <summary>
		/// Masks for the first and last button in each direction, created once and shared by all
		/// instances.
		/// </summary>
		private static readonly string m_HorizontalMask_First = RectangleView.CreateCornerRadiusMask(1, 0, 0, 1);
		private static readonly string m_HorizontalMask_Last = RectangleView.CreateCornerRadiusMask(0, 1, 1, 0);
		private static readonly string m_VerticalMask_First = RectangleView.CreateCornerRadiusMask(1, 1, 0, 0);
		private static readonly string m_VerticalMask_Last = RectangleView.CreateCornerRadiusMask(0, 0, 1, 1);
	}
}
