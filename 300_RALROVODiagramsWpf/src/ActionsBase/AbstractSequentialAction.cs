/*
 * Limits an action to one started target at a time, so EndAction must run before StartAction
 * accepts another object.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
	public abstract class AbstractSequentialAction : AbstractAsynchronousAction
	{
		public override void StartAction(DependencyObject o)
		{
			if (this.IsStarted)
			{
				throw new Exception("This action can be started only for a one object at a time");
			}

			base.StartAction(o);
		}
	}
}
