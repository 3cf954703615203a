using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
  /// <summary>
  /// Wraps a System.Windows.Media.Geometry object as a DiagramComponent.
  /// </summary>
  public class DiagramGeometryBase : DiagramElementBase 
  {
    #region Fields

    /// <summary>
    /// The same object is handed to m_GDrawing, so a transform assigned to it in TransformChanged
    /// is what gets rendered.
    /// </summary>
    private Geometry m_Geometry;
    private GeometryDrawing m_GDrawing;

    private Pen m_Pen;

    /// <summary>
    /// Zero-width pen shared by all instances; measuring with it gives the bounds of the outline
    /// alone, without stroke width.
    /// </summary>
    private static readonly Pen m_MeasurePen;
    /// <summary>
    /// One per instance and reused by GetBounds(TransformGroup) and GetViewBounds, which each
    /// assign its Geometry and Pen before reading Bounds.
    /// </summary>
    private readonly GeometryDrawing m_MeasureGeometry;

    #endregion   // Fields   

    #region Public properties

    /// <summary>
    /// Gets the all transformed, in diagram absolute orientation, geometry of the element.
    /// </summary>
    /// <value>The geometry.</value>
    public Geometry Geometry
    {
      // Returns a frozen copy that includes the current chained transform, so callers cannot
      // change the live geometry through it.
      get { return (Geometry)m_Geometry.GetAsFrozen(); }
    }
    
    /// <summary>
    /// Gets or sets the geometry.
    /// </summary>
    /// <value>The geometry.</value>
    protected Geometry MyGeometry
    {
      get { return m_Geometry; }
      set
      {
        // Field and drawing have to point at the same object; m_GDrawing must already exist when
        // this runs, as the constructor ensures.
        m_Geometry = value;
        m_GDrawing.Geometry = value;
      }
    }

    /// <summary>
    /// Gets the pen.
    /// </summary>
    /// <value>The pen.</value>
    public Pen Pen
    {
      get { return (Pen)m_Pen.GetAsFrozen(); }
    }

    /// <summary>
    /// Gets or sets the pen.
    /// </summary>
    /// <value>The pen.</value>
    protected Pen MyPen
    {
      get { return m_Pen; }
      set
      {
        // The live pen is reached only through MyPen; the public Pen returns a frozen copy, and
        // mutating that would not reach the drawing.
        m_Pen = value;
        m_GDrawing.Pen = value;
      }
    }
        
    #endregion // Public properties

    #region Overridden members

    /// <summary>
    /// <para>Gets the bounding rectangle of the stand alone geometry only. </para>
    /// </summary>
    /// <remarks>
    /// <note type="inherit">
    /// <para>Inheritors should not use the base <see cref="DiagramElementBase.GetBounds()" qualify="true"/>
    /// function to get the physical bounds of the geometry. Instead of this narrow function they should use GetBounds(TransformGroup tr).
    /// Whereas the base function gives the bounding rectangle, which includes also the sensitive area of the diagram element.
    /// </para>
    /// </note>
    /// </remarks>
    /// <returns>The bounding rectangle in physical coordinates.</returns>
    public override Rect GetBounds()
    {
      // Bounds of the drawing include its pen, so half the stroke thickness is added on every
      // side.
      return m_GDrawing.Bounds;
    }

    /// <summary>
    /// Gets the bounding rectangle in specific transformation.
    /// </summary>
    /// <param name="tr">The transformation Matrix.</param>
    /// <remarks>
    /// <note type="inherit">
    /// <para>
    /// Inheritors should always get the bounds of the geometry by this function.
    /// The argument should be the transformation that converts this <see cref="DiagramGeometryBase.Geometry"/> to the
    /// layer's coordinate system. The method creates the transformed geometry and measures its boundaries.
    /// </para>
    /// </note>
    /// </remarks>
    /// <returns></returns>
    public override Rect GetBounds(TransformGroup tr)
    {
      // The frozen copy cannot take a new Transform, so a mutable clone is made. Replacing its
      // Transform drops the element's own chained transform; tr alone places the clone.
      var transformedGeometry = this.Geometry.CloneCurrentValue();
      transformedGeometry.Transform = tr;
      m_MeasureGeometry.Geometry = transformedGeometry;
      // Pen is set again because GetViewBounds leaves the stroke pen on this shared drawing.
      m_MeasureGeometry.Pen = m_MeasurePen;
      return m_MeasureGeometry.Bounds;
    }

    /// <summary>
    /// Gets the bounding rectangle of the DiagramElement including some part of it's interior. For internal use only.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Inheritors should not override this function as DiagramGeometryBase defines it suitable for all derived classes. 
    /// </para>
    /// </remarks>
    /// <returns>Bounding rectangle of the DiagramElement in layer's coordinates.</returns>
    public override Rect GetViewBounds(TransformGroup tr)
    {
      var transformedGeometry = this.Geometry.CloneCurrentValue();
      transformedGeometry.Transform = tr;
      m_MeasureGeometry.Geometry = transformedGeometry;
      // Unlike GetBounds(tr), the real pen is used, so the result grows by the stroke width.
      m_MeasureGeometry.Pen = this.Pen;
      return m_MeasureGeometry.Bounds;
    }

    #endregion    // Overridden members

    /// <summary>
    /// Returns the untransformed geometry boundaries in its internal coordinates.
    /// </summary>
    /// <returns></returns>
    public Rect RealBounds()
    {
      return Geometry.Bounds;
    }

    #region Protected functions

    /// <summary>
    /// Converts a point from layer's coordinate system to the geometry's one.
    /// </summary>
    /// <param name="layerPt">The layer point.</param>
    /// <returns></returns>
    protected Point ConvertPoint(Point layerPt)
    {
      Transform tr = Geometry.Transform;

      // Inverse is null when the matrix cannot be inverted, for example after a zero scale; the
      // point is then returned unchanged.
      Transform inverseTr = (Transform)tr.Inverse;

      if (inverseTr != null)
        return inverseTr.Transform(layerPt);

      return layerPt;
    }

    /// <summary>
    /// Converts a vector from layer's coordinate system to the geometry's one.
    /// </summary>
    /// <param name="layerVec">The layer vector.</param>
    /// <returns></returns>
    protected Vector ConvertVector(Vector layerVec)
    {
      Transform tr = Geometry.Transform;

      Transform inverseTr = (Transform)tr.Inverse;

      // Matrix.Transform on a Vector ignores translation: with only an offset of (10,5), the
      // vector (3,4) stays (3,4).
      if (inverseTr != null)
        return inverseTr.Value.Transform(layerVec);

      return layerVec;
    }

    /// <summary>
    /// Converts a point from geometry's coordinate system to the layer's one.
    /// </summary>
    /// <param name="geomPt">The geometry point.</param>
    /// <returns></returns>
    protected Point ConvertPointBack(Point geomPt)
    {
      // No inversion here, so there is no null case to handle.
      return Geometry.Transform.Transform(geomPt);
    }

    /// <summary>
    /// Converts a vector from geometry's coordinate system to the layer's one.
    /// </summary>
    protected Vector ConvertVectorBack(Vector geomVec)
    {
      return Geometry.Transform.Value.Transform(geomVec);
    }

    #endregion // Protected functions

    #region Constructor

    /// <summary>
    /// Creates a new DiagramGeometryBase object.
    /// </summary>
    /// <param name="geom">A System.Windows.Media.Geometry object.</param>
    protected DiagramGeometryBase(Geometry geom)
    {
      // m_MeasurePen is already set because the static constructor runs before any instance
      // constructor.
      this.m_MeasureGeometry = new GeometryDrawing();
      this.m_MeasureGeometry.Pen = m_MeasurePen;
      // Must be created before MyGeometry and MyPen are assigned, since both setters write into
      // it.
      this.m_GDrawing = new GeometryDrawing();
      this.MyGeometry = geom;
      this.MyPen = new Pen(this.Stroke, this.StrokeThickness);
      this.m_GDrawing.Brush = this.Fill;
      // Flat caps mean GeometryScaleAction.ScaleAbsolute applies OveralTransform rather than the
      // stroke-preserving bounds transform, which requires both caps to be Round.
      this.MyPen.StartLineCap = PenLineCap.Flat;
      this.MyPen.EndLineCap = PenLineCap.Flat;

      this.InvalidateVisual();
    }
    
    #endregion // Constructor

    /// <summary>
    /// Renders the geometry.
    /// </summary>
    /// <param name="drawingContext">Describes the context for where the Geometry is rendered.</param>
    protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
    {      
      drawingContext.DrawDrawing(m_GDrawing);
    }

    /// <summary>
    /// Gets the hosting target allowed for geometries.
    /// </summary>
    public sealed override HostingTarget AllowedHostingTarget
    {
      get { return HostingTarget.All; }
    }

    /// <summary>
    /// Gets a value indicating whether the element is intended as a top element.
    /// </summary>
    public sealed override bool IsIntendedTopElement
    {
      get { return false; }
    }

    #region Dependency properties

    /// <summary>
    /// Identifies the <see cref="Fill"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(DiagramGeometryBase),
      new UIPropertyMetadata(Brushes.LightGreen, new PropertyChangedCallback(StrokeFillPropChanged)));

    /// <summary>
    /// Identifies the <see cref="Stroke"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(DiagramGeometryBase),
      new UIPropertyMetadata(Brushes.IndianRed, new PropertyChangedCallback(StrokeFillPropChanged)));

     /// <summary>
    /// Identifies the <see cref="StrokeThickness"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(DiagramGeometryBase),
     new UIPropertyMetadata(1.0, new PropertyChangedCallback(StrokeFillPropChanged)));

    #endregion // Dependency properties

    #region general data interface
    
    /// <summary>
    /// Gets or sets the <see cref="Brush" /> that specifies how the transformation result is drawn.
    /// </summary>
    /// <value>A brush that specifies how the transformation result is drawn.</value>
    public Brush Fill
    {
      get { return (Brush)GetValue(FillProperty); }
      set { SetValue(FillProperty, value); }
    }

    /// <summary>
    /// Gets or sets the <see cref="Brush" /> that specifies how the transformation result is outlined.
    /// </summary>
    /// <value>A brush that specifies how the transformation result is drawn.</value>
    public Brush Stroke
    {
      get { return (Brush)GetValue(StrokeProperty); }
      set { SetValue(StrokeProperty, value); }
    }

    /// <summary>
    /// Gets or sets the width of the outline.
    /// </summary>
    /// <value>The width of the outline if a brush is assigned to the <see cref="Stroke" /> property; otherwise, 0.</value>
    public double StrokeThickness
    {
      get { return (double)GetValue(StrokeThicknessProperty); }
      set { SetValue(StrokeThicknessProperty, value); }
    }

    #endregion // General data interface

    #region Dependency property callbacks

   #region Transform property change handlers

   /// <summary>
   /// Calls by the dependency properties framework only when the transformation propeties changed.
   /// </summary>
   /// <param name="o"></param>
   /// <param name="prop"></param>
    private static void TransformChanged(DependencyObject o, DependencyPropertyChangedEventArgs prop)
    {
      // While this flag is off, the geometry keeps its previous transform until the next change
      // made with the flag on.
      if (!DiagramComponent.AllowTransformationChanged)
              return;


      DiagramGeometryBase geo = o as DiagramGeometryBase;
      Matrix geomMatrix;
      if (geo != null)
      {
        // The full chain is recomputed from the element's rotation, translation and general
        // transform, not added to the old matrix.
        TransformationsHelper.GetObjectChainedTransform(o, out geomMatrix);
        geo.m_Geometry.Transform = new MatrixTransform(geomMatrix);
      }
    }

    /// <summary>
    /// Updates the geometry transform after the parent's transform is modified.
    /// </summary>
    /// <param name="o"></param>
   private static void ParentTransformChanged(DependencyObject o)
    {
      DiagramGeometryBase geo = o as DiagramGeometryBase;
      Matrix geomMatrix;
      if (geo != null)
      {
        TransformationsHelper.GetObjectChainedTransform(o, out geomMatrix);
        geo.m_Geometry.Transform = new MatrixTransform(geomMatrix);
      }
    }

    /// <summary>
    /// Disables the RenderTransformation action.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="transform"></param>
    /// <returns></returns>
   private static object RenderTransformCoerce(DependencyObject o, object transform)
   {
      // Any RenderTransform value is coerced to identity, so all placement comes from the geometry
      // transform.
      Transform tr = Transform.Identity; // Always keep it empty
        // In this way this type of transformation action would be disabled

    return tr;
    }

   #endregion // Transform property change handlers

   #region Stroke & Fill property change handlers

   /// <summary>
   /// Modifies the Pen and Brush objects when FillBrush or StrokeBrush are modified.
   /// </summary>
   /// <param name="o"></param>
   /// <param name="prop"></param>
   private static void StrokeFillPropChanged(DependencyObject o, DependencyPropertyChangedEventArgs prop)
   {
     // Hard cast holds because the callback is registered only for properties owned by
     // DiagramGeometryBase.
     DiagramGeometryBase geo = (DiagramGeometryBase) o;
     geo.MyPen.Brush = geo.Stroke;
     geo.MyPen.Thickness = geo.StrokeThickness;
     geo.m_GDrawing.Brush = geo.Fill;
   }

   #endregion  // Stroke & Fill property change handlers

    #endregion // Dependency property callbacks

    #region Dependency properties metadata

    /// <summary>
   ///  Construction of all metadata which are common for all derived controls
    /// </summary>
    static DiagramGeometryBase()
    {
      // This property affects Bounds as with previous tranformation also measurements would be changed!
      FrameworkPropertyMetadata metadata = new DiagramElementPropertyMetadata((object) 0.0, DiagramElementPropertyMetadata.DiagramElementPropertyMetadataOptions.AffectBounds,
          new PropertyChangedCallback(TransformChanged), null);
      // Rotation, general transform and translation all lead to TransformChanged and mark the
      // bounds as affected.
      DiagramComponent.RotationProperty.OverrideMetadata(typeof (DiagramGeometryBase), metadata);

      metadata = new DiagramElementPropertyMetadata(default(Matrix), DiagramElementPropertyMetadata.DiagramElementPropertyMetadataOptions.AffectBounds,
          new PropertyChangedCallback(TransformChanged), null); // This property affects Bounds as with previous tranformation also measurements would be changed!
      DiagramComponent.GeneralTransformProperty.OverrideMetadata(typeof(DiagramGeometryBase), metadata);

      metadata = new DiagramElementPropertyMetadata(new Vector(0, 0), DiagramElementPropertyMetadata.DiagramElementPropertyMetadataOptions.AffectBounds,
          new PropertyChangedCallback(TransformChanged), null);
      // This property affects Bounds as with previous tranformation also measurements would be changed!
      DiagramComponent.TranslationProperty.OverrideMetadata(typeof(DiagramGeometryBase), metadata);

      // Attaches RenderTransformCoerce so a RenderTransform set on the element cannot move it a
      // second time.
      metadata = new FrameworkPropertyMetadata(null, new CoerceValueCallback(RenderTransformCoerce));
      System.Windows.UIElement.RenderTransformProperty.OverrideMetadata(typeof(DiagramGeometryBase), metadata);

      // Frozen so one static instance can be shared across all elements and used from any thread.
      m_MeasurePen = new Pen(Brushes.Black, 0.0);
      m_MeasurePen.Freeze();
    }
    #endregion
  }
}
