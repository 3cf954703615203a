/*
 * Produces the alarm points at or below a path in a named alarm tree and records each point's full
 * path for GetPointPath. The tree is read when the engine is in the EvaluationPoint state, and any
 * other state re-arms that load, so consecutive EvaluationPoint calls reuse the last list. Each
 * load registers the part with the orchestrator's SourceAccess and feeds the inherited diff.
 * ElementsValue carries this part under the source-node metadata key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Tree;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionTreePathAp : Collection
	{
		public const string VALUE_ELEMENTS_META_SOURCE_COLL_NODE = "source_coll_node";

		internal SourceAccess SourceAccess;

		private List<AlarmPoint> m_CurrentStatesUnderPath;
		private Dictionary<AlarmPoint, string> m_ApToPath = new Dictionary<AlarmPoint, string>();

		public string TreeId;
		public string Path;
		public bool m_JustStarted = true;

		public CollectionTreePathAp(string id) : base(id)
		{
			ElementsValue[VALUE_ELEMENTS_META_SOURCE_COLL_NODE] = this;
		}

		public CollectionTreePathAp()
		{
			ElementsValue[VALUE_ELEMENTS_META_SOURCE_COLL_NODE] = this;
		}

		protected override IEnumerable ElementsEnr { get { return m_CurrentStatesUnderPath; } }

		public string GetPointPath(AlarmPoint point)
		{
			string path = null;
			m_ApToPath.TryGetValue(point, out path);
			return path;
		}

		private string AlarmPointItemPathCreator(AlarmPointTreeItem item)
		{
			return item.Path;
		}

		private bool FilterOutFolders(AlarmPointTreeItem item)
		{
			return item.IsFolder == false;
		}

		protected override void ActionCore()
		{
			// The first call runs the base with an empty list, so the stored set exists before any
			// tree is read.
			if(m_CurrentStatesUnderPath == null)
			{
				m_CurrentStatesUnderPath = new List<AlarmPoint>();
				base.ActionCore();
			}
			if(m_JustStarted && ParentEvaluation.CurrentState == EngineState.EvaluationPoint)
			{
				SourceAccess = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator").SourceAccess;
				SourceAccess.RegisterSource(this);
				m_JustStarted = false;
				Changed = true;
				m_CurrentStatesUnderPath.Clear();
				m_ApToPath.Clear();
				PermissionItemTree<AlarmPointTreeItem> tree = null;
				// The first tree whose Name equals TreeId is used; with no match the list stays
				// empty and every previously held point leaves the set.
				foreach(var t in ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator").AlarmServerConfiguration.AlarmTrees.Items)
				{
					if(t.Name == TreeId)
					{
						tree = t;
						break;
					}
				}
				try
				{
					if(tree != null)
					{
						var item = tree.GetPathNode(Path, AlarmPointItemPathCreator);
						// A non-folder node at the path yields that single point; otherwise every
						// non-folder descendant of the path's sub-nodes is collected.
						if(item != null && item.Item.IsFolder == false)
						{
							m_CurrentStatesUnderPath.Add(item.Item.AlarmPoint);
							m_ApToPath[item.Item.AlarmPoint] = item.GetFullPath(AlarmPointItemPathCreator);
						}
						else
						{
							foreach(var node in tree.GetPathSubNodes(Path, AlarmPointItemPathCreator))
							{
								TreeHelper.ForEach(node, x =>
								{
									// m_ApToPath doubles as a seen-set, so a point reachable under
									// several folders is listed once, with the first path found.
									if(x.Item.IsFolder == false && m_ApToPath.ContainsKey(x.Item.AlarmPoint) == false)
									{
										m_CurrentStatesUnderPath.Add(x.Item.AlarmPoint);
										m_ApToPath[x.Item.AlarmPoint] = x.GetFullPath(AlarmPointItemPathCreator);
									}
								});
							}
						}
					}
					base.ActionCore();
				}
				catch(Exception ex)
				{
					// Any failure while reading the tree or diffing is rethrown wrapped, with the
					// original as the inner exception.
					throw new ApplicationException("error during CollectionTreePathAp evaluation", ex);
				}
			}
			else if(ParentEvaluation.CurrentState != EngineState.EvaluationPoint)
				m_JustStarted = true;
		}

		public override string ToString(string format, IFormatProvider formatProvider)
		{
			// Format "F" gives "Id, Path, TreeId"; other formats go to the base.
			if(format == "F")
				return string.Format("{0}, {1}, {2}", Id, Path, TreeId);
			return base.ToString(format, formatProvider);
		}
	}
}
