using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdPropertyGrid
{
	/// <summary>
	/// The "Parameters Settings" editor of the selected boxes (never came; written from its callers:
	/// 369's property grid rules, the settings grid that groups the rows by VariableKind and sorts them by Name,
	/// and SettingsEditorCommands): the settings of the boxes' ports, and the commands adding a dynamic input or
	/// output to each box or removing its last one (with the links at that port).
	/// </summary>
	public class SettingsEditor : ViewModelBase
	{
		private readonly FbdNode[] m_Nodes;

		private SettingsEditor(FbdNode[] nodes)
		{
			m_Nodes = nodes;
			CommandList.Add(new RoutedCommandModel<object>(SettingsEditorCommands.AddDynamicInput, _ => AddDynamic(PortOrientation.Input), _ => CanAdd(PortOrientation.Input)));
			CommandList.Add(new RoutedCommandModel<object>(SettingsEditorCommands.AddDynamicOutput, _ => AddDynamic(PortOrientation.Output), _ => CanAdd(PortOrientation.Output)));
			CommandList.Add(new RoutedCommandModel<object>(SettingsEditorCommands.RemoveDynamicInput, _ => RemoveDynamic(PortOrientation.Input), _ => CanRemove(PortOrientation.Input)));
			CommandList.Add(new RoutedCommandModel<object>(SettingsEditorCommands.RemoveDynamicOutput, _ => RemoveDynamic(PortOrientation.Output), _ => CanRemove(PortOrientation.Output)));
		}

		public static IViewModel Create(object[] targets)
		{
			return new SettingsEditor(targets.OfType<FbdNode>().ToArray());
		}

		/// <summary>The settings of every port of the boxes that has some.</summary>
		public IEnumerable<ParameterSetting> Settings
		{
			get { return m_Nodes.SelectMany(n => n.Ports).Select(p => p.Setting).Where(s => s != null).ToArray(); }
		}

		private int MaxCount(FbdNode node, PortOrientation orientation)
		{
			return orientation == PortOrientation.Input ? node.GetDynamicInputMaxCount() : node.GetDynamicOutputMaxCount();
		}

		private bool CanAdd(PortOrientation orientation)
		{
			return m_Nodes.Length > 0 && m_Nodes.All(n => n.GetDynamicCurrentCount(orientation) < MaxCount(n, orientation));
		}

		private bool CanRemove(PortOrientation orientation)
		{
			return m_Nodes.Length > 0 && m_Nodes.All(n => n.GetDynamicCurrentCount(orientation) > 0);
		}

		private void AddDynamic(PortOrientation orientation)
		{
			foreach (var node in m_Nodes)
				node.AddDynamic(orientation);
			RaisePropertyChanged(nameof(Settings));
		}

		private void RemoveDynamic(PortOrientation orientation)
		{
			foreach (var node in m_Nodes)
			{
				var port = node.Ports.Where(p => p.Orientation == orientation && p.GetIsDynamic()).OrderBy(p => p.LayoutOrder).LastOrDefault();
				if (port == null)
					continue;
				if (node.Graph != null)
					foreach (var link in node.Graph.Links.Where(l => l.From == port || l.To == port).ToArray())
						node.Graph.Links.Remove(link);
				node.Ports.Remove(port);
			}
			RaisePropertyChanged(nameof(Settings));
		}
	}
}
