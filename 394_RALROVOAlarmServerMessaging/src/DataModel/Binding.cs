/*
 * Exposes a binding to the UI and stores its editable, persisted settings. BindingView shows the
 * binding's successors sorted by Id. It also refreshes its Name and Type whenever the wrapped
 * BindingModel reports a property change. BindingModel holds the comment, tree id, path, id and
 * disabled flag as undoable, validated properties, and reads and writes them as attributes under
 * matching keys. Pasting attaches a reaction or reaction reference as a successor and then
 * resolves references across the owning ConfigurationDocument. A disabled binding reports that its
 * validation is suppressed.
 */
using System;
using System.Linq;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.AlarmServer.Messaging.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.AlarmServer.Messaging.Definition;
using Bindable.Linq;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    public class BindingView : ViewBase
    {

        public BindingView(BindingModel model)
            : base(model)
        {            
            // Items is a Bindable.Linq query over the model's Successors rather than a snapshot,
            // so the displayed list is re-sorted by Id as successors are added or removed.
            Items = model.Successors.AsBindable().Cast<ReactionModel>().OrderBy(x=>x.Id);
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            set
            {
                m_Name = value;
                RaisePropertyChanged("Name");
            }
        }


        /// <summary>
        /// The base handler runs first, then Name is copied from the model's Id and Type is set to
        /// the bindings resource text. This happens whichever property changed, so propertyName is
        /// not inspected here.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            Name = ((BindingModel)WrappedItem).Id;
            Type = Resources.ControlResources.BindingsViewName;
        }

    }

    /// <summary>
    /// Each SinglePropertyView attribute gives one property its own editor; Id, TreeId and Path use
    /// specialised view types. The serialization GUID identifies this type in persisted
    /// configuration.
    /// </summary>
    [Undoable]
    [SinglePropertyView("Comment")]
    [SinglePropertyView("Disabled")]
    [SinglePropertyView("Id", PropertyViewType = typeof(IdPropertyView))]    
    [SinglePropertyView("TreeId", PropertyViewType = typeof(StringEnumPropertyView))]
    [SinglePropertyView("Path", PropertyViewType = typeof(TreePathPropertyView))]
    [SerializationGuidAttribute("325050C0-F553-465d-86B4-4F962EB916DE")]
    public class BindingModel : SerializableNodeBase, ICopyPaste, IDeletable, ISourcePathPropertyTarget, ISuppressValidation
    {

        #region Binding item

        private string  m_Comment = string.Empty;
        /// <summary>
        /// Every property setter in this class goes through DoPropertyChange with the property's
        /// own name string, which must match the property for the attributes keyed by name to line
        /// up.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Comment", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Group, "GroupIdentification", Resources = typeof(PropertyControls))]
        
        public string Comment { get { return m_Comment; } set { DoPropertyChange(ref m_Comment, "Comment", value); } }

        /// <summary>
        /// Tree id
        /// </summary>
        private string m_TreeId = string.Empty;
        /// <summary>
        /// TreeIdValidation checks the value, and the "TreeNotExist" message is the hint shown when
        /// it fails; "ValueEmpty" is the hint for an invalid value.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.Name, "ApTreeId", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "ApTreeIdTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Group, "GroupOther", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.InvalidTypeHint, "ValueEmpty", Resources = typeof(Messages))]
        [PropertyViewInfo(PropertyViewIdentification.ValidationHint, "TreeNotExist", Resources = typeof(Messages))]
        [PropertyValidation(typeof(TreeIdValidation))]        
        public string TreeId { get { return m_TreeId; } set { DoPropertyChange(ref m_TreeId, "TreeId", value); } }


        private string m_Path = string.Empty;
        /// <summary>
        /// Besides TreePathValidation, TreePathRules are attached here, and the property grid edits
        /// it through TreePathPropertyView.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.Name, "ApTreePath", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "ApTreePathTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Group, "GroupOther", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.InvalidTypeHint, "ValueEmpty", Resources = typeof(Messages))]
        [PropertyValidation(typeof(TreePathValidation))]
        [PropertyRules(typeof(PropertyRules.TreePathRules))]
        public string Path {
            get { return m_Path; }
            set { DoPropertyChange(ref m_Path, "Path", value); } }

         private string m_Id = string.Empty;                
         /// <summary>
         /// UniquenessValidation receives "binding context" as its argument, and "NotUnique" is the
         /// hint shown when it fails. The view copies this value into its Name.
         /// </summary>
         [UndoableProperty]
         [PropertyViewInfo( PropertyViewIdentification.Name, "EngineId", Resources = typeof(PropertyControls))] 
         [PropertyViewInfo( PropertyViewIdentification.ToolTip, "EngineIdTooltip", Resources = typeof(PropertyControls))]        
         [PropertyViewInfo( PropertyViewIdentification.Group, "GroupIdentification", Resources = typeof(PropertyControls))]
         [PropertyViewInfo(PropertyViewIdentification.InvalidTypeHint, "ValueEmpty", Resources = typeof(Messages))]
         [PropertyViewInfo(PropertyViewIdentification.ValidationHint, "NotUnique", Resources = typeof(Messages))]
         [PropertyValidation(typeof(UniquenessValidation), "binding context")]
         public string Id
         {
             get { return m_Id; }
             set { DoPropertyChange(ref m_Id, "Id", value); }
         }

         private bool m_Disabled;
         /// <summary>
         /// This flag also backs ISuppressValidation.SuppressValidation below, so setting it
         /// switches validation off for the binding.
         /// </summary>
         [UndoableProperty]
         [PropertyViewInfo(PropertyViewIdentification.Name, "DisableBinding", Resources = typeof(PropertyControls))]
         [PropertyViewInfo(PropertyViewIdentification.ToolTip, "DisableBindingTooltip", Resources = typeof(PropertyControls))]
         [PropertyViewInfo(PropertyViewIdentification.Group, "GroupOther", Resources = typeof(PropertyControls))]
         public bool Disabled
         {
             get { return m_Disabled; }
             set { DoPropertyChange(ref m_Disabled, "Disabled", value); }
         }


        #region Successors


         /// <summary>
         /// Both reactions and reaction references go into the same successor collection; Paste
         /// picks between these typed methods by runtime type.
         /// </summary>
         public void AddReaction(ReactionModel model)
         {
             AddSuccessor(model);
         }

         public void RemoveReaction(ReactionModel model)
         {
             RemoveSuccessor(model);
         }

         public void AddRef(ReactionReferenceModel model)
         {
             AddSuccessor(model);
         }

         public void RemoveRef(ReactionReferenceModel model)
         {
             RemoveSuccessor(model);
         }


        #endregion

        #endregion


         #region IReadable Members

         /// <summary>
         /// Fields are assigned directly rather than through the property setters. A missing
         /// attribute yields an empty string, or false for disabled. The keys must stay identical
         /// to those in WriteToCore, or saved values come back as these defaults.
         /// </summary>
         protected override void ReadFromCore(RALROVO.Core.Persistence.Serialization.IReader reader)
         {               
             base.ReadFromCore(reader);
             m_Id = reader.ReadValueAsAttribute("todo", "eid", String.Empty);
             m_Comment = reader.ReadValueAsAttribute("todo", "cm", String.Empty);
             m_Path = reader.ReadValueAsAttribute("todo", "path", String.Empty);
             m_TreeId = reader.ReadValueAsAttribute("todo", "tid", String.Empty);  
             m_Disabled = reader.ReadValueAsAttribute("todo", "disabled", false);            
         }

         #endregion

         #region IWritable Members


         /// <summary>
         /// This mirrors ReadFromCore key for key: eid, cm, path, tid and disabled. The base state
         /// is written first, as it is read first.
         /// </summary>
         protected override void WriteToCore(RALROVO.Core.Persistence.Serialization.IWriter writer)
         {                           
             base.WriteToCore(writer);
             writer.WriteValueAsAttribute("todo", "eid", Id);
             writer.WriteValueAsAttribute("todo", "cm", m_Comment);
             writer.WriteValueAsAttribute("todo", "path", m_Path);
             writer.WriteValueAsAttribute("todo", "tid", m_TreeId);
             writer.WriteValueAsAttribute("todo", "disabled", Disabled);
         }

         #endregion

         #region ICopyPaste Members

         public RALROVO.Core.Persistence.Serialization.IRalrovoSerializable Copy()
         {
             return this;
         }

         public bool CanCopy()
         {            
             return true;
         }

         /// <summary>
         /// ReactionModel is tested before ReactionReferenceModel, and any other object throws
         /// ArgumentException before anything is added. After the add, references are resolved over
         /// Context, which must be a ConfigurationDocument for the cast to succeed.
         /// </summary>
         public void Paste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
         {
             if (o is ReactionModel)
             {
                 AddReaction((ReactionModel)o);
             }
             else if (o is ReactionReferenceModel)
             {
                 AddRef((ReactionReferenceModel)o);
             }
             else
             {
                 throw new ArgumentException();
             }
             ReferenceResolverVisitor.Resolve((ConfigurationDocument)Context);
         }

         public bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
         {
             // This returns true for a SequentialReactionModel or a ReactionReferenceModel and
             // false for everything else.
             return o is SequentialReactionModel | o is ReactionReferenceModel;
         }

         #endregion

         #region IDeletable Members

         /// <summary>
         /// Deleting detaches the binding from every node in its Predecessors collection; its own
         /// successors are not touched here.
         /// </summary>
         public void Delete()
         {
             RemovePredecesors(Predecessors);
         }

         public bool CanDelete()
         {
             return true;
         }

         #endregion

         #region ISuppressValidation Members

         /// <summary>
         /// This is implemented explicitly, so it is reachable only through the ISuppressValidation
         /// interface. It is true exactly when Disabled is set.
         /// </summary>
         bool ISuppressValidation.SuppressValidation
         {
             get { return Disabled; }
         }

         #endregion
     }
}
