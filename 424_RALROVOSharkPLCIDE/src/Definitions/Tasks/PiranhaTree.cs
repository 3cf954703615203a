/*
 * Declares an empty device tree model and a separate tree node type that holds a document item and
 * a link to its parent node.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Device tree 
    /// </summary>
    public class PiranhaTree : TreeModel
    {
        public PiranhaTree()
        {
            
        }
    }

	/// <summary>
	/// Base item of tree for device 
	/// </summary>
	public class PiranhaTreeItem : IChild<PiranhaTreeItem>
	{
		public PiranhaTreeItem(PiranhaTreeItem parent, Item device)			 
		{
			this.m_Device = device;

			// The parent info is created here, and ParentInfo has a private setter, so every node
			// keeps this one object for its whole life. Device, by contrast, can be replaced
			// freely and raises no notification.
			this.ParentInfo = new ParentInfo<PiranhaTreeItem>();
			this.ParentInfo.ParentSetter = parent;
		}
		
		private RALROVO.ApplicationModel.Infrastructure.Document.Item m_Device;
		public RALROVO.ApplicationModel.Infrastructure.Document.Item Device
		{
			get { return m_Device; }
			set { m_Device = value; }
		}

		public IParentInfo<PiranhaTreeItem> ParentInfo
		{
			get;
			private set;
		}
	}
}
