/*
 * Default schema-view tool that tracks the object under the pointer and turns left clicks into
 * selection changes or variable-click events. Each mouse move picks the object under the pointer
 * into CurrentObject and reports enter/leave against the previous one. Mouse up then runs DoClick
 * against that stored object before base handling. A mouse down switches the view to its
 * context-click tool when that tool can start, and hover and wheel input go straight to the view.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class PLCToolEmpty : GoTool, IPLCTool
	{
		private static readonly String[] toolModifiers = new String[0];
		public GoObject oldCurrentObject;
		
		public PLCVisualSchema sview
		{
			get{return View as PLCVisualSchema;}
			set{View=value;}
		}
		
		public PLCSchemaDocument doc
		{
			get { return (sview!=null)?sview.SchemaDocument:null; }
		}
		
		public bool SchemaLocked
		{
			get {return sview.SchemaLocked;}
		}
		
		public string ToolName
		{
			get	{return "EmptyTool";}
		}
				
    	public bool StartedManually
    	{
    		get{return(View.DefaultTool	== this);}
    	}
    	
		public PLCToolEmpty(GoView v) : base(v)
		{
			
		}
		
		public override void DoMouseUp()
		{
			DoClick(LastInput);
			base.DoMouseUp();
		}
		
		public override void DoMouseDown()
		{
			// When the context-click tool accepts this input, base mouse-down handling is skipped
			// entirely.
			if(sview.toolContextClick.CanStart())
			{
				sview.Tool=sview.toolContextClick;
			}
			else
				base.DoMouseDown();
		}
		
		public void SetContextMenus() {
			sview.SetContextMenu(null);
		}
		
		public override void Start()
		{
			base.Start ();
		}
		
		public override void Stop()
		{
			base.Stop();
		}
		
		public override void DoMouseMove()
		{
			// DoClick relies on this pick, so a click acts on the object found at the last mouse
			// move, not on one picked at mouse up.
			CurrentObject=sview.PickObject(true,false,LastInput.DocPoint,false);
			DoMouseOver();
			base.DoMouseMove();
		}
		
		public override bool DoClick(GoInputEventArgs evt)
		{
			bool handled=false;
			if (LastInput.Buttons == MouseButtons.Left)
			{
				if(CurrentObject is PLCVisualVariableField)
				{
					PLCVisualVariableTerminal descr=(CurrentObject as PLCVisualVariableField).VariableTerminal;
					// An unused terminal raises no event, yet the click is still reported as
					// handled below.
					if(descr.Used)
					{
						PLCUserActionsEventArgs e=new PLCUserActionsEventArgs(PLCUserActionType.VARIABLE_LEFT_CLICKED,LastInput.MouseEventArgs,LastInput.KeyEventArgs);
						e.ClickedVariableAccessor=descr.Descriptor;
						e.ClickedVariableIndex=descr.Index;
						e.ClickedVariableSide=descr.ParentListSide;
						sview.RaiseUserActionEvent(e);
					}
					handled=true;
				}
				else if(CurrentObject is PLCVisualBox)
				{
					// A box is selected before base click handling, while labels and all other
					// objects clear the selection first.
					DoSelect(LastInput);
					handled=base.DoClick(evt);
				}
				else if(CurrentObject is FUPLAEditorDesignClasses.PLCActiveLabel)
				{
					Selection.Clear();
					handled=base.DoClick(evt);
				}
				else
				{
					Selection.Clear();
					handled=base.DoClick(evt);
				}
			}
			
			return handled;
		}
						
		public void DoMouseOver()
		{
			sview.DoMouseOver(LastInput);
			sview.DoObjectEnterLeave(oldCurrentObject,CurrentObject,LastInput);
			// Remembered so the next move can report leaving this object.
			oldCurrentObject=CurrentObject;
		}
		
		public override void DoMouseHover()
		{
			sview.DoHover(LastInput);
		}
		
		public override void DoMouseWheel()
		{
			sview.DoWheel(LastInput);
		}
		
		
	}
}
