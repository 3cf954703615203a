using System;
using System.Collections;
using System.Windows.Forms;

using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

using RALROVO.AlvoTix.DataAccess;

using Northwoods.Go;
namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Keeps the visual connection groups of one schema document and the map from each port to its
    /// group, and decides whether two ports may be linked.
    /// </summary>
    public class PLCVisualConnectionsManager
    {

        #region Protected Members

        /// <summary>
        /// Document the connections belong to
        /// </summary>
        protected PLCSchemaDocument document;

        /// <summary>
        /// PortToGroupMap
        /// Every visual connection group has a map of ports and groups where they are inserted.
        /// </summary>
        protected Hashtable prt_vis_gr = new Hashtable();


        /// <summary>
        /// vis_conn_gr
        /// List of all visual connections groups in the document
        /// </summary>
        protected ArrayList vis_conn_gr = new ArrayList();


        #endregion
        
        #region Public Properties

        /// <summary>
        /// List of all visual connections groups in the document
        /// </summary>
        public ArrayList VisualConnectionsGroups
        {
            get
            {
                return this.vis_conn_gr;
            }
        }

        public PLCSchemaDocument Document
        {
            get
            {
                return this.document;
            }
        }

        /// <summary>
        /// Every visual connection group has a map of ports and groups where they are inserted.
        /// </summary>
        public Hashtable PortToGroupMap
        {
            get
            {
                return this.prt_vis_gr;
            }
        }
        


        #endregion

        /// <summary>
        /// Creates the connections manager for a schema document
        /// </summary>
        /// <param name="doc"></param>
        public PLCVisualConnectionsManager( PLCSchemaDocument doc )
        {
            this.document = doc;
        }


        #region Destroying, Removing links to a port

        /// <summary>
        /// Destroy link and change connection (ports can be smashed in connection);
        /// link is still used between ports
        /// Function is just a helper.
        /// </summary>
        /// <param name="p1">one port of a link</param>
        /// <param name="p2">other port of a link</param>
        /// <returns>destroyed link</returns>
        public PLCVisualLink DestroyLink( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            // Both ends are detached before the link leaves the links layer. The link object is
            // still returned so the caller can reuse it between ports. Returns null when the ports
            // are not linked.
            PLCVisualLink link = this.GetLink( p1, p2 );
            if ( link != null )
            {
                link.FromPort = null;
                link.ToPort = null;
                this.Document.LinksLayer.Remove( link );	//now need to hide it
            }

            return link;
        }


        /// <summary>
        /// Remove and destroy link
        /// </summary>
        /// <param name="p1">one port of a link</param>
        /// <param name="p2">other port of a link</param>
        /// <returns>removed and destroyed link</returns>
        public PLCVisualLink RemoveLink( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            // Returns null and changes nothing when the ports are not linked.
            PLCVisualLink link = this.GetLink( p1, p2 );
            if ( link != null )
            {
                this.DestroyLink( p1, p2 );
            }

            return link;
        }


        #endregion

        /// <summary>
        /// Relink link between port oldP and p1 with newP
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="oldP"></param>
        /// <param name="newP"></param>
        /// <returns></returns>
        public PLCVisualLink RelinkLink( PLCVisualPortBase p1, PLCVisualPortBase oldP, PLCVisualPortBase newP )
        {
            if ( p1 == null || oldP == null )
            {
                throw new ApplicationException( "Parameter <PLCVisualPortBase p1 or oldP> is null" );
            }

            PLCVisualLink link = this.GetLink( p1, oldP );
            if ( link != null )
            {
                // Only the end that currently sits on oldP is moved. The end is cleared before
                // newP is assigned, so the old port lets go before the new one attaches. A null
                // newP leaves that end detached.
                if ( link.FromPort == oldP )
                {
                    link.FromPort = null;
                    link.FromPort = newP;
                }
                else if ( link.ToPort == oldP )
                {
                    link.ToPort = null;
                    link.ToPort = newP;
                }
            }
            return link;
        }

        /// <summary>
        /// Add link
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public PLCVisualLink AddLink( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            PLCVisualLink newLink = this.CreateLink( p1, p2 );       

            return newLink;
        }

        /// <summary>
        /// Create new PLCVisualLink between two ports
        /// </summary>
        /// <param name="p1">port1</param>
        /// <param name="p2">port2</param>
        public PLCVisualLink CreateLink( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            PLCVisualLink newLink = null;
            PLCVisualConnectionGroup group = this.GetPortGroup( p1 );
            // The group of p1 decides. On refusal null is returned and nothing is added to the
            // layer. The link joins the layer before its ports are set.
            if ( group.CanBeConected( p1, p2 ) )
            {
                newLink = new PLCVisualLink();
                this.Document.LinksLayer.Add( newLink );
                newLink.FromPort = p1;
                newLink.ToPort = p2;
            }

            return newLink;
        }

        /// <summary>
        /// Remove ports from map
        /// </summary>		
        /// <param name="prt"></param>
        public void RemovePortFromMap( PLCVisualPortBase prt )
        {
            // A null port throws, and is not ignored.
            if ( prt == null )
            {
                throw new ApplicationException( "Parameter <PLCVisualPortBase prt> is null" );
            }

            // Dropping a port also drops its group from the group list. Unknown ports are ignored.
            if ( this.prt_vis_gr.ContainsKey( prt ) )
            {
                this.vis_conn_gr.Remove( (PLCVisualConnectionGroup)this.prt_vis_gr[ prt ] );
                this.prt_vis_gr.Remove( prt );
            }
        }

        /// <summary>
        /// Get port visual connection group
        /// </summary>
        /// <param name="prt"></param>
        /// <returns></returns>
        public PLCVisualConnectionGroup GetPortGroup( PLCVisualPortBase prt )
        {
            if ( prt == null )
            {
                throw new ApplicationException( "Parameter <PLCVisualPortBase prt> is null" );
            }

            // A port missing from the map yields a newly created group for it.
            PLCVisualConnectionGroup res = this.prt_vis_gr[ prt ] as PLCVisualConnectionGroup;
            if ( res == null )
            {
                res = new PLCVisualConnectionGroup( this, prt );
                this.vis_conn_gr.Add( this.GetPortGroup( prt ) );
            }

            return res;
        }

        /// <summary>
        /// test if a link between p1 and p2 exists
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>nadefinovanej link</returns>
        public PLCVisualLink GetLink( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            PLCVisualLink link = null;
            if ( p1 != null && p2 != null )
            {
                GoPortLinkEnumerator links = p1.Links;

                foreach ( PLCVisualLink l in links )
                {
                    // GetOtherPort(p2) == p1 matches a link whose two ends are p1 and p2 in either
                    // direction. Returns null when either port is null or no such link exists.
                    if ( l.GetOtherPort( p2 ) == p1 )
                    {
                        link = l;
                        break;
                    }
                }
            }
            return link;
        }

        /// <summary>
        /// Swap port
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void SwapPort( ref PLCVisualPortBase from, ref PLCVisualPortBase to )
        {
            // Swaps only when to's group has a source port and from's group has none, so from ends
            // up on the driving side. If both or neither have one, the order is kept.
            if ( this.GetPortGroup( to ).SourcePort != null &&
                 this.GetPortGroup( from ).SourcePort == null )
            {
                PLCVisualPortBase tmpPrt = from;
                from = to;
                to = tmpPrt;
            }
        }

        /// <summary>
        /// Swaps ports by their logical direction
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns>true if ports were swapped</returns>
        public static bool SwapPortByDir( ref PLCVisualPortBase from, ref PLCVisualPortBase to )
        {
            PLCVisualPortBase tmpPrt;
            bool swapped = false;
            // Swaps when from is an input, or when from's direction is unknown and to is an
            // output. OUT to IN stays as is, and IN to IN is swapped. Neither argument may be
            // null.
            if ( from.LogicalDirection == TerminalLogicalDirection.IN ||
                 ( from.LogicalDirection == TerminalLogicalDirection.UNKNOWN &&
                     to.LogicalDirection == TerminalLogicalDirection.OUT )
                 )
            {
                tmpPrt = from;
                from = to;
                to = tmpPrt;
                swapped = true;
            }

            return swapped;
        }

        /// <summary>
        /// Can connect PLCVisualPort with PLCVisualPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCVisualPort fromPort, PLCVisualPort toPort )
        {
            bool ret = true;
            if ( fromPort != null && toPort != null )
            {
                // The casts sort each port into variable terminal, gadget terminal or neither. The
                // gadget store decides the four terminal combinations, and any other combination
                // is allowed.
                PLCVisualTerminal fromTerm = fromPort as PLCVisualTerminal;
                PLCVisualVariableTerminal varFromTerm = fromPort as PLCVisualVariableTerminal;

                PLCVisualTerminal toTerm = toPort as PLCVisualTerminal;
                PLCVisualVariableTerminal varToTerm = toPort as PLCVisualVariableTerminal;
                if ( varFromTerm != null )
                {
                    // source gadget is variable
                    if ( toTerm != null )
                    {
                        // I want to connect variable gadget to the gadget terminal, check if that connection can be formed
                        ret =
                              this.Document.ParentGadgetStore.CanConnect(
                                  toTerm.parentBox.ParentGadget,
                                  toTerm.TerminalId,
                                  varFromTerm.VariableGuId );
                    }
                    else if ( varToTerm != null )
                    {
                        // I want to connect variable to the variable
                        ret =
                              this.Document.ParentGadgetStore.CanConnect(
                                  varFromTerm.VariableGuId,
                                  varToTerm.VariableGuId );
                    }
                }
                else if ( fromTerm != null )
                {
                    // source gadget is gadget
                    if ( toTerm != null )
                    {
                        // I want to connect gadget to the gadget, check if that connection can be formed
                        ret =
                              this.Document.ParentGadgetStore.CanConnect(
                                  fromTerm.parentBox.ParentGadget,
                                  fromTerm.TerminalId,
                                  toTerm.parentBox.ParentGadget,
                                  toTerm.TerminalId );
                    }
                    else if ( varToTerm != null )
                    {
                        // I want to connect gadget to the variable, check if that connection can be formed
                        ret =
                              this.Document.ParentGadgetStore.CanConnect(
                                  fromTerm.parentBox.ParentGadget,
                                  fromTerm.TerminalId,
                                  varToTerm.VariableGuId );
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Can connect PLCVisualPort with PLCJunctionPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCVisualPort fromPort, PLCJunctionPort toPort )
        {
            bool ret = true;
            if ( fromPort != null && toPort != null )
            {
                // A visual port joining a junction must be connectable to every destination port
                // of the junction's group. The first refusal stops the loop. A group with no
                // destination ports allows the link.
                ArrayList destPrts = this.GetPortGroup( toPort ).DestPorts;
                foreach ( PLCVisualPort prt in destPrts )
                {
                    ret &= this.CanConnect( fromPort, prt );
                    if ( !ret )
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCJunctionPort with PLCVisualPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCJunctionPort fromPort, PLCVisualPort toPort )
        {
            bool ret = true;
            if ( fromPort != null && toPort != null )
            {
                if ( toPort.LinksCount > 0 )
                {
                    ret = false;
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCJunctionPort with PLCJunctionPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCJunctionPort fromPort, PLCJunctionPort toPort )
        {
            bool ret = true;
            if ( fromPort != null && toPort != null )
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCVisualPort with PLCTempPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCVisualPort fromPort, PLCTempPort toPort )
        {
            bool ret = true;
            if ( fromPort != null )
            {

            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCTempPort with PLCVisualPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCTempPort fromPort, PLCVisualPort toPort )
        {
            bool ret = true;
            if ( fromPort != null )
            {

            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCJunctionPort with PLCTempPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCJunctionPort fromPort, PLCTempPort toPort )
        {
            bool ret = true;
            if ( fromPort != null )
            {

            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCTempPort with PLCJunctionPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCTempPort fromPort, PLCJunctionPort toPort )
        {
            bool ret = true;
            if ( fromPort != null )
            {

            }
            return ret;
        }

        /// <summary>
        /// Can connect PLCTempPort with PLCTempPort.
        /// </summary>
        /// <param name="fromPort">source port</param>
        /// <param name="toPort">target port</param>
        /// <returns></returns>
        public bool CanConnect( PLCTempPort fromPort, PLCTempPort toPort )
        {
            bool ret = true;
            // Two temporary ports are never linked. If either is null the result is true.
            if ( fromPort != null && toPort != null )
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Can connect
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public bool CanConnect( PLCVisualPortBase p1, PLCVisualPortBase p2 )
        {
            bool ret = true;

            #region connecting only one source to destination port
            // A link is refused when both ports already share a group, or when each port sits in a
            // group that already has a source port. Joining would otherwise give one net two
            // sources.
            if ( this.GetPortGroup( p1 ).Equals( this.GetPortGroup( p2 ) ) ||
                 ( !this.GetPortGroup( p1 ).Equals( this.GetPortGroup( p2 ) ) &&
                     this.GetPortGroup( p1 ).SourcePort != null &&
                     this.GetPortGroup( p2 ).SourcePort != null ) )
            {
                ret = false;
            }
            #endregion

            #region Test port gadget connections restrictions

            if ( ret )
            {
                // swap ports if source port is destination port of a connection
                PLCVisualPortBase from = p1;
                PLCVisualPortBase to = p2;
                this.SwapPort( ref from, ref to );

                // get group source port
                PLCVisualPortBase fromSourcePort = this.GetPortGroup( from ).SourcePort;
                if ( fromSourcePort == null )
                {
                    fromSourcePort = from;
                }

                // Each pair of casts matches at most one overload. The others get a null argument
                // and return true, so only the overload for the ports' actual types decides. Every
                // pair is checked twice: once against the group's source port and once against the
                // dragged port itself.
                ret &=
                     ( //visual
                       this.CanConnect( fromSourcePort as PLCVisualPort, to as PLCVisualPort ) &&

                       //visual, junction
                       this.CanConnect( fromSourcePort as PLCVisualPort, to as PLCJunctionPort ) &&

                       //junction, visual
                       this.CanConnect( fromSourcePort as PLCJunctionPort, to as PLCVisualPort ) &&

                       //junction, junction
                       this.CanConnect( fromSourcePort as PLCJunctionPort, to as PLCJunctionPort ) &&

                       //visual, temp
                       this.CanConnect( fromSourcePort as PLCVisualPort, to as PLCTempPort ) &&

                       //temp, visual
                       this.CanConnect( fromSourcePort as PLCTempPort, to as PLCVisualPort ) &&

                       //temp, temp
                       this.CanConnect( fromSourcePort as PLCTempPort, to as PLCTempPort ) &&

                       //temp, junction
                       this.CanConnect( fromSourcePort as PLCTempPort, to as PLCJunctionPort ) &&

                       //junction, temp
                       this.CanConnect( fromSourcePort as PLCJunctionPort, to as PLCTempPort ) &&

                       //visual
                       this.CanConnect( from as PLCVisualPort, to as PLCVisualPort ) &&

                       //visual, junction
                       this.CanConnect( from as PLCVisualPort, to as PLCJunctionPort ) &&

                       //junction, visual
                       this.CanConnect( from as PLCJunctionPort, to as PLCVisualPort ) &&

                       //junction, junction
                       this.CanConnect( from as PLCJunctionPort, to as PLCJunctionPort ) &&

                       //visual, temp
                       this.CanConnect( from as PLCVisualPort, to as PLCTempPort ) &&

                       //temp, visual
                       this.CanConnect( from as PLCTempPort, to as PLCVisualPort ) &&

                       //temp, temp
                       this.CanConnect( from as PLCTempPort, to as PLCTempPort ) &&

                       //temp, junction
                       this.CanConnect( from as PLCTempPort, to as PLCJunctionPort ) &&

                       //junction, temp
                       this.CanConnect( from as PLCJunctionPort, to as PLCTempPort )
                     );
            }
            #endregion
            return ret;
        }
    }
}
