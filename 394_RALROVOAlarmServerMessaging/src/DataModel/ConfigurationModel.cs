/*
 * Root node of a messaging configuration. It holds the domain server identity and takes channels,
 * bindings and reactions as successors through typed overloads that forward to the base node. Copy
 * and paste are switched off. Identity changes go through DoPropertyChange like other model
 * properties.
 */
using System;

using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	[Undoable]
	[SerializationGuid("72E23AF6-B7B7-40d5-B11A-71536A71C47A")]
    public class ConfigurationModel : SerializableNodeBase, ICopyPaste
	{
		#region DomainServerIdentity
		ServerIdentity m_DomainServerIDnetity;
		public ServerIdentity DomainServerIdentity
		{
			get
			{
				return this.m_DomainServerIDnetity;
			}
			set
			{
				DoPropertyChange(ref m_DomainServerIDnetity, "DomainServerIdentity", value);
			}
		}
		#endregion

		/// <summary>
		/// These overloads only accept channel, binding and reaction models, so callers using them
		/// cannot attach other node types at compile time.
		/// </summary>
		public void AddSuccessor(ChannelBaseModel chnl)
		{
			base.AddSuccessor(chnl);
		}
		public void AddSuccessor(BindingModel mevnt)
		{
			base.AddSuccessor(mevnt);
		}
		public void AddSuccessor(ReactionModel chnl)
		{
			base.AddSuccessor(chnl);
		}
		public void RemoveSuccessor(BindingModel mevnt)
		{
			base.RemoveSuccessor(mevnt);
		}
		public void RemoveSuccessor(ChannelBaseModel chnl)
		{
			base.RemoveSuccessor(chnl);
		}
		public void RemoveSuccessor(ReactionModel chnl)
		{
			base.RemoveSuccessor(chnl);
		}
		#region ICopyPaste Members

		/// <summary>
		/// CanCopy and CanPaste return false, so callers that check first never reach the throwing
		/// Copy or Paste.
		/// </summary>
		public IRalrovoSerializable Copy()
		{
			throw new NotSupportedException();
		}
		public bool CanCopy()
		{
			return false;
		}
		public void Paste(IRalrovoSerializable o)
		{
			throw new NotSupportedException();
		}
		public bool CanPaste(IRalrovoSerializable o)
		{
			return false;
		}
		#endregion
	}
}
