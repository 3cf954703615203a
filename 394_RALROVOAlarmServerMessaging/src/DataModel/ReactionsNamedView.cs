using System;
namespace RALROVO.AlarmServer.Messaging.DataModel
{
	using RALROVO.DataModel;
	using RALROVO.Core.Persistence.Serialization;
    using System.Collections;

	/// <summary>
	/// Represents a view for reactions
	/// </summary>
	public class ReactionsNamedView : ConfigurationCollectionNamedView, ICopyPaste
	{
		#region Ctor
		public ReactionsNamedView(ConfigurationModel cfmodel,IEnumerable collection):base(cfmodel,collection)
        {
            Name = Resources.ControlResources.ReactionsViewName;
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
			if(o is ReactionModel)
			{
				ConfigurationModel.AddSuccessor((ReactionModel)o);
				// References are re-resolved over the whole document so the pasted reaction links
				// to the nodes it names.
				ReferenceResolverVisitor.Resolve(Document);
			}
			else
			{
				// Non-reaction objects are refused, which matches CanPaste.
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
			return (o is ReactionModel);
		}
		#endregion
		
	}
}
