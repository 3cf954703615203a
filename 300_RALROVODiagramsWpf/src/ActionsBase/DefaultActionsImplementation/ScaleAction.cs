using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    ///  ScaleAction action implements action which allows inherited object to scale own absolute value.
    /// </summary>
	public class ScaleAction: AbstractAsynchronousAction, IScaleAction
	{
        #region Public Helper Type decraration

        /// <summary>
        /// Per-object state kept for one scale drag: the starting transform, the scaling center and
        /// the current absolute factors relative to the starting state.
        /// </summary>
        public class ObjectScaleData
        {
            /// <summary>
            ///  Matrix for computation
            /// </summary>
            private Matrix m;

            /// <summary>
            /// Element General Transform combination of all transformations (knoting RST)
            /// </summary>
            public readonly Matrix GeneralTransform;

            /// <summary>
            /// Scaling Center to be used in Zoom
            /// </summary>
            public Vector Center;

            /// <summary>
            /// Element scaling factor for X coordinate
            /// </summary>
            public double FactorX;

            /// <summary>
            /// Element scaling factor for Y coordinate
            /// </summary>
            public double FactorY;

            /// <summary>
            /// Scaling Overal position offset from init position
            /// </summary>
            public Vector OverallDelta;

            /// <summary>
            /// Overal transformation - the matrix which transform element on parent coordinate system
            /// </summary>
            public Matrix OveralTransform
            {
                get
                {
                    // The shared matrix field is rebuilt from identity on every read, so repeated
                    // reads never compound earlier scales.
                    m.SetIdentity();
                    // Order matters: the starting transform comes first, then the scale is applied
                    // about Center in parent coordinates. With Center (10,10) and factor 2, the
                    // parent point (12,10) maps to (14,10) while (10,10) stays put.
                    m.Append(GeneralTransform); // put transformation from shape to parent
                    // Before transformations append transform to cetner

                    m.Translate(-Center.X, -Center.Y);

                    // Append scale
                    m.Scale(this.FactorX, this.FactorY);

                    // Return
                    m.Translate(Center.X, Center.Y);

                    return m;
                }
            }

            /// <summary>
            /// Initialization of the ObjectScaleData
            /// </summary>
            /// <param name="gt">Transformation matrix from shape to parent.</param>
            /// <param name="origBounds">Orifginal Bounds</param>
            public ObjectScaleData(Matrix gt, Rect origBounds)
            {
                // Kept read-only so every factor stays absolute against the state captured at
                // start, not against the previous step.
                GeneralTransform = gt;

                // By default there are no changes

                FactorX = FactorY = 1.0;
                OverallDelta = new Vector(0, 0);

                // Used to keep the scaled width and height from dropping below the minimal size.
                OriginalBB = origBounds;
            }

            /// <summary>
            /// Origibal Bounding Box
            /// </summary>
            public Rect OriginalBB;
        }
        #endregion


        #region Definitions

        /// <summary>
        /// Minimal scale factor
        /// </summary>
        protected const double m_MinimalScale = 0.0001;

        /// <summary>
        /// Minimal size allowed
        /// </summary>
        protected const double m_MinimalSize = 0.01;


		#endregion

		#region Functionality
        /// <summary>
        /// Gets targets which can use this action
        /// </summary>
        public override ActionTarget AllowedTargets
        {
            get
            {
                return ActionTarget.Element;
            }
        }

        /// <summary>
        /// Scales object by the factor in absolute values
        /// </summary>
        /// <param name="o">Object which is to be scaled</param>
        /// <param name="factorX">Scaling factor for the horizontal direction</param>
        /// <param name="factorY">Scaling factor for the Vertical direction</param>
        public virtual void ScaleAbsolute(DependencyObject o, double factorX, double factorY)
        {
            CheckAction(o);

            // The cast relies on StartAction having stored an ObjectScaleData for this object;
            // CheckAction is called first.
            ObjectScaleData data = (ObjectScaleData)PerObjectState[o];

            // A zero factor is treated as positive, so clamping it gives +m_MinimalScale rather
            // than zero.
            double sx = factorX != 0 ? Math.Sign(factorX) : 1;
            double sy = factorY != 0 ? Math.Sign(factorY) : 1;


            

            // Factors closer to zero than m_MinimalScale are raised to it with their sign kept, so
            // the shape never collapses or loses its sign.
            double fx = Math.Abs(factorX) < m_MinimalScale ? sx * m_MinimalScale : factorX;
            double fy = Math.Abs(factorY) < m_MinimalScale ? sy * m_MinimalScale : factorY;

            // The clamped width must be at least m_MinimalSize. With width 50 and factor 0.0001
            // the result is 0.005, so the factor becomes 0.01 / 50 = 0.0002. A zero width gives an
            // infinite or NaN factor, and the check below catches that.
            fx = Math.Abs(fx * data.OriginalBB.Width) < m_MinimalSize ? sx * (m_MinimalSize / data.OriginalBB.Width) : fx;
            fy = Math.Abs(fy * data.OriginalBB.Height) < m_MinimalSize ? sy * (m_MinimalSize / data.OriginalBB.Height) : fy;

            // Update factors
            data.FactorX = !(double.IsNaN(fx) | double.IsInfinity(fx)) ? fx : factorX;
            // A NaN or infinite factor, for example from a zero original width or height, falls
            // back to the caller's raw factor.
            data.FactorY = !(double.IsNaN(fy) | double.IsInfinity(fy)) ? fy : factorY;

            // Compute Actions' Effect

			DiagramComponent.SetGeneralTransform(o, data.OveralTransform);
		}

        /// <summary>
        /// Starts action on the object o and uses the given point
        /// as the scaling center.
        /// </summary>
        /// <param name="o">Object which is subject of this particular Action</param>
        /// <param name="center">Scaling center.</param>
        public virtual void StartAction(DependencyObject o, Point center)
        {
            // Call base action
            StartAction(o);

            // Use the given scaling center
            ((ObjectScaleData)PerObjectState[o]).Center = (Vector)center;
        }

        /// <summary>
        /// Starts action on the object o, plaquing object on blocked
        /// state and registering it for parts of this action which are
        /// invoked by standard ways.
        /// </summary>
        /// <param name="o">Object which is subject of this particular Action</param>
        public override void StartAction(DependencyObject o)
        {
            // Call base action
            base.StartAction(o);

            // Push RT to pre
            TransformationsHelper.PushRTToPre(o);

            // Get Original Bounding Box
            Rect origBB = TransformationsHelper.ComputeBounds(o, TransformationsHelper.CoordinatesFrameType.Layer, 
                TransformationsHelper.BoundingBoxAccuracyType.Exact);



            // Create data
            ObjectScaleData data = new ObjectScaleData(DiagramComponent.GetGeneralTransform(o), origBB);
            // Center defaults to the element's own center. The overload that takes a point
            // replaces it after this runs.
            data.Center = DiagramComponent.GetRSSCenter(o);
  
            // Register data
            PerObjectState[o] = data;
        }

        #endregion
    }
}
