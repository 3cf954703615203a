/*
 * Holds the root nodes of a named tree and finds nodes by a path whose segments are matched
 * against names from a caller-supplied delegate. Each lookup splits the path with
 * TreeNode<T>.ParsePath and, at each level, descends into the first node whose name equals the
 * segment. GetAllItems then collects filtered items from the reached subtree, GetPathSubNodes
 * returns that node's children, and GetPathNode returns the node itself.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Collections.Tree
{
	public class Tree<T>
	{
		private string m_Name;
		private TreeNodesCollection< T > m_RootNodes;

		public TreeNodesCollection< T > RootNodes 
		{
			get { return m_RootNodes; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public Tree( string name )
		{
			this.m_RootNodes = new TreeNodesCollection< T >( null );
			m_Name = name;
		}

		/// <summary>
		/// A path that parses to one empty segment means the whole tree, and a trailing empty
		/// segment is skipped; a segment with no matching node throws ArgumentException. Items are
		/// gathered in pre-order, starting with the owner of the reached collection when it has
		/// one, and kept only if includeItem returns true.
		/// </summary>
		public IList< T > GetAllItems( string path, TreeNode< T >.PathNameDelegate pathNameCreator, Predicate< T > includeItem)
		{
			string[] pathArray = TreeNode< T >.ParsePath( path );
			TreeNodesCollection< T > currentCollection = this.m_RootNodes;
			if (!(pathArray.Length == 1 && pathArray[0] == String.Empty))
			{
				bool isValidPath;
				for( int index = 0; index < pathArray.Length; index++ )
				{
                    if (index == pathArray.Length - 1 && String.IsNullOrEmpty(pathArray[index]))
                        break;
                        
					isValidPath = false;
					foreach( TreeNode< T > node in currentCollection )
					{
						if( pathNameCreator(node.Item) == pathArray[index] )
						{
							currentCollection = node.SubNodes;
							isValidPath = true;
							break;
						}
					}

					if( !isValidPath )
						throw new System.ArgumentException( "Path is invalid." );
				}
			}
			List< T > retValList = new List< T >();
            foreach (T item in new TraverseEnumerator<T>(currentCollection, true))
            {
                if (includeItem(item))
                {
                    retValList.Add( item );
                }
            }

			return retValList;
		}

		/// <summary>
		/// Stops at the first empty segment, not just a trailing one, and returns the children of
		/// the node reached so far; an unmatched segment throws ArgumentException.
		/// </summary>
		public IList< TreeNode< T > > GetPathSubNodes( string path, TreeNode< T >.PathNameDelegate pathNameCreator )
		{
			string[] pathArray = TreeNode< T >.ParsePath( path );
			TreeNodesCollection< T > currentCollection = this.m_RootNodes;
			bool isValidPath;
			IList< TreeNode< T > > retValList = new List< TreeNode< T > >();
			for( int index = 0; index < pathArray.Length; index++ )
			{
				isValidPath = false;
				if (pathArray[index] == String.Empty) break;
				foreach( TreeNode< T > node in currentCollection )
				{
					if( pathNameCreator(node.Item) == pathArray[index] )
					{
						currentCollection = node.SubNodes;
						isValidPath = true;
						break;
					}
				}

				if( !isValidPath )
					throw new System.ArgumentException( "Path is invalid." );
			}

			foreach( TreeNode< T > node in currentCollection )
			{
				retValList.Add( node );
			}

			return retValList;
		}

		/// <summary>
		/// Returns null instead of throwing when a segment matches nothing; empty segments are
		/// compared like any other name. If the path yields no segments, no node is matched and
		/// null is returned.
		/// </summary>
		public TreeNode< T > GetPathNode(string path, TreeNode<T>.PathNameDelegate pathNameCreator)
		{
			string[] pathArray = TreeNode<T>.ParsePath(path);
			TreeNodesCollection<T> currentCollection = this.m_RootNodes;
		    TreeNode<T> foundNode = null;
			bool isValidPath;
            for (int index = 0; index < pathArray.Length; index++)
            {
                isValidPath = false;
                foreach (TreeNode<T> node in currentCollection)
                {
                    if (pathNameCreator(node.Item) == pathArray[index])
                    {
                        currentCollection = node.SubNodes;
                        foundNode = node;
                        isValidPath = true;
                        break;
                    }
                }

                if (!isValidPath)
                {
                    foundNode = null;
                    break;
                }
            }

			return foundNode;
		}
	}
}
