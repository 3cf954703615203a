/*
 * Holds one gadget type's style: a map from styleable property definitions to values, with
 * undoable edits, XML persistence and a lazily built preview gadget. The set of styleable
 * properties depends on the gadget type, which is resolved to a gadget definition through the
 * gadget manager. That set is shared through a static per-type cache and gates both SetValue and
 * persistence. SetValue compares under a per-instance lock, stores the value and refreshes the
 * preview gadget if one exists. It then records an undo item when a document context is reachable
 * and notifies GadgetStyleManager and property-change listeners. The owning GadgetStyles is held
 * weakly and supplies inherited values to the preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    [SerializationGuid("30D377C3-95BB-44B6-985C-ED8F5B655ACA")]
    public class GadgetStyle : PropertyChangedNotifierBase, IRalrovoSerializable
    {
        #region Constants 

        private const string XML_NAMESPACE = "http://dev.example/shark-ide-2";

        private const string XML_ATTRIBUTE_type = "type";
        private const string XML_ATTRIBUTE_name = "name";
        private const string XML_ELEMENT_values = "StyleValues";

        private const string XML_ELEMENT_roster = "ro";
        private const string XML_ELEMENT_rosterItem = "ri";

        #endregion

        /// <summary>
        /// Resolved lazily by GadgetDefinition from GadgetType; a null result is not cached, so the
        /// lookup is retried on each access until a match exists.
        /// </summary>
        private HmiGraphicGadgetDefinition m_GadgetDefinition;
        private GadgetBase m_PreviewGadget;
        private PropertyDefinitionBase[] m_StyleableProperties;
        /// <summary>
        /// Guards m_StyleValues, lazy initialisation of m_StyleableProperties and m_PreviewGadget,
        /// and SetValue's compare-and-store.
        /// </summary>
        private readonly object m_PersonalLocker = new object();
        private WeakReference m_ParentStyles;
        private Dictionary<PropertyDefinitionBase, object> m_StyleValues;
        /// <summary>
        /// Shared by all instances and keyed by gadget type id, with the empty string used for
        /// styles whose type does not resolve.
        /// </summary>
        private static Dictionary<string, PropertyDefinitionBase[]> m_StyleablePropertiesCache = new Dictionary<string, PropertyDefinitionBase[]>();

        public string GadgetType { get; set; }

        public HmiGraphicGadgetDefinition GadgetDefinition
        {
            get
            {
                // Matching ignores case, so a GadgetType of "Button" finds a definition with
                // TypeId "button".
                if (this.m_GadgetDefinition == null)
                    this.m_GadgetDefinition = HmiGraphicGadgetManager.Current.HmiGraphicGadgetDefinitions.OfType<HmiGraphicGadgetDefinition>().FirstOrDefault(g => string.Equals(g.TypeId,this.GadgetType,StringComparison.InvariantCultureIgnoreCase));

                return this.m_GadgetDefinition;
            }
        }

        public string Name
        {
             get
             {
                 HmiGraphicGadgetDefinition gadgetDefinition = this.GadgetDefinition;
                 // A localised placeholder name is returned while GadgetType matches no registered
                 // definition.
                 return gadgetDefinition != null ? gadgetDefinition.Name : GT._("Unresolved");
             }
        }

        public PropertyDefinitionBase[] StyleableProperties
        {
            get
            {
                // Double-checked lazy initialisation: the instance lock covers this style's field,
                // and the global lock covers the static cache shared across styles.
                if (this.m_StyleableProperties == null)
                {
                    lock (m_PersonalLocker)
                    {
                        if (this.m_StyleableProperties == null)
                        {
                            lock (m_GlobalLocker)
                            {
                                if (m_StyleablePropertiesCache == null)
                                {
                                    m_StyleablePropertiesCache = new Dictionary<string, PropertyDefinitionBase[]>();
                                }

                                var definition = this.GadgetDefinition;
                                
                                // Every style of the same gadget type ends up with the same cached
                                // array, so changes to which properties are styleable for a type
                                // are not seen after its first lookup.
                                this.m_StyleableProperties = m_StyleablePropertiesCache.GetCreate(definition == null ? string.Empty:definition.TypeId, () =>
                                {
                                    if (definition == null)
                                    {
                                        // Without a definition, every property the style manager
                                        // knows as styleable is accepted.
                                        return GadgetStyleManager.Current.StyleableProperties.ToArray();
                                    }
                                    else
                                    {
                                        var tempGadget = new GadgetBase(definition.TypeId);

                                        // A property is kept if the manager flags it in Item1, or
                                        // if it applies to a throwaway gadget built for this type
                                        // id.
                                        return GadgetStyleManager.Current.GetStyleablePropertiesForGadgetType(definition.TypeId).Where(p => p.Item1 || p.Item2.IsDefinedFor(tempGadget)).Select(p => p.Item2).ToArray();
                                    }
                                });
                            }
                        }
                    }
                }

                return m_StyleableProperties;
            }
        }

        public GadgetStyles ParentStyles
        {
            get
            {
                // Returns null both when no parent was given and when the parent has already been
                // collected.
                if (m_ParentStyles != null && m_ParentStyles.TryGetTarget(out GadgetStyles gadgetStyles))
                {
                    return gadgetStyles;
                }

                return null;
            }
            set
            {
                // The parent can be assigned only once while it is alive; assigning null is
                // silently ignored.
                if (this.ParentStyles != null)
                {
                    throw new InvalidOperationException();
                }

                if (value != null)
                {
                    this.m_ParentStyles = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(value);
                }
            }
        }

        public GadgetBase PreviewGadget
        {
            get
            {
                // Double-checked creation under the instance lock, so concurrent first reads build
                // a single preview gadget.
                if (m_PreviewGadget != null) return m_PreviewGadget;

                lock (m_PersonalLocker)
                {
                    if (m_PreviewGadget == null)
                    {
                        this.m_PreviewGadget = CreatePreviewGadget();
                    }
                }

                return m_PreviewGadget;
            }
        }

        public bool IsPreviewGadgetCreated
        {
            get { return m_PreviewGadget != null; }
        }

        public bool TryGetValue(PropertyDefinitionBase property, out object value)
        {
            bool result;

            lock (m_PersonalLocker)
            {
                // m_StyleValues holds only explicitly set entries; properties never set report
                // false here even if they are styleable.
                result = m_StyleValues.TryGetValue(property, out value);
            }

            return result;
        }

        public GadgetStyle(GadgetStyles parentStyles) : this()
        {
            this.m_ParentStyles = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(parentStyles);
        }

        public GadgetStyle()
        {
            m_StyleValues = new Dictionary<PropertyDefinitionBase, object>();
        }

        private GadgetBase CreatePreviewGadget()
        {
            GadgetBase gadget;

            HmiGraphicGadgetDefinition definition = this.GadgetDefinition;
            if(definition != null)
            {
                gadget = Activator.CreateInstance(typeof(GadgetBase),definition.TypeId) as GadgetBase;
            }
            else
            {
                gadget = new GadgetBase(null);
            }

            // Requires ParentStyles to be set and alive, because its ParentItem is copied onto the
            // preview gadget.
            gadget.ParentItem = this.ParentStyles.ParentItem;
            
            // The style context scoped to the parent styles is active only while the gadget is
            // initialised with this style's styleable properties.
            using (var sc = new HmiGraphicStyleContext(this.ParentStyles))
            {
                HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(gadget,null,StyleableProperties);
            }

            return gadget;
        }

        public string DefaultName
        {
            get { return "Style"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {

            // Without a type attribute, ReadFrom restores GadgetType as null.
            if (!string.IsNullOrEmpty(GadgetType))
            {
                writer.WriteValueAsAttribute(XML_NAMESPACE,XML_ATTRIBUTE_type,GadgetType);
            }
            
            List<string> namesList = new List<string>();
            foreach (PropertyDefinitionBase styleableProperty in this.StyleableProperties)
            {
                // Only properties with an explicit entry are persisted; iterating
                // StyleableProperties also drops entries for properties no longer styleable.
                if (!m_StyleValues.TryGetValue(styleableProperty, out object o)) continue;

                namesList.Add(styleableProperty.ShortName);

                // Null and UnsetValue entries are still named in the roster, but no value element
                // is written for them.
                if (o == null || o == (object)PropertyDefinitionBase.UnsetValue) continue;

                PropertySerializer.WriteObject(writer, o, styleableProperty.ShortName);
            }

            if (namesList.Count > 0)
            {
                writer.WriteListOfValues(XML_NAMESPACE,XML_ELEMENT_roster,XML_ELEMENT_rosterItem,namesList);
            }
        }

        public void ReadFrom(IReader reader)
        {
            // GadgetType is read first because StyleableProperties, used below, depends on the
            // resolved gadget type.
            GadgetType = reader.ReadValueAsAttribute(XML_NAMESPACE,XML_ATTRIBUTE_type,(string)null);

            m_StyleValues.Clear();

            IList<string> namesList = reader.ReadListOfValues<string>(XML_NAMESPACE,XML_ELEMENT_roster,XML_ELEMENT_rosterItem);

            foreach (PropertyDefinitionBase styleableProperty in this.StyleableProperties)
            {
                if(namesList.Contains(styleableProperty.ShortName))
                {
                    // Values go through SetValue, so loading can record undo items and raise
                    // change notifications when a document context is reachable.
                    SetValue(styleableProperty,PropertySerializer.ReadObject(reader,styleableProperty.PropertyValueType,styleableProperty.ShortName));
                }
            }
        }

        public void SetValue(PropertyDefinitionBase prop, object value)
        {
            SetValueInternal(prop, value, true);
        }

        /// <summary>
        /// The undo flag is false when the call comes from an undo or redo delegate, so replaying
        /// history does not push new undo items.
        /// </summary>
        private void SetValueInternal(PropertyDefinitionBase prop, object value, bool undo)
        {
            // Properties outside this gadget type's styleable set are ignored silently.
            if (StyleableProperties.Contains(prop))
            {
                bool changed = false;
                object oldValue = null;
                lock (m_PersonalLocker)
                {
                    if (!(this.CompareValue(prop, value, out oldValue)))
                    {
                        changed = true;

                        m_StyleValues[prop] = value;

                        var pg = this.m_PreviewGadget;

                        if (pg != null)
                        {
                            // The preview gadget shows the value resolved through the parent
                            // styles rather than the raw value, falling back to the property's
                            // default when the parent has none.
                            if(!ParentStyles.TryGetStyleValueUncasted(prop,pg, out object parentValue))
                            {
                                parentValue = prop.DefaultValue;
                            }

                            prop.Set(pg,parentValue);
                        }
                    }
                }

                // Undo recording and notifications run outside the lock so that listeners and the
                // undo manager are not called while it is held.
                if (changed)
                {
                    if (undo)
                    {
                        IDocumentContext docContext = this.GetContext();
                        if (docContext != null)
                        {
                            UndoManager undoManager = docContext.UndoManager;
                            if (undoManager != null)
                            {
                                // Transaction-aware contexts get a chance to group this change
                                // before the undo item is added.
                                if (docContext is IUndoTransactionDocumentContext)
                                {
                                    (docContext as IUndoTransactionDocumentContext).TransactionTreatment();
                                }

                                undoManager.AddUndoItem(new DelegatedUndoItem(
                                                                              ()=>
                                                                              {
                                                                                  // If the property had no entry before, undo writes
                                                                                  // the default value instead of removing the entry,
                                                                                  // so the property stays present in m_StyleValues and
                                                                                  // is serialised afterwards.
                                                                                  if(oldValue == m_EmptyObject)
                                                                                  {
                                                                                      SetValueInternal(prop,prop.DefaultValue,false);
                                                                                  }
                                                                                  else
                                                                                  {
                                                                                      SetValueInternal(prop, oldValue, false);
                                                                                  }
                                                                              }
                                                                              , () =>
                                                                              {
                                                                                  SetValueInternal(prop,value, false);
                                                                              }
                                                                              )
                                                     );
                            }

                        }
                    }



                    // oldValue may be the internal sentinel object when the property previously
                    // had no entry.
                    GadgetStyleManager.Current.OnStyleValueChanged(this,prop,oldValue,value);

                    // Listeners are notified under the property definition's name, not a CLR
                    // property of this class.
                    this.RaisePropertyChanged(prop.Name);
                }
            }
        }

        /// <summary>
        /// The value is taken from the default styles definition's style for the same gadget type
        /// (case-insensitive) when that style has an entry for the property; otherwise the
        /// property's own default is used. Either way the reset goes through SetValue and is
        /// undoable.
        /// </summary>
        public void ResetValue(PropertyDefinitionBase prop)
        {
            GadgetStyles defaultStyles = GadgetStyleManager.DefaultStylesDefinition.Styles;
            if (defaultStyles != null)
            {
                GadgetStyle defaultStyle = defaultStyles.Styles.FirstOrDefault(s => string.Equals(s.GadgetType, this.GadgetType, StringComparison.InvariantCultureIgnoreCase));
                if (defaultStyle != null && defaultStyle.TryGetValue(prop, out object value))
                {
                    this.SetValue(prop, value);
                    return;
                }
            }

            this.SetValue(prop, prop.DefaultValue);
        }

        /// <summary>
        /// Sentinel returned as oldValue when a property has no entry, letting the undo delegate
        /// tell "never set" apart from a stored null.
        /// </summary>
        private static readonly object m_EmptyObject = new object();
        private static readonly object m_GlobalLocker = new object();

        /// <summary>
        /// Returns true only when an entry exists and equals newValue; a stored null matches only a
        /// null newValue. A missing entry always counts as different, so setting the default value
        /// for the first time still records a change.
        /// </summary>
        public bool CompareValue(PropertyDefinitionBase prop, object newValue, out object oldValue)
        {
            if (m_StyleValues.TryGetValue(prop, out oldValue))
            {
                if (oldValue == null)
                {
                    return oldValue == newValue;
                }
                else
                {
                    return object.Equals(oldValue,newValue);
                }
            }
            else
            {
                oldValue = m_EmptyObject;
                return false;
            }
        }

        public bool CompareValue(PropertyDefinitionBase prop, object newValue)
        {
            object oldValue;
            return CompareValue(prop, newValue, out oldValue);
        }

    }
}
