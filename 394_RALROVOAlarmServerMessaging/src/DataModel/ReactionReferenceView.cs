/*
 * View for a reaction reference. Its name and type both show the reference label, and it exposes
 * the target as RefObject through a weak reference, so the view does not keep the target alive.
 */
using System;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class ReactionReferenceView : ViewBase
	{
		#region RefObject
		/// <summary>
		/// RefObject reads null once the target has been collected.
		/// </summary>
		private WeakReference m_RefObject = new WeakReference(null);
		public object RefObject
		{
			get
			{
				return this.m_RefObject.Target;
			}
			set
			{
				// Object comparison is by reference, so the change event fires only when a
				// different object is assigned.
				if (this.m_RefObject.Target != value)
				{
					m_RefObject = new WeakReference(value);
					RaisePropertyChanged("RefObject");
				}
			}
		}
		#endregion

		public ReactionReferenceView(ReactionReferenceModel model) : base(model)
		{
		}
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			if(this.WrappedItem != null)
			{
				var mdl = (ReactionReferenceModel) this.WrappedItem;
				RefObject = mdl.Reference;
			}
			Name = Type = Resources.ControlResources.Reference;
		}
	}
}
