/*
 * Holds a function block diagram schema on a Northwoods Go document: boxes, links, temporary and
 * junction ports and the left and right variable lists, each kept in its own layer made by the
 * constructor. Editing methods wrap their changes in undo transactions. Removing a box moves its
 * links onto temporary ports, which ReplaceTempPort can later hand to a terminal. Schema, box and
 * workspace rectangles are derived from the variable lists and the grid in the shared user
 * settings, and they bound the line router that FindRoute uses. Every change event passes through
 * OnChanged or ChangeValue, which record hint values so SchemaChanged can keep a modified flag
 * that stays set, and links and ports are read from and written to XML, ports first.
 */
using Northwoods.Go;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.Gadgets.LineRouting;
using System;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// The document is its own IPLCObjectFactory, so links made through either CreateLink overload
    /// are added to LinksLayer inside a transaction, and link and port serialization runs on the
    /// same instance whose layers the ID and Guid lookups search.
    /// </summary>
    public class PLCSchemaDocument : GoDocument, IPLCObjectFactory
    {
        #region Ovelaod hints
        /// <summary>
        /// Hint and subhint values for change events; SchemaChanged tests VariableFieldChanged and
        /// VariableFieldSet directly among its subhints, and OnChanged matches SchemaDocumentHint.
        /// </summary>
        public const int SchemaDocumentHint = 10007;
        public const int OtherSubhint = 10010;

        public const int VisualAttsChanged = 10120;

        public const int LinkCreated = 10001;
        public const int BoxRemoved = 10002;
        public const int BoxCreated = 10003;
        public const int LinkRemoved = 10004;

        public const int LinksInitialized = 10008;
        public const int LinkInit = 10009;

        public const int JunctionPortRemoved = 10005;
        public const int TempPortRemoved = 10006;

        public const int JunctionOnLinkCreated = 10105;
        public const int LinkRelinked = 10106;
        public const int TemporaryPortCreated = 10107;
        public const int JunctionPortCreatedAt = 10108;
        public const int LinkVisualsChanged = 10109;
        public const int PortObjectAdded = 10110;

        public const int VariableFieldChanged = 10115;
        public const int VariableFieldSet = 10116;
        #endregion

        #region Layers
        /// <summary>
        /// Readonly layers assigned only in the constructor; the lookups, counts, routing obstacles
        /// and XML port saving each scan one specific layer, so objects must be added to the layer
        /// the matching method reads.
        /// </summary>
        public readonly GoLayer BoxLayer;
        public readonly GoLayer VarsLayer;
        public readonly GoLayer TempPortLayer;
        public readonly GoLayer JunctionPortLayer;
        public readonly GoLayer TextsLayer;
        public readonly GoLayer DecorationsLayer;
        public readonly GoLayer ActiveObjectsLayer;
        #endregion

        #region ImageOps

        /// <summary>
        /// Static, so one 1x1 bitmap and its Graphics serve every document for text measuring; the
        /// mutex below makes MeasureString take them one caller at a time.
        /// </summary>
        private static Graphics graphicsForFontMeasuring;
        private static Bitmap emptyBitmap;
        /// <summary>
        /// Guards graphicsForFontMeasuring; it is acquired and released inside MeasureString, and a
        /// Mutex must be released on the thread that acquired it.
        /// </summary>
        private static System.Threading.Mutex graphicsMutex;
        #endregion ImageOps

        #region Simple private variables
        /// <summary>
        /// Next IDs for new ports: CreateJunctionPortAt and CreateTempPortAt post-increment these,
        /// and LoadPortFromXML raises them past any loaded ID so later ports do not repeat a loaded
        /// one.
        /// </summary>
        public int JunctionPortsCount = 0;
        public int TempPortsCount = 0;

        /// <summary>
        /// Null when the parameterless constructor is used; then no undo manager is made, OnChanged
        /// only calls the base, and members that go through the store, such as AvailableVariables
        /// and CreateBoxAttached, cannot be used.
        /// </summary>
        public readonly GadgetsStore ParentGadgetStore;

        /// <summary>
        /// The main router is built in the constructor; the simple router starts null and is only
        /// used if something assigns it, because FindSimpleRoute returns null while it is null.
        /// </summary>
        public ILineRoutingAlgorithm routingAlgorithm = null;
        public ILineRoutingAlgorithm simpleRoutingAlgorithm = null;

        /// <summary>
        /// Created in the constructor and used for connection checks, link lookup by port pair and
        /// port groups.
        /// </summary>
        protected PLCVisualConnectionsManager linkmanager;

        /// <summary>
        /// Last hint, subhint and changed object seen by OnChanged or ChangeValue; these keep their
        /// values after the event ends.
        /// </summary>
        protected int schemaLastHint = 0;
        protected int schemaLastSubhint = 0;
        protected object m_schemaLastHintObject = null;
        /// <summary>
        /// Working copies that SchemaChanged tests; OnChanged and ChangeValue set them to 0 once
        /// the base handling is done, so a later read of SchemaChanged does not count the same
        /// event again.
        /// </summary>
        protected int schemaLastHintCopy = 0;
        protected int schemaLastSubhintCopy = 0;
        /// <summary>
        /// Backing value of SchemaChanged; apart from the setter, only ClearSchemaChangedFlag turns
        /// it back to false.
        /// </summary>
        protected bool schemaChanged = false;

        /// <summary>
        /// Both maps start empty; in this class they are only exposed through ObjectToIndexMap and
        /// IndexToObjectMap, never filled here.
        /// </summary>
        protected Hashtable objectToIndexMap = new Hashtable();
        protected Hashtable indexToObjectMap = new Hashtable();
        #endregion Simple private variables

        #region private negrouped variables
        /// <summary>
        /// Set at the end of the constructor, after the layers and variable lists exist.
        /// </summary>
        private PLCSchemaPrintLayoutData m_SchemaPrintLayoutData;
        private Grid m_Grid;
        private PLCVisualVarList leftVars;
        private PLCVisualVarList rightVars;
        #endregion
        #region Acess
        public Grid ActualGrid
        {
            get
            {
                // Built once from the settings on first use; later changes to the grid origin or
                // cell size in the settings are not seen by this cached Grid, while
                // AlignPointWithGrid reads the settings each time.
                if (m_Grid == null)
                {
                    m_Grid = new Grid(ActualSchemaVisualAttributes.SchemaGridOrigin, ActualSchemaVisualAttributes.SchemaGridCellSize);
                }

                return m_Grid;
            }
        }
        public PLCSchemaPrintLayoutData SchemaPrintLayoutData
        {
            get { return m_SchemaPrintLayoutData; }
            set
            {
                m_SchemaPrintLayoutData = value;
            }
        }
        public PLCVisualConnectionsManager LinkManager
        {
            get { return linkmanager; }
        }

        /// <summary>
        /// Gets or sets the custom hint object which will be on schemas hook up event
        /// </summary>
        public object SchemaLastHintObject
        {
            get
            {
                return m_schemaLastHintObject;
            }
            set
            {
                m_schemaLastHintObject = value;
                schemaChanged = this.SchemaChanged; // this is the place, where the schemachanged is refreshed
            }
        }
        public int SchemaLastHint
        {
            get
            {
                return schemaLastHint;
            }
            set
            {
                schemaLastHint = value;
                // Only the copy is tested by SchemaChanged, and it is set before the getter runs,
                // so the refresh below sees this value.
                schemaLastHintCopy = value;
                schemaChanged = this.SchemaChanged; // this is the place, where the schemachanged is refreshed
            }
        }

        /// <summary>
        /// Gets or sets the custom subhint object which will be on schemas hook up event
        /// </summary>
        public int SchemaLastSubhint
        {
            get
            {
                return schemaLastSubhint;
            }
            set
            {
                schemaLastSubhint = value;
                schemaLastSubhintCopy = value;
                schemaChanged = this.SchemaChanged; // this is the place, where the schemachanged is refreshed
            }
        }

        /// <summary>
        /// The getter updates the flag as well as reading it. For hint 901 with a changed object of
        /// one of the listed schema types, it becomes true when one of the listed subhints is
        /// present, and it stays true if it already was. Hints 902 and 903 with any non-null object
        /// set it true. Every other case leaves it unchanged, so once true it is only cleared
        /// through the setter or ClearSchemaChangedFlag.
        /// </summary>
        public bool SchemaChanged
        {
            get
            {
                bool retval = schemaChanged;

                // With no recorded object, the stored flag is returned as it is.
                if (SchemaLastHintObject != null)
                {
                    Type t = SchemaLastHintObject.GetType();

                    // Because OnChanged and ChangeValue reset the copies to 0 after each event,
                    // this branch only fires while an event with hint 901 is being recorded.
                    if (schemaLastHintCopy == 901)
                    {
                        if ((t.GetInterface(typeof(IPLCVisualLinkBase).FullName) != null) || (t == typeof(PLCJunctionPort)) || (t == typeof(PLCTempPort))
                            || (t == typeof(PLCVisualBox)) || (t == typeof(PLCVisualVariableTerminal)) || (t == typeof(PLCVisualVarList)) || (t == typeof(PLCVisualVariableField)))
                        {
                            // Since schemaChanged is part of the test, the else branch can only
                            // give false when the flag was already false, so this block never
                            // clears a true flag.
                            if (schemaChanged || (schemaLastSubhintCopy == VariableFieldChanged) || (schemaLastSubhintCopy == VariableFieldSet) || (schemaLastSubhintCopy == 10357)
                                || (schemaLastSubhintCopy == 10118)
                                || (schemaLastSubhintCopy == 10117)
                                || (schemaLastSubhintCopy == 10119)
                                || (schemaLastSubhintCopy == 10024)
                                || (schemaLastSubhintCopy == 10027)
                                || (schemaLastSubhintCopy == 10029)
                                || (schemaLastSubhintCopy == 1001)
                                || (schemaLastSubhintCopy == 1204)
                                || (schemaLastSubhintCopy == 10029)
                                )
                            {
                                retval = true;
                            }
                            else
                            {
                                retval = false;
                            }
                        }
                    }
                    // Checked on its own after the 901 branch, so for hints 902 and 903 the type
                    // of the changed object does not matter.
                    if ((schemaLastHintCopy == 902) || (schemaLastHintCopy == 903))
                    {
                        retval = true;
                    }
                }

                // The computed value is stored, so each property setter that calls this getter
                // updates the flag.
                schemaChanged = retval;
                return retval;
            }
            set
            {
                schemaChanged = value;
            }
        }
        public PLCVisualVarList LeftVars
        {
            get
            {
                return leftVars;
            }
            set
            {
                // The old list is taken out of VarsLayer before the new one is added, so only one
                // list per side stays in the layer when replaced through this setter.
                if (leftVars != null)
                {
                    VarsLayer.Remove(leftVars);
                }
                VarsLayer.Add(value);
                leftVars = value;
            }
        }
        public PLCVisualVarList RightVars
        {
            get
            {
                return rightVars;
            }
            set
            {
                if (rightVars != null)
                {
                    VarsLayer.Remove(rightVars);
                }
                VarsLayer.Add(value);
                rightVars = value;
            }
        }
        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                // Read from the static user settings on every access, so all documents share one
                // set of attributes and see changes at once.
                return MainForm.UserSettings.FUPLAVisualAttributes;
            }
        }

        /// <summary>
        /// Union of bounds of variable lists left and right.
        /// </summary>
        public RectangleF SchemaVariablesBounds
        {
            get
            {
                // The union starts from the zero rectangle at the origin, so the result always
                // includes (0,0); a left list at (0,0) matches this.
                RectangleF retval = RectangleF.Empty;

                if (leftVars != null)
                {
                    retval = RectangleF.Union(retval, leftVars.Bounds);
                }

                if (rightVars != null)
                {
                    retval = RectangleF.Union(retval, rightVars.Bounds);
                }

                return retval;
            }
        }
        
        /// <summary>
        /// Gets the bounds of the schema. Boundaries of schema without variabe lists.
        /// </summary>
        public RectangleF SchemaBounds
        {
            get
            {
                // Cuts the variable lists off the union: left list at 0 width 100 and right list
                // at 500 width 100 give a union of X 0 width 600, so the result is X 100 width
                // 400, the space between the lists.
                RectangleF result = SchemaVariablesBounds;

                if (LeftVars != null)
                {
                    result.X += LeftVars.Width;
                }

                // The width is only reduced when both lists exist; with just the left list the X
                // is shifted but the width stays.
                if ((RightVars != null) && (LeftVars != null))
                {
                    result.Width -= (LeftVars.Width + RightVars.Width);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the extended schema bounds. Extended means without varlists boduaries, but with its width.
        /// </summary>
        public RectangleF SchemaExtendedBounds
        {
            get
            {
                // Same cut as SchemaBounds, but only the body rectangle width of each list is
                // removed, so the result reaches farther toward the lists.
                RectangleF result = SchemaVariablesBounds;

                if (LeftVars != null)
                {
                    result.X += LeftVars.VarListBodyRectangle.Width;
                }

                if ((RightVars != null) && (LeftVars != null))
                {
                    result.Width -= (LeftVars.VarListBodyRectangle.Width + RightVars.VarListBodyRectangle.Width);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the bounds of boxes in schema layout. 
        /// </summary>
        public RectangleF SchemaBoxesBounds
        {
            get
            {
                RectangleF result = new RectangleF(0, 0, 0, 0);

                bool isFirst = true;
                foreach (GoObject obj in BoxLayer)
                {
                    RectangleF objRect = obj.Bounds;
                    // Width and height are rounded to whole grid cells while the location stays as
                    // it is; with cell 10, width 34 gives 30, and since Math.Round rounds halves
                    // to even, 25 gives 20 and 35 gives 40.
                    objRect.Width = (float)Math.Round(objRect.Width / ActualSchemaVisualAttributes.SchemaGridCellSize);
                    objRect.Width *= ActualSchemaVisualAttributes.SchemaGridCellSize;
                    objRect.Height = (float)Math.Round(objRect.Height / ActualSchemaVisualAttributes.SchemaGridCellSize);
                    objRect.Height *= ActualSchemaVisualAttributes.SchemaGridCellSize;

                    if (isFirst)
                    {
                        result = objRect;
                        isFirst = false;
                    }
                    else
                    {
                        result = RectangleF.Union(result, objRect);
                    }
                }

                // With no boxes the zero rectangle at the origin is intersected with SchemaBounds,
                // giving at most a zero-size rectangle; otherwise parts outside the area between
                // the lists are cut off.
                result = RectangleF.Intersect(result, SchemaBounds);

                return result;
            }
        }
        
        /// <summary>
        /// Gets the schema bounds with position and size aligned to the grid, shrunk by one grid cell.
        /// </summary>
        public RectangleF SchemaBoxesWorkspaceBounds
        {
            get
            {
                RectangleF result = new RectangleF(0, 0, 0, 0);
                result = SchemaBounds;
                // Example with grid origin (0,0), cell 10 and SchemaBounds (100,0,400,300): the
                // location snaps to (100,0) and moves to (110,10), and the size becomes 390 by
                // 290, so the left and top edges move in one cell while the right and bottom stay
                // at 500 and 300.
                result.Location = AlignPointWithGrid(result.Location);
                result.X += ActualSchemaVisualAttributes.SchemaGridCellSize;
                result.Y += ActualSchemaVisualAttributes.SchemaGridCellSize;
                // The casts truncate rather than round, so sizes always fall to whole cells; 405
                // with cell 10 gives 400 here, unlike the rounding used in SchemaBoxesBounds.
                result.Width = (int)(result.Width / ActualSchemaVisualAttributes.SchemaGridCellSize);
                result.Width *= ActualSchemaVisualAttributes.SchemaGridCellSize;
                result.Height = (int)(result.Height / ActualSchemaVisualAttributes.SchemaGridCellSize);
                result.Height *= ActualSchemaVisualAttributes.SchemaGridCellSize;
                result.Height -= ActualSchemaVisualAttributes.SchemaGridCellSize;
                result.Width -= ActualSchemaVisualAttributes.SchemaGridCellSize;
                return result;
            }
        }

        #region RelatedSchemaObjects

        /// <summary>
        /// Allows the code view to link the c# code of the Engine schema with the UI schema
        /// </summary>
        public Hashtable ObjectToIndexMap
        {
            get { return objectToIndexMap; }
        }

        /// <summary>
        /// Allows the code view to link the c# code of the Engine schema with the UI schema
        /// </summary>
        public Hashtable IndexToObjectMap
        {
            get { return indexToObjectMap; }
        }

        #endregion

        /// <summary>
        /// Gets the available variables. Variables which are in this object, can be connected with variables in schema.
        /// </summary>
        public VariablesStorage AvailableVariables
        {
            get
            {
                // Needs ParentGadgetStore, so this throws on a document made with the
                // parameterless constructor.
                return ParentGadgetStore.Engine.Variables;
            }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Creates the shared measuring objects once for the whole type, before any instance or
        /// MeasureString call.
        /// </summary>
        static PLCSchemaDocument()
        {
            emptyBitmap = new Bitmap(1, 1);
            graphicsForFontMeasuring = Graphics.FromImage(emptyBitmap);
            graphicsMutex = new System.Threading.Mutex();
        } 

        public PLCSchemaDocument(GadgetsStore PGS)
        {
            LinksLayer.Identifier = "LinksLayer";
            // Each new layer is placed right after the one named, so the final order is
            // LinksLayer, BoxLayer, VarsLayer, TempPortLayer, JunctionPortLayer, TextsLayer,
            // DecorationsLayer, ActiveObjectsLayer; BoxLayer is made third yet sits right after
            // the links.
            TempPortLayer = Layers.CreateNewLayerAfter(this.LinksLayer);
            JunctionPortLayer = Layers.CreateNewLayerAfter(this.TempPortLayer);
            BoxLayer = Layers.CreateNewLayerAfter(this.LinksLayer);
            VarsLayer = Layers.CreateNewLayerAfter(this.BoxLayer);
            TextsLayer = Layers.CreateNewLayerAfter(this.JunctionPortLayer);
            DecorationsLayer = Layers.CreateNewLayerAfter(this.TextsLayer);
            ActiveObjectsLayer = Layers.CreateNewLayerAfter(this.DecorationsLayer);

            BoxLayer.Identifier = "BoxLayer";
            VarsLayer.Identifier = "VarsLayer";
            TempPortLayer.Identifier = "TempPortLayer";
            JunctionPortLayer.Identifier = "JunctionPortLayer";
            TextsLayer.Identifier = "TextsLayer";
            DecorationsLayer.Identifier = "DecorationsLayer";
            ActiveObjectsLayer.Identifier = "ActiveObjectsLayer";

            // Decorations and active objects are kept out of printing; the other five layers
            // print.
            BoxLayer.AllowPrint = true;
            VarsLayer.AllowPrint = true;
            TempPortLayer.AllowPrint = true;
            JunctionPortLayer.AllowPrint = true;
            TextsLayer.AllowPrint = true;
            DecorationsLayer.AllowPrint = false;
            ActiveObjectsLayer.AllowPrint = false;

            // The lists built below are stored in the fields directly, not through the LeftVars
            // and RightVars setters, so the VarsLayer add in those setters is not run here.
            rightVars = leftVars = null;

            ParentGadgetStore = PGS;

            this.JunctionPortsCount = this.TempPortsCount = 0;

            this.FixedSize = false;

            linkmanager = new PLCVisualConnectionsManager(this);
            leftVars = new PLCVisualVarList(this, Side.LEFT);
            rightVars = new PLCVisualVarList(this, Side.RIGHT);
            // Both lists start at the configured initial width, with the right list placed at the
            // initial schema width, which sets the first SchemaBounds.
            leftVars.listWidth = rightVars.listWidth = this.ActualSchemaVisualAttributes.varListInicialSize;
            leftVars.Position = PointF.Empty;
            rightVars.Position = new PointF(this.ActualSchemaVisualAttributes.SchemaInicialWidth, 0);

            // Undo is only set up when a gadget store is given; the transaction helpers further
            // down check for a null UndoManager.
            if (PGS != null)
            {
                this.UndoManager = new PLCVisualUndoManager();
                this.UndoManager.MaximumEditCount = 50;
            }

            // Built after the variable lists are positioned, because SchemaBoxesWorkspaceBounds is
            // derived from them; the router starts with that rectangle as its area.
            routingAlgorithm = new PLCLineRoutingAlgorithm3(this.SchemaBoxesWorkspaceBounds, 10, new PLCLineRoutingAlgorithm3.CCManhattanHeuristic());
            // With no simple router, FindRoute has no fallback and returns null when the main
            // router finds no route.
            simpleRoutingAlgorithm = null;

            // Created last, since it takes the finished document.
            SchemaPrintLayoutData = new PLCSchemaPrintLayoutData(this);
        }

        /// <summary>
        /// Builds a document without a gadget store, and so without an undo manager.
        /// </summary>
        public PLCSchemaDocument()
            : this(null)
        {
        }

        #endregion

        #region Other public methods

        /// <summary>
        /// Measures the string on the background thread to not intersect with original graphics.
        /// </summary>
        /// <remarks>
        /// The original instance of graphics is used in drawing world.
        /// </remarks>
        /// <param name="stringToMeasure"></param>
        /// <param name="fnt"></param>
        /// <returns></returns>
        public static SizeF MeasureString(string stringToMeasure, Font fnt)
        {
            SizeF size = SizeF.Empty;

            try
            {
                // Taken inside the try so the finally always releases it, letting calls from
                // several threads and documents share the one Graphics object in turn.
                graphicsMutex.WaitOne();

                string stringToMeasure2 = stringToMeasure + "M";

                //Note: not in all cases can be the character at the end measured, therefore we add 'M' to the end .

                Region[] regions = new Region[2];
                StringFormat strFmt = new StringFormat();
                strFmt.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, (stringToMeasure2.Length)) });
                Graphics gr = graphicsForFontMeasuring;
                // One character range covers the whole padded string, so the single returned
                // region holds its full extent; the 10000 by 10000 layout box leaves room so
                // ordinary text does not wrap.
                regions = gr.MeasureCharacterRanges(stringToMeasure2, fnt, new RectangleF(0, 0, 10000, 10000), strFmt);

                RectangleF bounds = regions[0].GetBounds(gr);

                // The size covers the appended "M" as well, so the width is that of the text plus
                // one "M".
                size.Width = bounds.Width;
                size.Height = bounds.Height;
            }
            finally
            {
                graphicsMutex.ReleaseMutex();
            }

            return size;
        }

        public bool CanConnect(PLCVisualPortBase p1, PLCVisualPortBase p2)
        {
            // Passes the check to the connections manager; ReplaceTempPort uses it to decide
            // whether all links can move to a terminal.
            return linkmanager.CanConnect(p1, p2);
        }

        public int RectOverlayedCount(RectangleF rect)
        {
            // Sum of the two layer counts; an object in both layers would be counted twice.
            return this.BoxRectOverlayedCount(rect) + this.VarsRectOverlayedCount(rect);
        }
        public int BoxRectOverlayedCount(RectangleF rect)
        {
            int ret = 0;
            if (BoxLayer != null)
            {
                foreach (GoObject iter in BoxLayer)
                {
                    // RectangleF.IntersectsWith uses strict comparisons, so a box that only
                    // touches the rectangle edge is not counted.
                    if (rect.IntersectsWith(iter.Bounds) == true)
                        ret++;
                }
            }
            return ret;
        }
        public int VarsRectOverlayedCount(RectangleF rect)
        {
            int ret = 0;
            if (VarsLayer != null)
            {
                foreach (GoObject iter in VarsLayer)
                {
                    if (rect.IntersectsWith(iter.Bounds) == true)
                        ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Moves the rectangle into schema bounds.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns></returns>
        public RectangleF MoveRectIntoSchemaBounds(RectangleF val)
        {
            // Nothing is moved while VarsLayer is empty, since SchemaBounds then has no variable
            // lists to be derived from.
            if (VarsLayer.Count != 0)
            {
                return MoveRectIntoBounds(val, SchemaBounds);
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// Moves the rectangle into vars bounds.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns></returns>
        public RectangleF MoveRectIntoSchemaVariablesBounds(RectangleF val)
        {
            if (VarsLayer.Count != 0)
            {
                return MoveRectIntoBounds(val, SchemaVariablesBounds);
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// Moves the rectangle into general bounds.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns></returns>
        public static RectangleF MoveRectIntoBounds(RectangleF val, RectangleF bounds)
        {
            // The bounds shrink by the rectangle size so clamping the top-left corner keeps the
            // whole rectangle inside. Bounds (0,0,100,100) and rectangle (90,50,20,10) give corner
            // limits (0,0,80,90), so the rectangle moves to (80,50).
            bounds.Width -= val.Width;
            bounds.Height -= val.Height;

            // A rectangle as wide or as tall as the bounds, or larger, is returned unmoved.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                if (bounds.Contains(val.Location) == false)
                {
                    PointF location = val.Location;
                    location.X = (bounds.Left > location.X) ? bounds.Left : location.X;
                    location.X = (bounds.Right < location.X) ? bounds.Right : location.X;
                    location.Y = (bounds.Top > location.Y) ? bounds.Top : location.Y;
                    location.Y = (bounds.Bottom < location.Y) ? bounds.Bottom : location.Y;

                    val.Location = location;
                }
            }
            return val;
        }

        /// <summary>
        /// Clips the point into schema variables bounds.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        public PointF ClipPointIntoSchemaVariablesBounds(PointF p)
        {
            if (VarsLayer.Count != 0)
            {
                return ClipPoint(p, SchemaVariablesBounds);
            }
            else
            {
                return p;
            }
        }

        /// <summary>
        /// Clips the point into schema bounds.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        public PointF ClipPointIntoSchemaBounds(PointF p)
        {
            if (VarsLayer.Count != 0)
            {
                return ClipPoint(p, this.SchemaBounds);
            }
            else
            {
                return p;
            }
        }

        /// <summary>
        /// Clips the point into bounds.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="BD">The BD.</param>
        /// <returns></returns>
        public static PointF ClipPoint(PointF p, RectangleF BD)
        {
            // Clamps each coordinate to the rectangle edges: bounds (0,0,100,50) and point
            // (120,-5) give (100,0); a point already inside comes back unchanged.
            if (BD.Contains(p) == false)
            {
                p.X = (BD.Left > p.X) ? BD.Left : p.X;
                p.X = (BD.Right < p.X) ? BD.Right : p.X;
                p.Y = (BD.Top > p.Y) ? BD.Top : p.Y;
                p.Y = (BD.Bottom < p.Y) ? BD.Bottom : p.Y;
            }
            return p;
        }

        public PointF AlignPointWithGrid(PointF P)
        {
            PLCSchemaVisualAttributes va = ActualSchemaVisualAttributes;
            P.X -= va.SchemaGridOrigin.X;
            P.Y -= va.SchemaGridOrigin.Y;
            // Snaps to the nearest grid node relative to the grid origin; origin (5,5), cell 10
            // and point (23,18) become (18,13), round to (20,10) and shift back to (25,15), with
            // exact halves rounded to even.
            P.X = ((float)Math.Round(P.X / va.SchemaGridCellSize)) * va.SchemaGridCellSize;
            P.Y = ((float)Math.Round(P.Y / va.SchemaGridCellSize)) * va.SchemaGridCellSize;
            P.X += va.SchemaGridOrigin.X;
            P.Y += va.SchemaGridOrigin.Y;
            return P;
        }

        public PLCVisualBox GetBoxByGuid(Guid guid)
        {
            // The foreach casts every BoxLayer object to PLCVisualBox, so it throws if any other
            // type sits in that layer; the first box with a matching Guid is returned, or null.
            foreach (PLCVisualBox box in BoxLayer)
            {
                if (box.BoxGUID == guid)
                {
                    return box;
                }
            }
            return null;
        }

        public PLCVisualBox GetBoxByGuid(string guid)
        {
            foreach (PLCVisualBox box in BoxLayer)
            {
                // Compared as lowercase text of Guid.ToString, so the string must be in the
                // default hyphenated form without braces to match.
                if (box.BoxGUID.ToString().ToLower() == guid.ToLower())
                {
                    return box;
                }
            }
            return null;
        }

        public PLCVisualVariableTerminal GetVariableTerminalByGuid(string guid, Side s)
        {
            // The string is parsed with the Guid constructor, which throws on text that is not a
            // Guid before any lookup.
            return GetVariableTerminalByGuid(new System.Guid(guid), s);
        }

        public PLCVisualVariableTerminal GetVariableTerminalByGuid(Guid guid, Side s)
        {
            PLCVisualVarList vars = null;
            if (s == Side.LEFT)
            {
                vars = LeftVars;
            }
            else
            {
                vars = RightVars;
            }

            // Returns null when the list has no field for the guid, so the load fallbacks that
            // test for null can try the other side.
            if (vars.GetVariableField(guid) == null)
            {
                return null;
            }

            return vars.GetVariableField(guid).VariableTerminal;
        }

        public PLCVisualVariableTerminal GetVariableTerminalByIndex(int id, Side s)
        {
            PLCVisualVarList vars = null;
            if (s == Side.LEFT)
            {
                vars = LeftVars;
            }
            else
            {
                vars = RightVars;
            }

            // There is no null test here, unlike the Guid lookup, so the index must name an
            // existing field on that side.
            return vars.GetVariableField(id).VariableTerminal;
        }

        public PLCJunctionPort GetJunctionPortByID(int portID)
        {
            PLCJunctionPort retval = null;
            // Scans the junction layer and stops at the first port with the ID; every object in
            // that layer is cast to PLCWrapperNode.
            foreach (PLCWrapperNode port in JunctionPortLayer)
            {
                PLCJunctionPort p = port.Port as PLCJunctionPort;
                if (p != null)
                {
                    if (p.ID == portID)
                    {
                        retval = p;
                        break;
                    }
                }
            }
            return retval;
        }

        public PLCTempPort GetTempPortByID(int portID)
        {
            PLCTempPort retval = null;
            foreach (PLCWrapperNode port in TempPortLayer)
            {
                PLCTempPort p = port.Port as PLCTempPort;
                if (p != null)
                {
                    if (p.ID == portID)
                    {
                        retval = p;
                        break;
                    }
                }
            }
            return retval;
        }

        public IPLCVisualLinkBase FindLinkByPorts(PLCVisualPortBase p1, PLCVisualPortBase p2)
        {
            return linkmanager.GetLink(p1, p2);
        }

        public IPLCVisualLinkBase FindNearestLink(PointF dc, double tolerance)
        {
            return this.FindNearestLink(LinksLayer, dc, tolerance);
        }

        public IPLCVisualLinkBase FindNearestLink(IEnumerable links, PointF dc, double tolerance)
        {
            IPLCVisualLinkBase retval = null;
            double distance = double.MaxValue;

            // Keeps the link whose geometry is closest to the point and strictly closer than the
            // tolerance; links without geometry are skipped, and null is returned if none is close
            // enough.
            foreach (IPLCVisualLinkBase link in links)
            {
                ICurve g = link.Geometry;
                if (g != null)
                {
                    float measured;
                    PointF axp = g.FindNearestPoint(dc, out measured);
                    // The <= lets a later link win a tie: with tolerance 5 and distances 3, 7 and
                    // 3, the third link is returned.
                    if (measured <= distance)
                    {
                        if (measured < tolerance)
                        {
                            distance = measured;
                            retval = link;
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Same search as FindNearestLink, also returning the closest point found on the chosen
        /// link; with no match it stays PointF.Empty.
        /// </summary>
        public IPLCVisualLinkBase FindNearestPointOnLink(IEnumerable links, PointF dc, double tolerance, out PointF nearestPoint, out int segmentIndex)
        {
            IPLCVisualLinkBase retval = null;
            nearestPoint = PointF.Empty;
            segmentIndex = 0;
            double distance = double.MaxValue;

            foreach (IPLCVisualLinkBase link in links)
            {
                ICurve g = link.Geometry;
                if (g != null)
                {
                    float measured;
                    PointF axp = g.FindNearestPoint(dc, out measured);
                    if (measured <= distance)
                    {
                        if (measured < tolerance)
                        {
                            distance = measured;
                            nearestPoint = axp;
                            retval = link;
                        }
                    }
                }
            }

            return retval;
        }

        public void UpdateSchemaRoutingAlgorithm()
        {
            if (simpleRoutingAlgorithm != null)
            {
                // The simple router is only given the workspace rectangle here; its obstacles are
                // set each time in FindSimpleRoute.
                simpleRoutingAlgorithm.CurrentSchemaLayout.BoundaryRect = SchemaBoxesWorkspaceBounds;
            }

            if (this.routingAlgorithm != null)
            {

                // The main router area is SchemaBounds widened by one unit.
                RectangleF rf = this.SchemaBounds;
                rf.Width += 1;
                this.routingAlgorithm.CurrentSchemaLayout.BoundaryRect = rf;

                // Every box that implements IObstacle is added on top of whatever the layout
                // already holds; no reset is done here, unlike FindSimpleRoute.
                foreach (GoObject obstacle in BoxLayer)
                {
                    if ((obstacle as IObstacle) != null)
                    {
                        routingAlgorithm.CurrentSchemaLayout.AddToCurrentLayout(new IObstacle[] { obstacle as IObstacle });
                    }
                }

                foreach (IPLCVisualLinkBase link in LinksLayer)
                {
                    break;
                }

                // Assigning the layout to itself runs the CurrentSchemaLayout setter again after
                // the area and obstacles have been set.
                routingAlgorithm.CurrentSchemaLayout = routingAlgorithm.CurrentSchemaLayout;
            }
        }

        public void UpdateSchemaRoutingAlgorithm(IPLCVisualLinkBase[] linkNotIncluded)
        {
            if (simpleRoutingAlgorithm != null)
            {
                simpleRoutingAlgorithm.CurrentSchemaLayout.BoundaryRect = SchemaBoxesWorkspaceBounds;
            }

            if (routingAlgorithm != null)
            {
                // The workspace is widened one cell on each side horizontally; workspace
                // (110,10,390,290) with cell 10 becomes (100,10,410,290).
                RectangleF r = SchemaBoxesWorkspaceBounds;
                r.X -= ActualSchemaVisualAttributes.SchemaGridCellSize;
                r.Width += 2 * (ActualSchemaVisualAttributes.SchemaGridCellSize);
                routingAlgorithm.CurrentSchemaLayout.BoundaryRect = r;
 

                foreach (GoObject obstacle in BoxLayer)
                {
                    if ((obstacle as IObstacle) != null)
                    {
                        routingAlgorithm.CurrentSchemaLayout.AddToCurrentLayout(new IObstacle[] { obstacle as IObstacle });
                    }
                }

                foreach (IPLCVisualLinkBase link in LinksLayer)
                {
                    break;
                }

                routingAlgorithm.CurrentSchemaLayout = routingAlgorithm.CurrentSchemaLayout;
            }
        }

        public PointF[] FindRoute(OrthoDirection fromDir, OrthoDirection toDir, PointF ofrom, PointF oto)
        {
            PointF[] retval = null;

            if (routingAlgorithm != null)
            {
                // Endpoints are snapped to the grid and then clipped into the schema, so the
                // router always gets grid-aligned points between the variable lists when those
                // lists are in VarsLayer.
                PointF from = ofrom;
                PointF to = oto;
                from = AlignPointWithGrid(from);
                to = AlignPointWithGrid(to);
                from = ClipPointIntoSchemaBounds(from);
                to = ClipPointIntoSchemaBounds(to);

                // Each endpoint moves to the nearest free point of the layout, searched with the
                // value 10, so a point on an obstacle still has a start or end.
                PointF realfrom = routingAlgorithm.CurrentSchemaLayout.ComputeNearestFreePoint(from, 10);
                PointF realto = routingAlgorithm.CurrentSchemaLayout.ComputeNearestFreePoint(to, 10);

                retval = routingAlgorithm.ComputeRouteInCurrentLayout(fromDir, toDir, realfrom, realto);
            }

            // Fallback when there is no main router or it finds no route: the boxes under the
            // original, unsnapped endpoints become the only obstacles for the simple router.
            if (retval == null)
            {
                retval = FindSimpleRoute(BoxLayer.PickObject(ofrom, true) as IObstacle, BoxLayer.PickObject(oto, true) as IObstacle, fromDir, toDir, ofrom, oto);
            }

            return retval;
        }

        public PointF[] FindSimpleRoute(IObstacle fromObst, IObstacle toObst, OrthoDirection fromDir, OrthoDirection toDir, PointF from, PointF to)
        {

            PointF[] retval = null;

            if (simpleRoutingAlgorithm != null)
            {
                from = AlignPointWithGrid(from);
                to = AlignPointWithGrid(to);
                from = ClipPointIntoSchemaBounds(from);
                to = ClipPointIntoSchemaBounds(to);

                // The simple layout is cleared each call, so only the start and end boxes given
                // block the route.
                simpleRoutingAlgorithm.CurrentSchemaLayout.ResetCurrentLayout();
                if (fromObst != null)
                {
                    simpleRoutingAlgorithm.CurrentSchemaLayout.AddToCurrentLayout(new IObstacle[] { fromObst });
                }

                if (toObst != null)
                {
                    simpleRoutingAlgorithm.CurrentSchemaLayout.AddToCurrentLayout(new IObstacle[] { toObst });
                }

                PointF realfrom = simpleRoutingAlgorithm.CurrentSchemaLayout.ComputeNearestFreePoint(from, 10);
                PointF realto = simpleRoutingAlgorithm.CurrentSchemaLayout.ComputeNearestFreePoint(to, 10);

                retval = simpleRoutingAlgorithm.ComputeRouteInCurrentLayout(fromDir, toDir, realfrom, realto);
            }

            return retval;
        }
        #endregion

        #region Other methods

        #region Box inserting&removing
        public void InsertBoxWithTPReplacement(PLCVisualBox box, Gadget gadget)
        {
            // The insert and the gadget assignment share one outer transaction, so one undo step
            // removes both.
            StartTransaction();
            InsertBox(box);
            box.ParentGadget = gadget;
            FinishTransaction("BoxInsertedWithTPReplacement");
        }

        public void RemoveBoxWithTPReplacement(PLCVisualBox box)
        {
            StartTransaction();
            RemoveBox(box);
            FinishTransaction("BoxRemovedWithTPReplacement");
        }


        public void InsertBox(PLCVisualBox box)
        {
            // Inserting a box already in BoxLayer does nothing, not even a transaction.
            if (BoxLayer.Contains(box))
            {
                return;
            }

            StartTransaction();

            BoxLayer.Add(box);

            FinishTransaction("BoxInserted");
        }

        public void RemoveBox(PLCVisualBox box)
        {
            if (!BoxLayer.Contains(box))
            {
                return;
            }

            StartTransaction();

            ArrayList linksF = new ArrayList(); //needs to be a copy, because within foreach loop we remove links from original collection
            foreach (IPLCVisualLinkBase link in box.Links)
            {
                linksF.Add(link);
            }

            // Each link is moved from its box terminal to a new temporary port at that terminal's
            // link point, so the wire stays in the schema after the box is gone.
            foreach (IPLCVisualLinkBase tempLink in linksF)
            {
                ReplaceTerminalPort(box, tempLink);
            }

            // The gadget is detached and the box removed only after every link has left it.
            box.ParentGadget = null;
            BoxLayer.Remove(box);
            FinishTransaction("BoxRemoved");
        }

        public void ReplaceBoxTerminals(PLCVisualBox box)
        {
            this.StartTransaction();
            // Every entry of box.Ports is cast to PLCVisualTerminal; a terminal with no links is
            // skipped by ReplaceTerminalPort, and the others each get one temporary port.
            foreach (PLCVisualTerminal term in box.Ports)
            {
                ReplaceTerminalPort(term);
            }
            this.FinishTransaction("ReplaceBoxTerminals");
        }

        public PLCVisualBox CreateEmptyBox(PLCBoxDescriptor desc)
        {
            // The box is created without a gadget; callers such as CreateBoxAttached assign
            // ParentGadget afterwards.
            PLCVisualBox retval = new PLCVisualBox(null, desc);

            this.InsertBox(retval);

            return retval;
        }

        public PLCVisualBox CreateBoxAttached(PLCBoxDescriptor desc)
        {
            StartTransaction();

            // The store creates the gadget first and the box is attached to it, all inside one
            // transaction.
            Gadget temp = ParentGadgetStore.CreateGadgetFromDescriptor(desc);
            PLCVisualBox retval = CreateEmptyBox(desc);

            retval.ParentGadget = temp;

            this.FinishTransaction("BoxCreated");
            return retval;
        }

        public PLCVisualBox CreateBoxAttached(Guid gadget_guid, PLCBoxDescriptor p_descriptor)
        {
            StartTransaction();

            Gadget temp = ParentGadgetStore.GetNodeGadget(gadget_guid);
            PLCVisualBox retval = null;

            // When the store has no gadget for the Guid, no box is made and null is returned,
            // though an empty transaction is still opened and finished.
            if (temp != null)
            {
                retval = CreateEmptyBox(p_descriptor);
                retval.ParentGadget = temp;
            }

            this.FinishTransaction("BoxCreated");
            return retval;
        }
        #endregion

        #region TPanalyse

        /// <summary>
        /// Replaces the terminal port.
        /// </summary>
        /// <param name="box">The box.</param>
        /// <param name="link">The link.</param>
        /// <returns>Temporary port that replaced the box linked port</returns>
        public PLCTempPort ReplaceTerminalPort(PLCVisualBox box, IPLCVisualLinkBase link)
        {
            PLCTempPort retval = null;
            PLCVisualPort port2del = null;

            StartTransaction();

            // The end attached to the box is replaced: if the link starts at the box, its From
            // port is swapped for the temporary port, otherwise its To port.
            if (link.FromNode == box)
            {
                port2del = link.FromPortAsReal;
                retval = CreateTempPortAt(port2del.GetToLinkPoint(null));
                // The link is found again by its other port and the old one, and copyPoints keeps
                // its current route.
                RelinkLink(link.ToPortAsBase, port2del, retval, true);
            }
            else
            {
                port2del = link.ToPortAsReal;
                retval = CreateTempPortAt(port2del.GetToLinkPoint(null));
                RelinkLink(link.FromPortAsBase, port2del, retval, true);
            }

            FinishTransaction("TerminalPortReplacedByTemporaryPort");

            return retval;
        }

        public PLCTempPort ReplaceTerminalPort(PLCVisualTerminal term)
        {
            PLCTempPort retval = null;
            // A terminal without links gets no temporary port and null is returned.
            if (term.LinksCount == 0)
            {
                return null;
            }

            StartTransaction();

            retval = CreateTempPortAt(term.GetToLinkPoint(null));
            // Relinking changes term.Links, so each pass takes only the first link and breaks out
            // of the enumeration, and the loop repeats until the terminal has no links left, all
            // ending on the same temporary port.
            while (term.LinksCount != 0)
            {
                foreach (GoLink g in term.Links)
                {
                    //here we suppose, that every link we get is an instace od IPLCVisualLinkBase
                    IPLCVisualLinkBase link = g as IPLCVisualLinkBase;

                    if (link.FromPort == term)
                    {
                        RelinkLink(link.ToPortAsBase, link.FromPortAsBase, retval, true);
                    }
                    else
                    {
                        RelinkLink(link.FromPortAsBase, link.ToPortAsBase, retval, true);
                    }
                    break;
                }
            }

            FinishTransaction("TempPortCreated");

            return retval;
        }
        #endregion

        public void ReplaceTempPort(PLCTempPort port)
        {
            if (port != null)
            {
                // Only acts on a temporary port that is still in TempPortLayer and is assigned to
                // a terminal; otherwise nothing happens.
                if (TempPortLayer.Contains(port.Node as GoObject))
                {
                    if (port.IsAssigned)
                    {
                        ArrayList links2relink = new ArrayList();

                        bool canConnectAll = true;

                        // Checks every link before changing any: the far end must be a port base
                        // that can connect to the assigned terminal, and the scan stops at the
                        // first one that cannot.
                        foreach (GoLink iter in port.Links)
                        {
                            PLCVisualPortBase p = iter.GetOtherPort(port) as PLCVisualPortBase;
                            // Links to another temporary port are accepted without a CanConnect
                            // test.
                            if (p is PLCTempPort)
                            {
                                canConnectAll = true;
                            }
                            else if (p != null)
                            {
                                canConnectAll &= CanConnect(p, port.AssignedTerminalPort);
                            }
                            else
                            {
                                // A far end that is not a PLCVisualPortBase blocks the whole
                                // replacement.
                                canConnectAll = false;
                            }

                            // Only links that implement IPLCVisualLinkBase are collected for
                            // relinking.
                            if (canConnectAll && iter is IPLCVisualLinkBase)
                            {
                                links2relink.Add(iter);
                            }

                            if (canConnectAll == false)
                            {
                                break;
                            }
                        }

                        // All-or-nothing: the links are moved only when every check passed, and
                        // outside the enumeration of port.Links, which relinking changes.
                        if (canConnectAll == true)
                        {
                            StartTransaction();

                            foreach (IPLCVisualLinkBase link in links2relink)
                            {
                                RelinkLink(link, port, port.AssignedTerminalPort, true);
                            }
                            // The temporary port is removed only after its collected links now end
                            // on the terminal.
                            RemoveTempPort(port);

                            FinishTransaction("TempPortRemoved");
                        }
                    }
                }
            }
        }

        public void ReplaceTempPort(PLCTempPort port, PLCVisualTerminal term)
        {
            // The assignment lasts only for this call and is cleared afterwards, whether or not
            // the replacement happened.
            port.AssignedTerminalPort = term;
            ReplaceTempPort(port);
            port.AssignedTerminalPort = null;
        }


        public PLCTempPort CreateTempPortAt(PointF p)
        {
            // IDs come from the post-incremented counter, so a fresh document gives 0, then 1;
            // SaveLinkToXML writes them as "T_" plus the ID. No transaction is opened here.
            PLCTempPort retval = new PLCTempPort(p, false);
            PLCWrapperNode node = new PLCWrapperNode(retval);
            retval.Center = p;
            retval.ID = TempPortsCount++;
            TempPortLayer.Add(node);

            return retval;
        }

        /// <summary>
        /// Removes the temp port from the schema.
        /// </summary>
        /// <param name="prt">The PRT.</param>
        public void RemoveTempPort(PLCTempPort prt)
        {
            // Removes the wrapper node; TempPortsCount is not lowered, so later temporary ports in
            // the session get new IDs.
            this.TempPortLayer.Remove(prt.Node as PLCVisualNodeBase);
        }



        public IPLCVisualLinkBase CreateLink(PLCVisualPortBase p1, PLCVisualPortBase p2)
        {
            // Throws for a null port or for a pair the connections manager already links.
            if ((p1 == null) || (p2 == null) || (linkmanager.GetLink(p1, p2) != null))
            {
                throw new Exception("Some argument is null, or link already exists");
            }

            // The port group of p1 is asked whether p2 can join it, with p2 passed first.
            PLCPortGroup pg = LinkManager.GetPortGroup(p1);

            if (pg.CanBeConected(p2, p1) == false)
            {
                throw new Exception("given ports cannot be connected");
            }

            StartTransaction();

            IPLCVisualLinkBase retval = this.CreateLink();
            retval.FromPort = p1;
            retval.ToPort = p2;

            FinishTransaction("linkCreated");
            return retval;
        }


        public void RemoveLink(PLCVisualPortBase p1, PLCVisualPortBase p2)
        {
            IPLCVisualLinkBase link = FindLinkByPorts(p1, p2);

            if (link != null)
            {
                link.RemoveFromDocument();
            }
        }

        public void RelinkLink(PLCVisualPortBase p1, PLCVisualPortBase oldP, PLCVisualPortBase newP, bool copyPoints)
        {
            // The link is found by the remaining port and the old one; if none exists, the
            // overload below does nothing.
            IPLCVisualLinkBase link = FindLinkByPorts(p1, oldP);
            this.RelinkLink(link, oldP, newP, copyPoints);

        }

        public void RelinkLink(IPLCVisualLinkBase link, PLCVisualPortBase oldP, PLCVisualPortBase newP, bool copyPoints)
        {
            if (link != null)
            {
                this.StartTransaction();

                // The route is cloned before the port changes, so with copyPoints the link keeps
                // its previous points rather than what the port change leaves; Geometry must not
                // be null here.
                ICurve savedGeometry = link.Geometry.Clone() as ICurve;

                // The matching end is first set to null and then to the new port; if oldP is
                // neither end, no port changes.
                if (link.FromPort == oldP)
                {
                    link.FromPort = null;
                    link.FromPort = newP;
                }
                else if (link.ToPort == oldP)
                {
                    link.ToPort = null;
                    link.ToPort = newP;
                }

                // Without copyPoints the link keeps whatever geometry the port change produced.
                if (copyPoints)
                {
                    link.Geometry = savedGeometry;
                }
                this.FinishTransaction("linkRelinked");
            }
        }


        public PLCJunctionPort CreateJunctionPortAt(PointF p)
        {
            PLCJunctionPort retval = new PLCJunctionPort();
            PLCWrapperNode node = new PLCWrapperNode(retval);
            retval.Center = p;
            // Same ID scheme as temporary ports, with its own counter and written as "J_" plus the
            // ID.
            retval.ID = JunctionPortsCount++;
            JunctionPortLayer.Add(node);

            return retval;
        }

        public void RemoveJunctionPort(PLCJunctionPort prt)
        {
            this.JunctionPortLayer.Remove(prt.Node as PLCVisualNodeBase);
        }

        public PLCJunctionPort CreateJunctionOnLink(IPLCVisualLinkBase ln, PointF pos, float maxDelta)
        {
            PLCJunctionPort retval = null;
            StartTransaction();

            if (ln != null)
            {
                // The link must also implement IPLCVisualLinkAux; for a null link no port is made,
                // null is returned, and the transaction stays empty.
                retval = (ln as IPLCVisualLinkAux).CreateJunctionOnLink(pos, maxDelta);
            }

            FinishTransaction("junction port creation");

            return retval;
        }

        #region Undo Funtions
        public void FinishAllTransactions()
        {
            if (this.UndoManager != null)
            {
                // Each FinishTransaction closes one nesting level, so this loop commits every open
                // level down to 0.
                while (this.UndoManager.TransactionLevel > 0)
                {
                    FinishTransaction("transaction");
                }
            }
        }

        /// <summary>
        /// Clearing the transacion levels above one.
        /// </summary>
        public void StartBaseTransaction()
        {
            if (this.UndoManager == null)
            {
                return;
            }

            // Above level 1 it only commits down to level 1 and starts nothing: level 3 becomes 1.
            // At level 0 or 1 it starts a transaction, so 1 becomes 2.
            if (this.UndoManager.TransactionLevel > 1)
            {
                while (this.UndoManager.TransactionLevel > 1)
                {
                    this.FinishTransaction("transaction");
                }

                return;
            }

            this.StartTransaction();
        }

        public void AbortAllTransactions()
        {
            if (this.UndoManager != null)
            {
                // Rolls back one level per pass until none is open.
                while (this.UndoManager.TransactionLevel > 0)
                {
                    AbortTransaction();
                }
            }
        }
        #endregion
        
        public void ClearSchemaChangedFlag()
        {
            // Resets the flag that SchemaChanged otherwise never clears by itself.
            schemaChanged = false;
        }
        #endregion Other methods

        #region Explicitly overriden methods
        public override void UpdateDocumentBounds(GoObject obj)
        {
            // Only a variable list change moves the document bounds, to exactly the union of the
            // two lists; the base method is not called, so other objects do not widen the
            // document.
            if (obj is PLCVisualVarList)
            {
                SizeF varListSize = Size;                        // Current size.
                RectangleF schemaVarsBounds = this.SchemaVariablesBounds;  //
                SizeF newSize = schemaVarsBounds.Size;          // New size.

                // Size and TopLeft are assigned only when they differ, so an unchanged list makes
                // no further document change.
                if (varListSize.Equals(newSize) == false)
                {
                    Size = SchemaVariablesBounds.Size;
                }

                PointF varListLocation = TopLeft;    // Cuttent location.
                schemaVarsBounds = SchemaVariablesBounds;         //
                PointF newLocation = schemaVarsBounds.Location;  // New location.

                if (varListLocation.Equals(newLocation) == false)
                {
                    TopLeft = SchemaVariablesBounds.Location;
                }
            }
        }

        public override void ChangeValue(GoChangedEventArgs e, bool undo)
        {
            // During undo and redo the hint and subhint are recorded before the base applies the
            // change, so SchemaChanged counts it; the hint object is not updated here and stays
            // the one from the last OnChanged.
            this.SchemaLastSubhint = e.SubHint;
            this.SchemaLastHint = e.Hint;

            base.ChangeValue(e, undo);

            // Cleared after the base call so later reads of SchemaChanged do not count this change
            // again.
            this.schemaLastSubhintCopy = 0;
            this.schemaLastHintCopy = 0;
        }

        protected override void OnChanged(GoChangedEventArgs e)
        {
            // The object is recorded first, then subhint, then hint; each setter runs the
            // SchemaChanged getter, and only after the hint is set does the test see both current
            // values.
            this.SchemaLastHintObject = e.Object;
            this.SchemaLastSubhint = e.SubHint;
            this.SchemaLastHint = e.Hint;

            // Without a gadget store the event is passed on with no bounds update, and the copies
            // are not reset on this path.
            if (ParentGadgetStore == null)
            {
                base.OnChanged(e);
                return;
            }

            // Hint 901 is the only case that also recalculates document bounds, which
            // UpdateDocumentBounds does only for variable lists.
            if (e.Hint == 901)
            {
                base.OnChanged(e);

                this.UpdateDocumentBounds(e.GoObject);
            }
            else if (e.Hint == PLCSchemaDocument.SchemaDocumentHint)
            {
                base.OnChanged(e);
            }
            else
            {
                base.OnChanged(e);
            }

            // Reset so only this event counts toward SchemaChanged.
            this.schemaLastSubhintCopy = 0;
            this.schemaLastHintCopy = 0;
        }
        #endregion

        #region Methods required by IPLCObjectFactory interface - link factory

        public IPLCVisualLinkBase CreateLink()
        {
            StartTransaction();

            IPLCVisualLinkBase retval = null;
            // Always a PLCVisualLink; the overload below picks the type.
            retval = new PLCVisualLink();

            this.LinksLayer.Add(retval as GoObject);

            this.FinishTransaction("created link");

            return retval;
        }

        public IPLCVisualLinkBase CreateLink(Type linktype)
        {
            StartTransaction();

            IPLCVisualLinkBase retval = null;
            // The type needs a public parameterless constructor, or Activator throws, and must
            // implement IPLCVisualLinkBase for the cast to give an object.
            retval = Activator.CreateInstance(linktype) as IPLCVisualLinkBase;

            this.LinksLayer.Add(retval as GoObject);

            this.FinishTransaction("created link");

            return retval;
        }

        #endregion

        #region Methods required by IPLCObjectFactory interface - serialization of links

        public void SaveLinksToXML(XmlWriter writer)
        {
            throw new Exception("this method is not implemented yet");
        }

        public void SaveLinkToXML(IPLCVisualLinkBase link, XmlWriter p_xml_writer)
        {
            // Writes one "link" element whose attributes name both ends, followed by whatever the
            // link writes itself; LoadLinkFromXML tells each end's kind by which of the port and
            // box attributes are present.
            p_xml_writer.WriteStartElement("link");

            // A box terminal end writes both the terminal ID and the box Guid, the pair that
            // loading resolves through GetBoxByGuid and getTerminalById.
            if (link.FromPort is PLCVisualTerminal)
            {
                p_xml_writer.WriteAttributeString("f_p", (link.FromPort as PLCVisualTerminal).TerminalId);
                p_xml_writer.WriteAttributeString("f_b", XmlConvert.ToString((link.FromNode as PLCVisualBox).BoxGUID));
            }
            else if (link.FromPort is PLCVisualVariableTerminal)
            {
                // A variable end writes no port attribute, only "Guid:side" and the index; on
                // loading, any side text other than "LEFT" resolves to the right list, which
                // covers the "RIGTH" written here.
                string side = ((link.FromPort as PLCVisualVariableTerminal).ParentListSide == Side.LEFT) ? "LEFT" : "RIGTH";
                p_xml_writer.WriteAttributeString("f_b", XmlConvert.ToString((link.FromPort as PLCVisualVariableTerminal).VariableGuId) + ":" + side);
                p_xml_writer.WriteAttributeString("id_f", XmlConvert.ToString((link.FromPort as PLCVisualVariableTerminal).Index));
            }
            else if (link.FromPort is PLCJunctionPort)
            {
                PLCJunctionPort prt = link.FromPort as PLCJunctionPort;
                // Junction and temporary ends write only a "J_" or "T_" prefixed ID, which loading
                // splits at the last underscore.
                p_xml_writer.WriteAttributeString("f_p", "J_" + XmlConvert.ToString(prt.ID));
            }
            else if (link.FromPort is PLCTempPort)
            {
                PLCTempPort prt = link.FromPort as PLCTempPort;
                p_xml_writer.WriteAttributeString("f_p", "T_" + XmlConvert.ToString(prt.ID));
            }

            // The To end uses the same scheme with t_p, t_b and id_t; a port of any other type
            // writes nothing for its end, and loading such a link then throws.
            if (link.ToPort is PLCVisualTerminal)
            {
                p_xml_writer.WriteAttributeString("t_p", (link.ToPort as PLCVisualTerminal).TerminalId);
                p_xml_writer.WriteAttributeString("t_b", XmlConvert.ToString((link.ToNode as PLCVisualBox).BoxGUID));
            }
            else if (link.ToPort is PLCVisualVariableTerminal)
            {
                string size = ((link.ToPort as PLCVisualVariableTerminal).ParentListSide == Side.LEFT) ? "LEFT" : "RIGTH";
                p_xml_writer.WriteAttributeString("t_b", XmlConvert.ToString((link.ToPort as PLCVisualVariableTerminal).VariableGuId) + ":" + size);
                p_xml_writer.WriteAttributeString("id_t", XmlConvert.ToString((link.ToPort as PLCVisualVariableTerminal).Index));
            }
            else if (link.ToPort is PLCJunctionPort)
            {
                PLCJunctionPort prt = link.ToPort as PLCJunctionPort;
                p_xml_writer.WriteAttributeString("t_p", "J_" + XmlConvert.ToString(prt.ID));
            }
            else if (link.ToPort is PLCTempPort)
            {
                PLCTempPort prt = link.ToPort as PLCTempPort;
                p_xml_writer.WriteAttributeString("t_p", "T_" + XmlConvert.ToString(prt.ID));
            }

            // The link's own data goes inside the same element, after the end attributes.
            link.SaveToXML(p_xml_writer);

            p_xml_writer.WriteEndElement();
        }

        public IPLCVisualLinkBase LoadLinkFromXML(XmlReader reader, double fileVersion)
        {
            // The reader must be on a "link" start element; otherwise null is returned and nothing
            // is read.
            if (reader.IsStartElement("link") == false)
            {
                return null;
            }

            // Attributes are read without moving the reader, so link.LoadFromXML later starts at
            // the same element.
            string From_p = reader.GetAttribute("f_p") as String;
            string From_b = reader.GetAttribute("f_b") as String;
            string To_p = reader.GetAttribute("t_p") as String;
            string To_b = reader.GetAttribute("t_b") as String;
            string id_f = reader.GetAttribute("id_f") as String;
            string id_t = reader.GetAttribute("id_t") as String;
            string pts = reader.GetAttribute("pts") as String;
            string atts = reader.GetAttribute("pts_atts") as String;

            // Get ports to be connected.
            IGoPort FromPort = null;
            IGoPort ToPort = null;

            // Port and box attributes both present mean a box terminal, port alone a junction or
            // temporary port, box alone a variable terminal, and neither is an error.
            if ((From_p != null) && (From_b != null))
            {
                Guid boxGuid = XmlConvert.ToGuid(From_b);
                // The saved Guid goes through GetCurrentGuid before the lookup, and a missing box
                // throws, so boxes must be in BoxLayer before their links load.
                PLCVisualBox FromBox = GetBoxByGuid(ParentGadgetStore.GetCurrentGuid(boxGuid));

                if (FromBox == null)
                {
                    throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot find box with guid : " + ParentGadgetStore.GetCurrentGuid(boxGuid));
                }

                FromPort = FromBox.getTerminalById(From_p);
            }
            else if (From_p != null)
            {
                // The number after the last underscore is the ID, so "J_12" looks up junction 12;
                // the ports must already be loaded, since only the layers are searched.
                int lastIndex = From_p.LastIndexOf("_");
                String id_s = From_p.Substring(lastIndex + 1);
                if (From_p.StartsWith("J"))
                {
                    FromPort = GetJunctionPortByID(XmlConvert.ToInt32(id_s));
                }
                else if (From_p.StartsWith("T"))
                {
                    FromPort = GetTempPortByID(XmlConvert.ToInt32(id_s));
                }
                else
                {
                    throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot properly read From Port in link ");
                }
            }
            else if (From_b != null)
            {
                // A variable end without an index keeps -1, which selects a lookup by Guid below.
                int iIndex = -1;
                if (id_f != null)
                {
                    iIndex = XmlConvert.ToInt32(id_f);
                }

                int iSide = From_b.LastIndexOf(":");
                // Without a side, the From end is searched on the left first and then on the
                // right.
                if (iSide == -1)      // Is not atstributed with side, for compatibility porpose.
                {
                    Guid variableGuid = XmlConvert.ToGuid(From_b);
                    FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                    if (FromPort == null)
                    {
                        FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                    }
                }
                else
                {
                    Guid variableGuid = XmlConvert.ToGuid(From_b.Substring(0, iSide));
                    // A side but no index means a lookup by mapped Guid on that side only.
                    if (iIndex < 0)
                    {
                        if (From_b.Substring(iSide + 1) == "LEFT")
                        {
                            FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                        }
                        else
                        {
                            FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                        }
                    }
                    else
                    {
                        if (From_b.Substring(iSide + 1) == "LEFT")
                        {
                            FromPort = GetVariableTerminalByIndex(iIndex, Side.LEFT);
                            // The index is tried first, and when that terminal's Guid differs from
                            // the saved one, compared before mapping, the lookup falls back to the
                            // mapped Guid on the same side.
                            if (((FromPort as PLCVisualVariableTerminal).VariableGuId != variableGuid))
                            {
                                FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                            }
                        }
                        else
                        {
                            FromPort = GetVariableTerminalByIndex(iIndex, Side.RIGHT);
                            if (((FromPort as PLCVisualVariableTerminal).VariableGuId != variableGuid))
                            {
                                FromPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot read from port in link...");
            }

            if ((To_p != null) && (To_b != null))
            {
                Guid boxGuid = XmlConvert.ToGuid(To_b);
                PLCVisualBox ToBox = GetBoxByGuid(ParentGadgetStore.GetCurrentGuid(boxGuid));

                if (ToBox == null)
                {
                    throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot find box with guid : " + ParentGadgetStore.GetCurrentGuid(boxGuid));
                }

                ToPort = ToBox.getTerminalById(To_p);
            }
            else if (To_p != null)
            {
                int lastIndex = To_p.LastIndexOf("_");
                String id_s = To_p.Substring(lastIndex + 1);
                if (To_p.StartsWith("J"))
                {
                    ToPort = GetJunctionPortByID(XmlConvert.ToInt32(id_s));
                }
                else if (To_p.StartsWith("T"))
                {
                    ToPort = GetTempPortByID(XmlConvert.ToInt32(id_s));
                }
                else
                {
                    throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot properly read To Port in link : ");
                }
            }
            else if (To_b != null)
            {
                int iIndex = -1;
                if (id_t != null)
                {
                    iIndex = XmlConvert.ToInt32(id_t);
                }

                int iSide = To_b.LastIndexOf(":");
                if (iSide == -1)      // Is not atstributed with side, for compatibility porpose.
                {
                    Guid variableGuid = XmlConvert.ToGuid(To_b);
                    // The old format without a side looks up the To end on the right first, using
                    // the mapped guid.
                    ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                    if (ToPort == null)
                    {
                        ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                    }
                }
                else
                {
                    Guid variableGuid = XmlConvert.ToGuid(To_b.Substring(0, iSide));
                    if (iIndex < 0)
                    {
                        if (To_b.Substring(iSide + 1) == "LEFT")
                        {
                            ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                        }
                        else
                        {
                            ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                        }
                    }
                    else
                    {
                        if (To_b.Substring(iSide + 1) == "LEFT")
                        {
                            ToPort = GetVariableTerminalByIndex(iIndex, Side.LEFT);
                            if (((ToPort as PLCVisualVariableTerminal).VariableGuId != variableGuid))
                            {
                                ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.LEFT);
                            }
                        }
                        else
                        {
                            ToPort = GetVariableTerminalByIndex(iIndex, Side.RIGHT);
                            if (((ToPort as PLCVisualVariableTerminal).VariableGuId != variableGuid))
                            {
                                ToPort = GetVariableTerminalByGuid(ParentGadgetStore.GetCurrentGuid(variableGuid), Side.RIGHT);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot read from port in link...");
            }

            // Sanity test.
            if ((ToPort == null) || (FromPort == null))
            {
                // Thrown before any link is created, so a failed lookup adds nothing to the
                // document.
                throw new ApplicationException("error in PLCSchemaDocument:LoadLinkFromXML(): cannot create link in schema...");
            }

            // Both ends must be PLCVisualPortBase; the casts throw otherwise.
            PLCVisualPortBase FromPortBase = (PLCVisualPortBase)FromPort;
            PLCVisualPortBase ToPortBase = (PLCVisualPortBase)ToPort;
            // Create link.
            IPLCVisualLinkBase link = this.CreateLink();
            // The link is made through CreateLink, in its own transaction, and joined to both
            // ports before its own data is read.
            link.FromPort = FromPort;
            link.ToPort = ToPortBase;

            // Reads the rest of the link's data from the same element.
            link.LoadFromXML(reader, fileVersion);

            return link;
        }

        public List<IPLCVisualLinkBase> LoadLinksFromXML(XmlReader reader)
        {
            throw new Exception("this method is not implemented yet");
        }
        #endregion

        #region Methods required by IPLCObjectFactory interface - serialization of ports

        public bool LoadPortsFromXML(XmlReader reader)
        {
            // Accepts a reader already on "VisualSchema" or moves forward to the next one, and
            // returns false if there is none.
            if ((reader.IsStartElement("VisualSchema") == false) && (reader.ReadToFollowing("VisualSchema") == false))
            {
                return false;
            }

            // A subtree reader keeps the loops inside the VisualSchema element; the first Read
            // moves onto its root.
            XmlReader sub = reader.ReadSubtree();
            sub.Read();
            while (sub.Read())
            {
                if (sub.IsStartElement("SchemaPorts"))
                {
                    // Once "SchemaPorts" is found, every remaining node of the subtree goes to
                    // LoadPortFromXML, which ignores all but "tport" and "jport" elements.
                    while (sub.Read())
                    {
                        LoadPortFromXML(sub);
                    }
                }
            }
            return true;
        }

        public PLCVisualPortBase LoadPortFromXML(XmlReader reader)
        {
            PLCVisualPortBase portx = null;
            // The port is created and added to its layer before the attributes are read, with its
            // counter advanced.
            if (reader.IsStartElement("tport"))
            {
                portx = CreateTempPortAt(PointF.Empty);
            }
            else if (reader.IsStartElement("jport"))
            {
                portx = CreateJunctionPortAt(PointF.Empty);
            }
            if (portx != null)
            {
                string x = reader.GetAttribute("x");
                string y = reader.GetAttribute("y");
                string ID = reader.GetAttribute("id");
                int id;
                float _x = 0;
                float _y = 0;

                // A port element without an "id" makes this return null.
                if (ID == null)
                {
                    return null;
                }

                id = int.Parse(ID);

                if (x != null)
                {
                    _x = (float)XmlConvert.ToDouble(x);
                }
                if (y != null)
                {
                    _y = (float)XmlConvert.ToDouble(y);
                }

                portx.Center = new PointF(_x, _y);

                if (portx is PLCTempPort)
                {
                    (portx as PLCTempPort).ID = id;
                    // The counter only rises: a fresh document whose first tport has id 5 creates
                    // the port as 0, then sets its ID to 5 and the counter to 6; a later id 2
                    // leaves the counter at 6.
                    TempPortsCount = TempPortsCount > id ? TempPortsCount : id + 1;
                }
                else
                {
                    (portx as PLCJunctionPort).ID = id;
                    JunctionPortsCount = JunctionPortsCount > id ? JunctionPortsCount : id + 1;
                }
            }

            return portx;
        }

        public void SavePortsToXML(XmlTextWriter p_xml_writer)
        {
            p_xml_writer.WriteStartElement("SchemaPorts");

            // Junction ports are written before temporary ports, all inside one "SchemaPorts"
            // element; every node in both layers is cast to PLCWrapperNode.
            foreach (PLCWrapperNode p in JunctionPortLayer)
            {
                SavePortToXML(p.Port, p_xml_writer);
            }
            foreach (PLCWrapperNode p in TempPortLayer)
            {
                SavePortToXML(p.Port, p_xml_writer);
            }

            p_xml_writer.WriteEndElement();
        }

        public void SavePortToXML(PLCVisualPortBase prt, XmlTextWriter p_xml_writer)
        {
            int ID = -1;

            // The type is checked before anything is written, so another port type throws without
            // leaving a partly written element.
            if (prt is PLCTempPort)
            {
                p_xml_writer.WriteStartElement("tport");
                ID = (prt as PLCTempPort).ID;
            }
            else if (prt is PLCJunctionPort)
            {
                p_xml_writer.WriteStartElement("jport");
                ID = (prt as PLCJunctionPort).ID;
            }
            else
            {
                throw new Exception("this method saves only junction or temp ports");
            }

            p_xml_writer.WriteAttributeString("id", XmlConvert.ToString(ID));
            p_xml_writer.WriteAttributeString("x", XmlConvert.ToString(prt.Center.X));
            p_xml_writer.WriteAttributeString("y", XmlConvert.ToString(prt.Center.Y));

            p_xml_writer.WriteEndElement();
        }

        #endregion
    }
}
