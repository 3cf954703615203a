/*
 * Collects the library elements a compilation unit depends on, and supplies two directed graphs
 * that can order such dependencies. Analyze builds a DependencyAnalysis visitor and runs it over
 * the root through SimpleTraverser. Each visited STNode adds its expression object or library
 * element to the DependencyMetadata stored on the root under the "dependencies" key.
 * DependencyGraph refuses any edge that would close a cycle, checking reachability on each insert.
 * DependencyGraph2 accepts every edge, recycles node objects across Reset calls, and yields an
 * order in which a node comes after the nodes it points to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.VisitorPattern;

using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
namespace RALROVO.SharkPLC.Compiler.Frontend
{
	/// <summary>
	/// This class concentrates dependencies among library.
	/// </summary>
	public class DependencyAnalysis : VisitorBase
	{
		private CompilationUnitNode m_RootNode;
		private CompilationResults m_Results;

		public CompilationResults Results
		{
			get => m_Results;
			private set => m_Results = value;
		}
		public CompilationUnitNode RootNode
		{
			get => m_RootNode;
			private set => m_RootNode = value;
		}

		private DependencyMetadata m_Dependencies;
		public DependencyMetadata Dependencies
		{
			get => m_Dependencies;
			private set => m_Dependencies = value;
		}

		protected DependencyAnalysis(CompilationResults results, CompilationUnitNode root)
			: base(true)
		{
			Results = results;
			RootNode = root;
			Dependencies = GetDependencies(root);
			// The root's dependency set is fetched or created and then emptied, so running Analyze
			// again on the same root rebuilds the set instead of adding to earlier entries.
			Dependencies.InternalSet.Clear();
		}

		/// <summary>
		/// Returns true for every object, with no filtering by node kind.
		/// </summary>
		public override bool OnVisiting(object o) => true;

		public override void OnVisited(object o)
		{
			if (o is STNode node)
				OnVisited(node);
		}

		/// <summary>
		/// Lazily attaches an empty DependencyMetadata on first request; later calls return that
		/// same instance, which is how Analyze's results reach callers.
		/// </summary>
		public static DependencyMetadata GetDependencies(CompilationUnitNode node)
		{
			if (!node.HasMetadata("dependencies"))
				node.SetMetadata("dependencies", new DependencyMetadata());

			return node.TryGetMetadata<DependencyMetadata>("dependencies");
		}

		public static void Analyze(CompilationResults results, CompilationUnitNode root)
		{
			SimpleTraverser traverser = new SimpleTraverser(new DependencyAnalysis(results, root), CompilationPhases.None);
			traverser.RunVisitorOn(root);
		}

		/// <summary>
		/// Records at most one dependency per node: the expression object when the node carries
		/// ExpressionMetadata with a non-null object, otherwise its LibraryElement metadata. A node
		/// with ExpressionMetadata but no expression object records nothing, because the else
		/// branch is not tried. The HashSet drops repeated elements.
		/// </summary>
		public void OnVisited(STNode node)
		{
			if (node.TryGetMetadata<ExpressionMetadata>() != null)
			{
				ExpressionMetadata metadata = node.TryGetMetadata<ExpressionMetadata>();
				if (metadata.ExpressionObject != null)
					Dependencies.InternalSet.Add(metadata.ExpressionObject);
			}
			else if (node.TryGetMetadata<LibraryElement>() != null)
			{
				LibraryElement libElem = node.TryGetMetadata<LibraryElement>();
				Dependencies.InternalSet.Add(libElem);
			}
		}
	}
	/// <summary>
	/// Directed graph with adjacency list
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DependencyGraph<T> where T : class
	{
		/// <summary>
		/// Stamp for the current IsReachable search; comparing m_Visited entries against it avoids
		/// clearing the visited dictionary between searches.
		/// </summary>
		long m_run; // used for faster IsReachable()

		private Dictionary<T, List<T>> m_AdjacencyGraph = new Dictionary<T, List<T>>();
		private Dictionary<T, long> m_Visited = new Dictionary<T, long>();


		public DependencyGraph()
		{
		}

		/// <summary>
		/// Creates and stores an empty list for an unseen vertex, so a plain lookup also registers
		/// the vertex in the graph.
		/// </summary>
		private List<T> GetAdjacencyListInternal(T obj)
		{
			List<T> lst = null;
			if (!m_AdjacencyGraph.TryGetValue(obj, out lst))
			{
				lst = new List<T>();
				m_AdjacencyGraph[obj] = lst;
			}
			return lst;
		}

		public IList<T> GetAdjacencyList(T obj) => GetAdjacencyListInternal(obj).AsReadOnly();

		/// <summary>
		/// Adds a→b only if a is not reachable from b, which keeps the graph acyclic; a self edge
		/// is refused because IsReachable returns true for equal vertices. Example: after
		/// AddEdge(x, y), AddEdge(y, x) searches from x, finds y at once, and returns false without
		/// adding.
		/// </summary>
		public bool AddEdge(T a, T b)
		{
			if (!IsReachable(b, a))
			{
				var lst = GetAdjacencyListInternal(a);
				lst.Add(b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Breadth-first search from a. Items are taken from the front of pending and stamped with
		/// m_run when taken, so a vertex can be queued twice before it is expanded, but one already
		/// stamped in this run is not queued again.
		/// </summary>
		private bool IsReachable(T a, T b)
		{
			if (a.Equals(b))
				return true;

			m_run++;
			var pending = new List<T>(GetAdjacencyListInternal(a));
			m_Visited[a] = m_run;
			while (pending.Count > 0)
			{
				var item = pending[0];
				m_Visited[item] = m_run;
				pending.Remove(item);
				if (item.Equals(b))
					return true;

				foreach (var adjacencyItem in GetAdjacencyListInternal(item))
					if (!m_Visited.ContainsKey(adjacencyItem) || m_Visited[adjacencyItem] != m_run)
						pending.Add(adjacencyItem);
			}

			return false;
		}
	}

	/// <summary>
	/// Directed graph with adjacency list implemented with "Marks" instead of building path
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DependencyGraph2<T> where T : class
	{
		private readonly List<T> result;
		private readonly List<Node> qNodes;
		private readonly Dictionary<T, PNode> m_NodeMap;
		private readonly List<PNode> m_List;
		private int m_Round;
		public class Node
		{
			public readonly DependencyGraph2<T> Owner;
			public T Payload { get; protected set; }
			public int Mark;
			public readonly List<Node> AdjacentNodes = new List<Node>(4);

			protected Node(DependencyGraph2<T> owner, T payload)
			{
				Owner = owner;
				Payload = payload;
			}
		}

		private class PNode : Node
		{
			public PNode(DependencyGraph2<T> owner, T payload) : base(owner, payload)
			{
			}

			public void SetPayload(T payload)
			{
				Payload = payload;
			}
		}

		public IEnumerable<T> Nodes => m_NodeMap.Keys;

		public DependencyGraph2()
		{
			m_NodeMap = new Dictionary<T, PNode>(40000);
			m_List = new List<PNode>(40000);
			result = new List<T>(40000);
			qNodes = new List<Node>(40000);
		}

		/// <summary>
		/// Moves every node into the m_List pool with its payload and edges cleared, then empties
		/// the map; GetCreateNode draws from this pool before allocating. Mark values are left as
		/// they are, and GetOrdering always compares them against a newer round.
		/// </summary>
		public void Reset()
		{
			m_List.AddRange(m_NodeMap.Values);
			for (int i = 0; i < m_List.Count; i++)
			{
				m_List[i].SetPayload(null);
				m_List[i].AdjacentNodes.Clear();
			}
			m_NodeMap.Clear();
		}

		public IEnumerable<T> GetAdjacentPayloads(T obj) => GetAdjacentNodes(obj).Select(n => n.Payload);

		public List<Node> GetAdjacentNodes(T obj) => GetCreateNode(obj).AdjacentNodes;

		/// <summary>
		/// Returns the node for obj, reusing a pooled node from the end of m_List when one is
		/// available and creating a new PNode otherwise.
		/// </summary>
		public Node GetCreateNode(T obj)
		{
			PNode res = null;
			if (!m_NodeMap.TryGetValue(obj, out res))
			{
				if (m_List.Count > 0)
				{
					res = m_List[m_List.Count - 1];
					m_List.RemoveAt(m_List.Count - 1);
					res.SetPayload(obj);
				}
				else
					res = new PNode(this, obj);

				m_NodeMap[obj] = res;
			}
			return res;
		}

		/// <summary>
		/// Edges are appended with no cycle or duplicate check, and true is always returned.
		/// </summary>
		public bool AddEdge(T a, T b)
		{
			var adjacentNodes = GetAdjacentNodes(a);
			adjacentNodes.Add(GetCreateNode(b));
			return true;
		}

		public bool AddEdge(T a, IEnumerable<T> b)
		{
			var adjacentNodes = GetAdjacentNodes(a);
			foreach (var x in b)
				adjacentNodes.Add(GetCreateNode(x));
			return true;
		}

		public bool AddEdge(IEnumerable<T> a, T b)
		{
			var target = GetCreateNode(b);
			foreach (T x in a)
				GetAdjacentNodes(x).Add(target);

			return true;
		}


		/// <summary>
		/// Returns verices in order where all prerequests are listed before a element emerges.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<T> GetOrdering()
		{
			// Each call starts a new round. A node counts as visited when its Mark has reached the
			// round, so marks never need clearing.
			int round = ++m_Round;

			// Iterative depth-first search: nodeStack holds the current path, and traversalState
			// holds, for each entry, the index of the next adjacent node to try.
			Stack<Node> nodeStack = new Stack<Node>(40);
			Stack<int> traversalState = new Stack<int>(40);

			foreach (var x in m_NodeMap)
			{
				Node node = x.Value;
				int i = 0;
				if (node.Mark >= round)
					continue;
				node.Mark = round;
				nodeStack.Push(node);
				traversalState.Push(0);

				while (nodeStack.Count > 0)
				{
					node = nodeStack.Peek();
					// Once every adjacent node has been tried, the node is popped and yielded
					// after them. Example: with edges a→b and b→c, the output is c, b, a.
					if (node.AdjacentNodes.Count <= (i = traversalState.Peek()))
					{
						nodeStack.Pop();
						traversalState.Pop();
						yield return node.Payload;
					}
					while (i < node.AdjacentNodes.Count)
					{
						var newTarget = node.AdjacentNodes[i++];
						traversalState.Pop();
						traversalState.Push(i);
						if (newTarget.Mark < round)
						{
							newTarget.Mark = round;
							// Nodes without edges are yielded at once instead of being pushed.
							// Nodes with edges are pushed, and the scan of the current node
							// resumes later from its saved index.
							if (newTarget.AdjacentNodes.Count == 0)
							{
								yield return newTarget.Payload;
							}
							else
							{
								nodeStack.Push(newTarget);
								traversalState.Push(0);
								break;
							}
						}
					}
				}
			}
		}

		private bool IsReachable(T a, T b)
		{
			return false;
		}
	}
}
