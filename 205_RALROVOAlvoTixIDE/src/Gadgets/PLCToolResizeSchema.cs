/*
 * Schema resize tool that lets the user drag four edge handles: the widths of the left and right
 * variable lists, the schema height and the schema width. The handles live in the view's
 * manipulator layer and are re-placed from the current layout by UpdateManipulators. CanStart
 * refreshes them and tests the pointer. A mouse down then opens a transaction, each move clamps
 * and moves the active handle, and mouse up writes the handle position back into the lists and
 * closes the transaction. Stop during a drag closes the transaction without calling
 * CommitActiveManipulatorChanges.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class PLCToolResizeSchema : GoTool, IPLCTool
	{
		private static readonly String[] toolModifiers = new String[0];
		/// <summary>
		/// The four handles are created once in the constructor and reused; afterwards only their
		/// position, size and Active flag change.
		/// </summary>
		FilledSizeLineManipulator LeftVarsMan;
		FilledSizeLineManipulator RightVarsMan;
		FilledSizeLineManipulator SchemaHeightMan;
		FilledSizeLineManipulator SchemaWidthMan;
		
		private bool startedSizing;
    	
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
			get	{return "ResizingTool";}
		}
		
		
		public PLCToolResizeSchema(GoView view)
			: base(view)
		{
			LeftVarsMan=new FilledSizeLineManipulator(new System.Drawing.PointF(0,0),0,false,false,
			                                      Color.DarkGreen,Color.FromArgb(50,Color.DarkGreen));
			
			RightVarsMan=new FilledSizeLineManipulator(new System.Drawing.PointF(0,0),0,false,true,
												   Color.DarkGreen,Color.FromArgb(50,Color.DarkGreen));
			
			SchemaHeightMan=new FilledSizeLineManipulator(new System.Drawing.PointF(0,0),0,true,false,
			                                               Color.Red,Color.FromArgb(125,Color.Red));
			
			SchemaWidthMan=new FilledSizeLineManipulator(new System.Drawing.PointF(0,0),0,false,true,
			                                               Color.Red,Color.FromArgb(125,Color.Red));
			
			sview.SchemaManipulatorLayer.Add(LeftVarsMan);
			sview.SchemaManipulatorLayer.Add(RightVarsMan);
			sview.SchemaManipulatorLayer.Add(SchemaHeightMan);
			sview.SchemaManipulatorLayer.Add(SchemaWidthMan);
			sview.SchemaManipulatorLayer.AllowView=true;
			UpdateManipulators();
			
			LeftVarsMan.Visible=RightVarsMan.Visible=SchemaHeightMan.Visible=SchemaWidthMan.Visible=true;
			LeftVarsMan.Active=RightVarsMan.Active=SchemaHeightMan.Active=SchemaWidthMan.Active=false;
		}
		
		protected virtual void UpdateManipulators()
		{
			// The left handle sits on the left list's right edge minus the terminal line length
			// and spans the list's height. The right handle mirrors it from the right list's left
			// edge.
			LeftVarsMan.SetFirstPoint(new PointF(sview.LeftVarList.Right-sview.ActualSchemaVisualAttributes.variableTerminalLineLength,sview.LeftVarList.Top));
			LeftVarsMan.SetSize(sview.LeftVarList.Height);
			
			RightVarsMan.SetFirstPoint(new PointF(sview.RightVarList.Left+sview.ActualSchemaVisualAttributes.variableTerminalLineLength,sview.RightVarList.Top));
			RightVarsMan.SetSize(sview.RightVarList.Height);
			
			// The height handle is a horizontal line at the bottom of the variables area, running
			// from x=0 across its width. The width handle is a vertical line at its right edge.
			SchemaHeightMan.SetFirstPoint(new PointF(0,sview.SchemaVariablesBounds.Bottom));
			SchemaHeightMan.SetSize(sview.SchemaVariablesBounds.Width);
			
			SchemaWidthMan.SetFirstPoint(new PointF(sview.SchemaVariablesBounds.Right,0));
			SchemaWidthMan.SetSize(sview.SchemaVariablesBounds.Height);
		}
		
		protected virtual void SetActiveManipulatorPos(PointF pos)
		{
			// Grid snapping happens before any clamping, so a clamped value need not lie on the
			// grid.
			pos=sview.SchemaDocument.AlignPointWithGrid(pos);
			//check attrLimits
			if(LeftVarsMan.Active)
			{
				// The left limits are applied with the terminal line length added, and it is
				// removed again afterwards. E.g. line length 10, min 40, max 200, no boxes,
				// snapped X 20: this gives 30, which is raised to 40+10=50, and subtracting 10
				// gives 40.
				pos.X+=sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				if(sview.BoxLayer.Count>0)
				{
					// When boxes exist, the handle must stay at least one grid cell left of the
					// leftmost box.
					pos.X=(pos.X+sview.ActualSchemaVisualAttributes.SchemaGridCellSize<sview.SchemaBoxesBounds.Left)?pos.X:sview.SchemaBoxesBounds.Left-sview.ActualSchemaVisualAttributes.SchemaGridCellSize;
				}
				pos.X=(pos.X<=sview.ActualSchemaVisualAttributes.varListMaxWidth)?pos.X:sview.ActualSchemaVisualAttributes.varListMaxWidth;
				pos.X=(pos.X>=sview.ActualSchemaVisualAttributes.varListMinWidth+sview.ActualSchemaVisualAttributes.variableTerminalLineLength)?pos.X:sview.ActualSchemaVisualAttributes.varListMinWidth+sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				pos.X-=sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				LeftVarsMan.ChangePosition(pos);
				
			}
			else if(RightVarsMan.Active)
			{
				// The right side is clamped as a width measured back from the right list's right
				// edge. E.g. Right 500, line length 10, min 40, max 200, no boxes, snapped X 480:
				// this gives 470, a width of 30 raised to 50, then X 450, plus 10 is 460.
				pos.X-=sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				if(sview.BoxLayer.Count>0)
				{
					pos.X=(pos.X-sview.ActualSchemaVisualAttributes.SchemaGridCellSize>sview.SchemaBoxesBounds.Right)?pos.X:sview.SchemaBoxesBounds.Right+sview.ActualSchemaVisualAttributes.SchemaGridCellSize;
				}
				pos.X-=sview.RightVarList.Right;
				pos.X=-pos.X;
				pos.X=(pos.X<=sview.ActualSchemaVisualAttributes.varListMaxWidth)?pos.X:sview.ActualSchemaVisualAttributes.varListMaxWidth;
				pos.X=(pos.X>=sview.ActualSchemaVisualAttributes.varListMinWidth+sview.ActualSchemaVisualAttributes.variableTerminalLineLength)?pos.X:sview.ActualSchemaVisualAttributes.varListMinWidth+sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				pos.X=-pos.X;
				pos.X+=sview.RightVarList.Right;
				pos.X+=sview.ActualSchemaVisualAttributes.variableTerminalLineLength;
				RightVarsMan.ChangePosition(pos);
			}
			else if(SchemaHeightMan.Active)
			{
				if(sview.BoxLayer.Count>0)
				{
					// The height handle cannot go above the bottom of the boxes.
					pos.Y=(pos.Y>sview.SchemaBoxesBounds.Bottom)?pos.Y:sview.SchemaBoxesBounds.Bottom;
				}
				
				float variableHeight=sview.ActualSchemaVisualAttributes.variableHeight;
				// Moving up is further limited to the rows both lists can drop: the smaller of
				// their removable-unused counts, times the row height, measured up from the left
				// list's bottom.
				if(pos.Y-SchemaHeightMan.p1.Y<0)
				{
					float ycount=sview.LeftVarList.GetRemovableUnusedVariablesFieldsCount();
					ycount=ycount>sview.RightVarList.GetRemovableUnusedVariablesFieldsCount()?sview.RightVarList.GetRemovableUnusedVariablesFieldsCount():ycount;
					ycount=ycount*variableHeight;
					
					float iPosY=sview.LeftVarList.Bottom-ycount;
					pos.Y=iPosY<pos.Y?pos.Y:iPosY;
				}
				
				// Snaps down to a whole row; e.g. row height 20 and Y 137 gives 120. The int cast
				// truncates toward zero.
				pos.Y=((int)(pos.Y/variableHeight))*variableHeight;
				SchemaHeightMan.ChangePosition(pos);
			}
			else if(SchemaWidthMan.Active)
			{
				float iPosX=pos.X;
				// The width is first held between MinSchemaWidth and MaxSchemaWidth. It is then
				// checked as the right list's left edge against the boxes and the left list, and
				// finally turned back into the outer edge by adding the right list's width.
				iPosX=iPosX<sview.ActualSchemaVisualAttributes.MinSchemaWidth?sview.ActualSchemaVisualAttributes.MinSchemaWidth:iPosX;
				iPosX=iPosX>sview.ActualSchemaVisualAttributes.MaxSchemaWidth?sview.ActualSchemaVisualAttributes.MaxSchemaWidth:iPosX;
				pos.X=iPosX;
				pos.X-=sview.RightVarList.Width;
				
				if(sview.BoxLayer.Count>0)
				{
					pos.X=(pos.X>sview.SchemaBoxesBounds.Right)?pos.X:sview.SchemaBoxesBounds.Right;
				}
				//additional check for left var
				pos.X=(sview.LeftVarList.Right>pos.X)?sview.LeftVarList.Right:pos.X;
				
				pos.X+=sview.RightVarList.Width;
				SchemaWidthMan.ChangePosition(pos);
			}
		}
		
		protected virtual void CommitActiveManipulatorChanges()
		{
			if(LeftVarsMan.Active)
			{
				sview.LeftVarList.listWidth=LeftVarsMan.p1.X;
				// Each branch names the transaction that DoMouseUp closes right after this call.
				TransactionResult="LeftVarsWidthChanged";
			}
			else if(RightVarsMan.Active)
			{
				float oldLeftPos=sview.SchemaVariablesBounds.Right;
				// The right list's outer edge stays fixed: its width becomes the distance from the
				// handle to that edge, and Left is moved so the list still ends there.
				sview.RightVarList.listWidth=-RightVarsMan.p1.X+sview.SchemaVariablesBounds.Right;
				sview.RightVarList.Left=oldLeftPos-sview.RightVarList.Width;
				TransactionResult="RightVarsWidthChanged";
			}
			else if(SchemaHeightMan.Active)
			{
				// The row change is the handle's distance from the left list's bottom, truncated
				// to whole rows. E.g. -45 with row height 20 trims 2 rows from each list, and +45
				// adds 2 empty rows.
				float varNum=SchemaHeightMan.p1.Y-sview.LeftVarList.Bottom;
				float variableHeight=sview.ActualSchemaVisualAttributes.variableHeight;
				if(varNum<0)
				{
					sview.RightVarList.TrimToUsedVariablesFields((int)(-varNum/variableHeight));
					sview.LeftVarList.TrimToUsedVariablesFields((int)(-varNum/variableHeight));
				}
				else
				{
					sview.RightVarList.AddEmptyVariablesFields((int)(varNum/variableHeight));
					sview.LeftVarList.AddEmptyVariablesFields((int)(varNum/variableHeight));
				}
				TransactionResult="SchemaHeightChanged";
			}
			else if(SchemaWidthMan.Active)
			{
				float lRightPos=SchemaWidthMan.p1.X;
				sview.RightVarList.Left=lRightPos-sview.RightVarList.Width;
				TransactionResult="SchemaWidthChanged";
			}
		}
		
		protected virtual void TestManipulators(PointF p,float tolerance)
		{
			// The || stops at the first handle hit. The height handle is only tested when none of
			// the three width handles is under the pointer.
			if( LeftVarsMan.TestMouseOver(p,tolerance) ||
			    RightVarsMan.TestMouseOver(p,tolerance) ||
			    SchemaWidthMan.TestMouseOver(p,tolerance))
			{
				View.Cursor=Cursors.SizeWE;
			}
			else if(SchemaHeightMan.TestMouseOver(p,tolerance))
			{
				View.Cursor=Cursors.SizeNS;
			}
		}
		
		protected virtual bool IsManipulatorActive()
		{
			return LeftVarsMan.Active ||
				   RightVarsMan.Active ||
				   SchemaHeightMan.Active ||
				   SchemaWidthMan.Active;
		}
		
		public override bool CanStart()
		{
			if(SchemaLocked)
				return false;
			
			bool canstart=false;
			
			MouseEventArgs me=LastInput.MouseEventArgs;
			PointF p=sview.ConvertViewToDoc(new Point(me.X,me.Y));
			float tolerance=0;
			tolerance=sview.ConvertViewToDoc(new Point(0,0)).Y-sview.ConvertViewToDoc(new Point(0,0)).Y;
			
			// Handles are re-placed from the current layout before the test, since the lists may
			// have changed since the last check.
			UpdateManipulators();
			TestManipulators(p,tolerance);			
			
			// Starting also needs one handle to report Active after the test above.
			if(base.CanStart()&&IsManipulatorActive())
				canstart=true;
			return canstart;
		}
		
		public override void DoMouseDown()
		{
			startedSizing=true;
			// This only marks the drag as started; nothing is written to the lists until mouse up.
			StartTransaction();
		}
		
		public override void DoMouseUp()
		{			
			if(startedSizing)
			{
				startedSizing=false;
				CommitActiveManipulatorChanges();
				StopTransaction();
				// Handles are deactivated and re-placed so they match the new layout.
				LeftVarsMan.Active=RightVarsMan.Active=SchemaHeightMan.Active=SchemaWidthMan.Active=false;
				
				UpdateManipulators();
			}
		}
		
		public override void DoMouseMove()
		{
			// Before a drag begins, the tool stops itself as soon as the pointer no longer
			// qualifies for resizing.
			if(!startedSizing&&!CanStart())
			{
				StopTool();
			}
			else if(startedSizing)
			{
				MouseEventArgs me=LastInput.MouseEventArgs;
				PointF p=sview.ConvertViewToDoc(new Point(me.X,me.Y));
				
				SetActiveManipulatorPos(p);
			}
		}
		
		public override void Stop()
		{
			// A drag cut short closes its transaction without committing the handle's position.
			// The handles are then reset to the layout.
			if(startedSizing)
			{
				startedSizing=false;
				StopTransaction();
			}
			base.Stop ();
			UpdateManipulators();
			LeftVarsMan.Active=RightVarsMan.Active=SchemaHeightMan.Active=SchemaWidthMan.Active=false;
		}
	}
}
