using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  /// <summary>
  /// Represents the mirroring of a non-persistent gadget that is created and destroyed by the viewer
  /// without being saved in the model. The mirroring values are calculated on-the-fly as requested.
  /// </summary>
  public class GraphicGadgetMirror : GadgetBase, IImmutable, IDisposable, IPropertyDefinitionOverride
  {
    /// <summary>
    /// Gets the gadget being mirrored by this mirror.
    /// </summary>
    public GadgetBase SourceGadget
    {
      get { return m_SourceGadget; }
    }

    /// <summary>
    /// Gets the mirror provider that this mirror is being rendered by.
    /// </summary>
    public IMirrorProvider MirrorProvider
    {
      get { return m_ParentView; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphicGadgetMirror"/> class.
    /// </summary>
    /// <param name="sourceGadget">The source gadget that this mirror is mirroring.</param>
    /// <param name="parentView">The mirror provider that will be rendering this mirror.</param>
    public GraphicGadgetMirror(GadgetBase sourceGadget, IMirrorProvider parentView)
      : base(sourceGadget.TypeId)
    {
      m_ParentView = parentView;
      m_SourceGadget = sourceGadget;
      m_SourceGadgetPropertyChangedSubscription = m_SourceGadget.AddPropertyChangedHandler(OnMirroredGadgetPropertyChanged, "");
      m_ParentViewSubscription = m_ParentView.AddPropertyChangedHandler(OnParentViewPropertyChanged, "");
      m_PropertyToLinkKey = new Dictionary<PropertyDefinitionBase, MirroredLinkKey>();
      m_LinkKeyToLink = new Dictionary<MirroredLinkKey, HmiLinkBase>();
      m_LinkPropertySensitivity = new Dictionary<string, PropertyDefinitionBase>();
      // The initial placement reuses the scale handlers, so left, top, width and height start as
      // the source values times the current zoom. For example, a source left of 15 at scale 1.5
      // gives 22.5, which rounds away from zero to 23.
      OnParentViewPropertyChanged(parentView, "ScaleX");
      OnParentViewPropertyChanged(parentView, "ScaleY");
      // Without a mirror root there is no holder. Chart mapping caching and holder-backed
      // properties then fall back to the source gadget or do nothing.
      if (MirrorProvider.MirrorRoot != null)
      {
        var nonPersistentPropertyHolders = GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.Get(MirrorProvider.MirrorRoot);
        if (nonPersistentPropertyHolders == null)
        {
          GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.Set(MirrorProvider.MirrorRoot, nonPersistentPropertyHolders = new Dictionary<NonPersistentMirrorKey, GadgetMirrorPropertyHolder>());
        }
        // Holders are stored on the mirror root and keyed by this mirror, so values set through
        // Set and cached chart mappings live outside this instance. They are not removed on
        // Dispose.
        m_NonPersistentPropertyHolder = nonPersistentPropertyHolders.GetCreate(new NonPersistentMirrorKey(this), () => new GadgetMirrorPropertyHolder());
        m_NonPersistentPropertyHolderPropertyChangedSubscription = m_NonPersistentPropertyHolder.AddPropertyChangedHandler(OnNonPersistentPropertyHolderPropertyChanged, "");
      }
    }

    private void OnNonPersistentPropertyHolderPropertyChanged(GadgetMirrorPropertyHolder gadgetMirrorPropertyHolder, string propertyName)
    {
      if (m_IsDisposed)
        return;
      RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Called when linked variable has changed.
    /// </summary>
    protected override void OnLinkedVariableChanged()
    {
    }

    /// <summary>
    /// Called when the parent mirror view property has changed. If this a scale x property,
    /// apply the new scale to left and width. If this a scale y property, apply the new scale
    /// to top and height.
    /// </summary>
    /// <param name="parentView">Parent mirror view.</param>
    /// <param name="propertyName">Name of the property.</param>
    private void OnParentViewPropertyChanged(IMirrorProvider parentView, string propertyName)
    {
      if (m_IsDisposed)
        return;
      if (propertyName.Equals("ScaleX"))
      {
        decimal scale = parentView.ScaleX;
        int sourceWidth = GadgetProperties.WidthProperty.Get(m_SourceGadget);
        int sourceLeft = GadgetProperties.LeftProperty.Get(m_SourceGadget);
        // Position and size are scaled separately and each is rounded on its own. The right edge
        // can therefore differ by one pixel from the rounded scaled source right edge.
        GadgetProperties.LeftProperty.Set(this, (int)Math.Round((sourceLeft * scale), 0, MidpointRounding.AwayFromZero));
        GadgetProperties.WidthProperty.Set(this, (int)Math.Round((sourceWidth * scale), 0, MidpointRounding.AwayFromZero));
      }
      if (propertyName.Equals("ScaleY"))
      {
        decimal scale = parentView.ScaleY;
        int sourceTop = GadgetProperties.TopProperty.Get(m_SourceGadget);
        int sourceHeight = GadgetProperties.HeightProperty.Get(m_SourceGadget);
        GadgetProperties.TopProperty.Set(this, (int)Math.Round((sourceTop * scale), 0, MidpointRounding.AwayFromZero));
        GadgetProperties.HeightProperty.Set(this, (int)Math.Round((sourceHeight * scale), 0, MidpointRounding.AwayFromZero));
      }
      // A variable change can alter every cached link key. Each property already read is rebuilt,
      // and the chart mappings are recomputed so listeners are told only when the mapping key
      // changed.
      if (propertyName.Equals("Variable"))
      {
        // Keys are copied to an array because UpdateLink writes into the same dictionary while it
        // is enumerated.
        foreach (var mirroredLinkKey in m_PropertyToLinkKey.Keys.ToArray())
        {
          UpdateLink(mirroredLinkKey);
        }
        bool hasChange;
        GetMirroredChartMappings(GadgetProperties.ChartMappingsProperty, GadgetMirroringProperties.MirroredChartMappingsKeyProperty, GadgetMirroringProperties.MirroredChartMappingsProperty, out hasChange);
        if (hasChange)
        {
          RaisePropertyChanged(GadgetProperties.ChartMappingsProperty.Name);
        }
      }
    }

    /// <summary>
    /// Called when the mirrored gadget has a property change. Update the local mirror with the new value if
    /// a property we mirror has changed.
    /// <para/>
    /// If a property we mirror has changed (eg. left or top), update the local mirror's value,
    /// scaled by the mirror provider's scaling factor.
    /// </summary>
    /// <param name="gadget">The gadget with the changed property.</param>
    /// <param name="propertyName">The name of the changed property.</param>
    private void OnMirroredGadgetPropertyChanged(GadgetBase gadget, string propertyName)
    {
      if (m_IsDisposed)
        return;
      // Geometry changes are rescaled with the current zoom and never forwarded as raw source
      // values. Only the scaled value set on this mirror raises its own change.
      if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
      {
        GadgetProperties.LeftProperty.Set(this, (int)Math.Round(GadgetProperties.LeftProperty.Get(gadget) * m_ParentView.ScaleX, 0, MidpointRounding.AwayFromZero));
        return;
      }
      if (propertyName.Equals(GadgetProperties.TopProperty.Name))
      {
        GadgetProperties.TopProperty.Set(this, (int)Math.Round(GadgetProperties.TopProperty.Get(gadget) * m_ParentView.ScaleY, 0, MidpointRounding.AwayFromZero));
        return;
      }
      if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
      {
        GadgetProperties.WidthProperty.Set(this, (int)Math.Round(GadgetProperties.WidthProperty.Get(gadget) * m_ParentView.ScaleX, 0, MidpointRounding.AwayFromZero));
        return;
      }
      if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
      {
        GadgetProperties.HeightProperty.Set(this, (int)Math.Round(GadgetProperties.HeightProperty.Get(gadget) * m_ParentView.ScaleY, 0, MidpointRounding.AwayFromZero));
        return;
      }
      PropertyDefinitionBase prop;
      // Link properties that were read through Get are re-resolved against the view variable, and
      // UpdateLink raises the change only when the key differs. Properties never read fall through
      // and are forwarded directly.
      if (m_LinkPropertySensitivity.TryGetValue(propertyName, out prop))
      {
        UpdateLink(prop);
        return;
      }
      RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Determines whether the specified property is defined for this instance.
    /// </summary>
    /// <param name="prop">The property to determine is defined for this instance.</param>
    /// <returns><see langword="true"/> if the property is defined by this instance; otherwise <see langword="false"/>.</returns>
    public bool IsDefinedFor(PropertyDefinitionBase prop)
    {
      if (m_IsDisposed)
        return false;
      // Definition queries defer to the source gadget, so the mirror reports the same property set
      // as the gadget it follows.
      return prop.IsDefinedFor(SourceGadget);
    }

    /// <summary>
    /// Determines whether the specified property has a default value.
    /// </summary>
    /// <param name="prop">The property to determine has a default value.</param>
    /// <returns><see langword="true"/> if the property has a default value; otherwise <see langword="false"/>.</returns>
    public bool HasDefaultValue(PropertyDefinitionBase prop)
    {
      if (m_IsDisposed)
        return false;
      return prop.HasDefaultValue(SourceGadget);
    }

    /// <summary>
    /// Tries to get the non default value.
    /// </summary>
    /// <param name="prop">The property to try to get the value of.</param>
    /// <param name="value">The value.</param>
    /// <returns><see langword="true"/> if the non-default value was retrieved, false if the default value is being returned instead.</returns>
    public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
    {
      if (m_IsDisposed)
      {
        value = prop.DefaultValue;
        return false;
      }
      return prop.TryGetNonDefaultValue(SourceGadget, out value);
    }

    /// <summary>
    /// Gets the value of the specified property.
    /// </summary>
    /// <param name="prop">The property to get the value of.</param>
    /// <returns>The value of the specified property.</returns>
    public object Get(PropertyDefinitionBase prop)
    {
      // After Dispose, every read returns the property default instead of touching released
      // references.
      if (m_IsDisposed)
        return prop.DefaultValue;
      else if (prop.Equals(GadgetProperties.LeftProperty))
        return m_Left;
      else if (prop.Equals(GadgetProperties.TopProperty))
        return m_Top;
      else if (prop.Equals(GadgetProperties.WidthProperty))
        return m_Width;
      else if (prop.Equals(GadgetProperties.HeightProperty))
        return m_Height;
      else if (typeof (HmiLinkBase).IsAssignableFrom(prop.PropertyValueType)
        && HmiGraphicTemplateManager.Current.TemplateGadgetCombinableLinkProperties.Contains(prop))
      {
        // This remembers the property by name, so a later source change with that name re-resolves
        // the link instead of passing the change through.
        PropertyDefinitionBase oldPropKey;
        if (!m_LinkPropertySensitivity.TryGetValue(prop.Name, out oldPropKey))
        {
          m_LinkPropertySensitivity[prop.Name] = prop;
        }
        MirroredLinkKey linkKey;
        // Link keys and resolved links are cached per property and per key. GetInheritedLink is
        // then called only when the source link or the view variable changes.
        if (!m_PropertyToLinkKey.TryGetValue(prop, out linkKey))
        {
          linkKey = new MirroredLinkKey(prop.Get(SourceGadget) as HmiLinkBase, MirrorProvider.Variable, prop);
          m_PropertyToLinkKey[prop] = linkKey;
        }
        HmiLinkBase retLink;
        if (!m_LinkKeyToLink.TryGetValue(linkKey, out retLink))
        {
          retLink = m_ParentView.GetInheritedLink(linkKey);
          m_LinkKeyToLink[linkKey] = retLink;
        }
        return retLink;
      }
      else if (prop == GadgetProperties.ChartMappingsProperty)
      {
        bool hasChange;
        return GetMirroredChartMappings(GadgetProperties.ChartMappingsProperty, GadgetMirroringProperties.MirroredChartMappingsKeyProperty, GadgetMirroringProperties.MirroredChartMappingsProperty, out hasChange);
      }
      else if (!(prop is IPropertyDefinitionOverrideSource) && m_NonPersistentPropertyHolder != null && prop.IsDefinedFor(m_NonPersistentPropertyHolder))
      {
        return prop.Get(m_NonPersistentPropertyHolder);
      }
      else
      {
        var source = SourceGadget;
        if (source == null)
          return prop.DefaultValue;
        return prop.Get(source);
      }
    }

    /// <summary>
    /// This returns a copy of the source chart mappings whose series variables are rebound through
    /// the view, cached in the holder under a key of source mappings, variable and property.
    /// hasChange is true only when a new copy was built. It returns the property default when the
    /// source has no mappings.
    /// </summary>
    private ChartMappings GetMirroredChartMappings(PropertyDefinitionBase<ChartMappings> chartMappingsProperty, PropertyDefinitionBase<MirroredChartMappingsKey> mirroredChartMappingsKeyProperty, PropertyDefinitionBase<ChartMappings> mirroredChartMappingsProperty, out bool hasChange)
    {
      ChartMappings ret = null;
      hasChange = false;
      var source = SourceGadget;
      if (source != null && chartMappingsProperty.IsDefinedFor(source))
      {
        ChartMappings sourceChartMappings = chartMappingsProperty.Get(source);
        if (sourceChartMappings != null)
        {
          if (m_NonPersistentPropertyHolder == null)
          {
            // without a holder there is no cache, so the source mappings are used as they are
            ret = sourceChartMappings;
          }
          // With no series there is nothing to rebind, so the source object is returned itself and
          // any cached copy and key are cleared.
          else if (!sourceChartMappings.SeriesCollection.Any())
          {
            // only one possible sensible choice for mapping
            ret = sourceChartMappings;
            ((PropertyDefinitionBase)mirroredChartMappingsProperty).Set(m_NonPersistentPropertyHolder, PropertyDefinitionBase.UnsetValue);
            ((PropertyDefinitionBase)mirroredChartMappingsKeyProperty).Set(m_NonPersistentPropertyHolder, PropertyDefinitionBase.UnsetValue);
          }
          else
          {
            ChartMappings retChartMappings = null;
            var prevMirroredChartMappingsKey = mirroredChartMappingsKeyProperty.Get(m_NonPersistentPropertyHolder);
            var variable = MirrorProvider.Variable;
            var mirroredChartMappingsKey = new MirroredChartMappingsKey(sourceChartMappings, variable, chartMappingsProperty);
            // When the key matches the cached key, the cached copy is reused, so repeated reads
            // return the same instance and raise no change.
            if (mirroredChartMappingsKey.Equals(prevMirroredChartMappingsKey))
            {
              retChartMappings = mirroredChartMappingsProperty.Get(m_NonPersistentPropertyHolder);
            }
            else
            {
              // The source is cloned before its series are rebound, so the source gadget's own
              // series variables stay untouched.
              retChartMappings = (ChartMappings)sourceChartMappings.Clone();
              hasChange = true;
              foreach(var chartSeriesDefinition in retChartMappings.SeriesCollection)
              {
                MirroredLinkKey mirroredLinkKey = new MirroredLinkKey(chartSeriesDefinition.Variable, MirrorProvider.Variable, chartMappingsProperty);
                chartSeriesDefinition.Variable = m_ParentView.GetInheritedLink(mirroredLinkKey);
              }
              // The mappings are stored before the key, so a matching key is always written with
              // its own mappings.
              mirroredChartMappingsProperty.Set(m_NonPersistentPropertyHolder, retChartMappings);
              mirroredChartMappingsKeyProperty.Set(m_NonPersistentPropertyHolder, mirroredChartMappingsKey);
            }
            ret = retChartMappings;
          }
        }
      }
      return ret ?? chartMappingsProperty.DefaultValue;
    }
    private void UpdateLink(PropertyDefinitionBase prop)
    {
      if (m_IsDisposed)
        return;
      MirroredLinkKey newKey = new MirroredLinkKey(prop.Get(SourceGadget) as HmiLinkBase, MirrorProvider.Variable, prop);
      MirroredLinkKey oldKey;
      // An unchanged key returns early, so an unrelated property change with the same name raises
      // nothing. If the property had no previous key, oldKey is default and its Remove finds
      // nothing to drop.
      if (m_PropertyToLinkKey.TryGetValue(prop, out oldKey) && object.Equals(oldKey, newKey))
        return;

      m_PropertyToLinkKey[prop] = newKey;
      m_LinkKeyToLink.Remove(oldKey);
      HmiLinkBase retLink = m_ParentView.GetInheritedLink(newKey);
      m_LinkKeyToLink[newKey] = retLink;
      RaisePropertyChanged(prop.Name);
    }

    /// <summary>
    /// Sets the specified property to the specified value. For graphic gadgets, there is
    /// full support for left, top, width and height (optional for gadgets that have manual size, but
    /// provided as a convenience always). The processing done by these properties is to return/save the values as-is, without
    /// scaling. For other properties, there is a generic property holder which supports all other properties.
    /// </summary>
    /// <param name="prop">The property to set.</param>
    /// <param name="value">The value to set the property to.</param>
    public void Set(PropertyDefinitionBase prop, object value)
    {
      // Geometry values are stored as given, already scaled, and are not divided back into the
      // source. The separate ifs mean a geometry property that the holder also defines is written
      // to both.
      if (m_IsDisposed)
        return;
      if (prop.Equals(GadgetProperties.LeftProperty))
      {
        DoPropertyChange(ref m_Left, prop.Name, (int)value);
      }

      if (prop.Equals(GadgetProperties.TopProperty))
      {
        DoPropertyChange(ref m_Top, prop.Name, (int)value);
      }

      if (prop.Equals(GadgetProperties.WidthProperty))
      {
        DoPropertyChange(ref m_Width, prop.Name, (int)value);
      }

      if (prop.Equals(GadgetProperties.HeightProperty))
      {
        DoPropertyChange(ref m_Height, prop.Name, (int)value);
      }

      if (m_NonPersistentPropertyHolder != null && prop.IsDefinedFor(m_NonPersistentPropertyHolder))
      {
        prop.Set(m_NonPersistentPropertyHolder, value);
      }
    }

    /// <summary>
    /// Refreshes this mirror instance; nothing needs to be done for this implementation.
    /// </summary>
    public void Refresh()
    {
    }

    private IDisposable m_SourceGadgetPropertyChangedSubscription;
    private IDisposable m_ParentViewSubscription;
    private IDisposable m_NonPersistentPropertyHolderPropertyChangedSubscription;
    private GadgetMirrorPropertyHolder m_NonPersistentPropertyHolder;
    private Dictionary<PropertyDefinitionBase, MirroredLinkKey> m_PropertyToLinkKey;
    private Dictionary<MirroredLinkKey, HmiLinkBase> m_LinkKeyToLink;
    private Dictionary<string, PropertyDefinitionBase> m_LinkPropertySensitivity;

    /// <summary>
    /// Is true when this instance has been disposed.
    /// </summary>
    protected bool m_IsDisposed;
    private GadgetBase m_SourceGadget;
    private IMirrorProvider m_ParentView;
    /// <summary>
    /// The left of the gadget.
    /// </summary>
    protected int m_Left;
    /// <summary>
    /// The top of the gadget.
    /// </summary> 
    protected int m_Top;
    /// <summary>
    /// The width of the gadget.
    /// </summary>
    protected int m_Width;
    /// <summary>
    /// The height of the gadget.
    /// </summary>
    protected int m_Height;

    #region IDisposable Members

    /// <summary>
    /// Disposes this instance, freeing all memory and references.
    /// </summary>
    public void Dispose()
    {
      if (m_IsDisposed)
        return;
      // The flag is set first so handlers that fire while the subscriptions are being disposed
      // return early instead of reaching released dictionaries.
      m_IsDisposed = true;
      if (m_SourceGadgetPropertyChangedSubscription != null)
      {
        m_SourceGadgetPropertyChangedSubscription.Dispose();
        m_SourceGadgetPropertyChangedSubscription = null;
      }
      if (m_NonPersistentPropertyHolderPropertyChangedSubscription != null)
      {
        m_NonPersistentPropertyHolderPropertyChangedSubscription.Dispose();
        m_NonPersistentPropertyHolderPropertyChangedSubscription = null;
      }
      if (m_ParentViewSubscription != null)
      {
        m_ParentViewSubscription.Dispose();
        m_ParentViewSubscription = null;
      }
      m_LinkPropertySensitivity = null;
      m_PropertyToLinkKey = null;
      m_LinkKeyToLink = null;
      m_SourceGadget = null;
    }

    #endregion

  }
}
