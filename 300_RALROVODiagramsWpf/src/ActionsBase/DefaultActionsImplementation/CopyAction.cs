/*
 * Puts the component's logical selection on the system clipboard as XML under the storage's data
 * format.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class CopyAction : AbstractDiagramAction, ICopyAction
	{
		public virtual void Copy(object clipboard, DependencyObject o)
		{
			this.CheckAction(o);

			// Only a null clipboard argument leads to a copy; any other value does nothing.
			if (clipboard == null)
			{
				RALROVO.Core.Persistence.Xml.XmlBuilder builder;
				this.DiagramComponent.Storage.Copy(out builder, this.DiagramComponent.LogicalSelection);

				DataObject data = new DataObject(this.DiagramComponent.Storage.ClipboardDataFormat, builder.InnerXml);

				Clipboard.SetDataObject(data);
			}
		}
	}
}
