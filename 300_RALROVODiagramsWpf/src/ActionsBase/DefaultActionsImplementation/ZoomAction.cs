using System;
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	/// <summary>
	/// ZoomAction implements action which allows to zoom in/out of DiagramComponent
	/// </summary>
	public class ZoomAction: AbstractAsynchronousAction, IZoomAction
	{
		#region Functionality
        /// <summary>
		/// Gets targets which can use this action
		/// </summary>
        public override ActionTarget AllowedTargets
		{
			get
			{
				return ActionTarget.DiagramComponent;
			}
		}

		/// <summary>
		/// Zooms object by the factor o
		/// </summary>
		/// <param name="o">Object which is to be zoomed</param>
		/// <param name="scaleFactor">scale by given factor</param>
		/// <remarks>This method may raise exception based on inherited object and scale functionality</remarks>
		public void Zoom(DependencyObject o, double scaleFactor)
		{
			// Only the overload with a fixed point is usable.
			throw new System.NotImplementedException("");
		}


		/// <summary>
		/// Applies scaling centered in the fixed point
		/// </summary>
		/// <param name="o">Instance of the object this method is applied to</param>
		/// <param name="scaleFactor">User driven scale factor. The value should be greater than 0</param>
		/// <param name="fixedpoint">Point around which the scaling should be executed; the point is in object's parent coordinates</param>
        public void Zoom(DependencyObject o, double scaleFactor, Point fixedpoint)
		{
			if(!IsStartedFor(o))
				throw new System.Exception("Cannot run Zoom on object  for which Action has not yet started");
			
			// o must be a DiagramComponent; any other type gives a null reference here.
			DiagramComponent dc01 = o as DiagramComponent;
			DiagramTree dt01 = dc01.DiagramTree;
			if(dt01!=null)
			{
				ScrollViewer sv001 = dc01.ScrollViewer;
				if(sv001!=null)
				{
					
					// The fixed point in the scrollable content's coordinates, before the new
					// scale is applied.
					Point pvt001 = TransformationsHelper.GetTransformToScrollableWrapper(dc01).Transform(fixedpoint);
					
					Transform t01 = new ScaleTransform(scaleFactor, scaleFactor);
					// Where that point ends up after scaling. With factor 2, the point (100,50)
					// moves to (200,100).
					Point pvt002 = t01.Transform(pvt001);
					

					// Scrolling by this amount keeps the point under the same viewport position.
					// Continuing the example, with the fixed point at (100,50) the offset is
					// (100,50).
					Vector newOffset = ((Vector)pvt002) - (Vector)(fixedpoint);
	            
	                // Negative offsets are clamped to zero, so near the origin the point may not
	                // stay fixed.
	                newOffset.X = newOffset.X<0 ? 0: newOffset.X;
	                newOffset.Y = newOffset.Y<0 ? 0: newOffset.Y;
	                
					// Update Layout transformation

					((DependencyObject)sv001.Content).SetValue(FrameworkElement.LayoutTransformProperty, new ScaleTransform(scaleFactor, scaleFactor));
					// Remembered so ZoomByFactor multiplies the current zoom rather than 1.
					m_LastScaleFactor = scaleFactor;
	               
	                // Scrolls after setting the layout transform. The scroll viewer may not have
	                // measured the new extent yet.
	                sv001.ScrollToHorizontalOffset(newOffset.X);
	                sv001.ScrollToVerticalOffset(newOffset.Y);
	                
	                    
				}else{
					throw new System.Exception("This functionality is not supported when object is not logical child of ScrollViewer");
				}
                
				
            }
		}


		/// <summary>
		/// Not used
		/// </summary>
		/// <param name="o">Object we want to zoom</param>
		/// <param name="scaleWindow">Window we want to fit</param>
        public void Zoom(DependencyObject o, Rect scaleWindow)
		{
			throw new System.NotImplementedException("");
		}

        #endregion

        private double m_LastScaleFactor = 1.0;

        public void ZoomByFactor(DependencyObject o, double scaleFactorMultiplication, Point fixedPoint)
        {
            double newScaleFactor = m_LastScaleFactor * scaleFactorMultiplication;
            // The cumulative zoom is kept within 0.01 to 100. Example: 80 × 2 = 160, which becomes
            // 100.
            newScaleFactor = (newScaleFactor < 0.01) ? 0.01 : newScaleFactor;
            newScaleFactor = (newScaleFactor > 100) ? 100 : newScaleFactor;
            Zoom(o, newScaleFactor, fixedPoint);
        }
    }
}
