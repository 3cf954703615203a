/*
 * Describes a controller platform whose data lives in embedded resources of a source assembly: a
 * runtime image under RTImages, an XML capability file under HWCapabilities and an XML version
 * file under Versions, each found by a name given to the constructor. The version description is
 * read during construction. The capabilities are read lazily, on first use of HwCapabilities or
 * TerminalCapabilities, and then back the name, key, status and visibility properties. Loading the
 * capabilities checks that the file's platform id and device key agree with this object and throws
 * when they do not. The virtual members supply default behaviour that subclasses can override.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  public class ResourcePlatform : BasePlatform, IControllerPlatform
  {
    private string m_ResourceRtName = "";
    private string m_ResourceHwCapsName = "";
    private string m_ResourceVersionName = "";
    private Assembly m_SourceAssembly;
    /// <summary>
    /// Runtime and terminal capabilities are filled together by LoadCapabilitiesFromResource; null
    /// means they are not loaded yet or the load failed.
    /// </summary>
    private ControllerHwCapabilities m_HwCapabilities;
    private ControllerHwCapabilities m_TermCapabilities;
    /// <summary>
    /// Replaced by a newly opened resource stream on each read of DefaultRuntimeImageFile when a
    /// runtime name is set.
    /// </summary>
    private Stream m_RuntimeImageStream;
    private RtVersionDescription m_CurrentRuntimeVersion;

    /**
     * Represents SCADA Runtime capabilities
     */
    public ControllerHwCapabilities HwCapabilities
    {
      get
      {
        // A missing or unreadable resource leaves the field null, so every later access tries the
        // load again.
        if (m_HwCapabilities == null)
        {
          LoadCapabilitiesFromResource();
        }

        return m_HwCapabilities;
      }
    }

    /**
     * Represents SCADA Base Terminal capabilities
     */
    public ControllerHwCapabilities TerminalCapabilities
    {
      get
      {
        if (m_TermCapabilities == null)
        {
          LoadCapabilitiesFromResource();
        }

        return m_TermCapabilities;
      }
    }

    /**
     * Returns stream of default SCADA ROM image
     */
    public Stream DefaultRuntimeImageFile
    {
      get
      {
        // Each read opens a new resource stream, which is null when no such resource exists; with
        // an empty name the last stream is returned again.
        if (m_ResourceRtName != "")
        {
          m_RuntimeImageStream = m_SourceAssembly.GetManifestResourceStream("RALROVO.SharkPLC.IDE.Resources.RTImages." + m_ResourceRtName);
        }

        // The stream is rewound before it is returned; a non-seekable stream is
        // returned at its current position.
        if ((m_RuntimeImageStream != null) && m_RuntimeImageStream.CanSeek)
        {
          m_RuntimeImageStream.Seek(0, SeekOrigin.Begin);
        }

        return m_RuntimeImageStream;
      }
    }

    public RtVersionDescription DefaultRuntimeVersion
    {
      get
      {
        return m_CurrentRuntimeVersion;
      }
    }



    /**
     * Represents the implementation overriding functionality
     */
    public virtual LibraryElementStatus Status
    {
      get
      {
        // A nonzero obsolete flag wins over an explicit status. A status that does not parse
        // case-insensitively as LibraryElementStatus, or missing capabilities, both give Release.
        if (HwCapabilities != null)
        {
          if (HwCapabilities.Exists("capabilities.platform.obsolete"))
          {
            if (HwCapabilities.TryGetValue<int>("capabilities.platform.obsolete", 0) != 0)
            {
              return LibraryElementStatus.Obsolete;
            }
          }

          if (HwCapabilities.Exists("capabilities.platform.status"))
          {
            string asString = HwCapabilities.TryGetValue<string>("capabilities.platform.status", LibraryElementStatus.Release.ToString());
            LibraryElementStatus status = LibraryElementStatus.Release;
            if (Enum.TryParse(asString, true, out status))
            {
              return status;
            }
          }
        }

        return LibraryElementStatus.Release;
      }
    }

    /**
     * Represents the implementation overriding functionality
     */
    public virtual PlatformVisibility Visibility
    {
      get
      {
        if (HwCapabilities != null)
        {
          // Parsed the same way as Status, as a case-insensitive enum name that falls back to
          // NoRestriction.
          if (HwCapabilities.Exists("capabilities.platform.visibility"))
          {
            string asString = HwCapabilities.TryGetValue<string>("capabilities.platform.visibility", PlatformVisibility.NoRestriction.ToString());
            PlatformVisibility visib = PlatformVisibility.NoRestriction;
            if (Enum.TryParse(asString, true, out visib))
            {
              return visib;
            }
          }
        }

        return PlatformVisibility.NoRestriction;
      }
    }

    /**
     * Represents the implementation overriding functionality
     */
    public virtual bool Valid
    {
      get
      {
        // Invalid when the capabilities could not be loaded or no capability resource name was
        // given; most PlatformsManager lookups skip invalid platforms.
        return (HwCapabilities != null) && (m_ResourceHwCapsName != "");
      }
    }

    /**
     * Returns user device type name provided by HW capabilities resource
     */
    public virtual string Name
    {
      get
      {
        if (HwCapabilities != null)
        {
          return HwCapabilities.TryGetValue<string>("capabilities.platform.name", "<unknown>") + " " + "rev. " + HwCapabilities.TryGetValue<string>("capabilities.platform.revision", "");
        }

        // Without capabilities, only the upper 16 bits of the platform id are shown; for example,
        // an id value of 0x00030000 gives PID:3.
        return "<unknown> " + "PID:" + (((int)PlatformId) >> 16).ToString() + ", DID:" + DeviceNumericId.ToString();
      }
    }

    /**
     * Returns user device type name provided by HW capabilities resource
     */
    public virtual string NameWithoutRevision
    {
      get
      {
        if (HwCapabilities != null)
        {
          return HwCapabilities.TryGetValue<string>("capabilities.platform.name", "<unknown>");
        }

        return String.Empty;
      }
    }
    /**
     * Returns user device type revision provided by HW capabilities resource
     */
    public virtual string Revision
    {
      get
      {
        if (HwCapabilities != null)
        {
          return HwCapabilities.TryGetValue<string>("capabilities.platform.revision", "<unknown>");          
        }

        return String.Empty;
      }
    }

    /// <summary>
    /// Retruns name of the module (process) that procides platform implementation
    /// </summary>
    public string ModuleName
    {
      get
      {
        if (m_SourceAssembly != null)
        {
          // Reports the name of the assembly's first module.
          System.Reflection.Module module = m_SourceAssembly.Modules.First();
          if (module != null)
          {
            return module.Name;
          }
        }

        return GT._("<unknown>");
      }
    }

    /**
     * Represents the implementation overriding functionality
     */
    public virtual string UniqueDeviceKey
    {
      get
      {
        if (HwCapabilities != null)
        {
          // When capabilities are present but have no deviceid entry, the key is Generic.
          return HwCapabilities.TryGetValue<string>("capabilities.platform.deviceid", "Generic");
        }

        // Fallback key built from the enum name, for example !Linux_0 for PlatformId.Linux with
        // device 0.
        return '!'+PlatformId.ToString()+'_'+DeviceNumericId.ToString();
      }
    }

    /// <summary>
    /// Uses one name for the runtime image, the capability file and the version file.
    /// </summary>
    public ResourcePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId, string resourcePlatformName)
      : this(platformId, deviceNumericId, configurationTypeId, resourcePlatformName, resourcePlatformName, resourcePlatformName)
    {
    }

    public ResourcePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId, string resourceRuntimeName, string resourceHwCapsName, string resourceVersionName)
      : this(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, resourceHwCapsName, resourceVersionName, null)
    {
    }

    public ResourcePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId, string resourceRuntimeName, string resourceHwCapsName, string resourceVersionName, Assembly sourceAssembly)
      : base(platformId, deviceNumericId, configurationTypeId)
    {
      // Without an explicit assembly, resources are looked up in the assembly that contains this
      // code.
      m_SourceAssembly = sourceAssembly != null ? sourceAssembly : System.Reflection.Assembly.GetExecutingAssembly();
      m_ResourceRtName = resourceRuntimeName;
      m_ResourceHwCapsName = resourceHwCapsName;
      m_ResourceVersionName = resourceVersionName;

      // An empty version name leaves DefaultRuntimeVersion null, which TryGetRuntimeStream
      // reports as no uploaded version (null).
      if (m_ResourceVersionName != "")
      {
        m_CurrentRuntimeVersion = LoadRtVersionDescription(m_SourceAssembly, "RALROVO.SharkPLC.IDE.Resources.Versions." + m_ResourceVersionName + ".xml");
      }
    }

    /// <summary>
    /// Builds the description from the first child node of a root element named versions, compared
    /// case-insensitively. Returns null when the resource is missing, the XML fails to load or the
    /// description fails to parse; those exceptions are swallowed.
    /// </summary>
    protected static RtVersionDescription LoadRtVersionDescription(Assembly sourceAssembly, string versionResourceName)
    {
      using (var resourceStream = sourceAssembly.GetManifestResourceStream(versionResourceName))
      {
        if (resourceStream != null)
        {
          try
          {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(resourceStream);

            try
            {
              foreach (XmlNode child in xmlDoc.ChildNodes)
              {
                if ((child.NodeType == XmlNodeType.Element) && (child.Name.ToLowerInvariant() == "versions"))
                {
                  if (child.ChildNodes.Count > 0)
                  {
                    return new RtVersionDescription(child.ChildNodes[0]);
                  }
                }
              }
            }
            catch (Exception)
            {
            }
          }
          catch (Exception)
          {
          }
        }
      }

      return null;
    }

    private void LoadCapabilitiesFromResource()
    {
      if (m_ResourceHwCapsName != "")
      {
        ControllerHwCapabilities hwCapabilities = null;
        ControllerHwCapabilities termCapabilities = null;

        using (var resourceStream = m_SourceAssembly.GetManifestResourceStream("RALROVO.SharkPLC.IDE.Resources.HWCapabilities." + m_ResourceHwCapsName + ".xml"))
        {
          if (resourceStream != null)
          {
            try
            {
              var xmlDoc = new XmlDocument();
              xmlDoc.Load(resourceStream);

              try
              {
                // The XML is parsed on the caller's thread, while the capability objects are built
                // inside the UI context callback. Volatile.Read picks up capabilities that another
                // load has already stored, and the rebuild is then skipped.
                GlobalContext.UIContext.SendInContext((obj) => {
                  hwCapabilities = System.Threading.Volatile.Read(ref this.m_HwCapabilities);
                  termCapabilities = System.Threading.Volatile.Read(ref this.m_TermCapabilities);
                  if (hwCapabilities == null || termCapabilities == null)
                  {
                    hwCapabilities = new ControllerHwCapabilities();
                    termCapabilities = new ControllerHwCapabilities();
                    ProcessCapabilitiesTask.ProcessCapabilitiesXmlFile(hwCapabilities, termCapabilities, xmlDoc);

                    if (hwCapabilities != null)
                    {
                      hwCapabilities.ProcessSerialPortMapping();
                    }

                    // CompareExchange stores the new object only while the field is still null;
                    // otherwise the stored object is kept and used here as well, so concurrent
                    // loads end up sharing one instance.
                    hwCapabilities = System.Threading.Interlocked.CompareExchange(ref this.m_HwCapabilities, hwCapabilities, null) ?? hwCapabilities;
                    termCapabilities = System.Threading.Interlocked.CompareExchange(ref this.m_TermCapabilities, termCapabilities, null) ?? termCapabilities;
                  }
                }, null);
              }
              catch (Exception)
              {
              }
            }
            catch (Exception)
            {
            }
          }
        }

        PlatformId platformId;
        // The file's platformid defaults to Windows when it is absent, and a value that does not
        // parse as PlatformId skips the consistency check.
        if ((hwCapabilities != null) && Enum.TryParse(hwCapabilities.TryGetValue<string>("capabilities.platform.platformid", "Windows"), out platformId))
        {
          PlatformId curPlatformId = PlatformId;
          // UniqueDeviceKey reads back through HwCapabilities, which is stored by this point, so
          // it yields the stored deviceid.
          string curUniqueDeviceKey = UniqueDeviceKey;
          string readUniqueDeviceKey = hwCapabilities.TryGetValue<string>("capabilities.platform.deviceid", "Generic");
          if ((platformId != curPlatformId) || (readUniqueDeviceKey != curUniqueDeviceKey))
          {
            // For example, a capability file with platformid Windows registered for a Linux
            // platform throws here, out of whichever property triggered the load.
            throw new ArgumentException(String.Format("Inconsistent platform with HW capabilities ({0} {1}<->{2} {3})", curPlatformId, curUniqueDeviceKey, platformId, readUniqueDeviceKey));
          }
        }
      }
    }

    public override string ToString()
    {
      return Name;
    }


    /// <summary>
    /// Returns NoError without touching the client; a subclass can override it to act on the client
    /// and the two versions.
    /// </summary>
    public virtual ErrorCodes ProceedWithBootstrapper(SharkClient<byte> client, byte slaveAddress, Item controller, PlcBasicInfoVersion actualVersion, PlcBasicInfoVersion uploadedVersion)
    {
      // no operation for default implementation
      return ErrorCodes.NoError;
    }

    /// <summary>
    /// (written from its callers): an interface's name is its type's XML key and a number (nic0,
    /// wlan0, vlan0…; a prefix chosen here, no part gives the platforms' own).
    /// </summary>
    public virtual string GetNetworkInterfaceName(Item controller, string nicType)
    {
      // In this implementation the name depends only on nicType.
      return NetworkInterfaceTypeKeys.ConvertTypeKeysToXmlKey(nicType);
    }

    /// <summary>
    /// An old solution's one interface becomes the platform's first network card, fixed, the
    /// default one and enabled (the solution fix then fills it from the old interface settings).
    /// </summary>
    public virtual NetworkInterfaceParameters GetDefaultInterfaceLegacy(AdvancedNetworkParameters advancedNetwork)
    {
      // The card's name is the network card key followed by 0.
      var nic = new NetworkInterfaceParameters(NetworkInterfaceTypeKeys.NetworkCard, GetNetworkInterfaceName(null, NetworkInterfaceTypeKeys.NetworkCard) + "0");
      NetworkInterfaceParameters.FixedProperty.Set(nic, true);
      NetworkInterfaceParameters.IsDefaultProperty.Set(nic, true);
      NetworkInterfaceParameters.EnabledProperty.Set(nic, true);
      return nic;
    }

    public virtual string TranslateFwVersion(PlcBasicInfo basicInfo)
    {
      return basicInfo.FirmwareVersion.ToString();
    }

    /// <summary>
    /// The default image and version are handed out whatever the outcome; the result is true only
    /// when info matches this platform's ids. uploadedVersion is the default value when no version
    /// description was loaded.
    /// </summary>
    public virtual bool TryGetRuntimeStream(PlcBasicInfo info, out Stream rtFile, out PlcBasicInfoVersion uploadedVersion)
    {
      rtFile = DefaultRuntimeImageFile;
      uploadedVersion = DefaultRuntimeVersion != null ? DefaultRuntimeVersion.Version : default(PlcBasicInfoVersion);
      return Match(info);
    }

  }
}
