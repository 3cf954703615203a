using System.Collections.Generic;
using System.Linq;

using System.Windows.Input;
using RALROVO.AlarmServer.Messaging.DataModel.Filter;
using RALROVO.DataModel;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class FilteredConfigurationView : ConfigurationView
	{
		#region Items
		IEnumerable<IViewModel> m_Items;
		public IEnumerable<IViewModel> Items
		{
			get
			{
				return this.m_Items;
			}
			private set
			{
				m_Items = value;
				RaisePropertyChanged("Items");
			}
		}
		#endregion

		#region FilterChainView
		FilterChainView m_FilterChainView;
		public FilterChainView FilterChainView
		{
			get
			{
				return m_FilterChainView;
			}
		}
		#endregion

		#region FilterPrototypesView
		private FilterPrototypesView m_FilterPrototypesView = new FilterPrototypesView();
		public FilterPrototypesView FilterPrototypesView
		{
			get
			{
				return m_FilterPrototypesView;
			}
		}
		#endregion

		public FilteredConfigurationView(ConfigurationModel model)
		{
			Configuration = model;
			// Must be set before RefreshItems, because CreateFilterChain reads
			// FilterChainView.Items.
			m_FilterChainView = new FilterChainView(model);
			Refresh = new RefreshCommand(this);
			// Appends Refresh to the commands the base view already exposes, rather than replacing
			// them.
			Commands = Commands.Concat(new[] {Refresh});
			RefreshItems();
		}

		private void RefreshItems()
		{
			// Items is a lazy query. Each level's chain is built and evaluated when that level is
			// created. Each refresh raises Items changed so bindings rebuild.
			Items = CreateFilterChain(Configuration.Successors).Select(i => new FilteredConfigurationNodeView(CreateFilterChain, i));
		}

		/// <summary>
		/// Links the filters in FilterChainView order, each reading the previous one's Outputs. The
		/// NopFilter at each end means an empty chain passes inputs through unchanged.
		/// </summary>
		private IEnumerable<NodeDataModel> CreateFilterChain(IEnumerable<NodeDataModel> inputs)
		{
			IConfigurationViewFilter ih = new NopFilter() { Inputs = inputs };
			// The same filter instances are rewired on every call, so the chain's result is taken
			// before a child level's call re-points their Inputs.
			foreach (IConfigurationViewFilter item in FilterChainView.Items)
			{
				item.Inputs = ih.Outputs;
				ih = item;
			}

			return new NopFilter() { Inputs = ih.Outputs }.Outputs.ToList();
		}

		public CommandModel Refresh { get; set; }

		#region REFRESH
		class RefreshCommand : CommandModel
		{
			public RefreshCommand(IViewModel mdl) : base((ICommandable)mdl)
			{
			}

			public override RoutedCommand Command
			{
				get { return RALROVO.AlarmServer.Messaging.DataModel.Commands.Refresh; }
			}
			public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
			{
				// Refresh is always available; it only rebuilds the view and never changes the
				// model.
				e.CanExecute = true;
			}

			public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
			{
				(target as FilteredConfigurationView).RefreshItems();
			}
		}
		#endregion


	}
}
