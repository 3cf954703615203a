/*
 * Serializes a tree node recursively: the node's item goes under "item", and its children go as a
 * list of nested nodes handled by this same type. Writing picks up an optional
 * IOperationSuitability from the serialization parameters under the branch-exclusion key and
 * passes it, with the child nodes, to the collection wrapper. Reading rebuilds the node and
 * appends each child's node in list order.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Access.Tree
{
	/// <summary>
	/// Rights tree.
	/// </summary>
	[SerializationGuid("2E788D36-A9C3-4893-A0CC-853FFE922D57")]
	public class TreeNodeSerializable<T>: IRalrovoSerializable
		where T: IRalrovoSerializable
	{
		/// <summary>
		/// Null after the parameterless constructor until ReadFrom assigns it; WriteTo dereferences
		/// it.
		/// </summary>
		TreeNode<T> m_TreeNode;

		public TreeNode<T> TreeNode
		{
			get { return m_TreeNode; }
		}

		public TreeNodeSerializable()
		{
		}

		public TreeNodeSerializable(TreeNode<T> treeNode)
		{
			m_TreeNode= treeNode;
		}

		#region IRalrovoSerializable Members

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public string DefaultName
		{
			get { return "permissionItemTree"; }
		}


		public void ReadFrom(IReader reader)
		{
			T rootItem= reader.ReadObject<T>(PermissionTreeItem.PermissionTreeXmlNamespace, "item");

			m_TreeNode= new TreeNode<T> (rootItem);

			IList<TreeNodeSerializable<T>> subTreeNodes= reader.ReadListOfObjects<TreeNodeSerializable<T>>(PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn");

			// A missing child list leaves the node with no children.
			if (subTreeNodes != null)
			{
				foreach (TreeNodeSerializable<T> node in subTreeNodes)
				{
					m_TreeNode.SubNodes.Add(node.m_TreeNode);
				}
			}
		}

		public void WriteTo(IWriter writer)
		{
			IOperationSuitability<T> operationSuitability= null;

			// Without serialization parameters the suitability stays null.
			if (writer.SerializationParameters != null)
			{
				operationSuitability= writer.SerializationParameters.GetData<IOperationSuitability<T>>(PermissionTreeItem.Specific_BranchExclusion);
			}

			writer.WriteObject(PermissionTreeItem.PermissionTreeXmlNamespace, "item", m_TreeNode.Item);

			TreeNodesCollectionSerializable<T> nodes= new TreeNodesCollectionSerializable<T>(m_TreeNode.SubNodes, operationSuitability);

			writer.WriteListOfObjects<TreeNodeSerializable<T>> (PermissionTreeItem.PermissionTreeXmlNamespace, "sn", "tn", nodes);
		}

		#endregion

	}
}
