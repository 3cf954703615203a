/*
 * Represents a node of BinaryTree that holds one item and optional left and right children.
 * AttachLeft and AttachRight create a new child node for an item, while ConnectLeft and
 * ConnectRight link an existing node. Both replace any child already on that side, dropping its
 * subtree.
 */
namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    public class BinaryTreeNode<T> {
        private T m_Data;
        private BinaryTreeNode<T> m_Left;
        private BinaryTreeNode<T> m_Right;

        public BinaryTreeNode(T data) {
            m_Data = data;
        }

        public T Data {
            get { return m_Data; }
            internal set { m_Data = value; }
        }

        public BinaryTreeNode<T> Left {
            get { return m_Left; }
        }

        public BinaryTreeNode<T> Right {
            get { return m_Right; }
        }

        public void AttachLeft(T data) {
            m_Left = new BinaryTreeNode<T>(data);
        }

        public void AttachRight(T data) {
            m_Right = new BinaryTreeNode<T>(data);
        }

        public void ConnectLeft(BinaryTreeNode<T> node) {
            m_Left = node;
        }

        public void ConnectRight(BinaryTreeNode<T> node) {
            m_Right = node;
        }
    }
}
