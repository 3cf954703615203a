/*
 * Context-click tool for the schema view: after the base tool updates the selection, it chooses
 * which object supplies the view's context menu. With one selected object, each menu provider
 * picked at the last mouse point is passed to the view in turn, so the last one picked is the one
 * left set. With several selected, the selection itself is offered as the provider. With none, the
 * menu is cleared first and the picked providers are then applied the same way. PLCToolEmpty hands
 * control to this tool on mouse down.
 */
using System;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class PLCToolContextClick : GoToolContext, IPLCTool
	{
		private static readonly String[] toolModifiers = new String[0];
		protected object oldContextMenu;
		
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
		
		public PLCToolContextClick(GoView v) : base(v)
		{
			SingleSelection=false;
		}
		
		protected bool SetContextMenu()
		{
			bool handled=false;
			IGoCollection coll;
			
			if(sview.Selection.Count==1)
			{
				coll=sview.PickObjects(true,false,typeof(IJanusContextMenuProvider),LastInput.DocPoint,false,null,10);
				foreach(IJanusContextMenuProvider menuProvider in coll)
				{
					sview.SetContextMenu(menuProvider);
				}
			}
			else if(sview.Selection.Count>1)
			{
				// The as-cast yields null when the selection does not implement
				// IJanusContextMenuProvider, and that null is passed to the view unchanged.
				sview.SetContextMenu(sview.Selection as IJanusContextMenuProvider);
			}
			else
			{
				sview.SetContextMenu(null);
				coll=sview.PickObjects(true,false,typeof(IJanusContextMenuProvider),LastInput.DocPoint,false,null,10);
				foreach(IJanusContextMenuProvider menuProvider in coll)
				{
					sview.SetContextMenu(menuProvider);
				}
			}
			
			return handled;
		}
		
		public override void Start()
		{
			base.Start ();
		}
		
		public override void DoMouseDown()
		{
			View.Tool=null;
			base.DoMouseDown ();
		}
		
		public override void DoMouseMove()
		{
			View.Tool=null;
			base.DoMouseMove ();
		}
		
		public override void DoSelect(Northwoods.Go.GoInputEventArgs evt)
		{
			base.DoSelect (evt);
			SetContextMenu();
		}
		
		public override void DoMouseUp()
		{
			base.DoMouseUp();
		}
		
		public override void Stop()
		{
			base.Stop();
		}
		
	}
}
