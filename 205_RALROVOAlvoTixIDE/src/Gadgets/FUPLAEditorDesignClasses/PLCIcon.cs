/*
 * Wraps an image as a movable, selectable, non-deletable diagram object that skips undo history;
 * the attached variant also registers itself as an observer of another object.
 */
using System.Drawing;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
	/// <summary>
	/// Image for PLC icons
	/// </summary>
	public class PLCIcon : GoImage
	{
		public PLCIcon(Image image)
		{
			Movable = Selectable = true;
			Deletable = false;
			Image = image;
			SkipsUndoManager= true;
		}
	}

	public class PLCAttachedIcon : PLCIcon
	{
		public PLCAttachedIcon(GoObject observed, Image image):base(image)
		{
			SkipsUndoManager = true;

			if(observed != null) 
				observed.AddObserver(this);
		}
	}

}
