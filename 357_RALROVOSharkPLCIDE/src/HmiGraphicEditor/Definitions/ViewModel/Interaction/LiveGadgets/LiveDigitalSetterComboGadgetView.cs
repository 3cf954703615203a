/*
 * Shows the current state of a state-mapped variable and, when clicked, opens or closes a dropdown
 * popup listing each mapped state except the unknown-value one. Clicking an option executes that
 * mapping's variable action and asks the page to close the popup. The constructor computes the
 * mirroring hash, looks up the popup and mirror predecessors, builds the main view, and then
 * computes the popup's size and position once. CreatePopupView reuses those stored dimensions. The
 * open flag m_IsOpen is shared by the gadget's click handler and every option's click handler, and
 * each PopupRequest sent to the page view carries it.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Utility;
	using RALROVO.SharkPLC.IDE.Definitions.Commands;
	using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups;
	using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
	using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

	public sealed class LiveDigitalSetterComboGadgetView : LiveStateMappedGadgetViewBase, IPopupProvider
	{
		public LiveDigitalSetterComboGadgetView(GadgetBase definition, Object parent, HmiCommissioningContext context)
			: base(definition, parent, context)
		{
			var mirroredGagdet = this.Definition as LiveMirroredGadget;
			// A mirrored gadget combines its source gadget's hash with the mirror provider's hash
			// by XOR, so mirrors with the same source and provider hash report the same value; any
			// other gadget uses its definition's own hash.
			m_MirroringHash = mirroredGagdet != null ? mirroredGagdet.SourceGadget.GetHashCode() ^ mirroredGagdet.MirrorProvider.CreateMirroringHash() : definition.GetHashCode();
			this.PopupPredecessor = PopupService.FindPopupPredecessor(this.Definition);
			this.MirrorPredecessor = PopupService.FindMirrorPredecessor(this.Definition);
			this.MirrorRoot = PopupService.FindMirrorRoot(this.Definition);
			this.InitializeView();
			// Popup size and position are computed only here, so later changes to the page or
			// gadget position are not picked up by this instance.
			this.InitializePopupDimensions();
		}

		//should have spacing at least of 1 as border and background colors won't show on next control
		public const Int32								OptionSpacing = 2;
		/// <summary>
		/// Gap kept between the gadget and the popup, and between the popup and the page edge, when
		/// placing the popup.
		/// </summary>
		public const Int32								ListOffset = 5;

		private IStateEvaluator<LiveSwitchView, String> m_StateEvaluator;
		private readonly Int32                          m_MirroringHash;
		/// <summary>
		/// True after a click that requested opening; the gadget click toggles it and an option
		/// click clears it before sending the request.
		/// </summary>
		private Boolean									m_IsOpen;
		
		public Color									OptionsBackground => GadgetProperties.OptionsBackgroundColorProperty.Get(this.Definition);
		public IPopupProvider							PopupPredecessor { get;  }
		public ILiveMirrorProvider						MirrorPredecessor { get; }
		public GadgetBase								MirrorRoot { get; }
		public Double									ScaleX => 1;
		public Double									ScaleY => 1;

		public Int32									ChildrenOffsetX { get; protected set; }
		public Int32									ChildrenOffsetY { get; protected set; }
		public Int32									PopupDesiredHeight { get; protected set; }
		public Int32									PopupDesiredWidth { get; protected set; }				
		public Int32									VisibleWidth { get; protected set; }
		public Int32									VisibleHeight { get; protected set; }
		public Int32									PopupX { get; protected set; }
		public Int32									PopupY { get; protected set; }
		/// <summary>
		/// Stacks one panel per non-unknown state from top to bottom on a canvas whose full size is
		/// the desired popup size and whose visible size may be clamped smaller. A background
		/// rectangle covers the full desired area.
		/// </summary>
		public IHmiElementView							CreatePopupView()
		{
			// The unknown-value mapping is excluded here just as in InitializePopupDimensions, so
			// the option count matches the computed popup height.
			var states = this.StateMappings
						.Where(m => !m.IsUnknownValue)
						.Select(m => (mapping: m, panel: this.CreateStatePanel(m)))
						.ToArray();

			var container = new LiveCanvasView(this.PopupDesiredWidth, this.PopupDesiredHeight, this.VisibleWidth, this.VisibleHeight)
			{
				Left = this.PopupX,
				Top = this.PopupY
			};

			var background = new RectangleView()
			{
				Fill = LiveGadgetBaseView.GetBrush(this.OptionsBackground),
				Width = this.PopupDesiredWidth,
				Height = this.PopupDesiredHeight
			};
			container.AddChild(background);

			Int32 currentOffset = 0;
			foreach(var state in states)
			{
				var mapping = state.mapping;
				var panel = state.panel;				
				panel.Left = 0;
				panel.Top = currentOffset;
				// With panel heights of 20, the tops come out as 0, 22 and 44; a panel with no
				// height advances the offset by the spacing only.
				currentOffset += panel.Height.GetValueOrDefault() + OptionSpacing;

				// Each option captures its own action, and its CanExecute decides whether the
				// option accepts clicks.
				IVariableAction action = VariableActionFactory.CreateMappingAction(this.Segment, mapping);
				var view = new InteractionWrapper(panel, new RoutedCommandModel<Object>(HmiInteractionCommands.Click
					, _ =>
					{
						action.Execute();
						// The close request reuses the popup position stored at construction
						// together with the now-false open flag.
						this.m_IsOpen = false;
						var closeRequest = new PopupRequest(this, this.PopupPredecessor, this.PopupX, this.PopupY, this.m_IsOpen);
						this.PageView.Invoke(HmiInteractionCommands.PopupRequest, closeRequest);
					}
					, _ => action.CanExecute()
					));
				container.AddChild(view);
			}			

			return container;
		}

		/// <summary>
		/// Returns the value fixed in the constructor, so it does not change over the object's
		/// lifetime.
		/// </summary>
		public Int32									CreateMirroringHash() => this.m_MirroringHash;
		
		public override void Dispose()
		{
			base.Dispose();
			// The evaluator is released through a by-ref helper after base disposal.
			DisposeHelpers.Cleanup(ref this.m_StateEvaluator);
		}

		protected override void InitializeView()
		{
			var container = new LayoutPanelView
			{
				Width = this.Width,
				Height = this.Height,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Top = this.Top,
				Left = this.Left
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
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Width = this.ContentWidth,
				Height = this.ContentHeight,
				CornerRadius = this.ContentCappedCornerRadius
			};

			container.AddChildren(border, background);

			var switchView = this.CreateSwitchView();
			container.AddChild(switchView);

			// When the segment's value matches a mapping, the evaluator writes that state id into
			// the switch view's State, which selects the panel shown.
			this.m_StateEvaluator = StateEvaluatorFactory.Create(this.StateMappings, this.Segment, switchView,
					(target, value) => target.State = value
					);
			
			///Set the view here because of create switch view
			View = new InteractionWrapper(container, new RoutedCommandModel<Object>(HmiInteractionCommands.Click
					, _ =>
					{
						// Each click alternates between an open request and a close request, both
						// using the position computed at construction.
						this.m_IsOpen = !this.m_IsOpen;
						var openCloseReq = new PopupRequest(this, this.PopupPredecessor, this.PopupX, this.PopupY, this.m_IsOpen);
						this.PageView.Invoke(HmiInteractionCommands.PopupRequest, openCloseReq);
					}
					, _ => true
					));
		}

		/// <summary>
		/// Builds one switch state per mapping, including the unknown-value one. If several
		/// mappings are flagged as unknown or default, the last one wins.
		/// </summary>
		private LiveSwitchView CreateSwitchView()
		{
			String unknownValueState = null;
			String defaultState = null;
			var states = new List<LiveSwitchView.SwitchState>();

			foreach(var mapping in this.StateMappings)
			{
				var state = StateMappingHelper.GetStateId(mapping, this.VariableType);
				if(mapping.IsUnknownValue)
				{
					unknownValueState = state;
				}
				if(mapping.IsDefaultState)
				{
					defaultState = state;
				}

				// Panels are built lazily by the factory. The foreach variable is fresh on each
				// iteration, so each factory keeps its own mapping.
				states.Add(new LiveSwitchView.SwitchState
				{
					StateId = state,
					ViewFactory = () => this.CreateStatePanel(mapping)
				});
			}

			var switchView = new LiveSwitchView(states, unknownValueState, defaultState)
			{
				Width = this.ContentWidth,
				Height = this.ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};
			return switchView;
		}

		private void InitializePopupDimensions()
		{
			var states = this.StateMappings
						.Where(m => !m.IsUnknownValue)
						.ToArray();

			// With 3 options and a ContentHeight of 20, the height is 3 * (20 + 2) - 2 = 64; the
			// trailing spacing after the last option is not counted.
			this.PopupDesiredHeight = (states.Length * (this.ContentHeight + OptionSpacing)) - OptionSpacing;
			this.PopupDesiredWidth = this.ContentWidth;

			var calculatedPopupSpan = this.CalculateContentArea(this.PopupDesiredWidth, this.PopupDesiredHeight, this.PageView);
			this.VisibleWidth = calculatedPopupSpan.desiredWidth;
			this.VisibleHeight = calculatedPopupSpan.desiredHeight;
			this.PopupX = calculatedPopupSpan.X;
			this.PopupY = calculatedPopupSpan.Y;
		}

		/// <summary>
		/// Opens the popup below or above the gadget when there is any vertical free space, and
		/// otherwise to its right or left. It clamps the size to the free space, and returns all
		/// zeros when no side has room. Example: with a page height of 600, a gadget top of 500 and
		/// a gadget height of 40, the free space is 55 below and 495 above. A desired height of 64
		/// therefore goes above, with Y = 500 - 64 - 5 = 431 and a height of 64.
		/// </summary>
		private (Int32 X, Int32 Y, Int32 desiredWidth, Int32 desiredHeight) CalculateContentArea(Int32 desiredWidth, Int32 desiredHeight, IHmiPageView page)
		{
			(Int32 X, Int32 Y, Int32 desiredWidth, Int32 desiredHeight) retVal = (default, default, default, default);
			(Int32 Top, Int32 Left, Int32 Bottom, Int32 Right) mySpace = (default, default, default, default);
			mySpace.Top = LiveGadgetBaseView.GetAbsoluteTop(this.Definition);
			mySpace.Bottom = mySpace.Top + this.Height;
			mySpace.Left = LiveGadgetBaseView.GetAbsoluteLeft(this.Definition);
			mySpace.Right = mySpace.Left + this.Width;


			(Int32 Left, Int32 Top, Int32 Right, Int32 Bottom) freeSpace = (
				Left: Math.Max(0, mySpace.Left - ListOffset),
				Top: Math.Max(0, mySpace.Top - ListOffset),
				Right: Math.Max(0, page.Width - mySpace.Right - ListOffset),
				Bottom: Math.Max(0, page.Height - mySpace.Bottom - ListOffset)
				);

			/// Bottom = 0, top = 0
			if(freeSpace.Bottom == 0 && freeSpace.Top == 0)
			{
				///Right = 0, Left = 0
				if(freeSpace.Right == 0 && freeSpace.Left == 0)
				{
					//should not happen - take default values
					return retVal;
				}
				else
				{
					/// 
					/// 1. If we have to the right enough space we just move the popup there with desired width
					/// 2. If we have more space at the left than at the right we just show the popup at the left side
					///
					if(freeSpace.Right < desiredWidth && freeSpace.Left > freeSpace.Right)
					{
						// Places the popup left of the gadget, clamping X at 0, and limits its
						// width to the free left space.
						retVal.X = Math.Max(0, mySpace.Left - desiredWidth - ListOffset);
						retVal.desiredWidth = Math.Min(desiredWidth, freeSpace.Left);
					}
					else
					{
						// Places the popup right of the gadget, limiting its width to the free
						// right space, which may be smaller than desired.
						retVal.X = mySpace.Right + ListOffset;
						retVal.desiredWidth = Math.Min(desiredWidth, freeSpace.Right);
					}

					/// Top will be the top of the gadgets as we don't have more space
					retVal.Y = mySpace.Top + this.CappedBorderThickness;
					/// desired height is just the page size screen - otherwise we cannot scroll the width
					retVal.desiredHeight = Math.Min(desiredHeight, page.Height - retVal.Y);
					return retVal;
				}
			}
			else
			{
				/// 
				/// 1. If we have to the bottom enough space we just move the popup there with desired height
				/// 2. If we have more space at the top than at the bottom we just show the popup at the top side
				///
				if(freeSpace.Bottom < desiredHeight && freeSpace.Top > freeSpace.Bottom)
				{
					// Places the popup above the gadget, clamping Y at 0, and limits its height to
					// the free top space.
					retVal.Y = Math.Max(0, mySpace.Top - desiredHeight - ListOffset);
					retVal.desiredHeight = Math.Min(desiredHeight, freeSpace.Top);
				}
				else
				{
					// Places the popup below the gadget, even when its height is clamped to less
					// than desired, as long as the bottom has enough room or at least as much room
					// as the top.
					retVal.Y = mySpace.Bottom + ListOffset;
					retVal.desiredHeight = Math.Min(desiredHeight, freeSpace.Bottom);
				}

				///left will be the left of the gadgets as we don't have more space
				retVal.X = mySpace.Left + this.CappedBorderThickness;
				/// desired width is just the page size screen - otherwise we cannot scroll the width
				retVal.desiredWidth = Math.Min(desiredWidth, page.Width - (mySpace.Left + this.CappedBorderThickness));
				return retVal;
			}
		}
	}
}
