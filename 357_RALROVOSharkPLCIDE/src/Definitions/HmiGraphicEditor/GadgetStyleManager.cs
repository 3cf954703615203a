/*
 * Keeps one process-wide object that gathers gadget style sets, styleable property definitions,
 * value transforms and change actions through MEF imports, and answers style queries for the HMI
 * graphic editor. The private constructor composes the instance against the global container,
 * which fills every ImportMany field. Every member reads those arrays, so nothing works before
 * Current is first read. The same styleable property exports are imported several times under
 * different metadata views, and later lookups match them by reference equality on the property
 * instance. Style references resolve first against imported built-in style sets and then against
 * solution items.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GadgetStyleManager
    {
        #region Managed Exports

        /// <summary>
        /// Built-in style sets exported to the container; GetStyles, IsDefaultStyles, GetAllStyles,
        /// TryPokeDefaultStyles and the solution event forwarders all read this array.
        /// </summary>
        [ImportMany]
        private Lazy<DefaultGadgetStylesDefinition>[] m_DefaultStyles;

        #endregion

        #region Private Members

        /// <summary>
        /// The true flag makes the Lazy thread-safe, so the constructor and its composition run
        /// once even when several threads read Current at the same time.
        /// </summary>
        private static Lazy<GadgetStyleManager> m_Current = new Lazy<GadgetStyleManager>(() => { return new GadgetStyleManager(); }, true);
        private static object m_Locker = new object();

        #endregion

        #region Public Members

        public static GadgetStyleManager Current
        {
            get
            {
                return m_Current.Value;
            }
        }

        /// <summary>
        /// Reads the static DefaultStylesDefinition, not any entry of m_DefaultStyles.
        /// </summary>
        public GadgetStyles DefaultStyles
        {
            get
            {
                return DefaultStylesDefinition.Styles;
            }
        }

        /// <summary>
        /// Forwards to each imported style set in import order; this may be the first access that
        /// creates a Lazy value.
        /// </summary>
        public void OnSolutionClosed(ApplicationModel.Infrastructure.Document.Item target)
        {
            foreach (var defStyles in m_DefaultStyles.Select(l => l.Value))
            {
                defStyles.OnSolutionClosed(target);
            }
        }

        public void OnSolutionLoaded(ApplicationModel.Infrastructure.Document.Item target)
        {
            foreach (var defStyles in m_DefaultStyles.Select(l => l.Value))
            {
                defStyles.OnSolutionLoaded(target);
            }
        }
        #endregion

        #region Singleton Constructor

        private GadgetStyleManager()
        {
            // Composition takes the shared lock from Core.CompositionLock, so it is serialized
            // with other code that takes the same lock.
            lock (Core.CompositionLock.Locker)
            {
                AttributedModelServices.ComposeParts(GlobalContext.Container, this);
            }
        }

        #endregion


        /// <summary>
        /// Builds a throwaway style set with one style per registered gadget definition and checks
        /// that each styleable property defined for the gadget has at least one default value
        /// generator, one of which takes its value from a style. Failures are collected and thrown
        /// together as one exception.
        /// </summary>
        private void DebugValidatation()
        {
            var testStyles = new GadgetStyles(new Item());
            var exceptMessage = new StringBuilder();
            foreach (var def in HmiGraphicGadgetManager.Current.HmiGraphicGadgetDefinitions)
            {
                // When the default set has a style for this type, its values are copied into the
                // test style; otherwise each property's DefaultValue is used.
                var exStyle = DefaultStyles.Styles.FirstOrDefault(s => s.GadgetType == def.TypeId);
                var newStyle = new GadgetStyle(testStyles);
                newStyle.GadgetType = def.TypeId;
                var stylablesForGadget = new List<PropertyDefinitionBase>();
                var gadget = new GadgetBase(def.TypeId);
                foreach (var prop in GetStyleablePropertiesForGadgetType(gadget.TypeId))
                {
                    if (prop.Item2.IsDefinedFor(gadget))
                    {
                        stylablesForGadget.Add(prop.Item2);
                        var gens = HmiGadgetManager.Current.GetHmiDefaultValueGeneratorsForProperty(prop.Item2, gadget);
                        bool hasStyleGen = false;
                        bool hasGen = false;
                        foreach (var g in gens)
                        {
                            hasGen = true;
                            if (g is IDefaultPropertyValueFromStyleGenerator)
                                hasStyleGen = true;
                        }
                        // With no generators at all, both flags stay false, so the line reads
                        // "<typeId> - <name> missing generators missing style generator"; lines
                        // after the first are separated by AppendLine.
                        if (!hasGen || !hasStyleGen)
                        {
                            if (exceptMessage.Length > 0)
                                exceptMessage.AppendLine();
                            exceptMessage.Append(gadget.TypeId);
                            exceptMessage.Append(" - ");
                            exceptMessage.Append(prop.Item2.Name);
                            if (!hasGen)
                                exceptMessage.Append(" missing generators");
                            if (!hasStyleGen)
                                exceptMessage.Append(" missing style generator");
                        }

                        object value;
                        if (exStyle != null && exStyle.TryGetValue(prop.Item2, out value))
                            newStyle.SetValue(prop.Item2, value);
                        else
                            newStyle.SetValue(prop.Item2, prop.Item2.DefaultValue);
                    }
                }
                testStyles.Styles.Add(newStyle);
            }
            if (exceptMessage.Length > 0)
            {
                throw new Exception(exceptMessage.ToString());
            }
        }

        /// <summary>
        /// Every exported styleable property, whatever metadata it carries.
        /// </summary>
        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty", typeof(PropertyDefinitionBase))]
        private Lazy<PropertyDefinitionBase>[] m_StyleableProperties;

        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetStyleValueChangedAction")]
        private Lazy<Action<GadgetStyle, PropertyDefinitionBase, object, object>, IStyleablePropertyStyleValueChangedActionMetadata>[] m_StyleValueChangedActions;

        [ImportMany]
        private Lazy<IStylablePropertyValueTransform>[] m_Transforms;

        public IEnumerable<PropertyDefinitionBase> StyleableProperties
        {
            get
            {
                // OfType drops null values produced by the Lazy exports.
                return m_StyleableProperties.Select(l => l.Value).OfType<PropertyDefinitionBase>();
            }
        }

        /// <summary>
        /// The same exports seen through the type-target metadata view;
        /// GetStyleablePropertiesForGadgetType treats each property that also appears in this list
        /// as one limited to certain gadget types.
        /// </summary>
        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty", typeof(PropertyDefinitionBase))]
        private Lazy<PropertyDefinitionBase, IStyleablePropertyTargetMetadata>[] m_StyleableProperties_WithTargetMetadata;
        
        /// <summary>
        /// Yields (false, prop) for each property absent from the type-targeted list, then (true,
        /// prop) for targeted properties whose TypeIds contain typeId ignoring case, so "abc"
        /// matches a target of "ABC". Except compares instances and also removes duplicates.
        /// Because of yield, the work happens during enumeration.
        /// </summary>
        public IEnumerable<Tuple<bool, PropertyDefinitionBase>> GetStyleablePropertiesForGadgetType(string typeId)
        {
            var defaultProps = StyleableProperties.Except(m_StyleableProperties_WithTargetMetadata.Select(l=>l.Value));
            foreach (var prop in defaultProps)
            {
                yield return Tuple.Create(false, prop);
            }
            foreach (var w in m_StyleableProperties_WithTargetMetadata)
            {
                if (w.Metadata.TypeIds.Any(t => string.Equals(t, typeId, StringComparison.InvariantCultureIgnoreCase)) &&
                    w.Value != null)
                    yield return Tuple.Create(true, w.Value);
            }
        }

        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty", typeof(PropertyDefinitionBase))]
        private Lazy<PropertyDefinitionBase, IStyleablePropertyValueTransformMetadata>[] m_StyleableProperties_WithValueTransformMetadata;
        /// <summary>
        /// Collects the TransformKeys of every export whose value is this exact property instance,
        /// then yields each imported transform whose TransformKey equals one of those keys. A
        /// property with no matching export yields nothing. A transform that matches two keys is
        /// yielded twice.
        /// </summary>
        public IEnumerable<IStylablePropertyValueTransform> GetValueTransformsForProperty(PropertyDefinitionBase prop)
        {
            var transformKeys = m_StyleableProperties_WithValueTransformMetadata.Where(l => l.Value == prop).Select(l => l.Metadata).SelectMany(m => m.TransformKeys);
            foreach (var key in transformKeys)
            {
                foreach (var transform in m_Transforms.Select(l => l.Value).Where(t => t.TransformKey.Equals(key)))
                {
                    yield return transform;
                }
            }
        }

        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty", typeof(PropertyDefinitionBase))]
        private Lazy<PropertyDefinitionBase, IStyleablePropertyPreviewMetadata>[] m_StyleableProperties_WithPreviewMetadata;

        [ImportMany("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.StyleableProperty", typeof(PropertyDefinitionBase))]
        private Lazy<PropertyDefinitionBase, IStyleablePropertyStyleValueChangedActionMetadata>[] m_StyleableProperties_WithValueChangedMetadata;

        /// <summary>
        /// A null reference counts as default, which matches GetStyles falling back to
        /// DefaultStylesReference.
        /// </summary>
        public bool IsDefaultStyles(ItemReference stylesRef)
        {
            if (stylesRef == null) return true;
            return m_DefaultStyles.Any(l => l.Value.StyleGuid.Equals(stylesRef.ItemId));
        }

        /// <summary>
        /// Static fields initialize in declaration order, so this Guid must stay above the two
        /// fields built from it; otherwise they would be built before it is set.
        /// </summary>
        public static readonly Guid DefaultStyleGuid = new Guid("846980E5-EF79-4A3B-9E7A-056794501471");
        public static readonly ItemReference DefaultStylesReference = ItemReference.Create(DefaultStyleGuid);

        public static readonly DefaultGadgetStylesDefinition DefaultStylesDefinition = new DefaultGadgetStylesDefinition("Default",DefaultStyleGuid, "RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources.LocalTemplates.DefaultGadgetStyles.xml");

        /// <summary>
        /// Resolution order is a null reference mapped to the default reference, then an imported
        /// style set with the same Guid, then the referenced solution item's document. The result
        /// is null if none applies.
        /// </summary>
        public GadgetStyles GetStyles(SolutionModel.ItemReference refer)
        {
            if (refer == null)
                refer = DefaultStylesReference;
            var def = m_DefaultStyles.Where(l => l.Value.StyleGuid.Equals(refer.ItemId)).FirstOrDefault();
            if (def != null)
            {
                return def.Value.Styles;
            }
            var item = refer.Element;
            if (item !=null)
            {
                // The as cast yields null when the item's document is not a GadgetStyles.
                return item.GetDocument() as GadgetStyles;
            }
            return null;
        }

        /// <summary>
        /// Each metadata entry pairs PreviewParts[i] with Priorities[i], so Priorities needs at
        /// least as many entries as PreviewParts. Parts are sorted by ascending priority, and
        /// Distinct keeps the first occurrence. A part listed with priorities 3 and 1 therefore
        /// takes the place of priority 1. Each type is created with previewView as its constructor
        /// argument, and results that are not DefaultGadgetPreviewPart are dropped.
        /// </summary>
        public List<DefaultGadgetPreviewPart> ComposeDefaultGadgetPreview(DefaultGadgetPreviewView previewView)
        {
            var properties = this.StyleableProperties.ToArray();
            var previewParts = m_StyleableProperties_WithPreviewMetadata.Where(l=>properties.Contains(l.Value)).Select(l => l.Metadata)
                .SelectMany(m => m.PreviewParts.Select((k, i) => new { Priority = m.Priorities[i], PreviewPart = k }))
                .OrderBy(kp => kp.Priority).Select(kp => kp.PreviewPart).Distinct().ToList();
            var result = new List<DefaultGadgetPreviewPart>();
            foreach (var prev in previewParts)
            {
                var p = Activator.CreateInstance(prev, previewView) as DefaultGadgetPreviewPart;
                if (p != null)
                {
                    result.Add(p);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only the values the matching source style actually holds for the new style's
        /// properties, and leaves the other properties unchanged. An unresolved reference falls
        /// back to the built-in default set. The gadget type match ignores case.
        /// </summary>
        public void InitNewStyleFromOtherStyles(GadgetStyle newStyle, ItemReference otherStylesRef)
        {
            var otherStyles = this.GetStyles(otherStylesRef);
            if (otherStyles == null)
                otherStyles = GadgetStyleManager.DefaultStylesDefinition.Styles;
            if (otherStyles != null)
            {
                var otherStyle = otherStyles.Styles.FirstOrDefault(s => string.Equals(s.GadgetType, newStyle.GadgetType, StringComparison.InvariantCultureIgnoreCase));
                if (otherStyle != null)
                {
                    foreach (var prop in newStyle.StyleableProperties)
                    {
                        object value;
                        if (otherStyle.TryGetValue(prop, out value))
                        {
                            newStyle.SetValue(prop, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same copy as InitNewStyleFromOtherStyles, always taken from the built-in default set.
        /// </summary>
        public void InitNewStyleFromDefaultVersion(GadgetStyle newStyle)
        {
            var otherStyles = GadgetStyleManager.DefaultStylesDefinition.Styles;
            if (otherStyles != null)
            {
                var otherStyle = otherStyles.Styles.FirstOrDefault(s => string.Equals(s.GadgetType, newStyle.GadgetType, StringComparison.InvariantCultureIgnoreCase));
                if (otherStyle != null)
                {
                    foreach (var prop in newStyle.StyleableProperties)
                    {
                        object value;
                        if (otherStyle.TryGetValue(prop, out value))
                        {
                            newStyle.SetValue(prop, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields built-in references first. The solution lookup runs only once enumeration gets
        /// past them, and ToList takes a snapshot of the solution items at that point.
        /// </summary>
        public IEnumerable<ItemReference> GetAllStyles()
        {
            foreach (var l in m_DefaultStyles)
            {
                yield return l.Value.StyleReference;
            }
            var local = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("hmi_graphic_gadget_styles")
                .OfType<Item>().Select(i => i.GetRef()).ToList();
            foreach (var l in local)
            {
                yield return l;
            }
        }

        /// <summary>
        /// Reading Styles on each imported set whose Guid matches forces it to load, and an
        /// exception is thrown if it is null. A reference that matches nothing does nothing, and a
        /// null reference fails at refer.ItemId.
        /// </summary>
        public void TryPokeDefaultStyles(ItemReference refer)
        {
            foreach (var l in m_DefaultStyles.Select(l => l.Value))
            {
                if (l.StyleGuid.Equals(refer.ItemId))
                {
                    if (l.Styles == null)
                    {
                        throw new System.EntryPointNotFoundException("Mission failed, we'll get em' next time.");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first export whose value is this property instance, then gathers every imported
        /// action that shares any ActionKey with it. Distinct makes an action registered under two
        /// matching keys run only once. The actions run in order, each receiving the old and new
        /// values.
        /// </summary>
        internal void OnStyleValueChanged(GadgetStyle gadgetStyle, PropertyDefinitionBase prop, object oldValue, object value)
        {
            var lz = m_StyleableProperties_WithValueChangedMetadata.FirstOrDefault(l => l.Value == prop);
            if (lz != null)
            {
                foreach (var action in lz.Metadata.ActionKeys.SelectMany(key => m_StyleValueChangedActions.Where(l => l.Metadata.ActionKeys.Contains(key))).Distinct())
                {
                    action.Value(gadgetStyle, prop, oldValue, value);
                }
            }
        }
    }
}
