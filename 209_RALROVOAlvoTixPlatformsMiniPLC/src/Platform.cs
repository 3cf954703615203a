/*
 * Presents the MiniPLC target to the FBD evaluation engine through fixed name and description
 * strings, one GUID, and a capabilities object built per instance.
 */
using System;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    public class Platform : RALROVO.EvaluationEngine.FBD.Platforms.IPlatform
    {
        #region members
        
        private Capabilities m_capabilities;
        /// <summary>
        /// The GUID is the same for every instance, so all Platform objects report it.
        /// </summary>
        internal readonly Guid m_platform_guid = new Guid("4378FB40-AD43-4294-885C-945AB3EEEFE5");
        
        #endregion

        #region constructors

        public Platform()
        {
            // Created once here; the Capabilities property returns this same object on every read.
            m_capabilities = new Capabilities();
        }

        #endregion

        #region IPlatform interface

        public Guid GUID { get { return m_platform_guid; } }
        public String Name { get { return "MiniPLC"; } }
        public String Description { get { return "Caldelio MiniPLC"; } }
        public RALROVO.EvaluationEngine.FBD.Platforms.ICapabilities Capabilities { get { return m_capabilities; } }

        #endregion
    }

}
