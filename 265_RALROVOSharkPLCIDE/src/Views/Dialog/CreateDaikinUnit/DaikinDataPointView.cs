/*
 * One selectable Daikin data point in the unit dialog: a property or status kind, with its import
 * tick, generated name and chosen ST type. Static Create methods build prototypes whose compatible
 * types come from the current TypeManager. Clone gives shallow copies that keep a link to the root
 * prototype and write Import and SelectedType changes back to it.
 */
using RALROVO.Core.Utility;
using System.Linq;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using System;

using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.CreateDaikinUnit
{
  public class DaikinDataPointView : PropertyChangedNotifierBase, ICloneable
  {
    #region Members

    private readonly ItcGroupType m_GroupType;
    private readonly ItcPropertyKind m_PropertyKind;
    private readonly ItcStatusKind m_StatusKind;

    /// <summary>
    /// The root prototype this object was cloned from, or null for a prototype itself.
    /// </summary>
    private DaikinDataPointView m_Original;

    private string m_DataPointName;
    private bool m_Import;
    private LibraryElementReference m_SelectedType;

    #endregion

    #region Properties

    public bool Import
    {
      get { return m_Import; }
      set { DoPropertyChange(ref m_Import, nameof(Import), value); }
    }

    public string DataPointName
    {
      get { return m_DataPointName; }
      set { DoPropertyChange(ref m_DataPointName, nameof(DataPointName), value); }
    }

    public ItcGroupType GroupType
    {
      get { return m_GroupType; }
    }

    public ItcPropertyKind PropertyKind
    {
      get { return m_PropertyKind; }
    }

    public ItcStatusKind StatusKind
    {
      get { return m_StatusKind; }
    }

    public LibraryElementReference[] CompatibleTypes { get; private set; }

    public LibraryElementReference SelectedType
    {
      get { return m_SelectedType; }
      set { DoPropertyChange(ref m_SelectedType, nameof(SelectedType), value); }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Only the kind matching the group is set; the other kind field keeps its default.
    /// </summary>
    public DaikinDataPointView(ItcPropertyKind propertyKind)
    {
      m_PropertyKind = propertyKind;
      m_GroupType = ItcGroupType.Property;
  }

    public DaikinDataPointView(ItcStatusKind statusKind)
    {
      m_StatusKind = statusKind;
      m_GroupType = ItcGroupType.Status;
    }
    #endregion

    #region Overrides

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);

      // Write-back goes to the original's fields, not its properties, so the prototype raises no
      // notifications. A null type is not copied, so the prototype keeps its last non-null choice.
      if (m_Original != null)
      {
        if (propertyName == nameof(Import))
        {
          m_Original.m_Import = Import;
        }
        if (propertyName == nameof(SelectedType))
        {
          if (m_SelectedType != null)
          {
            m_Original.m_SelectedType = m_SelectedType;
          }
        }
      }
    }

    internal static DaikinDataPointView Create(ItcPropertyKind propertyKind)
    {
      LibraryElementReference[] types = null;

      // Types stays null when no ST type is compatible; otherwise it holds every elementary type
      // whose ST target type is compatible, and the first becomes the default selection.
      var compatibleStTypes = ItcHelpers.GetCompatibleTypes(propertyKind);
      if (compatibleStTypes.Any())
      {
        types = TypeManager.Current.Types
          .OfType<ElementaryType>()
          .Where(t => compatibleStTypes.Contains(t.GetStTargetType(false)))
          .Select(t => t.GetRef())
          .ToArray();
      }

      var selectedType = types != null ? types.FirstOrDefault() : null;
      // SelectedType is set before any original exists, so this assignment is not written back.
      return new DaikinDataPointView(propertyKind)
      {
        CompatibleTypes = types,
        SelectedType = selectedType
      };
    }

    internal static DaikinDataPointView Create(ItcStatusKind statusKind)
    {
      LibraryElementReference[] types = null;

      // Same as the property overload, for status kinds.
      var compatibleStTypes = ItcHelpers.GetCompatibleTypes(statusKind);
      if (compatibleStTypes.Any())
      {
        types = TypeManager.Current.Types
          .OfType<ElementaryType>()
          .Where(t => compatibleStTypes.Contains(t.GetStTargetType(false)))
          .Select(t => t.GetRef())
          .ToArray();
      }

      var selectedType = types != null ? types.FirstOrDefault() : null;
      return new DaikinDataPointView(statusKind)
      {
        CompatibleTypes = types,
        SelectedType = selectedType
      };
    }
    #endregion

    #region Clone

    object ICloneable.Clone()
    {
      // Shallow copy: CompatibleTypes is shared and m_Original is carried over.
      return MemberwiseClone();
    }

    public DaikinDataPointView Clone()
    {
      var clone = (DaikinDataPointView)((ICloneable)this).Clone();

      // Only a prototype gets itself as original, so a clone of a clone still points to the root.
      if (clone.m_Original == null)
        clone.m_Original = this;

      return clone;
    }

    #endregion
  }
}
