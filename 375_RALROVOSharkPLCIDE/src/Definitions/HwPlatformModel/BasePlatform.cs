/*
 * Reads a runtime version description from an XML node and checks the runtime and firmware
 * versions a controller reports against it. It also holds the identity of a hardware platform.
 * RtVersionDescription's constructor takes the node's own attributes as the current runtime
 * version. It then fills two maps: one for runtime rules, and one for firmware rules found under a
 * firmware element; each version key holds one comparison kind and a localized message.
 * ValidateVersion walks both maps against a PlcBasicInfo and folds the runtime and firmware
 * verdicts into one result. BasePlatform stores a platform id, a numeric device id and a
 * configuration type id, and Match tests a reported controller against the first two.
 */
using System;
using System.Collections.Generic;
using RALROVO.Drivers.SscpParser;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using System.Xml;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  public class RtVersionDescription
  {
    private readonly PlcBasicInfoFwVersion m_DefaultFwVersion = new PlcBasicInfoFwVersion(1, 0, 0, 0, PlcBasicInfoFwMaturity.Final);
    /// <summary>
    /// Runtime rules keyed by version; for a duplicate key the constructor keeps the comparison
    /// that ComparisonPriority ranks higher.
    /// </summary>
    private readonly Dictionary<PlcBasicInfoVersion, RtVersionComparisonDetails> m_VersionMap = new Dictionary<PlcBasicInfoVersion, RtVersionComparisonDetails>();
    /// <summary>
    /// Firmware rules; only ObsoleteLower and MinimalSupported entries take effect in
    /// ValidateVersion, and any other element name is stored as InvalidLower, which ValidateVersion
    /// ignores for firmware.
    /// </summary>
    private readonly Dictionary<PlcBasicInfoFwVersion, RtVersionComparisonDetails> m_FwVersionMap = new Dictionary<PlcBasicInfoFwVersion, RtVersionComparisonDetails>();
    /// <summary>
    /// Current runtime version, parsed from the attributes of the node given to the constructor.
    /// </summary>
    private PlcBasicInfoVersion m_Version;


    public PlcBasicInfoFwVersion DefaultVersion { get { return this.m_DefaultFwVersion; } }
    public PlcBasicInfoVersion Version { get { return this.m_Version; } }
    internal Dictionary<PlcBasicInfoVersion, RtVersionComparisonDetails> VersionMap { get { return this.m_VersionMap; } }
    internal Dictionary<PlcBasicInfoFwVersion, RtVersionComparisonDetails> FwVersionMap { get { return this.m_FwVersionMap; } }

    /// <summary>
    /// Child elements other than firmware become runtime rules, and the element children of
    /// firmware become firmware rules; comments and other non-element children are skipped. A
    /// malformed numeric attribute lets XmlConvert's exception escape the constructor.
    /// </summary>
    internal RtVersionDescription(XmlNode node)
    {
      m_Version = CreateVersionFromNodeAttributes(node);

      foreach (XmlNode child in node.ChildNodes)
      {
        if (((XmlNode)child).NodeType == XmlNodeType.Element)
        {
          // Element names are compared in lower case, so Firmware and FIRMWARE are treated alike.
          string nameLower = ((XmlNode)child).Name.ToLowerInvariant();
          if (nameLower == "firmware")
          {
            foreach (XmlNode fChild in child.ChildNodes)
            {
              if (((XmlNode)fChild).NodeType == XmlNodeType.Element)
              {
                string fChildLower = ((XmlNode)fChild).Name.ToLowerInvariant();
                // A default element only sets the fallback firmware version and adds no rule.
                if (fChildLower == "default")
                {
                  m_DefaultFwVersion = CreateFwVersionFromNodeAttributes(fChild);
                  continue;
                }

                PlcBasicInfoFwVersion version = CreateFwVersionFromNodeAttributes(fChild);

                // The message text goes through gettext so that it is shown translated; without a
                // message attribute it stays empty.
                string message = "";
                if (((XmlNode)fChild).Attributes["message"] != null)
                {
                  message = GT._(((XmlNode)fChild).Attributes["message"].Value);
                }

                // Names other than obsoletelower and minimalsupported keep this InvalidLower
                // default.
                RtVersionMapComparison comp = RtVersionMapComparison.InvalidLower;
                switch (fChildLower)
                {
                  case "obsoletelower":
                    comp = RtVersionMapComparison.ObsoleteLower;
                    break;
                  case "minimalsupported":
                    comp = RtVersionMapComparison.MinimalSupported;
                    break;
                }

                // For a duplicate version the later element replaces the stored one when its
                // priority is equal or higher. For example, a stored ObsoleteLower (2) gives way
                // to a later MinimalSupported (5), while a stored InvalidLower (4) stays against a
                // later ObsoleteEqual (1). Remove comes before Add because Add throws on an
                // existing key.
                if (m_FwVersionMap.ContainsKey(version))
                {
                  if (GetHigherPriorityComparison(m_FwVersionMap[version].Comparison, comp) == comp)
                  {
                    m_FwVersionMap.Remove(version);
                    m_FwVersionMap.Add(version, new RtVersionComparisonDetails(comp, message));
                  }
                }
                else
                {
                  m_FwVersionMap.Add(version, new RtVersionComparisonDetails(comp, message));
                }
              }
            }

            // The firmware element itself is not parsed as a runtime rule.
            continue;
          }

          PlcBasicInfoVersion version2 = CreateVersionFromNodeAttributes(child);

          string message2 = "";
          if (((XmlNode)child).Attributes["message"] != null)
          {
            message2 = GT._(((XmlNode)child).Attributes["message"].Value);
          }

          // An unrecognised element name, such as a misspelled rule, is stored as InvalidLower.
          RtVersionMapComparison comp2 = RtVersionMapComparison.InvalidLower;
          switch (nameLower)
          {
            case "invalidlower":
              comp2 = RtVersionMapComparison.InvalidLower;
              break;
            case "invalidequal":
              comp2 = RtVersionMapComparison.InvalidEqual;
              break;
            case "obsoletelower":
              comp2 = RtVersionMapComparison.ObsoleteLower;
              break;
            case "obsoleteequal":
              comp2 = RtVersionMapComparison.ObsoleteEqual;
              break;
            case "minimalsupported":
              comp2 = RtVersionMapComparison.MinimalSupported;
              break;
          }

          // Duplicates are merged by the same priority rule as the firmware entries.
          if (m_VersionMap.ContainsKey(version2))
          {
            if (GetHigherPriorityComparison(m_VersionMap[version2].Comparison, comp2) == comp2)
            {
              m_VersionMap.Remove(version2);
              m_VersionMap.Add(version2, new RtVersionComparisonDetails(comp2, message2));
            }
          }
          else
          {
            m_VersionMap.Add(version2, new RtVersionComparisonDetails(comp2, message2));
          }
        }
      }
    }

    /// <summary>
    /// A missing attribute leaves its part at 0. Attribute names are matched case-sensitively and
    /// unknown ones are ignored. A value that does not parse as a uint throws from XmlConvert.
    /// </summary>
    private PlcBasicInfoVersion CreateVersionFromNodeAttributes(XmlNode node)
    {
      uint major = 0;
      uint minor = 0;
      uint day = 0;
      uint month = 0;
      uint revision = 0;
      foreach (XmlAttribute attribute in node.Attributes)
      {
        switch (attribute.Name)
        {
          case "major":
            major = XmlConvert.ToUInt32(attribute.Value);
            break;
          case "minor":
            minor = XmlConvert.ToUInt32(attribute.Value);
            break;
          case "day":
            day = XmlConvert.ToUInt32(attribute.Value);
            break;
          case "month":
            month = XmlConvert.ToUInt32(attribute.Value);
            break;
          case "revision":
            revision = XmlConvert.ToUInt32(attribute.Value);
            break;
        }
      }

      return new PlcBasicInfoVersion(major, minor, day, month, revision);

    }

    /// <summary>
    /// a, b and c must fit in a byte (0–255) and d in a ushort, or XmlConvert throws. maturity is
    /// matched case-insensitively, and an unrecognised value keeps Final.
    /// </summary>
    private PlcBasicInfoFwVersion CreateFwVersionFromNodeAttributes(XmlNode node)
    {
      byte a = 0;
      byte b = 0;
      byte c = 0;
      ushort d = 0;
      PlcBasicInfoFwMaturity maturity = PlcBasicInfoFwMaturity.Final;
      foreach (XmlAttribute attribute in node.Attributes)
      {
        switch (attribute.Name)
        {
          case "a":
            a = XmlConvert.ToByte(attribute.Value);
            break;
          case "b":
            b = XmlConvert.ToByte(attribute.Value);
            break;
          case "c":
            c = XmlConvert.ToByte(attribute.Value);
            break;
          case "d":
            d = XmlConvert.ToUInt16(attribute.Value);
            break;
          case "maturity":
            switch (attribute.Value.ToLowerInvariant())
            {
              case "a":
                maturity = PlcBasicInfoFwMaturity.Alpha;
                break;
              case "b":
                maturity = PlcBasicInfoFwMaturity.Beta;
                break;
              case "rc":
                maturity = PlcBasicInfoFwMaturity.RC;
                break;
              case "f":
                maturity = PlcBasicInfoFwMaturity.Final;
                break;
            }
            break;
        }
      }

      return new PlcBasicInfoFwVersion(a, b, c, d, maturity);
    }

    /// <summary>
    /// Ranks comparison kinds for resolving duplicates: MinimalSupported 5, InvalidLower 4,
    /// InvalidEqual 3, ObsoleteLower 2, ObsoleteEqual 1, anything else 0.
    /// </summary>
    private uint ComparisonPriority(RtVersionMapComparison comp)
    {
      switch (comp)
      {
        case RtVersionMapComparison.InvalidEqual:
          return 3U;
        case RtVersionMapComparison.InvalidLower:
          return 4U;
        case RtVersionMapComparison.MinimalSupported:
          return 5U;
        case RtVersionMapComparison.ObsoleteEqual:
          return 1U;
        case RtVersionMapComparison.ObsoleteLower:
          return 2U;
        default:
          return 0U;
      }
    }

    /// <summary>
    /// Returns second only when it ranks strictly higher. On a tie it returns first, which for
    /// identical kinds is the same value as second, so the caller still replaces the entry.
    /// </summary>
    private RtVersionMapComparison GetHigherPriorityComparison(RtVersionMapComparison first, RtVersionMapComparison second)
    {
      uint comp1 = ComparisonPriority(first);
      uint comp2 = ComparisonPriority(second);
      if (comp1 < comp2)
      {
        return second;
      }
      else
      {
        return first;
      }
    }

    /// <summary>
    /// Runs the same validation and throws away the message.
    /// </summary>
    [Obsolete]
    public RtVersionValidationResult ValidateVersion(PlcBasicInfo plcBasicInfo)
    {
      string dummyMessage = "";
      return ValidateVersion(plcBasicInfo, out dummyMessage);
    }

    /// <summary>
    /// Returns Ok, TooOld, Obsolete or Unsupported from the runtime rules, possibly replaced by a
    /// firmware verdict. message carries the text of the rule that decided the result, and stays
    /// empty when no rule fired.
    /// </summary>
    public RtVersionValidationResult ValidateVersion(PlcBasicInfo plcBasicInfo, out string message)
    {
      message = "";

      // Create default result and default runtime version
      if (m_VersionMap != null && m_VersionMap.Count > 0)
      {
        // actualRtVersion starts at the current version, and each rule that fires lowers it to
        // that rule's version. A later rule other than MinimalSupported is therefore considered
        // only if its version compares at or below the last one that fired.
        RtVersionValidationResult result = RtVersionValidationResult.Ok;
        PlcBasicInfoVersion actualRtVersion = m_Version;
        foreach (var item in m_VersionMap)
        {
          // A key marked Empty stands for the current version itself.
          PlcBasicInfoVersion ver = item.Key.Empty ? m_Version : item.Key;
          // MinimalSupported rules are applied even when their version is above the current one.
          if ((ver.Compare(actualRtVersion) <= 0) || item.Value.Comparison == RtVersionMapComparison.MinimalSupported)
          {
            switch (item.Value.Comparison)
            {
              // The Lower kinds fire when the rule version compares greater than the PLC's runtime
              // version, and the Equal kinds when the two compare equal. The last rule to fire, in
              // enumeration order, sets the result and the message.
              case RtVersionMapComparison.InvalidLower:
                {
                  if (ver.Compare(plcBasicInfo.RuntimeVersion) > 0)
                  {
                    result = RtVersionValidationResult.TooOld;
                    actualRtVersion = ver;
                    message = item.Value.Message;
                  }
                }
                break;
              case RtVersionMapComparison.InvalidEqual:
                {
                  if (ver.Compare(plcBasicInfo.RuntimeVersion) == 0)
                  {
                    result = RtVersionValidationResult.TooOld;
                    actualRtVersion = ver;
                    message = item.Value.Message;
                  }
                }
                break;
              case RtVersionMapComparison.ObsoleteLower:
                {
                  if (ver.Compare(plcBasicInfo.RuntimeVersion) > 0)
                  {
                    result = RtVersionValidationResult.Obsolete;
                    actualRtVersion = ver;
                    message = item.Value.Message;
                  }
                }
                break;
              case RtVersionMapComparison.ObsoleteEqual:
                {
                  if (ver.Compare(plcBasicInfo.RuntimeVersion) == 0)
                  {
                    result = RtVersionValidationResult.Obsolete;
                    actualRtVersion = ver;
                    message = item.Value.Message;
                  }
                }
                break;
              case RtVersionMapComparison.MinimalSupported:
                {
                  if (ver.Compare(plcBasicInfo.RuntimeVersion) > 0)
                  {
                    result = RtVersionValidationResult.Unsupported;
                    actualRtVersion = ver;
                    message = item.Value.Message;
                  }
                }
                break;
            }
          }
        }

        // Create default FW version
        PlcBasicInfoFwVersion actualFwVersion = plcBasicInfo.FirmwareVersion != PlcBasicInfoFwVersion.Unknown ? plcBasicInfo.FirmwareVersion : m_DefaultFwVersion;

        // Create default FW validation result
        RtVersionValidationResult fwResult = RtVersionValidationResult.Ok;
        string fwResultMessage = string.Empty;

        // Try to find FW versions
        foreach (var fwItem in m_FwVersionMap)
        {
          // FW status was detected
          if (fwItem.Key != PlcBasicInfoFwVersion.Unknown)
          {
            // A rule fires when its version compares greater than the PLC firmware version, or
            // than the default version when the PLC reports Unknown. MinimalSupported gives
            // FirmwareTooOld and ObsoleteLower gives FirmwareObsolete, and the last rule to fire
            // wins.
            switch (fwItem.Value.Comparison)
            {
              case RtVersionMapComparison.ObsoleteLower:
                {
                  if (fwItem.Key.Compare(actualFwVersion) > 0)
                  {
                    fwResult = RtVersionValidationResult.FirmwareObsolete;
                    fwResultMessage = fwItem.Value.Message;
                  }
                }
                break;
              case RtVersionMapComparison.MinimalSupported:
                {
                  if (fwItem.Key.Compare(actualFwVersion) > 0)
                  {
                    fwResult = RtVersionValidationResult.FirmwareTooOld;
                    fwResultMessage = fwItem.Value.Message;
                  }
                }
                break;
            }
          }
        }

        // FW unspported status has second higher priority
        if ((fwResult != RtVersionValidationResult.Ok) && ((result == RtVersionValidationResult.Ok) || ((fwResult == RtVersionValidationResult.FirmwareTooOld) && (result != RtVersionValidationResult.Unsupported))))
        {
          // Reached when firmware found a problem and either the runtime result was Ok, or
          // firmware says FirmwareTooOld and the runtime result is not Unsupported. For example,
          // runtime Obsolete with FirmwareTooOld becomes FirmwareTooOld, while runtime TooOld with
          // FirmwareObsolete stays TooOld.
          result = fwResult;
          message = fwResultMessage;
        }

        return result;
      }

      // With no runtime rules, the only check is the current version against the PLC's runtime
      // version; firmware is not checked and the message stays empty.
      if (m_Version.Compare(plcBasicInfo.RuntimeVersion) > 0)
      {
        return RtVersionValidationResult.TooOld;
      }

      return RtVersionValidationResult.Ok;
    }

    public override string ToString()
    {
      return m_Version.VersionString;
    }
  }



  public class BasePlatform
  {
    private PlatformId m_PlatformId = PlatformId.Unknown;

    /// <summary>
    /// Device numeric ID.
    /// !!! PROPRIETARY SCADA PLATFORM NUMERIC ID
    /// </summary>
    private int m_DeviceNumericId;

    private string m_ConfigurationTypeId = "config.param.Generic";

    public PlatformId PlatformId { get { return this.m_PlatformId; } }
    public int DeviceNumericId { get { return this.m_DeviceNumericId; } }
    public string ConfigurationTypeId { get { return this.m_ConfigurationTypeId; } }



    public BasePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId)
    {
      m_PlatformId = platformId;
      m_DeviceNumericId = deviceNumericId;
      m_ConfigurationTypeId = configurationTypeId;
    }

    /// <summary>
    /// True only for a non-null controller whose platform id and numeric device id both equal this
    /// platform's; the configuration type is not compared.
    /// </summary>
    public bool Match(PlcBasicInfo realController)
    {
      return realController != null && m_PlatformId == realController.PlatformId && m_DeviceNumericId == realController.DeviceNumericId;
    }

  }

}
