/*
 * View model that holds an ordered, user-built list of filter stages for one configuration model,
 * with add and delete commands. Adding takes a filter as the command parameter, creates a fresh
 * instance of its runtime type, assigns this chain's Document and appends it. Deleting removes the
 * instance passed as the parameter. The list is observable, so bound views see each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class FilterChainView : 
        RALROVO.DataModel.ViewModelBase
    {
        /// <summary>
        /// The same instance is exposed through Items as an IList, so callers can edit it directly
        /// and still raise change notifications.
        /// </summary>
        private ObservableCollection<IConfigurationViewFilter> m_Items = new ObservableCollection<IConfigurationViewFilter>();
        public IList<IConfigurationViewFilter> Items
        {
            get { return m_Items; }
        }

        #region IChainingViewModel Members

        public ConfigurationModel Document
        {
            get;
            set;
        }

        #endregion

        public FilterChainView(ConfigurationModel document)
        {
            // The commands are created before Document is assigned; AddCommand reads Document only
            // when it executes.
            this.Add = new AddCommand(this);
            this.Delete = new DeleteCommand(this);

            this.Document = document;

            // Registers both commands with the base view model in this order.
            this.Commands = new CommandModel[] { this.Add, this.Delete };
        }

        public CommandModel Add
        {
            get;
            set;
        }


        public CommandModel Delete
        {
            get;
            set;
        }
        
        private class DeleteCommand :
            CommandModel
        {
            public DeleteCommand(IViewModel mdl)
                : base(mdl)
            {
            }

            public override RoutedCommand Command
            {
                get { return ApplicationCommands.Delete; }
            }

            public override void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e, ICommandable target)
            {
                // Enabled whenever the parameter is any filter; whether it is in this chain is not
                // checked, and removing an absent item does nothing.
                e.CanExecute = target is FilterChainView && e.Parameter is IConfigurationViewFilter;
            }
            public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e, ICommandable target)
            {
                FilterChainView ctx = target as FilterChainView;
                if (ctx != null && e.Parameter is IConfigurationViewFilter)
                {
                    ctx.Items.Remove((IConfigurationViewFilter)e.Parameter);
                }
            }
        }

        private class AddCommand : CommandModel
        {
            public AddCommand(IViewModel mdl)
                : base(mdl)
            {
            }
            public override RoutedCommand Command
            {
                get { return RALROVO.AlarmServer.Messaging.DataModel.Commands.AddItem; }
            }

            public override void OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e, ICommandable target)
            {
                // Same test as delete: any filter instance, such as one of the prototypes, can
                // serve as the template.
                e.CanExecute = target is FilterChainView && e.Parameter is IConfigurationViewFilter;
            }

            public override void OnExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e, ICommandable target)
            {
                FilterChainView ctx = target as FilterChainView;
                if (ctx != null && e.Parameter is IConfigurationViewFilter)
                {
                    // CreateInstance needs a public parameterless constructor, and the new filter
                    // starts with default settings rather than the template's.
                    IConfigurationViewFilter filter = (IConfigurationViewFilter)System.Activator.CreateInstance(e.Parameter.GetType());
                    // Copying Document lets filters that read it, such as the recipient name
                    // lookup and the reaction list, work against this chain's model.
                    filter.Document = ctx.Document;
                    ctx.Items.Add(filter);
                }
            }
        }
    }
}
