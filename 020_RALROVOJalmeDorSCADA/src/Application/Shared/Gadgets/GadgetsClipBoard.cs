/*
 * Holds one static GadgetsContainer. Reading Gadgets returns a fresh VirtualClone(true) of it, so
 * each read gets its own copy, or null if nothing was stored; the setter keeps the given container
 * as it is.
 */
namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
   public static class GadgetsClipBoard
    {
       private static GadgetsContainer m_gadgets = null;
        public static GadgetsContainer Gadgets
        {
            get
            {
                GadgetsContainer gs = null;
                if (m_gadgets != null)
                {
                    gs = m_gadgets.VirtualClone(true);
                }
                return gs;
            }
            set
            {
                m_gadgets = value;
            }
        }
    }
}
