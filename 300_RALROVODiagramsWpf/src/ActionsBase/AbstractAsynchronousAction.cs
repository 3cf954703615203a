/*
 * Tracks which objects have a running action, keyed by the object in a Hashtable whose value slot
 * subclasses may fill with their own state. StartAction and EndAction add and remove that key
 * after CheckTarget has matched the object's type against the AllowedTargets flags. CheckAction
 * requires both a matching type and an existing entry.
 */
using System;
using System.Windows;
using System.Collections;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
	public abstract class AbstractAsynchronousAction : IAction
	{
		/// <summary>
		/// Keys are the started targets; StartAction stores null as the value, and subclasses
		/// replace it with their per-object data.
		/// </summary>
		private Hashtable m_PerObjectState = new Hashtable();

		public abstract ActionTarget AllowedTargets { get; }

		protected Hashtable PerObjectState => this.m_PerObjectState;

		public virtual bool IsStarted => this.m_PerObjectState.Count > 0;

		public virtual bool IsStartedFor(DependencyObject o)
		{
			return this.m_PerObjectState.Contains(o);
		}

		public virtual void CheckAction(DependencyObject o)
		{
			this.CheckTarget(o);
			if (!this.IsStartedFor(o))
			{
				throw new Exception("Cannot run Delete on object  for which Action has not yet started");
			}
		}

		public void CheckTarget(DependencyObject o)
		{
			// The type tests run in order, so an object is judged only by the first type it
			// matches; for example a DiagramComponent is refused when only Element is allowed,
			// even if it also derives from FrameworkElement.
			bool allowed = false;

			if (o is DiagramComponent)
			{
				if ((this.AllowedTargets & ActionTarget.DiagramComponent) > 0)
				{
					allowed = true;
				}
			}
			else if (o is LogicalGroup)
			{
				if ((this.AllowedTargets & ActionTarget.LogicalGroup) > 0)
				{
					allowed = true;
				}
			}
			else if (o is Selection)
			{
				if ((this.AllowedTargets & ActionTarget.Selection) > 0)
				{
					allowed = true;
				}
			}
			else if (o is FrameworkElement && (this.AllowedTargets & ActionTarget.Element) > 0)
			{
				allowed = true;
			}

			if (!allowed)
			{
				throw new Exception("given object is not of supported type");
			}
		}

		public virtual void StartAction(DependencyObject o)
		{
			this.CheckTarget(o);

			if (this.m_PerObjectState.Contains(o))
			{
				throw new Exception("Cannot start action for some object twice");
			}

			this.m_PerObjectState.Add(o, null);
		}

		public virtual void EndAction(DependencyObject o)
		{
			this.CheckTarget(o);

			if (!this.m_PerObjectState.Contains(o))
			{
				throw new Exception("Cannot stop action on object for which Action has not started");
			}

			this.m_PerObjectState.Remove(o);
		}
	}
}
