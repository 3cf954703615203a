/*
 * Holds the context that gestures read while handling one input event. Update must be called for
 * each event: it stores the event and the active gestures, converts the pointer position to
 * diagram-tree and tool-overlay coordinates, and then calls a virtual hook chosen by the routed
 * event name, through which subclasses refresh their hit-test results. The layers and the tree are
 * read live from the DiagramComponent given at construction. The modifier properties read the
 * keyboard state at the moment they are called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using RALROVO.Diagrams.Wpf.ManipulatorsBase;
using IManipulator = RALROVO.Diagrams.Wpf.ManipulatorsBase.IManipulator;
using RALROVO.Diagrams.Wpf.HandlesBase;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public abstract class ToolEnvironmentBase
	{
		private DiagramComponent m_DiagramComponentEnv;

		#region CurrentEvent Property

		/// <summary>
		/// Set only by Update; ToolEnvironment derives EventSource from its OriginalSource.
		/// </summary>
		public RoutedEventArgs CurrentEvent
		{
			get;
			private set;
		}

		#endregion

		#region DiagramMousePosition Property

		public Point DiagramMousePosition
		{
			get;
			private set;
		}

		#endregion

		#region ToolMousePosition Property

		public Point ToolMousePosition
		{
			get;
			private set;
		}

		#endregion

		#region DiagramMouseDownPosition Property

		/// <summary>
		/// Recorded only on PreviewMouseDown, so it keeps the press point throughout a later drag.
		/// </summary>
		public Point DiagramMouseDownPosition
		{
			get;
			private set;
		}

		#endregion 
		
		#region ToolPickedObjects Property

		public abstract List<FrameworkElement> ToolPickedObjects
		{
			get;
		}

		#endregion

		#region TreePickedObjects Property

		public abstract List<FrameworkElement> TreePickedObjects
		{
			get;
		}

		#endregion

		#region EventSource Property

		public abstract FrameworkElement EventSource
		{
			get;
		}

		#endregion

		#region ToolOverlay Property

		public DiagramToolLayer ToolOverlay
		{
			get
			{
				return m_DiagramComponentEnv.ToolOverlay;
			}
		}

		#endregion

		#region ToolUnderlay Property

		public DiagramToolLayer ToolUnderlay
		{
			get
			{
				return m_DiagramComponentEnv.ToolUnderlay;
			}
		}

		#endregion

		#region DiagramTree Property

		public DiagramTree DiagramTree
		{
			get
			{
				return m_DiagramComponentEnv.DiagramTree;
			}
		}

		#endregion

		#region DiagramComponent Property

		public DiagramComponent DiagramComponent
		{
			get { return m_DiagramComponentEnv; }
			protected set { m_DiagramComponentEnv = value; }
		}

		#endregion

		#region ManipulatorStack Property

		public IEnumerable<IGestureTool> ManipulatorStack 
		{
			get;
			protected set;
		}

		#endregion

		#region CurrentManipulatorGesture Property

		public IGestureTool CurrentManipulatorGesture
		{
			get;
			protected set;
		}

		#endregion

		#region CurrentViewGesture Property

		public IGestureTool CurrentViewGesture
		{
			get;
			protected set;
		}

		#endregion

		#region ActualHandle Property

		public abstract HandleBase ActualHandle
		{
			get;
		}

		#endregion

		#region ActualManipulator Property

		public abstract IManipulator ActualManipulator
		{
			get;
		}

		#endregion

		#region IsControlModifier Property

		public bool IsControlModifier
		{
			get
			{
				// Flag test: true whenever Control is among the held modifiers, even alongside
				// Shift or Alt.
				return (Keyboard.Modifiers & ModifierKeys.Control) > 0;
			}
		}

		#endregion

		#region IsAltModifier Property

		public bool IsAltModifier
		{
			get
			{
				return (Keyboard.Modifiers & ModifierKeys.Alt) > 0;
			}
		}

		#endregion

		#region IsShiftModifier Property

		public bool IsShiftModifier
		{
			get
			{
				return (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
			}
		}

		#endregion

		public ToolEnvironmentBase(DiagramComponent dc)
		{
			// A null component is rejected up front, because every layer and tree property reads
			// through it.
			if (dc == null)
			{
				throw new System.NullReferenceException("Cannot construct Environment for null DiagramComponent");
			}

			this.DiagramComponent = dc;
			// Starts as an empty array so that ManipulatorStack can be enumerated before the first
			// Update.
			this.ManipulatorStack = new IGestureTool[] {};
		}

		public void Update(RoutedEventArgs e, IEnumerable<IGestureTool> manipulatorStack, IGestureTool manipulator, IGestureTool view)
		{
			this.CurrentEvent = e;
			this.CurrentManipulatorGesture = manipulator;
			this.CurrentViewGesture = view;
			this.ManipulatorStack = manipulatorStack;

			MouseEventArgs mouseEvtArgs = e as MouseEventArgs;
			DragEventArgs dragEvtArgs = e as DragEventArgs;

			// Only mouse and drag events carry a position; any other event leaves both positions
			// at their previous values.
			if (mouseEvtArgs != null)
			{

				DiagramMousePosition = mouseEvtArgs.GetPosition(DiagramTree);
				ToolMousePosition = mouseEvtArgs.GetPosition(ToolOverlay);
			}
			else if (dragEvtArgs != null)
			{
				DiagramMousePosition = dragEvtArgs.GetPosition(DiagramTree);
				ToolMousePosition = dragEvtArgs.GetPosition(ToolOverlay);
			}
	

			// Positions are stored before the hooks run, so overrides see the current event's
			// coordinates. Mouse wheel and every other unlisted name go to OnGeneralInput.
			switch(e.RoutedEvent.Name)
			{
				case "PreviewMouseDown":
					DiagramMouseDownPosition = mouseEvtArgs.GetPosition(DiagramTree);
					this.OnMouseDown(e as MouseButtonEventArgs);
					break;
				case "PreviewMouseUp":
					this.OnMouseUp(e as MouseButtonEventArgs);
					break;
				case "PreviewMouseMove":
					this.OnMouseMove(e as MouseEventArgs);
					break;
				default:
					OnGeneralInput(e);
					break;
			}
		}

		#region Message Translator

		protected virtual void OnMouseDown(MouseButtonEventArgs e)
		{
		}

		protected virtual void OnMouseUp(MouseButtonEventArgs e)
		{
		}

		protected virtual void OnMouseMove(MouseEventArgs e)
		{
		}

		protected virtual void OnGeneralInput(RoutedEventArgs e)
		{
		}

		#endregion 

		#region positional query

		/// <summary>
		/// Answered by subclasses from their latest hit test.
		/// </summary>
		public abstract bool IsOverSelection
		{
			get ;
		}

		public abstract bool IsDirectlyOverSelection
		{
			get;
		}

		#endregion

	}
}
