/*
 * Base class for canvas manipulators that respond to user actions and can keep a constant size on
 * screen. Bounds are recomputed from ComputeBounds when the object moves to another layer and when
 * FixedSizeToScreen is set. For fixed-size objects, bounds are also recomputed when the view
 * reports a DocScale change. The PropertyChanged subscription follows the object from view to
 * view. Activating or finishing an action records a Changed notice with its own subhint, and
 * ChangeValue skips those subhints on undo and redo.
 */
using System.ComponentModel;

using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

using Northwoods.Go;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public abstract class PLCVisualManipulatorBase : PLCVisualObjectBase, IPLCVisualManipulator, IGoActionObject
    {        
        #region Members

        protected bool m_FixedSizeToScreen = false;
        protected bool ac = false;
        /// <summary>
        /// In this class the flag is set only through the ActionActivated property.
        /// OnActionActivated raises a notice but leaves the flag unchanged.
        /// </summary>
        protected bool m_ActionActivated = false;

        /// <summary>
        /// These are Changed subhints. OnActionActivated raises the first and OnAction raises the
        /// third, and ChangeValue passes none of the three to the base class.
        /// </summary>
        public const int ActionActivatedHint = 10000;
        public const int ActionEnabledHint = 10001;
        public const int ActionFinishedHint = 10002;

        public const int ChangedVisualState = 11000;

        #endregion

        #region Methods

        #region Updates

        protected virtual void UpdateBounds()
        {
            RectangleF r = this.Bounds;

                // Bounds are replaced with whatever ComputeBounds yields for the current state.
                this.Bounds = this.ComputeBounds();                
        }

        #endregion                

        #region Laying Out

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            if (oldlayer != null && oldlayer.View != null)
            {
                // The handler is detached from the old view before base handling and attached to
                // the new view afterwards. This stops the object from reacting to scale changes in
                // a view it has left.
                oldlayer.View.PropertyChanged -= new PropertyChangedEventHandler(this.ViewPropertyChangedHandler);
            }
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
            if (this.View != null)
            {
                this.View.PropertyChanged += new PropertyChangedEventHandler(this.ViewPropertyChangedHandler);
            }

            this.UpdateBounds();
        }

        #endregion

        #region Events Related

        public override void ChangeValue(GoChangedEventArgs e, bool undo)
        {
            GoChangedEventArgs ev = new GoChangedEventArgs(e);            
            // The three action subhints carry no value to restore, so undo and redo do nothing for
            // them. Every other subhint goes to the base class.
            switch (e.SubHint)
            {
                case ActionActivatedHint:
                    break;
                case ActionEnabledHint:
                    break;
                case ActionFinishedHint:
                    break;            
                default:
                    base.ChangeValue(e, undo);                    
                    break;
            }
        }


        #endregion

        #endregion

        #region Props

        public bool FixedSizeToScreen
        {                        
            get 
            {
                return m_FixedSizeToScreen; 
            }
            set 
            { 
                // Setting the flag recomputes the bounds at once, even when the value is
                // unchanged.
                this.m_FixedSizeToScreen = value;
                UpdateBounds();
            }            
        }

        #endregion     

        /// <summary>
        /// to see when document scale has changed and this needs update
        /// </summary>
        public void ViewPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Property changes other than DocScale are ignored, and so are objects that are not
            // fixed to screen size.
            if (e.PropertyName == "DocScale")
            {
                if (this.FixedSizeToScreen)
                {
                    this.UpdateBounds();
                }
            }
        }

        #region IPLCVisualManipulator Members


        public virtual bool ActionActivated
        {
            get
            {
                return m_ActionActivated;
            }
            set
            {
                m_ActionActivated = value;
            }
        }

        public virtual bool ActionEnabled
        {
            get
            {                
                return this.ac;
            }
            set
            {                
                this.ac = value;
            }
        }

        #endregion

        #region IGoActionObject Members

        public virtual void  OnAction(GoView view, GoInputEventArgs e)
        {
            // Finishing an action only records ActionFinishedHint; no state on this object changes
            // here.
            Changed(ActionFinishedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        }        

        public virtual void OnActionActivated(GoView view, GoInputEventArgs e)
        {                            
            Changed(ActionActivatedHint, 0, null, RectangleF.Empty, 0, null, RectangleF.Empty);
        }

        /// <summary>
        /// By default, adjusting or cancelling an action does nothing.
        /// </summary>
        public virtual void OnActionAdjusted(GoView view, GoInputEventArgs e)
        {            
        }

        public virtual void OnActionCancelled(GoView view)
        {
        }

        #endregion
    }
}
