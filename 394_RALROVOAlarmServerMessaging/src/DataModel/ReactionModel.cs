/*
 * Abstract base for reactions. It gives each reaction an Id that starts as a random GUID string
 * and is validated for uniqueness within the reactions context. The Id is stored as the "eid"
 * attribute, and Delete detaches the reaction from its predecessors.
 */
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	[Undoable]
	[SinglePropertyView("Id", PropertyViewType = typeof(IdPropertyView))]
	public abstract class ReactionModel : SerializableNodeBase, ICopyPaste, IDeletable
	{

		#region Id
		string m_Id = string.Empty;
		[UndoableProperty]
		[PropertyViewInfo("ToolTip", "EngineIdTooltip", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Name", "EngineId", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Group", "GroupIdentification", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("InvalidTypeHint", "ValueEmpty", Resources = typeof(Messages))]
		[PropertyViewInfo("ValidationHint", "NotUnique", Resources = typeof(Messages))]
        [PropertyValidation(typeof(UniquenessValidation), Parameters = new object[] { "reactions context" })]
		public string Id
		{
			get
			{
				return this.m_Id;
			}
			set
			{
				DoPropertyChange(ref m_Id, "Id", value);
			}
		}
		#endregion

		public ReactionModel()
		{
			// A new GUID per instance means the Id is never empty at creation and differs between
			// reactions.
			Id = System.Guid.NewGuid().ToString();
		}		

		protected override void ReadFromCore(IReader reader)
		{
			// When the read is part of a copy, the duplicate gets a fresh Id instead of the
			// source's, keeping Ids unique. It returns before reading the stored attribute.
			if (CopyHelper.IsCopying(reader))
			{
				Id = System.Guid.NewGuid().ToString();
				return;
			}
			// A missing attribute gives an empty Id.
			Id = (string)reader.ReadValueAsAttribute<string>("todo", "eid", "");
		}
		protected override void WriteToCore(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("todo", "eid", Id);
		}
		#region ICopyPaste Members
		public virtual IRalrovoSerializable Copy()
		{
			// Hands back this same instance rather than building a new object.
			return this;
		}
		public virtual bool CanCopy()
		{
			return true;
		}
		public virtual void Paste(IRalrovoSerializable o)
		{
			// Pasting into a reaction always throws; CanPaste returning false tells callers not to
			// try.
			throw new System.ArgumentException();
		}
		public virtual bool CanPaste(IRalrovoSerializable o)
		{
			return false;
		}
		#endregion

		public virtual void Delete()
		{
			// Only links from predecessors are removed; the reaction's own successors stay
			// attached.
			RemovePredecesors(Predecessors);
		}
		public virtual bool CanDelete()
		{
			return true;
		}
	}
}
