/*
 * Collects every controller platform and controller prototype exported to the global MEF
 * container, and looks platforms up by platform id together with either a numeric device id or a
 * device key. The static array is filled once, on first use of the class, with every exported
 * manager, and Current serves the first of them.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  [Export]
  public class PlatformsManager
  {
    /// <summary>
    /// Built from the container on first access to the class; Current throws
    /// IndexOutOfRangeException when nothing exports a PlatformsManager.
    /// </summary>
    private static readonly PlatformsManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<PlatformsManager>().ToArray();
    [ImportMany]
    private IControllerPlatform[] m_Platforms;
    [ImportMany]
    private IControllerPrototype[] m_ControllerPrototypes;


    public static PlatformsManager Current { get { return m_DefinedManagers[0]; } }

    public IControllerPlatform[] Platforms { get { return this.m_Platforms; } }
    public IControllerPrototype[] ControllerPrototypes { get { return this.m_ControllerPrototypes; } }


    /// <summary>
    /// Composition fills both import arrays; while a lookup still finds m_Platforms null, it
    /// returns null.
    /// </summary>
    protected PlatformsManager()
    {
      GlobalContext.Container.ComposeParts(this);
    }

    [Obsolete]
    public IControllerPlatform Get(PlatformId platformId, int deviceNumericId)
    {
      if (m_Platforms == null)
      {
        return null;
      }

      // Unlike the other lookups, this one does not require the platform to be Valid.
      return m_Platforms.FirstOrDefault(x => (x.PlatformId == platformId) && (x.DeviceNumericId == deviceNumericId));
    }

    [Obsolete]
    public IControllerPlatform Get(PlatformId platformId, string deviceKey)
    {
      if (m_Platforms == null)
      {
        return null;
      }

      return m_Platforms.FirstOrDefault(x => x.Valid && x.PlatformId == platformId && x.UniqueDeviceKey == deviceKey);
    }

    /// <summary>
    /// The controller's stored platform id and device key select the first Valid platform whose
    /// values both match; returns null when none does.
    /// </summary>
    public IControllerPlatform Get(RALROVO.ApplicationModel.Infrastructure.Document.Item controller)
    {
      PlatformId platformId = ControllerProperties_Configuration.PlatformId.Get(controller);
      string uniqueDeviceKey = ControllerProperties_Configuration.DeviceId.Get(controller);
      if ((m_Platforms == null) || (controller == null))
      {
        return null;
      }

      return m_Platforms.FirstOrDefault(x => (x.PlatformId == platformId) && (x.UniqueDeviceKey == uniqueDeviceKey) && x.Valid);
    }

    public IControllerPlatform Get(PlcBasicInfo pbi)
    {
      if ((m_Platforms == null) || (pbi == null))
      {
        return null;
      }

      return m_Platforms.FirstOrDefault(x => (x.PlatformId == pbi.PlatformId) && (x.DeviceNumericId == pbi.DeviceNumericId) && x.Valid);
    }

    /// <summary>
    /// Retruns platforms essentially with same hardware revision
    /// </summary>
    /// <param name="controller">Controller to match for</param>
    /// <param name="omitMatchingInResult">Whether the matching platform itself is left out of the result</param>
    /// <returns>Compatible platforms</returns>
    public IControllerPlatform[] GetCompatiblePlatforms(RALROVO.ApplicationModel.Infrastructure.Document.Item controller , bool omitMatchingInResult = false)
    {
      // Returns null when the controller has no matching platform. Otherwise it returns every
      // Valid platform that shares the match's platform id and numeric device id, and leaves the
      // match itself out when omitMatchingInResult is set.
      IControllerPlatform matchingPlatform = Get(controller);
      if (matchingPlatform != null)
      {
        return this.m_Platforms.Where(x => x.Valid && x.PlatformId == matchingPlatform.PlatformId && x.DeviceNumericId == matchingPlatform.DeviceNumericId).Where(x => !omitMatchingInResult || (omitMatchingInResult && !x.Equals(matchingPlatform))).ToArray();
      }

      return null;
    }
  }
}
