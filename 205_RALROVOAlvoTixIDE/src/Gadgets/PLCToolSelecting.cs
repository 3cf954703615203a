/*
 * Handles a mouse press on a PLCVisualSchema view. Start finds the object under the last input
 * point, lets an IInputMultiplexor hit redirect the input to another target, and changes the
 * view's selection: Shift adds, Control toggles, and no modifier replaces. It then runs click
 * handling up the parent chain through MyViewDoClick and ends by clearing View.Tool. The sview,
 * doc and SchemaLocked accessors all depend on the View being a PLCVisualSchema.
 */
using System;
using System.Windows.Forms;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class PLCToolSelecting : GoToolSelecting, IPLCTool
    {
        protected bool selectLinks = false;
        protected bool selectOtherObjects = false;
        protected bool allowMultipleSelection = false;



        private static readonly string[] toolModifiers = new string[] {};

        public bool StartedManually
        {
            get
            {
                // True only while this instance is the view's default tool.
                return this.View.DefaultTool == this;
            }
        }

        public PLCVisualSchema sview
        {
            get
            {
                // Yields null when the view is not a PLCVisualSchema, and doc checks for that
                // case.
                return this.View as PLCVisualSchema;
            }
            set
            {
                this.View = value;
            }
        }

        public PLCSchemaDocument doc
        {
            get
            {
                if (sview != null)
                    return sview.SchemaDocument;
                return null;
            }
        }

        public bool SchemaLocked
        {
            get { return sview.SchemaLocked; }
        }

        public string ToolName
        {
            get
            {
                return "SelectingMovingTool";
            }
        }

        public bool SelectLinks
        {
            set
            {
                // Setting any of these three flags also empties the current selection.
                selectLinks = value;
                this.Selection.Clear();
            }
        }

        public bool SelectOtherObjects
        {
            set
            {
                selectOtherObjects = value;
                this.Selection.Clear();
            }
        }

        public bool AllowMultipleSelection
        {
            set
            {
                allowMultipleSelection = value;
                this.Selection.Clear();
            }
        }

        public PLCToolSelecting(GoView view)
            : base(view)
        {
        }

        public override void Start()
        {
            // A link that is the only selected item is dropped first, so Shift or Control clicks
            // never extend a selection made of one link.
            if (Selection.First is PLCVisualLink && Selection.Count == 1)
            {
                Selection.Clear();
            }

            // Searches both document and view layers and accepts non-selectable objects, so a
            // multiplexor can receive the hit.
            IInputMultiplexor multiplexor = this.sview.PickObject(true, true, LastInput.DocPoint, false) as IInputMultiplexor;
            if (multiplexor != null)
            {
                IPLCVisualBase forward = multiplexor.ResolveInputTarget(this.sview, this.LastInput);
                // If the resolved target is not a GoObject, CurrentObject is left as it was.
                if (forward is GoObject)
                    this.CurrentObject = forward as GoObject;
            }
            else
            {
                // Without a multiplexor, the search covers only the document layer and only
                // selectable objects.
                this.CurrentObject = View.PickObject(true, false, LastInput.DocPoint, true);
            }

            if (LastInput.Modifiers == Keys.Shift)
            {
                // An object is acted on only if it belongs to this view or to its schema document.
                if (CurrentObject != null && ( CurrentObject.View == this.sview || CurrentObject.Document == this.doc))
                {
                    this.sview.Selection.Add(CurrentObject.SelectionObject);
                    MyViewDoClick(CurrentObject.SelectionObject, LastInput);
                }
            }
            else if (LastInput.Modifiers == Keys.Control)
            {
                if (CurrentObject != null && (CurrentObject.View == this.sview || CurrentObject.Document == this.doc))
                {
                    // Control toggles the object's SelectionObject in and out of the selection.
                    if (this.sview.Selection.Contains(CurrentObject.SelectionObject))
                    {
                        this.sview.Selection.Remove(CurrentObject.SelectionObject);
                    }
                    else
                    {
                        this.sview.Selection.Add(CurrentObject.SelectionObject);
                    }
                    MyViewDoClick(CurrentObject.SelectionObject, LastInput);
                }
            }
            else
            {
                this.sview.Selection.Clear();
                if (CurrentObject != null && (CurrentObject.View == this.sview || CurrentObject.Document == this.doc))
                {
                    // Variable fields are selected themselves rather than through their
                    // SelectionObject.
                    if (CurrentObject is PLCVisualVariableField)
                    {
                        this.sview.Selection.Add(CurrentObject);
                        MyViewDoClick(CurrentObject, LastInput);
                    }
                    else
                    {
                        this.sview.Selection.Add(CurrentObject.SelectionObject);
                        MyViewDoClick(CurrentObject.SelectionObject, LastInput);
                    }
                }                
            }
            // Clearing the tool ends it after this one press, so no drag or move follows.
            View.Tool = null;
        }

        /// <summary>
        /// Raises the view's click event for obj and calls obj's own handler, then climbs to Parent
        /// until some level returns true or the top is passed. For example, a child returning false
        /// hands the click to its group. Single or double is read from LastInput, not evt.
        /// </summary>
        public bool MyViewDoClick(GoObject obj, GoInputEventArgs evt)
        {
            bool retVal = false;
            if (obj != null)
            {
                if (LastInput.DoubleClick)
                {
                    sview.RaiseObjectDoubleClicked(obj, evt);
                    retVal = obj.OnDoubleClick(evt, this.sview);
                    if (!retVal)
                        retVal = MyViewDoClick(obj.Parent, evt);
                }
                else
                {
                    sview.RaiseObjectSingleClicked(obj, evt);
                    retVal = obj.OnSingleClick(evt, this.sview);
                    if (!retVal)
                        retVal = MyViewDoClick(obj.Parent, evt);
                }
                
            }
            return retVal;
        }
    }
}
