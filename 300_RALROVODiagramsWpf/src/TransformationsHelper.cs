/*
 * Static helpers that build WPF matrices for diagram objects and use them to map points between
 * objects, edit an object's placement and compute bounding boxes in a chosen frame. The inputs are
 * the values DiagramComponent attaches to an object (a general transform, a rotation in degrees
 * and a translation) and the cached chained transform of the object's LogicalGroup. The local
 * matrix is the base of every chain: general transform first, then rotation, then translation,
 * with the group chain appended after it. Frames outside the diagram are reached through the
 * DiagramComponent's TransformToDiagramTree or its inverse. The class keeps no state of its own,
 * so each call reads the current attached values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// kolekcia pomocnych metod ktore pracuju s transformaciami. 
    /// </summary>
    public class TransformationsHelper
    {
        #region Nested Types

        /// <summary>
        /// Selects the frame a result is given in or a delta is read in. ToolLayer goes through the
        /// diagram tree, Parent applies the local matrix, Layer applies the chain through the
        /// groups, and Local applies nothing.
        /// </summary>
        public enum CoordinatesFrameType
        {
            ToolLayer,
            Parent,
            Layer,
            Local,
            Default,
            // The names the FBD editor (369) gives them: the diagram's own coordinates, shared by
            // its elements, are the tool layer's; an object's own are its local ones
            Global = ToolLayer,
            CommonSurface = ToolLayer,
            Diagram = ToolLayer,
            DiagramTreeCoordinates = ToolLayer,
            Object = Local
        }

        public enum BoundingBoxAccuracyType
        {
            Transformed,
            Exact,
            // The FBD editor's (369) names: the transformed box, the full (rendered) box the exact one
            Global = Transformed,
            FullBoundingBox = Exact,
            RenderBounds = Exact
        }

        #endregion

        #region Static Methods (General) - Getting Matrices Of Transforms

        /// <summary>
        /// lokalna transf je taka na ktorej zalezi napr. pri hit testingu, resp event handlingu napr. pri drag-ovani a robeni resizu.
        /// ).
        /// </summary>
        /// <param name="o"></param>
        /// <param name="localresult"></param>
        public static void GetObjectLocalTransform(DependencyObject o, out Matrix localresult)
        {
            Vector ppos = DiagramComponent.GetTranslation(o);
            double rot = DiagramComponent.GetRotation(o);
            // A new Matrix is the identity, and Append, Rotate and Translate each multiply on the
            // right. A point is therefore mapped by the general transform first, then turned rot
            // degrees about the origin, then shifted. Example: general identity, rot 90,
            // translation (5,0): (1,0) becomes (0,1), then (5,1).
            localresult = new Matrix();
            localresult.Append(DiagramComponent.GetGeneralTransform(o));
            localresult.Rotate(rot);
            localresult.Translate(ppos.X, ppos.Y);
        }

        /// <summary>
        /// chained transformation je transform ulozeny v objekte pretransformovany transf. 
        /// LogicalGroup-ov rekurzivne hore az do diagram tree. paradoxne je to transformacia
        /// na ktorej nezalezi ak pozerame na type of the transformation. pretoze vyjadruje prechod z frame-u objektu
        /// do frame-u diagram tree.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="chainedresult"></param>
        public static void GetObjectChainedTransform(DependencyObject o, out Matrix chainedresult)
        {
            GetObjectLocalTransform(o, out chainedresult);
            // The group's cached chain is appended after the local matrix, so it acts on points
            // already in the parent's frame. An object with no LogicalGroup gets its local matrix
            // alone, and the chain is only as current as that cache.
            LogicalGroup pg = DiagramComponent.GetLogicalGroup(o);
            if (pg != null)
            {
                chainedresult.Append(pg.CachedChainedTransform.Value);
            }
        }

        /// <summary>
        /// chained transformation je transform ulozeny v objekte pretransformovany transf. 
        /// LogicalGroup-ov rekurzivne hore az do diagram tree. paradoxne je to transformacia
        /// na ktorej nezalezi ak pozerame na type of the transformation. pretoze vyjadruje prechod z frame-u objektu
        /// do frame-u diagram tree.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="chainedresult"></param>
        public static void GetObjectParentChainedTransform(DependencyObject o, out Matrix chainedresult)
        {
            // Starts from the identity, so an object with no LogicalGroup gets a matrix that
            // leaves points unchanged; the object's own local matrix is not part of this result.
            chainedresult = new Matrix();
            LogicalGroup pg = DiagramComponent.GetLogicalGroup(o);
            if (pg != null)
            {
                chainedresult.Append(pg.CachedChainedTransform.Value);
            }
        }

        public static void GetObjectTransforms(DependencyObject o, out Matrix localresult, out Matrix chainedresult)
        {
            GetObjectLocalTransform(o, out localresult);
            // Matrix is a struct, so this is a copy, and appending the chain below leaves
            // localresult as the bare local matrix. The local values are read once and serve both
            // outputs.
            chainedresult = localresult;
            LogicalGroup pg = DiagramComponent.GetLogicalGroup(o);
            if (pg != null)
            {
                chainedresult.Append(pg.CachedChainedTransform.Value);
            }
        }

        public static Matrix TransformToAncestor(DependencyObject A, DependencyObject ancestor)
        {
            throw new Exception("This functionality is not yet implemented");            
        }

        public static Matrix TransformToDescendant(DependencyObject A, DependencyObject descendant)
        {
            throw new Exception("This functionality is not yet implemented");
        }

        /// <summary>
        /// Returns the matrix taking A's own coordinates to B's own coordinates. It starts with A's
        /// chained matrix, adds a hop between the diagram-tree frame and the diagram frame when
        /// exactly one object counts as in the diagram, and ends with the inverse of B's chained
        /// matrix. Both objects must resolve to the same DiagramComponent, or an exception is
        /// thrown before any matrix is built.
        /// </summary>
        public static Matrix TransformBetweenObjects(FrameworkElement A, FrameworkElement B)
        {

            DiagramComponent dcA = DiagramComponent.GetDiagramComponent(A);
            DiagramComponent dcB = DiagramComponent.GetDiagramComponent(B);

            if (dcA != dcB)
            {
                throw new Exception("Cannot determine transformation between two objects which do not belong under the same DiagramComponent.");
            }

            Matrix chainedA;
            GetObjectChainedTransform(A, out chainedA);
            Matrix chainedB;
            GetObjectChainedTransform(B, out chainedB);

            // An object counts as in the diagram only when it is marked in the diagram and not in
            // the tree; every other object takes the else paths below.
            bool indiagramA = DiagramComponent.IsInDiagram(A) && !DiagramComponent.IsInTree(A);
            bool indiagramB = DiagramComponent.IsInDiagram(B) && !DiagramComponent.IsInTree(B);

            // When A is not in the diagram, A's chained transform is carried into B's frame,
            // passing from the diagram tree into the diagram first when B belongs to the diagram.
            if (indiagramA)
            {
                if (indiagramB)
                {
                    // both objects belong to the diagram
                    chainedB.Invert();
                    // Example: A's chain is a shift by (10,0) and B's a shift by (4,0); the result
                    // is a shift by (6,0), so A's origin lands at (6,0) in B's frame.
                    chainedA.Append(chainedB);
                }
                else
                {
                    // object A belongs to the diagram, B not
                    chainedB.Invert();
                    // Order matters: A's chain, then the diagram-to-tree matrix, then B's inverse.
                    // Each Append multiplies on the right, so it is applied after the matrices
                    // before it.
                    chainedA.Append(GetMatrixToDiagramTree(dcA));
                    chainedA.Append(chainedB);
                }
            }
            else
            {
                // Invert works in place and throws for a singular matrix, such as one whose scale
                // is zero on an axis.
                chainedB.Invert();
                if (indiagramB)
                {
                    // object A belongs to the diagram tree, B to the diagram
                    chainedA.Append(GetMatrixFromDiagramTree(dcA));
                }
                // When neither object is in the diagram, both chains end in the same frame and no
                // hop is added.
                chainedA.Append(chainedB);
            }

            return chainedA;

        }

        #endregion

        #region Transformation Change Methods - NON VIRTUAL POSITION METHODS

        public static void TranslationAdd(DependencyObject o, Vector v, CoordinatesFrameType type)
        {

            Vector oldTrajectory = DiagramComponent.GetTranslation(o);

            switch (type)
            {
                // Parent, and every frame without its own case (ToolLayer with its aliases, and
                // Default), adds v unchanged to the stored translation. Example: (3,4) plus (1,-1)
                // gives (4,3).
                case CoordinatesFrameType.Parent:
                    { DiagramComponent.SetTranslation(o, oldTrajectory + v); } break;
                case CoordinatesFrameType.Layer:
                    { throw new NotImplementedException("This functionality is not yet implemented"); }
                case CoordinatesFrameType.Local:
                    { throw new Exception("This functionality is not yet implemented"); }
                default:
                    { DiagramComponent.SetTranslation(o, oldTrajectory + v); } break;

            }

        }

        public static void TranslationSet(DependencyObject o, Vector v, CoordinatesFrameType type)
        {
            Vector oldTrajectory = DiagramComponent.GetTranslation(o);

            switch (type)
            {
                // Parent, and every frame without its own case, overwrites the stored translation
                // with v; the rotation and the general transform are left as they are.
                case CoordinatesFrameType.Parent:
                    { DiagramComponent.SetTranslation(o, v); } break;
                case CoordinatesFrameType.Layer:
                    { throw new Exception("This functionality is not yet implemented"); }
                case CoordinatesFrameType.Local:
                    { throw new Exception("This functionality is not yet implemented"); }
                default:
                    { DiagramComponent.SetTranslation(o, v); } break;

            }
        }

        public static void RotationAdd(DependencyObject o, double angleDelta)
        {
            // The angle is in degrees, the unit GetObjectLocalTransform hands to Matrix.Rotate.
            // This method passes on the plain sum, so 350 plus 20 gives 370, which Rotate turns
            // like 10.
            double oldAngle = DiagramComponent.GetRotation(o);
            DiagramComponent.SetRotation(o, oldAngle + angleDelta);
        }

        public static void RSSCenterAdd(DependencyObject o, CoordinatesFrameType deltaCoordinate, Vector delta)
        {
            Vector oldSSCenter = DiagramComponent.GetRSSCenter(o);
            // Parent, Layer and Default add delta with no conversion between frames. ToolLayer
            // with its aliases, and Local, which has no case, leave the centre as it is, but the
            // value is still written back through SetRSSCenter.
            switch (deltaCoordinate)
            {
                case CoordinatesFrameType.Parent:
                    {
                        oldSSCenter += delta;
                    } break;
                case CoordinatesFrameType.Layer:
                    {
                        oldSSCenter += delta;
                    } break;
                case CoordinatesFrameType.Default:
                    {
                        oldSSCenter += delta;
                    } break;
                case CoordinatesFrameType.ToolLayer:
                    {

                    } break;
            }
            DiagramComponent.SetRSSCenter(o, oldSSCenter);
        }

        public static void RotateAroundCenter(DependencyObject o, double angleDelta)
        {
            throw new NotImplementedException();


        }

        public static void RotateAroundCenter(DependencyObject o, CoordinatesFrameType centerCoordinate, Point center)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Folds rotation and translation into the general transform. The local matrix stays the
        /// same while both values read as zero afterwards. Example: general identity, rot 90,
        /// translation (5,0): the general transform becomes that turn-and-shift matrix, and the
        /// local matrix still maps (1,0) to (5,1).
        /// </summary>
        public static void PushRTToPre(DependencyObject o)
        {
            // Rotation and translation must be read before ClearRotationTranslation zeroes them
            // below.
            Matrix r = GetRotationTranslation(o);
            Matrix t = DiagramComponent.GetGeneralTransform(o);
            // Appending r puts rotation and translation after the general transform, the same
            // order GetObjectLocalTransform uses, which is what keeps the product unchanged.
            t.Append(r);
            ClearRotationTranslation(o);
            DiagramComponent.SetGeneralTransform(o, t);
        }
        
        public static void ClearRotationTranslation(DependencyObject o)
        {
            // Zero translation and zero rotation turn both steps of the local matrix into the
            // identity, leaving only the general transform.
            DiagramComponent.SetTranslation(o, new Vector(0, 0));
            DiagramComponent.SetRotation(o, 0d);
        }

        public static Matrix GetRotationTranslation(DependencyObject o)
        {
            Vector trans = DiagramComponent.GetTranslation(o);
            double rot = DiagramComponent.GetRotation(o);
            // Rotation first, then translation, on an identity start: the tail of
            // GetObjectLocalTransform without the general transform.
            Matrix outmatrix = new Matrix();
            outmatrix.Rotate(rot);
            outmatrix.Translate(trans.X, trans.Y);
            return outmatrix;
        }

        public static void ClearTransforms(DependencyObject o)
        {
            ClearRotationTranslation(o);
            // ClearValue removes the locally set general transform, so later reads fall back to
            // the property's default or to another value source.
            o.ClearValue(DiagramComponent.GeneralTransformProperty);
        }

        /// <summary>
        /// Leaves only per-axis scale on the diagonal and does not touch the offsets. Example: a 90
        /// degree turn with scale 2 has rows (0,2) and (-2,0) and determinant 4, so the result is
        /// the diagonal (2,2).
        /// </summary>
        public static void RemoveRotationComponent(ref Matrix m)
        {
            // The scale is the length of each row; the second row carries the sign of the
            // determinant so a mirrored matrix stays mirrored.
            double sx = Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
            double sy = Math.Sqrt(m.M21 * m.M21 + m.M22 * m.M22);
            if (m.Determinant < 0) sy = -sy;
            m.M11 = sx;
            m.M22 = sy;
            m.M12 = 0;
            m.M21 = 0;
        }

        public static Transform RemoveRotationComponent(Transform tr)
        {
            // Works on a copy of tr.Value, so tr is unchanged, and returns a new MatrixTransform.
            Matrix m = tr.Value;
            RemoveRotationComponent(ref m);
            return new MatrixTransform(m);
        }

        public static Matrix GetRotationComponent(ref Matrix m)
        {
            double M_PI_2 = Math.PI / 2;
            Matrix rotm = new Matrix();
            // Only the first row is read. atan2(-M11, M12) is that row's angle less a quarter
            // turn, so adding π/2 gives the angle in radians. Example: a 30 degree turn has first
            // row (0.866, 0.5), atan2 gives -60 degrees, plus 90 gives 30. A scale along the row
            // does not change the angle, and an all-zero row gives π/2.
            double angleIJ = Math.Atan2(-m.M11, m.M12) + M_PI_2;
            // The entries follow the layout Matrix.Rotate uses (cos, sin, -sin, cos) with zero
            // offsets, so scale and translation are dropped from the result.
            rotm = new Matrix(Math.Cos(angleIJ), Math.Sin(angleIJ), -Math.Sin(angleIJ), Math.Cos(angleIJ), 0, 0);

            return rotm;

        }

        public static Matrix GetRotationComponent(Transform m)
        {
            Matrix txm = m.Value;
            return GetRotationComponent(ref txm);
        }

        public static void RemoveScaleComponent(ref Matrix m)
        {
            // Divides each row by its length, so the rotation part and the offsets stay.
            double sx = Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
            double sy = Math.Sqrt(m.M21 * m.M21 + m.M22 * m.M22);
            // A zero-length row cannot be divided, so its diagonal entry is set to 1; its other
            // entry is already 0. Example: rows (2,0) and (0,3) become the identity, and rows
            // (0,0) and (0,3) become the identity as well.
            if (sx > 0) { m.M11 /= sx; m.M12 /= sx; } else { m.M11 = 1; }
            if (sy > 0) { m.M21 /= sy; m.M22 /= sy; } else { m.M22 = 1; }
        }

        public static Transform RemoveScaleComponent(Transform tr)
        {
            Matrix m = tr.Value;
            RemoveScaleComponent(ref m);
            return new MatrixTransform(m);
        }

        public static void RemoveTranslateComponent(ref Matrix m)
        {
            throw new NotImplementedException();
        }

        public static Transform RemoveTranslateComponent(Transform tr)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the zoom ratio vector of a diagram
        /// </summary>
        public static Vector GetDiagramZoomRatio(DiagramComponent dc)
        {
            // Takes the diagonal of TransformToDiagramTree. These are the zoom factors only while
            // that transform has no rotation or skew; a uniform scale of 1.5 with any offset gives
            // (1.5, 1.5).
            Vector zoomRatio = new Vector();
            Transform m = dc.TransformToDiagramTree;
            zoomRatio.X = m.Value.M11;
            zoomRatio.Y = m.Value.M22;
            return zoomRatio;
        }

        public static Vector GetDiagramTranslation(DiagramComponent dc)
        {
            Vector tr = new Vector();
            Transform m = dc.TransformToDiagramTree;
            // OffsetX and OffsetY are the translation applied after the linear part, in
            // diagram-tree units.
            tr.X = m.Value.OffsetX;
            tr.Y = m.Value.OffsetY;

            return tr;
        }

        public static Matrix GetMatrixToDiagramTree(DiagramComponent dc)
        {
            // Maps from the diagram frame into the diagram-tree frame, the way
            // TransformBetweenObjects uses it for an object that is in the diagram.
            return dc.TransformToDiagramTree.Value;
        }

        public static Transform GetTransformToDiagramTree(DiagramComponent dc)
        {
            return dc.TransformToDiagramTree;
        }

        public static Matrix GetMatrixFromDiagramTree(DiagramComponent dc)
        {
            // Inverse yields a GeneralTransform, or null when TransformToDiagramTree is not
            // invertible. This overload needs an invertible transform; GetTransformFromDiagramTree
            // passes any null on to its caller.
            Transform m = dc.TransformToDiagramTree.Inverse as Transform;
            return m.Value;
        }

        public static Transform GetTransformFromDiagramTree(DiagramComponent dc)
        {
            Transform m = dc.TransformToDiagramTree.Inverse as Transform;
            return m;
        }

        public static Transform GetTransformToScrollableWrapper(DiagramComponent dc)
        {
            return dc.TransformToScrollViewerContent;
        }

        public static Transform GetTransformFromScrollableWrapper(DiagramComponent dc)
        {
            // Like GetTransformFromDiagramTree, this gives null when the scroll-viewer transform
            // cannot be inverted.
            return dc.TransformToScrollViewerContent.Inverse as Transform;
        }

        /// <summary>
        /// vypocita bounding box. je potrebne zadat:
        /// 1. akym typom frame-u chceme mat bounding box
        /// 2. aky typ transformacie chceme pouzit pri vypocte.
        /// 
        /// </summary>
        /// <returns></returns>
        public static Rect ComputeBounds(DependencyObject o, CoordinatesFrameType frametype, BoundingBoxAccuracyType bbtype)
        {
            // The identity start remains for Local and for any frame with no case here, such as
            // Default, so those give the element's box with no transform.
            Matrix m = new Matrix();
            Rect result = new Rect();

            switch (frametype)
            {
                // ToolLayer, with its aliases such as Diagram and Global, maps through the
                // object's chain and then through the inverse of the diagram-to-tree matrix. Both
                // checks below throw before any matrix is built.
                case CoordinatesFrameType.ToolLayer:
                    {
                        // so we have to up to the diagram tree and then down to the tool layer
                        if (!(o is FrameworkElement))
                        {
                            throw new Exception("cannot compute such bounding box for object which doesn't belongs under any diagram component or diagram tree");
                        }
                        DiagramComponent dc = DiagramComponent.GetDiagramComponent(o as FrameworkElement);

                        if (dc == null)
                        {
                            throw new Exception("cannot compute such bounding box for object which doesn't belongs under any diagram component or diagram tree");
                        }

                        GetObjectChainedTransform(o, out m);
                        // Example: the chain is a shift by (10,0) and TransformToDiagramTree is a
                        // scale of 2; the element's origin then ends at (5,0).
                        m.Append(GetMatrixFromDiagramTree(dc));

                    }
                    break;
                case CoordinatesFrameType.Parent:
                    {
                        // get object's local transform
                        GetObjectLocalTransform(o, out m);
                    }
                    break;
                case CoordinatesFrameType.Layer:
                    {
                        // here we need to get the chained transform
                        GetObjectChainedTransform(o, out m);
                    }
                    break;
                case CoordinatesFrameType.Local:
                    {
                        // here we don't apply any transformation
                    }
                    break;
            }

            if (o is FrameworkElement)
            {
                TransformGroup tr = new TransformGroup();
                // The matrix becomes the only child of a new group, because the element box
                // helpers take a TransformGroup.
                tr.Children.Add(new MatrixTransform(m));

                result = GetElementBoundingBox(o as FrameworkElement, tr);
            }
            else
            {
                if (o is LogicalGroup)
                {
                    throw new Exception("This functionality is not yet implemented!!!");
                }
                else
                {
                    throw new Exception("This functionality is supported only for Visuals and  LogicalGroups!!!");
                }
            }

            return result;
        }

        // The bounds in the diagram's coordinates, and in the frame given (the FBD editor's (369) forms)
        public static Rect ComputeBounds(DependencyObject o)
        {
            return ComputeBounds(o, CoordinatesFrameType.ToolLayer, BoundingBoxAccuracyType.Transformed);
        }

        public static Rect ComputeBounds(DependencyObject o, CoordinatesFrameType frametype)
        {
            return ComputeBounds(o, frametype, BoundingBoxAccuracyType.Transformed);
        }

        /// <summary>
        /// Chooses the frame exactly as ComputeBounds does. The difference is that a
        /// DiagramElementBase answers through GetViewBounds instead of GetBounds; other elements
        /// get the same box either way.
        /// </summary>
        public static Rect ComputeViewBounds(DependencyObject o, CoordinatesFrameType frametype, BoundingBoxAccuracyType bbtype)
        {
            Matrix m = new Matrix();
            Rect result = new Rect();

            switch (frametype)
            {
                case CoordinatesFrameType.ToolLayer:
                    {
                        // so we have to up to the diagram tree and then down to the tool layer
                        if (!(o is FrameworkElement))
                        {
                            throw new Exception("cannot compute such bounding box for object which doesn't belongs under any diagram component or diagram tree");
                        }
                        DiagramComponent dc = DiagramComponent.GetDiagramComponent(o as FrameworkElement);

                        if (dc == null)
                        {
                            throw new Exception("cannot compute such bounding box for object which doesn't belongs under any diagram component or diagram tree");
                        }

                        GetObjectChainedTransform(o, out m);
                        m.Append(GetMatrixFromDiagramTree(dc));

                    }
                    break;
                case CoordinatesFrameType.Parent:
                    {
                        // get object's local transform
                        GetObjectLocalTransform(o, out m);
                    }
                    break;
                case CoordinatesFrameType.Layer:
                    {
                        // here we need to get the chained transform
                        GetObjectChainedTransform(o, out m);
                    }
                    break;
                case CoordinatesFrameType.Local:
                    {
                        // here we don't apply any transformation
                    }
                    break;
            }

            if (o is FrameworkElement)
            {
                TransformGroup tr = new TransformGroup();
                tr.Children.Add(new MatrixTransform(m));

                result = GetElementViewBoundingBox(o as FrameworkElement, tr);
            }
            else
            {
                if (o is LogicalGroup)
                {
                    throw new Exception("This functionality is not yet implemented!!!");
                }
                else
                {
                    throw new Exception("This functionality is supported only for Visuals and  LogicalGroups!!!");
                }
            }

            return result;
        }

        public static Rect ComputeBounds(DependencyObject o, Transform tr)
        {
            // Uses the caller's transform as given, with no frame lookup, so the element needs no
            // DiagramComponent. The transform becomes the only child of a new group.
            Rect result = new Rect();

            if (o is FrameworkElement)
            {
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(tr);

                result = GetElementBoundingBox(o as FrameworkElement, tg);
            }
            else
            {
                if (o is LogicalGroup)
                {
                    throw new Exception("This functionality is not yet implemented!!!");
                }
                else
                {
                    throw new Exception("This functionality is supported only for Visuals and  LogicalGroups!!!");
                }
            }

            return result;
        }

        public static Rect ComputeViewBounds(DependencyObject o, Transform tr)
        {
            // Same as the ComputeBounds overload that takes a transform, except that a
            // DiagramElementBase is asked for its view bounds.
            Rect result = new Rect();

            if (o is FrameworkElement)
            {
                TransformGroup tg = new TransformGroup();
                tg.Children.Add(tr);

                result = GetElementViewBoundingBox(o as FrameworkElement, tg);
            }
            else
            {
                if (o is LogicalGroup)
                {
                    throw new Exception("This functionality is not yet implemented!!!");
                }
                else
                {
                    throw new Exception("This functionality is supported only for Visuals and  LogicalGroups!!!");
                }
            }

            return result;
        }

        static Rect GetElementBoundingBox(FrameworkElement e, TransformGroup tr)
        {
            // A DiagramElementBase computes its own box from the group. Any other element uses the
            // rectangle from (0,0) of its set size, or of its laid-out size when Width or Height
            // is Auto (NaN).
            if (e is DiagramElementBase)
            {
                return ((DiagramElementBase)e).GetBounds(tr);
            }
            else
            {
                double Width = Double.IsNaN(e.Width) ? e.ActualWidth : e.Width;
                double Height = Double.IsNaN(e.Height) ? e.ActualHeight : e.Height;

                // TransformBounds returns the axis-aligned box of the transformed rectangle.
                // Example: a 100 by 50 element turned 90 degrees gives x from -50 to 0 and y from
                // 0 to 100.
                return tr.TransformBounds(new Rect(0, 0, Width, Height));
            }
        }

        static Rect GetElementViewBoundingBox(FrameworkElement e, TransformGroup tr)
        {
            if (e is DiagramElementBase)
            {
                return ((DiagramElementBase)e).GetViewBounds(tr);
            }
            else
            {
                // Before layout, ActualWidth and ActualHeight are 0, so an Auto-sized element then
                // gives an empty box at the transformed origin.
                double Width = Double.IsNaN(e.Width) ? e.ActualWidth : e.Width;
                double Height = Double.IsNaN(e.Height) ? e.ActualHeight : e.Height;

                return tr.TransformBounds(new Rect(0, 0, Width, Height));
            }
        }
    }
}
