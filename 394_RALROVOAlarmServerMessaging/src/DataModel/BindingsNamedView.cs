using System;
namespace RALROVO.AlarmServer.Messaging.DataModel
{
	using RALROVO.DataModel;
	using RALROVO.Core.Persistence.Serialization;
	using System.Collections;
	/// <summary>
	/// Represents a view for bindings.
	/// </summary>
	public class BindingsNamedView : ConfigurationCollectionNamedView, ICopyPaste
	{
		#region Ctor
		public BindingsNamedView(ConfigurationModel cfmodel,IEnumerable collection):base(cfmodel,collection)
        {
            Name = Resources.ControlResources.BindingsViewName;
		}
		#endregion
		
		#region Implementation of ICopyPaste

		/// <summary>
		/// Copies this instance.
		/// </summary>
		/// <returns></returns>
		public IRalrovoSerializable Copy()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Determines if this view can copy.
		/// </summary>
		/// <returns></returns>
		public bool CanCopy()
		{			
			return false;
		}
		/// <summary>
		/// Pastes the specified o.
		/// </summary>
		/// <param name="o">The o.</param>
		public void Paste(IRalrovoSerializable o)
		{
			if(o is BindingModel)
			{
				ConfigurationModel.AddSuccessor((BindingModel)o);
				// After adding, references are resolved across the whole document so the pasted
				// binding links to existing nodes.
				ReferenceResolverVisitor.Resolve(Document);
			}
			else
			{
				// Only binding models are accepted, which matches CanPaste.
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Determines if paste is possible for <paramref name="o"/>
		/// </summary>
		/// <param name="o"></param>
		/// <returns>true if paste permitted</returns>
		public bool CanPaste(IRalrovoSerializable o)
		{
			return (o is BindingModel);
		}
		#endregion
		
	}
}
