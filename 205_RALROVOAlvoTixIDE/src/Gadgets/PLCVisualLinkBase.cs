/*
 * Base class for a schema link that joins two ports and keeps the document's connection groups in
 * step when either end changes. Assigning FromPort or ToPort goes through setters which, when the
 * link sits in a PLCSchemaDocument with a link manager, first remove the old pairing from its
 * group, then add the new pairing to the other end's group, store the port through
 * SetPortAndRaiseChanged, and refresh every affected group. SetPortAndRaiseChanged records the
 * change with a Changed subhint and asks the subclass to recompute the path. Group, manager and
 * direction queries are worked out afresh on each read from the current ports and document.
 * Subclasses supply geometry, drawing, highlighting, junctions and XML persistence.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Drawing;

using Northwoods.Go;

using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;


namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public abstract class PLCVisualLinkBase : GoObject, IPLCVisualLinkBase, IPLCVisualBase, IGoLink, IGoGraphPart, IPLCVisualLinkAux
    {
        /// <summary>
        /// These hold the current ends of the link and are null while an end is unattached. In this
        /// class they are written only through SetPortAndRaiseChanged, so every change raises a
        /// Changed notice.
        /// </summary>
        protected IGoPort m_FromPort = null;
        protected IGoPort m_ToPort = null;

        /// <summary>
        /// These are the subhints passed to Changed when the from or to port is replaced. The old
        /// and new ports travel as the notice's old and new values.
        /// </summary>
        public const int ChangedFromPort = 11000;
        public const int ChangedToPort = 11001;
        public const int ChangedVisualState = 11002;

        /// <summary>
        /// When this is true, ActualSchemaVisualAttributes returns the print attributes instead of
        /// the screen ones.
        /// </summary>
        protected bool Printing = false;

        protected abstract void RecomputePath();
        protected abstract void SetPointsAndRaiseChanged(PointF[] pts);
        public abstract void SaveToXML(XmlWriter p_xml_writer);
        public abstract void LoadFromXML(XmlReader reader, double fileVersion);

        public abstract ICurve Geometry { get; set; }

        /// <summary>
        /// Stores the port on the chosen end without touching any connection group. It reads the
        /// old port first so the Changed notice can carry both old and new values, with the bounds
        /// unchanged. It then recomputes the path so the drawn route follows the new end.
        /// </summary>
        protected virtual void SetPortAndRaiseChanged(IGoPort prt, bool from)
        {
            if (from)
            {
                IGoPort old = this.FromPort;
                m_FromPort = prt;                
                this.Changed(PLCVisualLinkBase.ChangedFromPort, 0, old, this.Bounds, 0, prt, this.Bounds);
            }
            else
            {
                IGoPort old = this.ToPort;
                m_ToPort = prt;                
                this.Changed(PLCVisualLinkBase.ChangedToPort, 0, old, this.Bounds, 0, prt, this.Bounds);
            }
            this.RecomputePath();            
        }

        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                if (this.Printing)
                {
                    return MainForm.UserSettings.FUPLAPrintVisualAttributes;
                }
                return MainForm.UserSettings.FUPLAVisualAttributes;
            }
        }

        /// <summary>
        /// This is null when the link is in no document or in a document of another type. In that
        /// case LinkManager, LinkGroup and GroupType also give null, and HasSource gives false.
        /// </summary>
        public PLCSchemaDocument ParentSchemaDocument
        {
            get { return this.Document as PLCSchemaDocument; }
        }


        /// <summary>
        /// Both ports are cleared through their setters while the link is still in its document, so
        /// the connection leaves its group and the group states are refreshed. Clearing them after
        /// Remove would find no document and skip that bookkeeping.
        /// </summary>
        public virtual void RemoveFromDocument()
        {
            this.FromPort = null;
            this.ToPort = null;

            this.Remove();

        }

        public PLCVisualConnectionGroup LinkGroup
        {
            get
            {
                // The group is looked up through the from port, and only when both ends are
                // PLCVisualPortBase. A half-attached link, or one outside a schema document, gets
                // null.
                PLCVisualConnectionGroup result = null;
                if (this.LinkManager != null)
                {
                    if (this.FromPortAsBase != null && this.ToPortAsBase != null)
                    {
                        result = this.LinkManager.GetPortGroup(this.FromPortAsBase);
                    }
                }
                return result;
            }
        }

        public PLCVisualConnectionsManager LinkManager
        {                                                            
            get
            {
                PLCVisualConnectionsManager result = null;
                if (this.ParentSchemaDocument != null)
                {
                    result = this.ParentSchemaDocument.LinkManager;
                }
                return result;                    
            }
        }

        public Type GroupType
        {
            get
            {
                if (this.LinkGroup == null)
                {
                    return null;
                }
                return this.LinkGroup.SourceType;
            }
        }

        /// <summary>
        /// Here "real" means the port is a PLCVisualPort. Any other PLCVisualPortBase, or a null
        /// port, gives null, and the IsFromPortReal and IsToPortReal checks then give false.
        /// </summary>
        public PLCVisualPort FromPortAsReal
        {
            get 
            {
                return this.FromPort as PLCVisualPort;
            }
        }

        public PLCVisualPort ToPortAsReal
        {
            get
            {
                return this.ToPort as PLCVisualPort;
            }
        }

        public PLCVisualPortBase FromPortAsBase
        {
            get
            { 
                return this.FromPort as PLCVisualPortBase;
            }
        }

        public PLCVisualPortBase ToPortAsBase
        {
            get
            { 
                return this.ToPort as PLCVisualPortBase;
            }
        }

        public bool IsFromPortReal
        {
            get 
            {
                if (this.FromPortAsReal == null)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsToPortReal
        {
            get
            {
                if (this.ToPortAsReal == null)
                {
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// "Source" means the from port is a real port whose logical direction is OUT. A non-real
        /// port, a null port or any other direction gives false. IsFromPortDest makes the same test
        /// with IN, and the two ToPort properties repeat both tests on the other end.
        /// </summary>
        public bool IsFromPortSource
        {
            get
            {                
                if (this.IsFromPortReal)
                {
                    if(this.FromPortAsReal.LogicalDirection == 
                        GadgetVisualDescriptors.TerminalLogicalDirection.OUT)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsFromPortDest
        {
            get
            {
                if (this.IsFromPortReal)
                {
                    if (this.FromPortAsReal.LogicalDirection ==
                        GadgetVisualDescriptors.TerminalLogicalDirection.IN)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsToPortSource
        {
            get
            {
                if (this.IsToPortReal)
                {
                    if (this.ToPortAsReal.LogicalDirection ==
                        GadgetVisualDescriptors.TerminalLogicalDirection.OUT)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsToPortDest
        {
            get
            {
                if (this.IsToPortReal)
                {
                    if (this.ToPortAsReal.LogicalDirection ==
                        GadgetVisualDescriptors.TerminalLogicalDirection.IN)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The answer comes from the group, so it is false whenever LinkGroup is null, for example
        /// on a half-attached link.
        /// </summary>
        public bool HasSource
        {
            get
            {
                bool result = false;
                if (this.LinkGroup != null)
                {
                    result = this.LinkGroup.HasSource;
                }
                return result;
            }
        }

        #region IPLCVisualLinkAux Members

        public abstract void SetGroupHightlight(bool highlighted);

        public abstract void UpdateLinkVisualAppearance(bool tr);

        public abstract bool Highlight { get; set; }

        public abstract Pen HighlightPen { get; set; }

        public abstract float HighlightPenWidth { get; set; }

        public abstract PLCJunctionPort CreateJunctionOnLink(PointF pos, float maxDelta);

        public abstract bool InsertJunctionOnLink(PLCJunctionPort port);

        public abstract PLCJunctionPort CreateJunctionOnLinkGroup(PointF pos, float maxDelta);

        #endregion

        #region IGoLink Members

        public virtual IGoPort FromPort
        {
            get
            {
                return this.m_FromPort;
            }
            set
            {
                // Assigning the port that is already set skips all group bookkeeping. It still
                // raises Changed and recomputes the path, through the else branch.
                if (value != this.FromPort)
                {
                    // Outside a schema document there are no groups to maintain, so the port is
                    // simply stored.
                    if (this.LinkManager == null)
                    {
                        SetPortAndRaiseChanged(value, true);
                        return;
                    }
                    else
                    {
                        // This holds the old from port, captured before the swap. It is used
                        // afterwards to find and refresh the group that the old end belongs to.
                        var oldGroup = this.FromPortAsBase;

                        // A port that is not a PLCVisualPortBase, or null, takes this end out of
                        // group bookkeeping.
                        if (!(value is PLCVisualPortBase))
                        {
                            if (this.ToPortAsBase != null && this.FromPortAsBase != null)
                            {
                                // The connection is removed while both old ends are still set,
                                // because LinkGroup is resolved from the current from port. After
                                // the swap it would resolve to null.
                                this.LinkGroup.RemoveConnection(this.FromPortAsBase, this.ToPortAsBase);
                                SetPortAndRaiseChanged(value, true);
                                // The old ends may now lie in separate groups, so the to port's
                                // group and the old from port's group are each refreshed.
                                this.LinkManager.GetPortGroup(this.ToPortAsBase).UpdateState();
                                this.LinkManager.GetPortGroup(oldGroup).UpdateState();
                                return;
                            }
                            else
                            {
                                SetPortAndRaiseChanged(value, true);
                                return;
                            }
                        }
                        else
                        {
                            // This branch re-points the link from one group port to another. The
                            // old pairing is dropped, the new one is added to the to port's group,
                            // and then the port is stored.
                            if (this.ToPortAsBase != null && this.FromPortAsBase != null)
                            {
                                this.LinkGroup.RemoveConnection(this.FromPortAsBase, this.ToPortAsBase);                                
                                this.LinkManager.GetPortGroup(this.ToPortAsBase).AddConnection(value as PLCVisualPortBase, this.ToPortAsBase);
                                SetPortAndRaiseChanged(value, true);

                                this.LinkManager.GetPortGroup(this.ToPortAsBase).UpdateState();
                                this.LinkManager.GetPortGroup(oldGroup).UpdateState();
                                return;
                            }
                            else if(this.ToPortAsBase != null)
                            {
                                // Only the to end was a group port, so there is no old pairing to
                                // remove. After the port is stored, both ends are group ports and
                                // LinkGroup resolves, which the UpdateState call relies on.
                                this.LinkManager.GetPortGroup(this.ToPortAsBase).AddConnection(value as PLCVisualPortBase, this.ToPortAsBase);
                                SetPortAndRaiseChanged(value, true);
                                this.LinkGroup.UpdateState();
                                return;
                            }
                            else
                            {
                                // The to end is not a group port, so there is nothing to pair the
                                // new port with yet.
                                SetPortAndRaiseChanged(value, true);
                                return;
                            }
                        }
                    }                    
                }
                else
                {
                    SetPortAndRaiseChanged(value, true);
                }
            }
        }

        public virtual IGoPort ToPort
        {
            get
            {
                return this.m_ToPort;
            }
            set
            {
                // This setter mirrors FromPort with the ends swapped. New pairings go into the
                // from port's group, and the old to port's group is refreshed afterwards.
                if (value != this.ToPort)
                {
                    if (this.LinkManager == null)
                    {
                        SetPortAndRaiseChanged(value, false);
                        return;
                    }
                    else
                    {
                        var oldGroup = this.ToPortAsBase;

                        if (!(value is PLCVisualPortBase))
                        {
                            if (this.ToPortAsBase != null && this.FromPortAsBase != null)
                            {
                                this.LinkGroup.RemoveConnection(this.FromPortAsBase, this.ToPortAsBase);
                                SetPortAndRaiseChanged(value, false);
                                this.LinkManager.GetPortGroup(oldGroup).UpdateState();
                                this.LinkManager.GetPortGroup(this.FromPortAsBase).UpdateState();
                                return;
                            }
                            else
                            {
                                SetPortAndRaiseChanged(value, false);
                                return;
                            }
                        }
                        else
                        {
                            if (this.ToPortAsBase != null && this.FromPortAsBase != null)
                            {
                                this.LinkGroup.RemoveConnection(this.FromPortAsBase, this.ToPortAsBase);
                                // The new pairing is added to whichever group holds the unchanged
                                // from port once the old pairing has been removed.
                                this.LinkManager.GetPortGroup(this.FromPortAsBase).AddConnection(value as PLCVisualPortBase, this.FromPortAsBase);
                                SetPortAndRaiseChanged(value, false);

                                this.LinkManager.GetPortGroup(oldGroup).UpdateState();
                                this.LinkManager.GetPortGroup(this.FromPortAsBase).UpdateState();
                                return;
                            }
                            else if (this.FromPortAsBase != null)
                            {
                                this.LinkManager.GetPortGroup(this.FromPortAsBase).AddConnection(value as PLCVisualPortBase, this.FromPortAsBase);
                                SetPortAndRaiseChanged(value, false);
                                this.LinkGroup.UpdateState();
                                return;
                            }
                            else
                            {
                                SetPortAndRaiseChanged(value, false);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    SetPortAndRaiseChanged(value, false);
                }
            }
        }

        public abstract IGoNode FromNode { get; }

        public abstract IGoNode GetOtherNode(IGoNode n);

        public abstract IGoPort GetOtherPort(IGoPort p);

        public abstract void OnPortChanged(IGoPort port, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect);

        public abstract IGoNode ToNode { get; }

        public abstract void Unlink();

        #endregion

        #region IGoGraphPart Members


        public abstract GoObject GoObject { get; set; }

        #endregion
    }
}
