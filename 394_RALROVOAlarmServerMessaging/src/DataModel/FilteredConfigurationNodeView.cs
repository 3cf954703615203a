/*
 * Wraps a node in a view whose Items are its filtered successors. Each successor is wrapped again
 * with the same filter, so the whole subtree is filtered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class FilteredConfigurationNodeView : ViewBase
	{
		public IViewModel WrappedView
		{
			get { return RALROVO.DataModel.WrapperViews.ViewsManager.GetView("defaultview", this.WrappedItem); }
		}
		public FilteredConfigurationNodeView(Func<IEnumerable<NodeDataModel>, IEnumerable<NodeDataModel>> filter, NodeDataModel model) : base(model)
		{
			// Recursion ends at nodes whose filtered successor list is empty.
			Items = filter(model.Successors).Select(i => new FilteredConfigurationNodeView(filter, i)).ToArray();
		}

	}
}
