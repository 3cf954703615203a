using System;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    /// <summary>
    /// An action that scales DiagramElements providing them the NonUniformGeometry state. 
    /// </summary>
    public class GeometryScaleAction : ScaleAction, IScaleAction
    {
        /// <summary>
        /// Gets the transformation Matrix that transforms bounds from src to dest. Used only by scaling action.
        /// </summary>
        /// <param name="bds">The source bounds.</param>
        /// <param name="center">The scale center.</param>
        /// <param name="scale">The scale factors.</param>
        /// <param name="thickness">The stroke thickness.</param>
        /// <returns></returns>
        protected Matrix GetScaleBoundsTransform(Rect bds, Vector center, Vector scale, double thickness)
        {
            // Worked example: bds (0,0,10,10), thickness 2, center (0,0), scale (2,2). Inner rect
            // (1,1,8,8) goes to (1,1,18,18), giving effective scale 18/8 = 2.25. With the stroke
            // the outer size is 20, twice the original, while the stroke stays 2 wide.
            Rect inflatedRect = bds;
            inflatedRect.Inflate(-thickness / 2, -thickness / 2);
            Vector min = (Vector)bds.Location + new Vector(thickness / 2, thickness / 2);
            Vector minSavedSize = new Vector(bds.Width - thickness, bds.Height - thickness);
            Vector minVec = ((Vector)bds.Location) - center;
            minVec.X *= scale.X;
            minVec.Y *= scale.Y;
            minVec += center;
            // When a scale is negative the shape is mirrored, so the half-stroke offset of the new
            // inner corner changes sign.
            minVec -= new Vector(Math.Sign(scale.X) < 0 ? thickness / 2 : -thickness / 2, Math.Sign(scale.Y) < 0 ? thickness / 2 : -thickness / 2);
            Vector minNewSize = (Vector)bds.Size;
            minNewSize.X *= scale.X;
            minNewSize.Y *= scale.Y;
            minNewSize -= new Vector(Math.Sign(scale.X) < 0 ? -thickness : thickness, Math.Sign(scale.Y) < 0 ? -thickness : thickness);
            // Inner sizes for a mirrored axis are kept at or below -0.01, and positive ones at or
            // above m_MinimalSize, so the sign never flips and the size never reaches zero.
            minNewSize.X = (Math.Sign(scale.X) < 0 ? (minNewSize.X > -(0.01) ? -(0.01) : minNewSize.X) : (minNewSize.X < m_MinimalSize ? m_MinimalSize : minNewSize.X));
            minNewSize.Y = (Math.Sign(scale.Y) < 0 ? (minNewSize.Y > -(0.01) ? -(0.01) : minNewSize.Y) : (minNewSize.Y < m_MinimalSize ? m_MinimalSize : minNewSize.Y));
            Vector translateVec = minVec - min;
            Vector effectiveScale = new Vector(Math.Sign(scale.X), Math.Sign(scale.Y));
            if (minSavedSize.X >= 0.005  && Math.Abs(minNewSize.X) >= m_MinimalSize)
                effectiveScale.X = minNewSize.X / minSavedSize.X;
            if (minSavedSize.Y >= 0.005 && Math.Abs(minNewSize.Y) >= m_MinimalSize)
                effectiveScale.Y = minNewSize.Y / minSavedSize.Y;
            // bounds less then 0.005 scale by minimal scale factor in a shorter size when corresponded scale part is 0.
            effectiveScale.X = Math.Abs(effectiveScale.X) < m_MinimalScale ? Math.Sign(effectiveScale.X) * m_MinimalScale : effectiveScale.X;
            effectiveScale.Y = Math.Abs(effectiveScale.Y) < m_MinimalScale ? Math.Sign(effectiveScale.Y) * m_MinimalScale : effectiveScale.Y;

            Matrix transform = new Matrix();
            // Matrix.Translate and Scale append, so this scales about the inner rectangle's
            // top-left and then shifts by translateVec.
            transform.Translate(-inflatedRect.Location.X, -inflatedRect.Location.Y);
            transform.Scale(effectiveScale.X, effectiveScale.Y);
            transform.Translate(inflatedRect.Location.X, inflatedRect.Location.Y);
            transform.Translate(translateVec.X, translateVec.Y);
            return transform;
        }

        /// <summary>
        /// Scales the specified DependencyObject absolutely.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="factorX">The factor X.</param>
        /// <param name="factorY">The factor Y.</param>
        public override void ScaleAbsolute(DependencyObject o, double factorX, double factorY)
        {
            CheckAction(o);
            // A magnitude below m_MinimalScale is raised to it and the sign kept; -0.0001 becomes
            // -m_MinimalScale.
            factorX = Math.Abs(factorX) < m_MinimalScale ? Math.Sign(factorX) * m_MinimalScale : factorX;
            factorY = Math.Abs(factorY) < m_MinimalScale ? Math.Sign(factorY) * m_MinimalScale : factorY;
            ObjectScaleData ods = (ObjectScaleData)PerObjectState[o];
            ods.FactorX = factorX;
            ods.FactorY = factorY;
            DiagramGeometryBase geo = (DiagramGeometryBase)o;
            // Only with round caps on both ends is the stroke width kept constant; any other cap
            // combination uses the plain scaling transform.
            if (geo.Pen.EndLineCap == PenLineCap.Round  && geo.Pen.StartLineCap == PenLineCap.Round)
            {
                Matrix NewTransform = GetScaleBoundsTransform(ods.OriginalBB, ods.Center, new Vector(factorX, factorY), geo.StrokeThickness);
                // dest Transform places after GeneralTransform, so we need preappend the transform
                NewTransform.Prepend(ods.GeneralTransform);
                DiagramComponent.SetGeneralTransform(o, NewTransform);
            }
            else
            {
                DiagramComponent.SetGeneralTransform(o, ods.OveralTransform);
            }
        }

        public override ActionTarget AllowedTargets
        {
            get
            {
                return ActionTarget.Element;
            }
        }
    }
}
