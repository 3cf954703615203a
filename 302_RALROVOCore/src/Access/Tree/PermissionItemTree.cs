/*
 * Holds a tree of permission items with an id, a name and a flag for whether it defines rights,
 * and reads and writes the tree through the IReader and IWriter interfaces. When writing, the root
 * nodes are wrapped in TreeNodesCollectionSerializable, which keeps only the roots accepted by an
 * optional suitability check taken from the writer's serialization parameters. When reading, node
 * wrappers are loaded and their nodes are appended to RootNodes.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Tree
{
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute( "F6D81DCE-9B82-4bca-9189-99A9D467F6E6" )]
	public class PermissionItemTree<T> : RALROVO.Core.Collections.Tree.Tree<T>, IRalrovoSerializable
		where T : PermissionTreeItem
	{
		/// <summary>
		/// Starts with an empty id and name and with DefinesRights true, the same defaults ReadFrom
		/// uses when an attribute is absent.
		/// </summary>
		public PermissionItemTree()
			: base( string.Empty )
		{
			m_Id = string.Empty;
			m_DefinesRights = true;
		}

		public PermissionItemTree( string id, string name, bool definesRights )
			: base( name )
		{
			m_Id = id;
			m_DefinesRights = definesRights;
		}

		#region fields

		private string m_Id;
		private bool m_DefinesRights;

		public string Id
		{
			get
			{
				return m_Id;
			}

			set
			{
				m_Id = value;
			}
		}

		public bool DefinesRights
		{
			get
			{
				return m_DefinesRights;
			}

			set
			{
				m_DefinesRights = value;
			}
		}
		#endregion

		#region IRalrovoSerializable

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid( this.GetType() );
			}
		}

		public string DefaultName
		{
			get
			{
				return "permissionItemTree";
			}
		}

		/// <summary>
		/// Missing attributes fall back to an empty id and name and to DefinesRights true. Loaded
		/// nodes are appended to RootNodes without clearing it, so any roots already present stay.
		/// A null list adds nothing.
		/// </summary>
		public void ReadFrom( IReader reader )
		{
			m_Id = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/permission-tree", "id", string.Empty );
			this.Name = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/permission-tree", "name", string.Empty );
			m_DefinesRights = reader.ReadValueAsAttribute<bool>( "http://dev.vendor.example/permission-tree", "definesRights", true );

			IList<TreeNodeSerializable<T>> nodes = reader.ReadListOfObjects<TreeNodeSerializable<T>>( "http://dev.vendor.example/permission-tree", "sn", "tn" );
			if( nodes != null )
			{
				foreach( TreeNodeSerializable<T> item in nodes )
				{
					this.RootNodes.Add( item.TreeNode );
				}
			}
		}

		/// <summary>
		/// The filter is read from the writer's serialization parameters under the key
		/// BranchExclusion. Without parameters or without that entry, every root node is written.
		/// </summary>
		public void WriteTo( IWriter writer )
		{
			// prune branches if cannot access the node
			IOperationSuitability<T> os = null;
			if( writer.SerializationParameters != null )
			{
				os = writer.SerializationParameters.GetData<IOperationSuitability<T>>( "BranchExclusion", null );
			}

			var collection = new TreeNodesCollectionSerializable<T>( this.RootNodes, os );

			writer.WriteValueAsAttribute( "http://dev.vendor.example/permission-tree", "id", m_Id );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/permission-tree", "name", this.Name );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/permission-tree", "definesRights", m_DefinesRights );
			// The node list is written only when at least one root passes the filter. For example,
			// if both of two roots are rejected, Count is 0 and only the three attributes are
			// written.
			if( collection.Count > 0 )
				writer.WriteListOfObjects( "http://dev.vendor.example/permission-tree", "sn", "tn", collection );
		}
		#endregion
	}

	/// <summary>
	/// A serializable object acting as a facade for TreeNode collection.
	/// </summary>
	/// <typeparam name="T">The type of item.</typeparam>
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute( "381201D5-E0D1-43a2-9C1D-89722EEC0E74" )]
	internal class TreeNodesCollectionSerializable<T> : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable,
		System.Collections.Generic.IEnumerable<TreeNodeSerializable<T>>
		where T : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
	{
		TreeNodesCollection<T> m_Collection;
		/// <summary>
		/// Filled by the filtering constructor or by ReadFrom. After the parameterless constructor
		/// it stays null until ReadFrom runs, so Count and enumeration need one of those calls
		/// first.
		/// </summary>
		List<TreeNodeSerializable<T>> m_List;

		public TreeNodesCollectionSerializable()
		{
		}

		public int Count
		{
			get
			{
				return m_List.Count;
			}
		}

		public TreeNodesCollectionSerializable( TreeNodesCollection<T> collection, IOperationSuitability<T> serializationSuitability )
		{
			m_Collection = collection;
			m_List = new List<TreeNodeSerializable<T>>();
			// Each node in the collection is wrapped, in order, when no suitability check is given
			// or when the check accepts the node.
			foreach( TreeNode<T> node in m_Collection )
			{
				if( serializationSuitability == null || serializationSuitability.IsSuitable( node ) )
				{
					m_List.Add( new TreeNodeSerializable<T>( node ) );
				}
			}
		}

		public string DefaultName
		{
			get
			{
				return "treeNodesCollection";
			}
		}

		public System.Guid TypeId
		{
			get
			{
				return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid( this.GetType() );
			}
		}

		public void ReadFrom( IReader reader )
		{
			// Replaces the list with a new one, so earlier content is dropped. If no list is
			// stored, the collection ends up empty rather than null.
			m_List = new List<TreeNodeSerializable<T>>();

			IList<TreeNodeSerializable<T>> localList = reader.ReadListOfObjects<TreeNodeSerializable<T>>( "http://dev.vendor.example/permission-tree", "sn", "tn" );

			if( localList != null )
				m_List.AddRange( localList );
		}

		public void WriteTo( IWriter writer )
		{
			// Uses the same namespace and element names that PermissionItemTree.ReadFrom reads
			// these wrappers back with.
			writer.WriteListOfObjects( "http://dev.vendor.example/permission-tree", "sn", "tn", m_List );
		}

		public IEnumerator<TreeNodeSerializable<T>> GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}
}
