using System;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;
using Geometry=System.Windows.Media.Geometry;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    /// <summary>
    /// An action that resizes DiagramElements providing them the NonUniformGeometry state. 
    /// </summary>
    public class GeometryResizeAction : GeometryScaleAction, IResizeAction
    {
        #region IResizeAction Members


        public void Resize(DependencyObject o, double factorX, double factorY)
        {
            // Decided to omit this action as non-audited one.
        }

        public void Resize(DependencyObject o, Vector delta)
        {
            // Decided to omit this action as non-audited one.
        }

        public void Resize(DependencyObject o, Vector delta, Point center)
        {
            // Decided to omit this action as non-audited one.
        }
        #endregion

        /// <summary>
        /// Restricted to single elements, like GeometryScaleAction.
        /// </summary>
        public override ActionTarget AllowedTargets
        {
            get
            {
                return ActionTarget.Element;
            }
        }

        #region IResizeAction Members
    

        /// <summary>
        /// The other Resize overloads return without changing anything; this one always throws
        /// NotSupportedException.
        /// </summary>
        public void Resize(DependencyObject o, Vector deltaSize, Vector deltaPos)
        {
            throw new NotSupportedException();
        }

        public void ResizeAbsolute(DependencyObject o, Vector deltaSizeAbs, Vector deltaPosAbs)
        {
            // Decided to omit this action as non-audited one.
        }

        /// <summary>
        /// Callers get a zero Size here and a zero Vector from GetOriginalPos, whatever the
        /// element.
        /// </summary>
        public Size GetOriginalSize(DependencyObject o)
        {
            // Decided to omit this action as non-audited one.
            return new Size();
        }

        public Vector GetOriginalPos(DependencyObject o)
        {
            // Decided to omit this action as non-audited one.
            return new Vector();
        }
        #endregion
    }
}
