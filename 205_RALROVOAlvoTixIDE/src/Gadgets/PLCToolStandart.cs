/*
 * Tool manager that acts as the schema view's standard tool and hands input over to more specific
 * tools. On each mouse move it lets base handling run. If no tool started there, it scans the
 * view's mouse-move tools and switches to the first PLCToolLinkModify, PLCToolResizeSchema,
 * PLCToolVariableManipulations or PLCToolMoveView that can start. Mouse-over is routed through
 * input multiplexors to their resolved target, and key presses may switch to the link-modify tool.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses;

using System.Collections;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class PLCToolStandart : GoToolManager, IPLCTool
	{
		private static readonly String[] toolModifiers = new String[0];
		GoObject oldCurrentObject=null;
		GoObject oldoldCurrentObject=null;
		
		public bool StartedManually
    	{
    		get{return(View.DefaultTool	== this);}
    	}
		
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
			get	{return "StandartTool";}
		}
		
	
		public PLCToolStandart(GoView view)
			: base(view)
		{
		}
		
		public void SetCursors()
		{
			System.Collections.IList li=View.MouseMoveTools;
		}
		
		public void SetContextMenus()
		{

		}
		
		public override void DoMouseDown()
		{
			base.DoMouseDown ();
		}
		
		public override void DoMouseMove()
		{
			base.DoMouseMove ();
			
			// If base handling started a tool on this move, the scan below is skipped.
			if(Started)
				return;
			
			SetCursors();
			
			System.Collections.IList li=View.MouseMoveTools;
			
			for (int i=0; i<li.Count; i++)
			{
				// Only these four types are considered, in the list's own order. The first one
				// that can start becomes the view's tool.
				if (li[i] is PLCToolLinkModify || li[i] is PLCToolResizeSchema || li[i] is PLCToolVariableManipulations || li[i] is PLCToolMoveView)
				{
					if((li[i] as GoTool).CanStart())
					{
						View.Tool=li[i] as IGoTool;
						break;
					}
				}
			}
			
			if(this==sview.Tool)
			{
				SetContextMenus();
			}
		}
		
		public override void Start ()
		{
			base.Start ();
			SetContextMenus();
		}
		
		public override void DoMouseOver(GoInputEventArgs evt)
		{
			IInputMultiplexor io=sview.PickObject(true,true,evt.DocPoint,false) as IInputMultiplexor;
			if(io!=null)
			{
				IPLCVisualBase b= io.ResolveInputTarget(sview,evt);
				CurrentObject=b as GoObject;
				// Enter/leave is reported only when the resolved target changes, whereas
				// PLCToolEmpty reports it on every move.
				if(oldCurrentObject!=CurrentObject)
				{
					sview.DoObjectEnterLeave(oldCurrentObject,CurrentObject,LastInput);
				}
				MyViewDoMouseOver(CurrentObject,evt);
			}
			else
			{
				base.DoMouseOver(evt);
			}
			
			// Updated on both branches, so the base path also resets the object used for the next
			// comparison.
			oldCurrentObject=CurrentObject;
		}
		
		/// <summary>
		/// Offers the mouse-over to obj and then to each parent in turn, until one handles it or
		/// the chain ends at null. Returns whether any of them handled it.
		/// </summary>
		public bool MyViewDoMouseOver(GoObject obj,GoInputEventArgs evt)
		{
			bool handled=false;
			if(obj!=null)
			{
				handled=obj.OnMouseOver(evt,sview);
				if(!handled)
				{
					handled=MyViewDoMouseOver(obj.Parent,evt);
				}
			}
			return handled;
		}
		
		public override void DoKeyDown()
		{
			SetCursors();
			if(sview.toolLinkModify.CanStart())
			{
				View.Tool=sview.toolLinkModify;
			}
			
			base.DoKeyDown ();
		}
		
		
		public override void Stop()
		{
			base.Stop();
		}
		
	}
}
