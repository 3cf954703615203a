using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.Definition.RuntimeV2;
using RALROVO.AlarmServer.Messaging.DataModel.Actions;
using RALROVO.AlarmServer.Messaging.DataModel.Imports;

using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.DataModel.Data;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.VisitorPattern;
using RALROVO.DataModel.WrapperViews;
using RALROVO.Core.UndoRedo;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Represents a configuration document.
    /// </summary>
    public class ConfigurationDocument : INotifyPropertyChanged,IDataModelContext, ICommandable
    {

        #region Related types
        /// <summary>
        /// Represents the type of reaction supported.
        /// </summary>
        public enum ReactionType
        {
            /// <summary>
            /// Sends a mail message.
            /// </summary>
            SendMail,
            /// <summary>
            /// Sends a Sms
            /// </summary>
            SendSMS
        }
        /// <summary>
        /// Represents the type of trigger conditions.
        /// </summary>
        public enum TriggerConditionType
        {
            /// <summary>
            /// Simple trigger
            /// </summary>
            Simple
        }
        #endregion

        #region Private members
        private static ConfigurationDocument m_Current;
        private static object m_InstLock;
		private ValidationVisitor m_Validation = new ValidationVisitor();
        private ObservableCollection<NodeDataModel> m_ErrorNodes = new ObservableCollection<NodeDataModel>();
		private IList<PermissionItemTree<AlarmPointTreeItem>> m_AlarmServerTrees;
		private ServerConfiguration m_AlarmServerConfig;
		/// <summary>
		/// Back field of Definition.
		/// </summary>
		private ClientDefinition m_Definition;
		/// <summary>
		/// Backfield of ConfigurationModel.
		/// </summary>
		private ConfigurationModel m_Configuration;
		/// <summary>
		/// Back field of ConfigurationView.
		/// </summary>
		private ConfigurationView m_ConfigurationView;
		/// <summary>
		/// Backfield of FilteredView
		/// </summary>
		private FilteredConfigurationView m_FilteredView;
        /// <summary>
        /// Back field of RemoteConfiguration.
        /// </summary>
		private RemoteConfiguration m_RemoteConfiguration;

		private RALROVO.Core.UndoRedo.UndoManager m_UndoManager = new RALROVO.Core.UndoRedo.UndoManager();
        private long m_LastChange=0L;
        private InterruptibleTraverser m_ValidationTraverser;
        private CommandModel[] m_Commands = new CommandModel[]
                                                {
                                                        RALROVO.DataModel.UndoRedo.Commands.UndoCommandModel,
                                                        RALROVO.DataModel.UndoRedo.Commands.RedoCommandModel
                                                };
        private AsUpdater m_Updater;
        private DomainServerConfiguration m_DomainServerConfiguration;
        private long m_TransactionId;
        private  int m_TransactionStack;
		#endregion
        #region Public properties

        /// <summary>
        /// Gets or sets the runtime configuration.
        /// </summary>
        /// <value>The runtime configuration.</value>
        public ConfigurationModel ConfigurationModel
        {
            get{ return m_Configuration;}
            set
            {
                //Cleanup
                StopTasks();
                // Undo history from the previous model is discarded, because it refers to nodes
                // that are no longer loaded.
                UndoManager.ClearUndoItems();
                if (m_Configuration != null)
                {
                    // The old model is detached so its later changes no longer report to this
                    // document.
                    m_Configuration.Context = null;
                }
                m_Configuration = value;
                //Setup
                if (m_Configuration != null)
                {
                    // Context must be set before the views are built, because the views find the
                    // document and its validation through it.
                    m_Configuration.Context = this;
                    ConfigurationView = new ConfigurationView(ConfigurationModel);
                    FilteredView = new FilteredConfigurationView(ConfigurationModel);
                }
                else
                {
                    ConfigurationView = null;
                    FilteredView = null;
                }
                RaisePropertyChanged("ConfigurationModel");
                IncrementId();
                // LastChange is moved one step back, so it no longer equals any change id recorded
                // before the swap, and the document counts as changed.
                m_LastChange--;
            }
        }
        /// <summary>
        /// Gets or sets the configuration view.
        /// </summary>
        /// <value>The configuration view.</value>
		public ConfigurationView ConfigurationView
		{
			get
			{
				return m_ConfigurationView;
			}
			set
			{
				m_ConfigurationView = value;
				RaisePropertyChanged("ConfigurationView");
			}
		}
        /// <summary>
        /// Gets or sets the filtered configuration view.
        /// </summary>
        /// <value>The filtered view.</value>
		public FilteredConfigurationView FilteredView
		{
			get
			{
				return m_FilteredView;
			}
			set
			{
				m_FilteredView = value;
				RaisePropertyChanged("FilteredView");
			}
		}		
		/// <summary>
		/// Gets the current configuration.
		/// </summary>
		public static ConfigurationDocument Current
		{
			get
			{
				// Double-checked creation; m_InstLock is set in the static constructor, which runs
				// before this getter is first used.
				if(m_Current==null)
				{
					lock(m_InstLock)
					{
						if(m_Current==null)
						{
							m_Current = new ConfigurationDocument();
						}
					}
				}
				return m_Current;
			}
		}
        /// <summary>
        /// Gets or sets the client runtime definition.
        /// </summary>
        /// <value>The client definition.</value>
		public ClientDefinition ClientDefinition
		{
			get
			{
				return m_Definition;
			}
			set
			{
				m_Definition = value;
				RaisePropertyChanged("ClientDefinition");				
			}
		}
        /// <summary>
        /// Gets or sets the remote configuration of the alarm server.
        /// </summary>
        /// <value>The remote configuration.</value>
        public RemoteConfiguration RemoteConfiguration
        {
            get
            {
                return m_RemoteConfiguration;
            }
            set
            {
                m_RemoteConfiguration = value;
                RaisePropertyChanged("RemoteConfiguration");
            }
        }

		/// <summary>
		/// Gets the alarm server trees.
		/// </summary>
		/// <value>The alarm server trees.</value>
		public IList<PermissionItemTree<AlarmPointTreeItem>> AlarmServerTrees
		{
			get { return m_AlarmServerTrees; }
			set
			{
				m_AlarmServerTrees = value;
				RaisePropertyChanged("AlarmServerTrees");
			}
		}

		/// <summary>
		/// Gets the alarm server configuration.
		/// </summary>
		/// <value>The alarm server configuration.</value>
		public ServerConfiguration AlarmServerConfiguration
		{
			get { return m_AlarmServerConfig; }
			set
			{
				m_AlarmServerConfig = value;
				RaisePropertyChanged("AlarmServerConfiguration");
			}
		}

        public DomainServerConfiguration DomainServerConfiguration
        {
            get
            {
                return m_DomainServerConfiguration;
            }
            set
            {
                m_DomainServerConfiguration = value;
            }
        }
		/// <summary>
		/// Gets the error nodes of current configuration.<br/>
		/// Error nodes are nodes that are having validation error.
		/// </summary>
		public ICollection<NodeDataModel> ErrorNodes
		{
			get { return m_ErrorNodes; }
		}
        /// <summary>
        /// Gets the last change ID.
        /// </summary>
        public long LastChange
        {
            get
            {
                return m_LastChange;
            }
        }
        /// <summary>
        /// Gets the validation visitor.
        /// </summary>
		public ValidationVisitor Validation
		{
			get
			{
				return m_Validation;
			}
		}
        #endregion
        #region Constructors
        private ConfigurationDocument()
        {
            // CreateEmpty sets ConfigurationModel, which calls StopTasks while the traverser is
            // still null; StopTasks reaches the traverser only when ConfigurationModel is
            // non-null.
            this.CreateEmpty();
            // Validation runs in slices of at most 50 ms each.
            m_ValidationTraverser = new InterruptibleTraverser(Validation,true,TimeSpan.FromMilliseconds(50.0));
            m_Updater = new AsUpdater(this);
            // A new document ends with no model loaded; the empty model created above is replaced,
            // and its views are dropped.
            ConfigurationModel = null;
        }
        static ConfigurationDocument()
        {
            m_InstLock = new object();

            // Model types are mapped to view types here, once per process; the collection views
            // look up "defaultview" to read each child's errors.
            ViewsManager.CurrentManager.AddNamedViewFor("metadata", typeof(ConfigurationDocument), typeof(ConfigurationMetadataView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SmtpServerModel), typeof(SmtpServerView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(Pop3ServerModel), typeof(Pop3ServerView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(BindingModel), typeof(BindingView));
			ViewsManager.CurrentManager.AddNamedViewFor("filteredview", typeof(BindingModel), typeof(FilteredConfigurationNodeView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SequentialReactionModel), typeof(SequentialReactionView));
			ViewsManager.CurrentManager.AddNamedViewFor("filteredview", typeof(SequentialReactionModel), typeof(FilteredConfigurationNodeView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(GsmChannelModel), typeof(GsmChannelView));
			ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SkypeChannelModel), typeof(SkypeChannelView));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(AndConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SimpleDateTimeConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(TimeElapsedConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(TrueConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(OrConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SourceNotEmptyConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(NotConditionModel), typeof(ConditionViewBase));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(TwitterChannelModel), typeof(TwitterChannelView));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(TelrirelWebServiceChannelModel), typeof(TelrirelWebServiceChannelView));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(SendReactionModel), typeof(SendReactionView));
            ViewsManager.CurrentManager.AddNamedViewFor("defaultview", typeof(ReactionReferenceModel), typeof(ReactionReferenceView));
			// Abstract type identifiers are gathered from all loaded assemblies, so model types
			// must be loaded before this runs.
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
			Clipboard.Clear();
        }

        public void RunTasks()
        {
            if (ConfigurationModel != null)
            {
                // Validation is run over the current model only; with no model, neither task
                // starts.
                m_ValidationTraverser.RunVisitorOn(ConfigurationModel);
                m_Updater.Do();
            }
        }

        public void StopTasks()
        {
            if (ConfigurationModel != null)
            {
                m_ValidationTraverser.Reset();
            }
        }
        #endregion

        #region Static methods
        /// <summary>
		/// Loads configuration from <paramref name="tr"/>.
		/// </summary>
        /// <param name="tr">The reader.</param>
        /// <exception cref="ApplicationException">If reader cannot deserialize object.</exception>
		public void LoadFrom(XmlReader tr)
		{
            var serializer = new RalrovoXmlSerializer(tr);

            // The element read is "config", the same one Save writes; assigning it resets undo
            // history and the views.
            ConfigurationModel = serializer.ReadRoot<ConfigurationModel>("todo", "config");
			if(ConfigurationModel==null)
			{
				// The model has already been set to null at this point, so a failed load leaves
				// the document empty.
				throw new ApplicationException();
			}
		}
        /// <summary>
        /// Loads configuration from <paramref name="tr"/>.
        /// </summary>
        /// <param name="tr"></param>
        /// <remarks>Don't affect currently loaded configuration.</remarks>
        /// <returns></returns>
		public static ConfigurationModel Load(XmlReader tr)
		{
            var serializer = new RalrovoXmlSerializer(tr);

            // Returns null when nothing was read, and the current document is not changed.
            return 
                serializer.ReadRoot<ConfigurationModel>("todo", "config");			
		}
        /// <summary>
        /// Saves current configuration into <paramref name="tr"/>.
        /// </summary>
        /// <param name="tr"></param>
		public void Save(XmlWriter tr)
		{
            var serializer = new RalrovoXmlSerializer(tr);

            serializer.WriteRoot("todo","config",this.ConfigurationModel);
		}		
		#endregion

		#region Public methods
        /// <summary>
        /// Creates an empty configuration
        /// </summary>
		public void CreateEmpty()
		{
			ConfigurationModel=new ConfigurationModel();
		}
        /// <summary>
        /// Creates a test configuration.
        /// </summary>
        private void CreateTestConfiguration()
        {
            
        }
        /// <summary>
        /// Creates a test configuration.
        /// </summary>
		public void CreateTest()
		{
		}
		#endregion

        #region Public Operator
        /// <summary>
        /// Exports the current configuration to the definition format.
		/// </summary>
        /// <returns></returns>
        public RuntimeDefinition Export()
        {
            // The conversion reads the whole document, not only the model.
            return Imports.Export.Convert(this);
        }
		#endregion
		#region INotifyPropertyChanged Members
		/// <summary>
		/// Raised when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event, indicating that the property <paramref name="propertyName"/> has changed.
		/// </summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		private void RaisePropertyChanged(string propertyName)
		{
			if(this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
		#region IVersionable Members
        private void IncrementId()
        {
            m_TransactionId++;
        }
		/// <summary>
		/// Increments this element's version.<br/>
		/// An increment is <b>not propagated</b> to children or ancestor.
		/// </summary>
		public void IncrementVersion()
		{            
            IncrementId();
		}
		#endregion

        # region UndoManager proprty

		/// <summary>
        /// Gets the undo manager instance.
        /// </summary>
        /// <value>The undo manager.</value>
        /// <remarks>This property is bounded.</remarks>
        public RALROVO.Core.UndoRedo.UndoManager UndoManager
        {
            get { return m_UndoManager; }           
        }
        #endregion

        #region IDataModelContext Members
        public void OnDataModelChange(IDataModel obj, long changeId)
        {
            // The last change id is always recorded, while the transaction id moves only outside
            // transactions.
            m_LastChange = changeId;
            // Inside a transaction the id is bumped once, when the outermost transaction closes in
            // PopTransaction.
            if (m_TransactionStack == 0)
            {
                IncrementId();
            }
        }

        public void PopTransaction()
        {
            // A pop without a matching push throws instead of letting the depth go below zero.
            if (m_TransactionStack == 0)
            {
                throw new ApplicationException();
            }
            m_TransactionStack--;
            // During undo or redo the undo manager's transactions are left alone, while the depth
            // count here still changes.
            if (CanChangeUndoManager)
            {
                UndoManager.PopTransaction();
            }
            // Example: two pushes, five changes and two pops give one increment of the transaction
            // id.
            if (m_TransactionStack == 0)
            {
                IncrementId();
            }
        }

        public void PushTransaction()
        {
            // Nested pushes only deepen the count; each must be paired with one PopTransaction.
            m_TransactionStack++;
            if (CanChangeUndoManager)
            {
                UndoManager.PushTransaction();
            }
        }

        public long TransactionId
        {
            get { return m_TransactionId; }
        }

        public bool CanChangeUndoManager
        {
            // Undo and redo replay changes, so they must not open or close undo transactions of
            // their own.
            get { return UndoManager != null && !UndoManager.PerformingUndoRedo; }            
        }
        #endregion

        #region ICommandable Members

            public IEnumerable<CommandModel> Commands
            {
                get { return m_Commands; }
            }

        #endregion

    }
}
