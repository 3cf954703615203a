/*
 * Describes a terminal platform whose hardware capabilities come from an XML manifest resource in
 * an assembly. The constructors only store the resource name, the assembly, the ids and the flags.
 * The XML is read on the first get of HwCapabilities, walked into a ControllerHwCapabilities
 * object and kept for later calls. The name, revision and device id properties each read one
 * capabilities key. They give "<unknown>" when that key is absent and an empty string when no
 * capabilities were loaded.
 */
using System;
using System.Reflection;
using RALROVO.SharkPLC.IDE.Resources;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
    public class ResourceTerminalPlatform : TerminalPlatformBase, ITerminalPlatform
    {
        /// <summary>
        /// When true, m_ResourceHwCapsName is passed unchanged as the manifest resource name. When
        /// false, it is a short name wrapped in the resource namespace and ".xml".
        /// </summary>
        private bool m_FullResourceName = false;
        private Assembly m_SourceAssembly;
        /// <summary>
        /// Stays null while no resource stream is found, so the getter repeats the lookup on each
        /// call until one loads.
        /// </summary>
        SolutionModel.ControllerHwCapabilities m_HwCapabilities;
        public SolutionModel.ControllerHwCapabilities HwCapabilities
        {
            get
            {
                // Loads only when nothing is cached yet and a resource name was given; an empty
                // name makes the getter return null.
                if (m_HwCapabilities == null && m_ResourceHwCapsName != "")
                {
                    string resName;
                    if (m_FullResourceName)
                    {
                        resName = m_ResourceHwCapsName;
                    }
                    else
                    {
                        // A short name such as "T100" becomes
                        // "RALROVO.SharkPLC.IDE.Resources.HWTerminalCapabilities.T100.xml".
                        resName = "RALROVO.SharkPLC.IDE.Resources.HWTerminalCapabilities." + m_ResourceHwCapsName + ".xml";
                    }
                    // GetManifestResourceStream returns null for an unknown name, and the check
                    // below turns that into a null result instead of an exception.
                    using (var resStream = m_SourceAssembly.GetManifestResourceStream( resName ))
                    {
                        if (resStream != null)
                        {
                            try
                            {
                                var doc = new System.Xml.XmlDocument();
                                // With no resolver, external DTDs and entities referenced by the
                                // resource are not fetched while loading.
                                doc.XmlResolver = null;
                                doc.Load( resStream );
                                try
                                {
                                    m_HwCapabilities = new SolutionModel.ControllerHwCapabilities();

                                    // Only element nodes at the top level are walked, so the XML
                                    // declaration and any comments there are skipped; each root
                                    // element is walked starting from an empty string.
                                    foreach (System.Xml.XmlNode node in doc.ChildNodes)
                                    {
                                        if (node.NodeType == System.Xml.XmlNodeType.Element)
                                        {
                                            m_HwCapabilities.WalkCapabilitiesXml( node, "" );
                                        }
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                            catch (RALROVO.Drivers.SscpParser.SscpErrorException)
                            {
                            }
                        }
                    }
                }
                // Null when no name was set or the resource was not found; the string properties
                // below check for that.
                return m_HwCapabilities;
            }
        }
        /// <summary>
        /// With name "T100" and revision "B" this gives "T100 rev. B". With no capabilities both
        /// parts are empty and the result is " rev. ".
        /// </summary>
        public virtual string Name
        {
            get { return NameWithoutRevision + " rev. " + Revision; }
        }
        public virtual string NameWithoutRevision
        {
            get
            {
                if (HwCapabilities != null)
                    return HwCapabilities.TryGetValue<string>( "capabilities.terminalplatform.name", "<unknown>" );
                else
                    return "";
            }
        }
        public virtual string Revision
        {
            get
            {
                if (HwCapabilities != null)
                    return HwCapabilities.TryGetValue<string>( "capabilities.terminalplatform.revision", "<unknown>" );
                else
                    return "";
            }
        }
        public virtual string DeviceId
        {
            get
            {
                if (HwCapabilities != null)
                    return HwCapabilities.TryGetValue<string>( "capabilities.terminalplatform.deviceid", "<unknown>" );
                else
                    return "";
            }
        }
        /// <summary>
        /// Both ids are set only by the constructor and stay null when the short constructor is
        /// used.
        /// </summary>
        public virtual string ParametersId { get; private set; }
        public virtual string AssignedDeviceParametersId { get; private set; }

        /// <summary>
        /// Short form for callers with no parameter ids; fullResourceName chooses how the name
        /// becomes a resource name.
        /// </summary>
        public ResourceTerminalPlatform( string resourceHwCapsName, Assembly sourceAssembly, bool fullResourceName )
            : this( resourceHwCapsName, sourceAssembly, null, null, fullResourceName )
        {            
        }

        string m_ResourceHwCapsName = "";

        /// <summary>
        /// A null assembly falls back to the assembly running this code for resource lookup.
        /// </summary>
        /// <summary>A terminal that must sit on a DSL network (275's terminal platforms name it; nothing reads it).</summary>
        public bool IsDslNetworkTerminalConstraint { get; }

        /// <summary>
        /// Stores its arguments without touching the resource, so a wrong name or assembly shows up
        /// only when HwCapabilities is first read.
        /// </summary>
        public ResourceTerminalPlatform( string resourceHwCapsName, Assembly sourceAssembly, string parametersId = null, string assignedDeviceParametersId = null, bool fullResourceName = false, bool isDslNetworkTerminalConstraint = false )
            : base()
        {
            IsDslNetworkTerminalConstraint = isDslNetworkTerminalConstraint;
            if (sourceAssembly == null)
            {
                m_SourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            }
            else
            {
                m_SourceAssembly = sourceAssembly;
            }
            m_ResourceHwCapsName = resourceHwCapsName;
            ParametersId = parametersId;
            AssignedDeviceParametersId = assignedDeviceParametersId;
            m_FullResourceName = fullResourceName;
           
        }
    }

    /// <summary>
    /// Has no members here; ResourceTerminalPlatform inherits from it and calls its parameterless
    /// constructor.
    /// </summary>
    public class TerminalPlatformBase
    {
    }
}
