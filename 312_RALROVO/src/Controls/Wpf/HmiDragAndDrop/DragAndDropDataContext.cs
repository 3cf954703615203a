/*
 * Plain holder for a drag's dragged and previewed sources and an optional mouse position.
 */
using System.Windows;
using RALROVO.ApplicationModel.Hmi.Base;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
	public class DragAndDropDataContext 
	{

		public IHmiDragSource[] DraggedEntries;

		public IHmiDragSource[] PreviewedEntries;

		public Point? MousePosition;
	}
}
