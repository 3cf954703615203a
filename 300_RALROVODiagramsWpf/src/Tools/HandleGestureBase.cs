/*
 * Base for gestures driven by draggable handles. During testing phase, a mouse move over one of
 * the gesture's own handles, as reported by Environment.ActualHandle, sets CanStart. After Start,
 * mouse moves track and highlight the handle under the pointer. A left press calls StartAction,
 * moves while Manipulating call DoAction, and the left release calls EndAction. Leaving the
 * handles, pressing the right button, or pressing with no current handle sets HasStopped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public abstract class HandleGestureBase : GestureToolBase, IHandleProvider
	{
		private HandleBase m_CurrentHandle;
		/// <summary>
		/// True from a successful left press until the left release or Reset. It switches
		/// OnMouseMove from handle tracking to DoAction.
		/// </summary>
		private bool m_Manipulating;

		#region Actions

		protected abstract void StartAction(MouseEventArgs e);
		protected abstract void DoAction(MouseEventArgs e);
		protected abstract void EndAction(MouseEventArgs e);

		#endregion

		#region IHandleProvider Members

		public abstract IEnumerable<HandleBase> GetHandles();
		public abstract void UpdateHandles();

		public abstract bool HasChangedHandles { get; }

		#endregion

		#region SelectedHandle Property

		protected HandleBase CurrentHandle
		{
			get { return m_CurrentHandle; }
			private set { m_CurrentHandle = value; }
		}

		#endregion

		#region Manipulating Property

		public bool Manipulating
		{
			get { return m_Manipulating; }
			protected set { m_Manipulating = value; }
		}

		#endregion

		protected HandleGestureBase()
		{
		}

		#region implementation details

		/// <summary>
		/// Compares by reference against every handle from GetHandles. The loop runs to the end
		/// even after a match, and an empty sequence gives false.
		/// </summary>
		protected virtual bool TestHandle(HandleBase testhnd)
		{
			bool found = false;

			foreach (HandleBase hnd in GetHandles())
			{
				if (hnd == testhnd)
				{
					found = true;
				}
			}

			return found;
		}

		#endregion

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (TestingPhase)
			{
				if (Environment.ActualHandle != null && TestHandle(Environment.ActualHandle))
				{
					CanStart = true;
				}
			}
			else if (!Manipulating)
			{
				// While not dragging, moving off this gesture's handles ends the gesture, and
				// moving onto a different handle shifts the highlight to that handle.
				if (Environment.ActualHandle == null || !TestHandle(Environment.ActualHandle))
				{
					HasStopped = true;
					return;
				}

				if (CurrentHandle != Environment.ActualHandle)
				{
					if (CurrentHandle != null)
					{
						CurrentHandle.Highlight = false;
					}

					CurrentHandle = Environment.ActualHandle;
					CurrentHandle.Highlight = true;
				}
			}
			else
			{
				DoAction(e);
			}
		}

		public override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (!TestingPhase && e.ChangedButton == MouseButton.Left)
			{
				if (CurrentHandle == null)
				{
					HasStopped = true;
					return;
				}

				// If StartAction throws, the exception is swallowed: manipulation is cancelled,
				// EndAction is still called for the current handle, and the gesture stops.
				try
				{
					Manipulating = true;
					StartAction(e);
				}
				catch (Exception)
				{
					Manipulating = false;

					if (CurrentHandle == null)
						HasStopped = true;
					else
						EndAction(e);

					HasStopped = true;
				}
			}
			else if (!TestingPhase && e.ChangedButton == MouseButton.Right)
			{
				HasStopped = true;
			}
		}

		public override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (!TestingPhase && e.ChangedButton == MouseButton.Left)
			{
				// Manipulating is cleared before EndAction, so moves after the release go back to
				// handle tracking.
				Manipulating = false;

				if (CurrentHandle == null)
				{
					HasStopped = true;
					return;
				}

				EndAction(e);
			}
		}

		public override void OnReset()
		{
			// Removes the highlight so that no handle stays lit after the gesture is reset.
			if (CurrentHandle != null)
			{
				CurrentHandle.Highlight = false;
				CurrentHandle = null;
			}

			Manipulating = false;

			base.OnReset();
		}

		/// <summary>
		/// Recomputes handle placement through UpdateHandles when the diagram tree's transform
		/// changes.
		/// </summary>
		public virtual void OnDiagramTreeTransformChanged()
		{
			this.UpdateHandles();
		}

	}
}
