/*
 * Base for connection ports on PLC schema diagrams, built on the GoDiagram port type. It takes
 * screen or print visual attributes from user settings, depending on the Printing flag, and stops
 * hidden ports from linking. It gives default answers for direction, type, value and link
 * geometry, and attaches links at the port's center. The constructors add the port to a layer at
 * once, and on a layer change the port first removes itself from the schema document's link
 * manager map. The XML save, load and removal members throw NotSupportedException.
 */
using System.Drawing;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using System.Xml;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;





namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public abstract class PLCVisualPortBase : GoPort, IPLCVisualBase
    {
        /// <summary>
        /// Chooses whether ActualSchemaVisualAttributes returns the print attributes (true) or the
        /// on-screen attributes (false).
        /// </summary>
        protected bool Printing;

        /// <summary>
        /// The default is UNKNOWN; SwapPort and GetDirection read this value.
        /// </summary>
        public virtual TerminalLogicalDirection LogicalDirection
        {
            get
            {
                return TerminalLogicalDirection.UNKNOWN;
            }
        }

        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                if (Printing)
                    return MainForm.UserSettings.FUPLAPrintVisualAttributes;
                else
                    return MainForm.UserSettings.FUPLAVisualAttributes;
            }
        }

        /// <summary>
        /// A hidden port refuses new links even when the base class would allow them.
        /// </summary>
        public override bool CanLinkTo()
        {
            return base.CanLinkTo() && this.Visible;
        }

        public override bool CanLinkFrom()
        {
            return base.CanLinkFrom() && this.Visible;
        }

        /// <summary>
        /// returns the logical direction of this port for the passed link
        /// </summary>
        public virtual TerminalLogicalDirection GetDirection(PLCVisualLink link)
        {
            return LogicalDirection;
        }

        /// <summary>
        /// indicates that this port and passed port could link in terms of logical directions
        /// </summary>
        public virtual bool IsCorrectForEngine(PLCVisualPortBase toPort)
        {
            // Passes the call to IsValidLink, which here uses the base GoPort check unchanged.
            return IsValidLink(toPort);
        }

        public override bool IsValidLink(IGoPort toPort)
        {
            return base.IsValidLink(toPort);
        }

        /// <summary>
        /// For now returns true "this port" and passed one coud be valid link
        /// In the future may implement some explicit logic
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>

        virtual public bool CouldBeValidLink(PLCVisualPortBase port)
        {
            bool res = true;
            return res;
        }

        /// <summary>
        /// switches ports when from port has IN logical direction,
        /// or when from port has UNKNOWN direction and to port has OUT direction
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public static void SwapPort(ref PLCVisualPortBase from, ref PLCVisualPortBase to)
        {
            // Orders the pair so that 'from' is the output side. from=IN with to=OUT swaps, and so
            // does from=UNKNOWN with to=OUT. from=OUT with to=IN, or from=UNKNOWN with to=UNKNOWN,
            // stays as it is. A 'from' of IN swaps whatever 'to' is.
            if ((from.LogicalDirection == TerminalLogicalDirection.IN)
                || ((from.LogicalDirection == TerminalLogicalDirection.UNKNOWN) && (to.LogicalDirection == TerminalLogicalDirection.OUT)))
            {
                PLCVisualPortBase pp = from;
                from = to;
                to = pp;
            }
        }

        public virtual System.Type GetPortType()
        {
            return null;
        }

        public virtual object GetPortValue()
        {
            return null;
        }


        public override PointF GetToLinkPoint(IGoLink link)
        {
            // Links attach at the port's center at both ends.
            return base.Center;
        }

        public override PointF GetFromLinkPoint(IGoLink link)
        {
            return base.Center;
        }

        /// <summary>
        /// Zero by default; MinLinkSegSize calls this with a null link.
        /// </summary>
        public virtual float GetLinkFirstSegmentSize(IGoLink link)
        {
            return 0;
        }

        /// <summary>
        /// Document updates take the suspend value only while the port is added, and the document's
        /// previous SuspendsUpdates value is restored afterwards. With no document the port is
        /// simply added.
        /// </summary>
        public PLCVisualPortBase(GoLayer layer, bool suspend)
        {

            if (layer != null)
            {
                bool oldSuspended = false;
                if (layer.Document != null)
                {
                    oldSuspended = layer.Document.SuspendsUpdates;
                    layer.Document.SuspendsUpdates = suspend;
                }
                layer.Add(this);
                if (layer.Document != null)
                    layer.Document.SuspendsUpdates = oldSuspended;
            }

        }

        /// <summary>
        /// Adds the port without touching the document's update suspension.
        /// </summary>
        public PLCVisualPortBase(GoLayer layer)
        {
            if (layer != null)
            {
                layer.Add(this);
            }

        }



        #region IPLCVisualBase private fields and public accessor properties

        public virtual PLCSchemaDocument ParentSchemaDocument
        {
            get
            {
                return this.Document as PLCSchemaDocument;
            }
        }

        #endregion

        #region IPLCVisualBase members
        override protected void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            // Removes the port from the current schema document's link manager map, if there is
            // one, before the base class handles the layer change.
            if ((ParentSchemaDocument != null ))
            {
                ParentSchemaDocument.LinkManager.RemovePortFromMap(this);
            }
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        virtual public OrthoDirection TerminalLinkDirection
        {
            get
            {
                return OrthoDirection.NO_DIR_SPEC;
            }
        }

        public float MinLinkSegSize { get { return this.GetLinkFirstSegmentSize(null); } }

        /// <summary>
        /// Reads the link manager of ParentSchemaDocument, so the port must belong to a
        /// PLCSchemaDocument when this is used; ConectionGroup relies on it too.
        /// </summary>
        public PLCVisualConnectionsManager ConectionsManager { get { return this.ParentSchemaDocument.LinkManager; } }

        public PLCVisualConnectionGroup ConectionGroup
        {
            get
            {
                return this.ConectionsManager.GetPortGroup(this);
            }
        }


        public virtual Grid ActualGrid
        {
            get
            {
                // Returns null when the port is not in a PLCSchemaDocument.
                if (ParentSchemaDocument != null)
                {
                    return ParentSchemaDocument.ActualGrid;
                }
                return null;
            }
        }

        #endregion

        #region IPLCVisualBase Members

        public void SaveToXML(XmlWriter p_xml_writer)
        {
            throw new System.NotSupportedException();
        }

        public void LoadFromXML(XmlReader reader, double fileVersion)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveFromDocument()
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
