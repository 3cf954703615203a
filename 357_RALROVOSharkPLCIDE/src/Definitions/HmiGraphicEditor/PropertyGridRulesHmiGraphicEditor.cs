/*
 * Supplies the property-grid behaviour of the HMI graphic editor. Fields marked with
 * ItemDefinition and Definition attributes, keyed by a type or an item type id, do two jobs: entry
 * generators add extra entries for templates, empty pages and date/time gadgets, and rules
 * generators give getters, setters, option lists, predicates, dialogs and validation for gadgets,
 * style previews, pages and template items. Most gadget edits go through
 * SetPropertyValueWithInheritance, which opens one change context, marks each gadget's inheritance
 * state and then writes the value to each unwrapped target. Style preview views are validated
 * against their preview gadget. Pages switch between regular and mirrored form by being replaced
 * at the same index in their template's page list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.ImageParser;

using Type = System.Type;
using StType = RALROVO.SharkPLC.Compiler.STLib.Type;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using GadgetStylePreviewView = RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.GadgetStylePreviewView;
using GraphicGadgetMirror = RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.GraphicGadgetMirror;
using ChartMappingsDialog = RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.ChartMappingsDialog;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;



namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    static partial class PropertyGridRulesHmiGraphicEditor
    {
        /// <summary>
        /// Validator group name passed to most of the validation calls and validator lookups below,
        /// so only validators registered under this group take part; the chart variable filter is
        /// the one lookup that uses a different group.
        /// </summary>
        private const string DefaultValidatorGroup = "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup";

        /// <summary>
        /// Grid-facing form of the boolean OrientationProperty: Horizontal is stored as true and
        /// Vertical as false, see OnOrientationPropertyChanged and OnOrientationPropertyRequested.
        /// </summary>
        private enum GadgetOrientation
        {
            Horizontal,
            Vertical
        };

        /// <summary>
        /// Gives both orientation values their display text from a dictionary, so the grid's
        /// drop-down shows these labels rather than the raw enum member names.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_GadgetOrientationMetadata =
            MetadataDefinition.Create(typeof(GadgetOrientation), MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
            {
                {GadgetOrientation.Horizontal, GT._("Horizontal")},
                {GadgetOrientation.Vertical, GT._("Vertical")},
            });

        /// <summary>
        /// Extra page width and height entries that the template item generator below adds to the
        /// grid.
        /// </summary>
        private static readonly IEnumerable<PropertyDefinitionBase> CustomWidthAndHeight = new[]
        {
            HmiGraphicTemplateItemProperties.PageWidth,
            HmiGraphicTemplateItemProperties.PageHeight
        };

        [ItemDefinition, Definition("hmi_graphic_template")]
        private static SimplePropertyGridPart m_GraphicTemplateItemEntryGenerator =
            SimplePropertyGridEntryGenerator.Create((targetSource, target) =>
            {
                // Entries are added only when every selected target is an hmi_graphic_template
                // item; one other object in a mixed selection removes them. All returns true on an
                // empty selection, so an empty target list also gets them.
                if (target.All(t => (t is Item && (t as Item).TypeId == "hmi_graphic_template")))
                {
                    return CustomWidthAndHeight;
                }
                return Enumerable.Empty<PropertyDefinitionBase>();
            });

        /// <summary>
        /// The single virtual template entry shown for empty pages by the generator below.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_GraphicalTemplateProperty = new PropertyDefinitionBase[]
        {
            MirroredGraphicEditorPageProperties.VirtualGraphicalTemplateProperty
        };

        [ItemDefinition, Definition(typeof(GraphicEditorPage))]
        private static SimplePropertyGridEntryGenerator m_TextTemplateEntryGenerator =
            SimplePropertyGridEntryGenerator.Create((targetSource, target) =>
            {
                // The template choice is offered only while every selected page is empty; as soon
                // as one page has content, no entry is added.
                if (target.All(t => (t is GraphicEditorPage && (t as GraphicEditorPage).IsEmpty)))
                {
                    return m_GraphicalTemplateProperty;
                }
                return Enumerable.Empty<PropertyDefinitionBase>();
            });

        /// <summary>
        /// RTC option shared by date/time setter and indicator gadgets.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_DateTimeProps = new PropertyDefinitionBase[]
        {
            GadgetProperties.UseTargetDeviceRTCProperty
        };

        [ItemDefinition, Definition("dateTimeSetter"), Definition("dateTimeIndicator")]
        private static SimplePropertyGridPart m_DateTimeSetterIndicator_Properties =
            SimplePropertyGridEntryGenerator.Create((targetSource, target) =>
            {
                // Both conditions are checked per target, so a mixed selection of a date/time
                // gadget and some other gadget gets no RTC entry.
                if (target.All(t => (t is GadgetBase && t.IsAnyItemOf("dateTimeSetter", "dateTimeIndicator"))))
                {
                    return m_DateTimeProps;
                }
                return VariablePropertyManager.EmptyProperties;
            });

        /// <summary>
        /// Fallback used when BuildMultiValidation returns null: it yields exactly one Ignored
        /// result, so the mapping dialogs still receive a result to pick from instead of having no
        /// validation delegate.
        /// </summary>
        private static IEnumerable<ValidationResult> EmptyMultiValidation<TValue>(TValue validatedValue)
        {
            yield return ValidationResult.Ignored;
        }

        /// <summary>
        /// Builds the variable picker for an HMI link property. The filter comes from the gadget
        /// manager for the property and the targets, and the tree root from the template manager
        /// for the given template item.
        /// </summary>
        private static RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog CreateSelectHmiVariableDialog(
            object[] targets,
            RALROVO.ApplicationModel.Infrastructure.Document.Item template,
            RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<HmiLinkBase> prop,
            HmiLinkBase existingValue)
        {
            var filter = HmiGadgetManager.Current.CreateVariableDialogFilter(prop, targets);
            IDialogItemWrapperWithChildren rootWrapper = HmiGraphicTemplateManager.Current.CreateHmiVariableDialogRoot(template, filter);

            // With no root, for example when no template item was found, an empty single-selection
            // dialog is returned with no filter and no preselected link.
            if (null == rootWrapper)
            {
                return RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog.Create(
                    Enumerable.Empty<IDialogItemWrapper>(), null, DataGridSelectionMode.Single,
                    null, null, null, false);
            }
            else
            {
                // The same filter serves both filter arguments, the existing link is preselected,
                // and the template's reference is passed along.
                return RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog.CreateWithPreselectedLink(
                    rootWrapper.Children, existingValue, DataGridSelectionMode.Single, filter, filter,
                    template.GetRefSafe(), false);
            }

        }

        /// <summary>
        /// Accepts either decimal separator by turning commas into dots before an invariant-culture
        /// parse, then rounds to three decimals. For example "3,14159" becomes "3.14159", parses to
        /// 3.14159 and is returned as 3.142; null is treated as an empty string and so fails to
        /// parse.
        /// </summary>
        private static bool TryParseDouble(string s, out double d)
        {
            s = s ?? string.Empty;
            s = s.Replace(',', '.');

            var result = Double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            if (result)
            {
                d = Math.Round(d, 3);
            }

            return result;
        }

        /// <summary>
        /// Tests the type of the variable linked to a gadget. The type section is tried first and
        /// the variable type second, and the first one found decides the result. Targets that are
        /// not linked gadgets, and links whose type cannot be found, return emptyResult.
        /// </summary>
        private static bool LinkedVariablePredicate(object target, Func<DataTypeSection, bool> typeSectionPredicate, Func<StType, bool> typePredicate, bool emptyResult = false)
        {
            if (target is IHmiLinkedGadget linkedGadget)
            {
                IHmiLinkBase linkBase = linkedGadget.Link;
                DataTypeSection variableSection;
                if (LinkHelpers.TryGetTypeSection(linkBase, out variableSection))
                {
                    return typeSectionPredicate(variableSection);
                }

                StType variableType;
                if (LinkHelpers.TryGetVariableType(linkBase, out variableType))
                {
                    return typePredicate(variableType);
                }
            }

            return emptyResult;
        }



        /// <summary>
        /// Gadget rules with the inheritance view wrapper (constructor argument true).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static SimplePropertyGridPart m_GadgetRulesGenerator = new GadgetRulesGenerator(true);

        /// <summary>
        /// Style preview views reuse the gadget rules without the inheritance wrapper (constructor
        /// argument false).
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetStylePreviewView))]
        private static SimplePropertyGridPart m_GadgetStylePreviewGenerator = new GadgetRulesGenerator(false);

        /// <summary>
        /// Style preview views also get the validation-only rules from
        /// GadgetStyleValidationGenerator.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetStylePreviewView))]
        private static SimplePropertyGridPart m_GadgetStylePreviewViewValidationGenerator = new GadgetStyleValidationGenerator();

        /// <summary>
        /// One page generator serves both regular and mirrored editor pages.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        [Definition(typeof(MirroredGraphicEditorPage))]
        private static SimplePropertyGridPart m_PageRulesGenerator = new PageRulesGenerator();

        [ItemDefinition, Definition("hmi_graphic_template")]
        private static SimplePropertyGridPart m_GraphicTemplateItemRulesGenerator =
            new HmiGraphicTemplateItemRulesGenerator();

        /// <summary>
        /// The only URL targets offered in the grid, even if OpenUrlTarget has further members:
        /// inside the HMI's own window (_self) or in a new browser window (_blank).
        /// </summary>
        private static OpenUrlTarget[] m_UrlTargetOptions = new[]
        {
            OpenUrlTarget._self,
            OpenUrlTarget._blank,
        };

        /// <summary>
        /// Value shown in page drop-downs. It keeps the page id even when the page cannot be found,
        /// so a dangling link still shows and keeps its id.
        /// </summary>
        private struct PageReference
        {
            public string PageName;
            public Guid PageId;
            /// <summary>
            /// True only when built from a live page, in which case PageName holds that page's
            /// title.
            /// </summary>
            public bool Resolved;

            public PageReference(GraphicEditorPageBase page)
            {
                if (null != page)
                {
                    PageName = page.Title;
                    PageId = page.Id;
                    Resolved = true;
                }
                else
                {
                    PageName = null;
                    PageId = Guid.Empty;
                    Resolved = false;
                }
            }

            /// <summary>
            /// Used for ids with no matching page; callers in this class pass resolved as false.
            /// </summary>
            public PageReference(Guid pageId, bool resolved)
            {
                PageName = null;
                PageId = pageId;
                Resolved = resolved;
            }

            /// <summary>
            /// A resolved page shows its title. An empty id shows an empty string, so "no page"
            /// looks blank. Any other id shows a formatted text that contains the id.
            /// </summary>
            public override string ToString()
            {
                if (Resolved)
                {
                    return PageName;
                }
                else if (PageId == Guid.Empty)
                {
                    return string.Empty;
                }
                return SH.Format(GT._("Unresolved - {0}"), PageId);
            }
        }

        private partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// The fixed time-zone keys offered for the TimeZone property; GetTimeZoneOptions
            /// returns this array as it is.
            /// </summary>
            private static string[] m_TimeZones = { "unknown", "utc", "localClient", "plc" };

            /// <summary>
            /// Text vertical alignments offered in the grid, in this display order; Stretch is not
            /// among them.
            /// </summary>
            private static readonly VerticalAlignment[] m_TextVerticalAlignments = new VerticalAlignment[]
            {
                VerticalAlignment.Bottom,
                VerticalAlignment.Top,
                VerticalAlignment.Center,
            };

            /// <summary>
            /// Text horizontal alignments offered in the grid; Stretch is not among them, unlike
            /// the image alignment lists, which take every enum value.
            /// </summary>
            private static readonly HorizontalAlignment[] m_extHorizontalAlignments = new HorizontalAlignment[]
            {
                HorizontalAlignment.Left,
                HorizontalAlignment.Right,
                HorizontalAlignment.Center,
            };

            /// <summary>
            /// Cache from rule value type to a compiled Wrap&lt;TType&gt; invoker. It is shared by
            /// all instances and filled lazily in GenerateRulesFor.
            /// </summary>
            private static Hashtable m_Wrappers = new Hashtable();

            /// <summary>
            /// True for real gadgets, where each rule's view is wrapped so the inheritance state
            /// can be shown; false for style previews.
            /// </summary>
            private bool m_UseInheritanceWrapper;

            public GadgetRulesGenerator(bool useInheritanceWrapper)
            {
                m_UseInheritanceWrapper = useInheritanceWrapper;
            }

            /// <summary>
            /// Lazily yields the editor pages of the template document that holds the gadget; a
            /// null gadget or a template without a page list yields nothing.
            /// </summary>
            private static IEnumerable<GraphicEditorPageBase> GetEditorPages(GadgetBase gadget)
            {
                if (null == gadget)
                {
                    yield break;
                }

                HmiGraphicTemplate tmpl = gadget.ParentItem.GetDocument() as HmiGraphicTemplate;
                if (null != tmpl.EditorPages)
                {
                    foreach (var page in tmpl.EditorPages)
                    {
                        yield return page;
                    }
                }
            }

            /// <summary>
            /// Records the given inheritance state for the property in the gadget's own inheritance
            /// info. Gadgets without that info are left unchanged, and a null gadget is ignored.
            /// </summary>
            private static void SetInheritanceInfo(GadgetBase gadget, PropertyDefinitionBase prop, HmiInheritance state = HmiInheritance.DirectValue)
            {
                if (null == gadget)
                {
                    return;
                }

                HmiPropertyInheritanceInfo inheritanceInfo =
                    gadget.Get<HmiPropertyInheritanceInfo>(GadgetProperties.PropertyInheritanceInfo);
                if (null != inheritanceInfo)
                {
                    inheritanceInfo.SetInheritance(prop, state);
                }
            }

            /// <summary>
            /// Central write path for gadget edits: all targets are changed inside one change
            /// context named after the property. Gadgets get their inheritance state, DirectValue
            /// unless a caller passes another one, before the value is written.
            /// </summary>
            private static void SetPropertyValueWithInheritance<T>(object wrappedTarget, PropertyDefinitionBase<T> prop, T value,
                HmiInheritance state = HmiInheritance.DirectValue)
            {
                using (new ChangeContext(prop.Name))
                {
                    // The grid hands over a wrapped target; unwrapping yields every selected
                    // object, so a multi-selection edit sets the value on each one.
                    object[] targets = (object[])SimplePropertyGrid.UnwrapTarget(wrappedTarget);
                    foreach (object target in targets)
                    {
                        if (target is GadgetBase)
                        {
                            // Non-gadget targets, such as style preview views, only receive the
                            // value and have no inheritance bookkeeping.
                            SetInheritanceInfo(target as GadgetBase, prop, state);
                        }

                        target.Set(prop, value);
                    }
                }
            }

            /// <summary>
            /// Builds a reset action for one property. Each gadget target goes back to the
            /// manager's default for that gadget, optionally passed through valueTransform together
            /// with the target; other targets have the property unset.
            /// </summary>
            private Action<object> CreateResetPropertyDelegate<T>(PropertyDefinitionBase<T> prop, Func<T, object, T> valueTransform = null)
            {
                return (obj) =>
                {
                    using (new ChangeContext("HmiGraphicEditor-ResetPropertyValue"))
                    {
                        object[] targets = (object[])SimplePropertyGrid.UnwrapTarget(obj);
                        foreach (object target in targets)
                        {
                            // The default is written only when it differs from the current value
                            // by EqualityComparer<T>.Default, so resetting a property that already
                            // holds its default writes nothing. Non-gadget targets always get
                            // UnsetValue.
                            if (target is GadgetBase)
                            {
                                T defaultVal = HmiGadgetManager.Current.GetDefaultValueForProperty(prop, target, true);
                                T curVal = prop.Get(target);

                                if (!EqualityComparer<T>.Default.Equals(curVal, defaultVal))
                                {
                                    if (null != valueTransform)
                                    {
                                        prop.Set(target, valueTransform(defaultVal, target));
                                    }
                                    else
                                    {
                                        prop.Set(target, defaultVal);
                                    }
                                }
                            }
                            else
                            {
                                ((PropertyDefinitionBase)prop).Set(target, PropertyDefinitionBase.UnsetValue);
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Parser used by ValueSetter and ValueValidation: commas become dots, the invariant
            /// culture is used, and successful results are rounded to three decimals, so "0,12345"
            /// gives 0.123.
            /// </summary>
            private static bool TryParseDouble(string s, out double d)
            {
                s = s ?? string.Empty;
                s = s.Replace(',', '.');

                var result = Double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
                if (result)
                {
                    d = Math.Round(d, 3);
                }

                return result;
            }

            /// <summary>
            /// Mirror gadgets are read-only in the grid; every writeability predicate here starts
            /// with this test.
            /// </summary>
            private static bool CommonWriteabilityPredicate(object target)
            {
                return !(target is GraphicGadgetMirror);
            }

            /// <summary>
            /// Position can be edited only for gadgets that are not in a group, which is when
            /// ParentGroupId is Guid.Empty.
            /// </summary>
            private static bool PositioningPropertyWriteabilityPredicate(object target)
            {
                return CommonWriteabilityPredicate(target) && GadgetProperties.ParentGroupIdProperty.Get(target).Equals(Guid.Empty);
            }

            /// <summary>
            /// Re-runs the grid's refresh whenever the group membership changes, so the position
            /// fields switch between editable and read-only. Targets that do not raise change
            /// notifications get no subscription and return null.
            /// </summary>
            private static IDisposable PositioningPropertySensitivity(object target, Action refresh)
            {
                INotifyPropertyChanged targetAsNotifyPropertyChanged = target as INotifyPropertyChanged;
                if (null == targetAsNotifyPropertyChanged)
                {
                    return null;
                }

                return targetAsNotifyPropertyChanged.AddPropertyChangedHandler(
                    _ => refresh(), GadgetProperties.ParentGroupIdProperty.Name);
            }

            /// <summary>
            /// Size needs the position conditions and also auto-size switched off; while
            /// AutoUpdateSize is true, width and height stay read-only.
            /// </summary>
            private static bool SizePropertyWriteabilityPredicate(object target)
            {
                return CommonWriteabilityPredicate(target)
                    && GadgetProperties.ParentGroupIdProperty.Get(target).Equals(Guid.Empty)
                    && !GadgetProperties.AutoUpdateSizeProperty.Get(target);
            }

            /// <summary>
            /// Listens to both inputs of SizePropertyWriteabilityPredicate, so grouping or
            /// ungrouping and toggling auto-size each refresh the fields.
            /// </summary>
            private static IDisposable SizePropertySensitivity(object target, Action refresh)
            {
                INotifyPropertyChanged targetAsNotifyPropertyChanged = target as INotifyPropertyChanged;
                if (null == targetAsNotifyPropertyChanged)
                {
                    return null;
                }

                return targetAsNotifyPropertyChanged.AddPropertyChangedHandler(
                    _ => refresh(), GadgetProperties.ParentGroupIdProperty.Name,
                    GadgetProperties.AutoUpdateSizeProperty.Name);
            }

			protected override SimplePropertyGridRules GenerateRulesFor<T>(
                PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // GenerateRulesForImpl returns the rules for the property. A null result falls
                // through to EmptyRules<T> below, and the wrapper is skipped in that case.
                SimplePropertyGridRules result = GenerateRulesForImpl(prop, targetSource, target);

                if (m_UseInheritanceWrapper && null != result)
                {
                    Type valueType = result.ValueType;
                    // The rule's value type can differ from T (a Guid page id shown as a
                    // PageReference, for example), so Wrap is closed over the runtime ValueType
                    // rather than over T.
                    FastMethodInfo wrapper = (FastMethodInfo)m_Wrappers[valueType];

                    if (null == wrapper)
                    {
                        // Double-checked locking: the unlocked read covers the common hit, and the
                        // repeated read under the lock ensures one invoker per value type when two
                        // threads miss at the same time. Hashtable supports many readers together
                        // with one writer.
                        lock (m_Wrappers)
                        {
                            wrapper = (FastMethodInfo)m_Wrappers[valueType];
                            if (null == wrapper)
                            {
                                // Wrap is generic and private, so it is found by reflection and
                                // closed over the value type before it is cached.
                                MethodInfo wrap = typeof(GadgetRulesGenerator).GetMethod(
                                        "Wrap", BindingFlags.NonPublic | BindingFlags.Static);
                                wrap = wrap.MakeGenericMethod(valueType);
                                m_Wrappers[valueType] = wrapper = new FastMethodInfo(wrap);
                            }
                        }
                    }

                    // Replaces the rules with the result of Wrap, which is the same rules object
                    // with its view wrapped.
                    result = (SimplePropertyGridRules)wrapper.Invoke(null, new object[] { result });
                }

                return result ?? EmptyRules<T>();
            }

            /// <summary>
            /// Wraps the view in the inheritable-property wrapper. A view that is already such a
            /// wrapper is left alone, so calling this again on the same rules never nests wrappers.
            /// </summary>
            private static SimplePropertyGridRules Wrap<TType>(SimplePropertyGridRules<TType> rules)
            {
                if (!(rules.View is HmiGraphicGadgetInheritablePropertyViewWrapper<TType>))
                {
                    SimplePropertyView<TType> innerView = rules.View;
                    rules.View = new HmiGraphicGadgetInheritablePropertyViewWrapper<TType>(innerView);
                }

                return rules;
            }

            /// <summary>
            /// Turns the selection into the gadgets to validate against: style preview views give
            /// their preview gadget. The resources folder comes from the first target that provides
            /// one. Other object kinds are skipped, so the array can be shorter than the input.
            /// </summary>
            private GadgetBase[] ResolveGadgets(object[] unwrappedTargets, out Item resourcesFolder)
            {
                resourcesFolder = null;
                var gadgets = new List<GadgetBase>(unwrappedTargets.Length);
                for (int i = 0; i < unwrappedTargets.Length; ++i)
                {
                    if (unwrappedTargets[i] is GadgetBase gadget)
                    {
                        gadgets.Add(gadget);
                        if (null == resourcesFolder)
                        {
                            resourcesFolder = gadget.GetProjectResources();
                        }
                    }
                    else if (unwrappedTargets[i] is GadgetStylePreviewView view)
                    {
                        gadgets.Add(view.PreviewGadget);
                        if (null == resourcesFolder)
                        {
                            resourcesFolder = view.GetProjectResources();
                        }
                    }
                }

                return gadgets.ToArray();
            }

            /// <summary>
            /// Applies an image rotation. When the change crosses between an upright orientation
            /// (0/180) and a turned one (90/270), width and height are swapped and the gadget is
            /// moved so that its centre stays where it was.
            /// </summary>
            private static void SetRotation(object obj, ImageRotation value)
            {
                ImageRotation oldRotation = GadgetProperties.SourceRotationProperty.Get(obj);
                bool swapWidthHeight;
                // Going from 90 to 270, or from 0 to 180, keeps the orientation class, so the box
                // is not swapped.
                if (value == ImageRotation.Degrees0 || value == ImageRotation.Degrees180)
                {
                    swapWidthHeight = (oldRotation == ImageRotation.Degrees90 || oldRotation == ImageRotation.Degrees270);
                }
                else
                {
                    swapWidthHeight = (oldRotation == ImageRotation.Degrees0 || oldRotation == ImageRotation.Degrees180);
                }

                if (swapWidthHeight)
                {
                    int left = GadgetProperties.LeftProperty.Get(obj);
                    int top = GadgetProperties.TopProperty.Get(obj);
                    int width = GadgetProperties.WidthProperty.Get(obj);
                    int height = GadgetProperties.HeightProperty.Get(obj);

                    SetPropertyValueWithInheritance(obj, GadgetProperties.WidthProperty, height);
                    SetPropertyValueWithInheritance(obj, GadgetProperties.HeightProperty, width);

                    // Square boxes keep their centre after a swap, so no move and no re-arrange
                    // are needed.
                    if (height != width)
                    {
                        // The left and top terms cancel out: correctionX is width/2 - height/2 and
                        // correctionY is height/2 - width/2. Example: left 10, top 20, 100x40
                        // rotated to 90 becomes 40x100, with correctionX 30 and correctionY -30,
                        // so left is 40 and top is -10; the centre stays at (60, 40).
                        int correctionX = left + width / 2 - (left + height / 2);
                        int correctionY = top + height / 2 - (top + width / 2);

                        if (correctionX != 0)
                        {
                            SetPropertyValueWithInheritance(obj, GadgetProperties.LeftProperty, left + correctionX);
                        }
                        if (correctionY != 0)
                        {
                            SetPropertyValueWithInheritance(obj, GadgetProperties.TopProperty, top + correctionY);
                        }

                        ((obj as GadgetBase)?.ParentPage as GraphicEditorPage)?.ArrangeGadget((GadgetBase)obj);
                    }
                }

                // The new rotation is stored last, because the swap decision above needs the old
                // rotation; this write goes straight to the property, without the inheritance
                // bookkeeping.
                GadgetProperties.SourceRotationProperty.Set(obj, value);
            }

            /// <summary>
            /// Gives the mapping dialogs a per-mapping callback, but only when exactly one gadget
            /// is selected; for a multi-selection, or a non-gadget target, it returns null.
            /// </summary>
            private Action<HmiGraphicStateMapping> CreateMappingFormatter<TMappings>(object[] unwrappedTargets,
				SimplePropertyDefinition<TMappings> mappingsProperty)
				where TMappings : HmiGraphicStateMappings
            {
                if (unwrappedTargets.Length == 1 && unwrappedTargets[0] is GadgetBase)
                {
                    // The default mappings are fetched once and only when the callback first runs;
                    // false is passed as the manager's third argument here, unlike the reset path,
                    // which passes true.
                    var defaultMappings = new Lazy<HmiGraphicStateMappings>(
                        () => HmiGadgetManager.Current.GetDefaultValueForProperty(
                            mappingsProperty, unwrappedTargets[0], false));
                    // For each mapping it is given, the callback finds the default mapping with
                    // the same Value and copies the given mapping's foreground color onto it;
                    // mappings without a default counterpart are ignored.
                    return mapping =>
                    {
                        HmiGraphicStateMapping defaultMapping =
                            defaultMappings.Value.FirstOrDefault(
                                m => m.Value == mapping.Value);
                        if (null != defaultMapping)
                        {
                            defaultMapping.ForegroundColor = mapping.ForegroundColor;
                        }
                    };
                }

                return null;
            }


            // If you have more than one GadgetBase selected
            // then it takes the parent item of the first
            private Item GetHmiTemplateItem(object target)
            {
                // First throws InvalidOperationException when the unwrapped targets hold no
                // non-null object. A first object that is not a gadget makes the method return
                // null.
                GadgetBase gadget = SimplePropertyGrid.UnwrapTarget(target)
                    .First(o => o != null) as GadgetBase;

                if (gadget == null)
                {
                    return null;
                }

                return gadget.ParentItem;
            }

            /// <summary>
            /// Collects, across the selection, the first non-null existing link (for preselection)
            /// and the first gadget's template item, then builds the picker for that property.
            /// </summary>
            private static RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog
                SelectHmiVariableDialogFactory(object target,
				PropertyDefinitionBase<HmiLinkBase> variableProperty)
            {
                object[] targets = SimplePropertyGrid.UnwrapTarget(target);
                HmiLinkBase existingLink = null;
                Item templateItem = null;
                foreach (var t in targets)
                {
                    if (existingLink == null)
                    {
                        HmiLinkBase var = variableProperty.Get(t);
                        if (var != null)
                        {
                            existingLink = var;
                        }
                    }

                    if (templateItem == null)
                    {
                        GadgetBase gadgetBase = t as GadgetBase;
                        if (gadgetBase != null)
                        {
                            templateItem = gadgetBase.ParentItem;
                        }
                    }

                    // The scan stops as soon as both values are known; otherwise it runs through
                    // every target, and either value may remain null.
                    if (existingLink != null && templateItem != null)
                    {
                        break;
                    }
                }

                return CreateSelectHmiVariableDialog(targets, templateItem, variableProperty, existingLink);
            }

            /// <summary>
            /// Image picker for gadget source properties. The current value is the first non-null
            /// reference among the targets, and the offered items are the solution resources of the
            /// first relevant target, limited to the two image item types.
            /// </summary>
            private static SelectHmiResourceDialog CreateSelectHmiResourceDialog(object obj,
				PropertyDefinitionBase<ItemReference> prop)
            {
                object[] targets = SimplePropertyGrid.UnwrapTarget(obj);

                ItemReference val = targets.Select(ut => prop.Get(ut))
                    .Where(r => r != null).FirstOrDefault();
                ItemReference[] acceptedItems = null;
                // When the whole selection is style previews, their resources are used; in any
                // other case the resources come from the first gadget in the selection.
                if (targets.All(t => t is GadgetStylePreviewView))
                {
                    acceptedItems = targets.OfType<GadgetStylePreviewView>()
                        .Select(style => style.GetSolutionResources()).FirstOrDefault()
                        .OfType<Item>().Select(item => item.GetRef()).ToArray();
                }
                else
                {
                    acceptedItems = targets.OfType<GadgetBase>()
                        .Select(gadget => gadget.GetSolutionResources()).FirstOrDefault()
                        .OfType<Item>().Select(item => item.GetRef()).ToArray();
                }

                return SelectHmiResourceDialog.CreateDialog(
                    acceptedItems, val, DataGridSelectionMode.Single,
                    new[] { "hmi_resources_default_image", "hmi_resources_image" });
            }


            #region RulesForCommonProperties

            #region Name
            private void OnNamePropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.NameProperty, value);
            }
            #endregion

            #region Tooltip
            private void OnTooltipPropertyChanged(object obj, string value)
            {
                // An empty tooltip is stored as null instead of an empty string.
                SetPropertyValueWithInheritance(obj, GadgetProperties.TooltipProperty, string.IsNullOrEmpty(value) ? null : value);
            }
            #endregion

            #region Width
            private void OnWidthPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.WidthProperty, value);
            }

            /// <summary>
            /// Clamps a new width to the page. If the gadget's right edge passes the page width, it
            /// is first pulled left (not below 0) and then capped at the page width. Example: page
            /// 800, left 700, width 200 gives left 600 and width 200; left 100 and width 1000 gives
            /// left 0 and width 800.
            /// </summary>
            private int AdjustWidth(int width, object obj)
            {
                // Try to limit it to the page size
                GadgetBase gadget = obj as GadgetBase;
                if (null != gadget)
                {
                    Item itm = gadget.ParentItem;
                    if (null != itm)
                    {
                        int pageWidth = HmiGraphicTemplateItemProperties.PageWidth.Get(itm);
                        int left = GadgetProperties.LeftProperty.Get(gadget);
                        int right = left + width;
                        if (right > pageWidth)
                        {
                            // The left shift is written straight to the property, outside the
                            // inheritance bookkeeping used for the width itself.
                            GadgetProperties.LeftProperty.Set(gadget, Math.Max(0, left - (right - pageWidth)));
                            return Math.Min(pageWidth, width);
                        }
                    }
                }

                return width;
            }
            #endregion

            #region Height
            private void OnHeightPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.HeightProperty, value);
            }

            /// <summary>
            /// Same clamp as AdjustWidth for the vertical axis, but the usable height leaves out
            /// the page header. Example: page 600 with a 50 header leaves 550, so top 500 and
            /// height 100 becomes top 450 and height 100.
            /// </summary>
            private int AdjustHeight(int height, object obj)
            {
                // Try to limit it to the page size
                GadgetBase gadget = obj as GadgetBase;
                if (null != gadget)
                {
                    Item itm = gadget.ParentItem;
                    if (null != itm)
                    {
                        int pageHeight = HmiGraphicTemplateItemProperties.PageHeight.Get(itm);
                        pageHeight -= HmiGraphicTemplateItemProperties.PageHeaderHeight.Get(itm);
                        int top = GadgetProperties.TopProperty.Get(gadget);
                        int bottom = top + height;
                        if (bottom > pageHeight)
                        {
                            GadgetProperties.TopProperty.Set(gadget, Math.Max(0, top - (bottom - pageHeight)));
                            return Math.Min(pageHeight, height);
                        }
                    }
                }
                return height;
            }
            #endregion

            #region Left
            private void OnLeftPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.LeftProperty, value);
            }
            #endregion

            #region Top
            private void OnTopPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.TopProperty, value);
            }
            #endregion

            #region BorderThickness
            private void OnBorderThicknessPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.BorderThicknessProperty, value);
            }
            #endregion

            #region CornerRadius
            private void OnCornerRadiusPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.CornerRadiusProperty, value);
            }
            #endregion

            #region Source

            /// <summary>
            /// Lists every image and default-image item below the resources root of the gadget's
            /// HMI project; a missing gadget, template item, project or resources root gives an
            /// empty sequence.
            /// </summary>
            private IEnumerable<ItemReference> GetSourceRefs(object obj)
            {
                GadgetBase gadget = obj as GadgetBase;
                if (null != gadget)
                {
                    Item templateItem = gadget.ParentItem;
                    if (null != templateItem)
                    {
                        // Walks up from the template item, itself included, to the enclosing
                        // hmi_project item.
                        Item projItem = templateItem.ParentsAndSelfFirstOrDefault("hmi_project");
                        if (null != projItem)
                        {
                            Item resroot = projItem.Children.WhereIsItem("hmi_resources_root_directory").OfType<Item>().FirstOrDefault();
                            if (resroot != null)
                            {
                                return resroot.Descendants().WhereIsAnyItemOf("hmi_resources_image",
                                    "hmi_resources_default_image").OfType<Item>().
                                    Select(image => image.GetRef());
                            }
                        }
                    }
                }

                return Enumerable.Empty<ItemReference>();
            }

            private void UpdateTypedSource(object obj,
                SimplePropertyGridRules<ItemReference> rules)
            {
            }

            private void SourceSetter(object obj, ItemReference value,
                PropertyDefinitionBase<ItemReference> sourceProperty)
            {
                SetPropertyValueWithInheritance(obj, sourceProperty, value);
            }

            private SelectHmiResourceDialog SourceDialogFactory(object obj,
                SimplePropertyGridRules<ItemReference> rules,
                PropertyDefinitionBase<ItemReference> sourceProperty)
            {
                return CreateSelectHmiResourceDialog(obj, sourceProperty);
            }

            private void OnSourceDialogResult(object obj,
                SimplePropertyGridRules<ItemReference> rules,
                SelectHmiResourceResult result,
                PropertyDefinitionBase<ItemReference> sourceProperty)
            {
                // A cancelled or empty dialog result leaves newSource null, so the source is
                // cleared rather than left as it was.
                ItemReference newSource = result?.FirstOrDefault()?.GetRefSafe();
                SetPropertyValueWithInheritance(obj, sourceProperty, newSource);
            }

            #endregion

            #region Format
            /// <summary>
            /// Commas in a number format become dots before it is stored, matching the separator
            /// handling of TryParseDouble.
            /// </summary>
            private void OnFormatPropertyChanged(object obj, string value)
            {
                if (value != null)
                {
                    value = value.Replace(',', '.');
                }

                SetPropertyValueWithInheritance(obj, GadgetProperties.FormatProperty, value);
            }
            #endregion

            #region Unit
            private void OnUnitPropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.UnitProperty, value);
            }
            #endregion

            #region Text
            private void OnTextPropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.TextProperty, value);
            }
            #endregion

            #region VariableRules
            /// <summary>
            /// The variable is shown as the link's text, or as an empty string when no variable is
            /// linked; it is changed only through the dialog.
            /// </summary>
            private string VariableGetter(object obj)
            {
                HmiLinkBase val = GadgetProperties.VariableProperty.Get(obj);
                if (null != val)
                {
                    return val.ToString();
                }
                return "";
            }

            private void VariableSetter(object obj, string value)
            {
                // empty, this is just a "label"
            }

            private RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog
                VariableDialogFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                return SelectHmiVariableDialogFactory(
                    wrappedItem, GadgetProperties.VariableProperty);
            }

            /// <summary>
            /// Shared handler for all variable pickers on gadgets: the first result item becomes
            /// the new link through the dialog's conversion. A null first item clears the property,
            /// and the write goes through the inheritance path.
            /// </summary>
            private void OnSelectHmiVariableDialogResult(object target,
                    SelectHmiVariableResult result,
					PropertyDefinitionBase<HmiLinkBase> prop)
            {
                HmiLinkBase newSelection = null;

                // First throws when the result has no items, so this relies on the dialog
                // returning at least one entry, possibly null.
                IDialogItemWrapper wrapper = result.First();
                if (wrapper != null)
                {
                    newSelection = RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog.GetHmiLinkFromDialogItem(wrapper);
                }

                SetPropertyValueWithInheritance(target, prop, newSelection);
            }

            private void OnVariableDialogResult(object wrappedItem,
                SimplePropertyGridRules<string> rules, SelectHmiVariableResult result)
            {
                OnSelectHmiVariableDialogResult(wrappedItem, result, GadgetProperties.VariableProperty);
            }

            private void UpdateTypedVariable(object obj,
                SimplePropertyGridRules<string> rules)
            {
            }

            private void VariableAction(object obj)
            {
            }
            #endregion

            #region TimeZonesDefinition
            private void OnTimeZonedPropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.TimeZoneProperty, value);
            }

            private IEnumerable<string> GetTimeZoneOptions(object x)
            {
                return m_TimeZones;
            }
            #endregion

            #region AlarmStatusVariableRules
            /// <summary>
            /// Shows the alarm status variable relative to the gadget's main variable, not as a
            /// full path; the reset and acknowledge variables below do the same.
            /// </summary>
            private string AlarmVariableGetter(object obj)
            {
                return LinkHelpers.GetRelativePath(GadgetProperties.VariableProperty.Get(obj),
                    GadgetProperties.AlarmStatusVariableProperty.Get(obj));
            }

            private void AlarmVariableSetter(object obj, string value)
            {
                // empty, this is just a "label"
            }

            private RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog
                AlarmVariableDialogFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                return SelectHmiVariableDialogFactory(
                    wrappedItem, GadgetProperties.AlarmStatusVariableProperty);
            }

            private void OnAlarmVariableDialogResult(object wrappedItem,
                SimplePropertyGridRules<string> rules, SelectHmiVariableResult result)
            {
                OnSelectHmiVariableDialogResult(wrappedItem, result, GadgetProperties.AlarmStatusVariableProperty);
            }

            private void UpdateTypedAlarmVariable(object obj,
                SimplePropertyGridRules<string> rules)
            {
            }
            #endregion

            #region ResetVariableRules
            private string ResetVariableGetter(object obj)
            {
                return LinkHelpers.GetRelativePath(GadgetProperties.VariableProperty.Get(obj),
                    GadgetProperties.ResetVariableProperty.Get(obj));
            }

            private void ResetVariableSetter(object obj, string value)
            {
                // empty, this is just a "label"
            }

            private RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog
                ResetVariableDialogFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                return SelectHmiVariableDialogFactory(
                    wrappedItem, GadgetProperties.ResetVariableProperty);
            }

            private void OnResetVariableDialogResult(object wrappedItem,
                SimplePropertyGridRules<string> rules, SelectHmiVariableResult result)
            {
                OnSelectHmiVariableDialogResult(wrappedItem, result, GadgetProperties.ResetVariableProperty);
            }

            private void UpdateTypedResetVariable(object obj,
                SimplePropertyGridRules<string> rules)
            {
            }
            #endregion

            #region AcknowledgeVariableRules
            private string AcknowledgeVariableGetter(object obj)
            {
                return LinkHelpers.GetRelativePath(GadgetProperties.VariableProperty.Get(obj),
                    GadgetProperties.AcknowledgeVariableProperty.Get(obj));
            }

            private void AcknowledgeVariableSetter(object obj, string value)
            {
                // empty, this is just a "label"
            }

            private RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog
                AcknowledgeVariableDialogFactory(object wrappedItem,
                SimplePropertyGridRules<string> rules)
            {
                return SelectHmiVariableDialogFactory(
                    wrappedItem, GadgetProperties.AcknowledgeVariableProperty);
            }

            private void OnAcknowledgeVariableDialogResult(object wrappedItem,
                SimplePropertyGridRules<string> rules, SelectHmiVariableResult result)
            {
                OnSelectHmiVariableDialogResult(wrappedItem, result, GadgetProperties.AcknowledgeVariableProperty);
            }

            private void UpdateTypedAcknowledgeVariable(object obj,
                SimplePropertyGridRules<string> rules)
            {
            }
            #endregion

            #region Confirm Acknowledge/Reset
            private void OnConfirmAlarmAcknowledgePropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(
                    obj, GadgetProperties.ConfirmAlarmAcknowledgeProperty, value);
            }

            private void OnConfirmAlarmResetPropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(
                    obj, GadgetProperties.ConfirmAlarmResetProperty, value);
            }
            #endregion

            #region LinkActionTypeRules
            private void OnLinkActionTypePropertyChanged(object obj, LinkActionType value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.LinkActionTypeProperty, value);
            }

            /// <summary>
            /// Every LinkActionType value is offered, unlike the URL targets, which are limited to
            /// m_UrlTargetOptions.
            /// </summary>
            private IEnumerable<LinkActionType> GetLinkActionOptions(object obj)
            {
                return Enum.GetValues(typeof(LinkActionType)).Cast<LinkActionType>();
            }
            #endregion

            #region PageLinkRules

            /// <summary>
            /// Looks up the stored page id among the pages of the gadget's template; when no page
            /// matches, the reference keeps the id and is marked unresolved.
            /// </summary>
            private PageReference PageLinkGetter(object obj)
            {
                Guid pageId = GadgetProperties.PageIdProperty.Get(obj);
                GraphicEditorPageBase targetPage = GetEditorPages(obj as GadgetBase).FirstOrDefault(p => p.Id.Equals(pageId));

                if (targetPage != null)
                {
                    return new PageReference(targetPage);
                }
                else
                {
                    return new PageReference(pageId, false);
                }
            }

            /// <summary>
            /// Only the page id is validated, through the validators registered for PageIdProperty.
            /// </summary>
            private Exception PageLinkValidation(object obj, PageReference value)
            {
                return ValidationManager.ValidateThroughValidators<Guid>(obj, value.PageId,
                    GadgetProperties.PageIdProperty, DefaultValidatorGroup).ToException();
            }

            private void PageLinkSetter(object obj, PageReference value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.PageIdProperty, value.PageId);
            }

            /// <summary>
            /// The page link field is shown only while the link action is Page;
            /// PageLinkSensitivitySource re-evaluates this when the action changes.
            /// </summary>
            private bool PageLinkPredicate(object obj)
            {
                return GadgetProperties.LinkActionTypeProperty.Get(obj) == LinkActionType.Page;
            }

            /// <summary>
            /// Non-notifying targets get no subscription and return null, the same pattern as the
            /// other sensitivity sources.
            /// </summary>
            private IDisposable PageLinkSensitivitySource(object obj, Action action)
            {
                if (obj is INotifyPropertyChanged textable)
                {
                    return textable.AddPropertyChangedHandler(_ => action(), GadgetProperties.LinkActionTypeProperty.Name);
                }
                return null;
            }

            /// <summary>
            /// Every page of the gadget's template is offered, each as a resolved reference.
            /// </summary>
            private IEnumerable<PageReference> GetPages(object obj)
            {
                return GetEditorPages(obj as GadgetBase).Select(p => new PageReference(p));
            }
            #endregion

            #region URLLinkRules
            private void UrlLinkSetter(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.UrlProperty, value);
            }

            /// <summary>
            /// URL and URL target fields apply only when the link action is Url.
            /// </summary>
            private bool UrlLinkPredicate(object obj)
            {
                return GadgetProperties.LinkActionTypeProperty.Get(obj) == LinkActionType.Url;
            }

            private IDisposable UrlLinkSensitivitySource(object obj, Action action)
            {
                if (obj is INotifyPropertyChanged textable)
                {
                    return textable.AddPropertyChangedHandler(_ => action(), GadgetProperties.LinkActionTypeProperty.Name);
                }
                return null;
            }
            #endregion

            #region UrlTargetRules
            private void UrlTargetSetter(object obj, OpenUrlTarget value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.UrlTargetProperty, value);
            }

            private bool UrlTargetPredicate(object obj)
            {
                return GadgetProperties.LinkActionTypeProperty.Get(obj) == LinkActionType.Url;
            }

            private IDisposable UrlTargetSensitivitySource(object obj, Action action)
            {
                if (obj is INotifyPropertyChanged textable)
                {
                    return textable.AddPropertyChangedHandler(_ => action(), GadgetProperties.LinkActionTypeProperty.Name);
                }
                return null;
            }

            /// <summary>
            /// Returns the restricted list, not every value of OpenUrlTarget.
            /// </summary>
            private IEnumerable<OpenUrlTarget> GetUrlTargets(object obj)
            {
                return m_UrlTargetOptions;
            }
            #endregion

            #region ImageHorizontalAlignmentRules
            private void OnImageHorizontalAlignmentPropertyChanged(object obj, HorizontalAlignment value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ImageHorizontalAlignmentProperty, value);
            }

            private IEnumerable<HorizontalAlignment> GetImageHorizontalAlignmentValue(object obj)
            {
                return Enum.GetValues(typeof(HorizontalAlignment)).Cast<HorizontalAlignment>();
            }
            #endregion

            #region ImageVerticalAlignmentRules
            private void OnImageVerticalAlignmentPropertyChanged(object obj, VerticalAlignment value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ImageVerticalAlignmentProperty, value);
            }

            private IEnumerable<VerticalAlignment> GetImageVerticalAlignmentValue(object obj)
            {
                return Enum.GetValues(typeof(VerticalAlignment)).Cast<VerticalAlignment>();
            }
            #endregion

            #region HorizontalAlignmentRules
            private void OnHorizontalAlignmentPropertyChanged(object obj, HorizontalAlignment value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.HorizontalAlignmentProperty, value);
            }

            /// <summary>
            /// Text alignments use the restricted arrays; the image alignment getters above return
            /// all enum values.
            /// </summary>
            private IEnumerable<HorizontalAlignment> GetHorizontalAlignmentValue(object obj)
            {
                return m_extHorizontalAlignments;
            }
            #endregion

            #region VerticalAlignmentRules
            private void OnVerticalAlignmentPropertyChanged(object obj, VerticalAlignment value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.VerticalAlignmentProperty, value);
            }

            private IEnumerable<VerticalAlignment> GetVerticalAlignmentValue(object obj)
            {
                return m_TextVerticalAlignments;
            }
            #endregion

            #region FontFamilyRules
            private void OnFontFamilyPropertyChanged(object obj, string value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.FontFamilyProperty, value);
            }

            /// <summary>
            /// Font names come from the template manager, not from this class.
            /// </summary>
            private IEnumerable<string> GetFontFamilyNames(object obj)
            {
                return HmiGraphicTemplateManager.Current.FontFamilyNames;
            }
            #endregion

            #region TextSizeRules
            private void OnFontSizePropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.FontSizeProperty, value);
            }
            #endregion
            #endregion

            #region TPGStateMappings

            #region ForDigitalIndicator
            private void OnStatesMappingPropertyChanged(object obj, HmiGraphicStateMappings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.StatesMappingProperty, value);
            }

            private HmiGraphicStateMappings GetStateMappings(object ut)
            {
                return GadgetProperties.StatesMappingProperty.Get(ut);
            }

            /// <summary>
            /// A non-null mapping set counts as custom; the same test is used for the alarm, int
            /// and bool mappings.
            /// </summary>
            private bool PredicateCustomDigitalStateMappings(HmiGraphicStateMappings states)
            {
                return states != null;
            }

            private void OnStatesMappingDialogResult(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules, HmiGraphicStateMappings result)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.StatesMappingProperty, result);
            }

            private void UpdateStatesMapping(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
            }
            #endregion

            #region ForDigitalSetterButtons
            /// <summary>
            /// Matches only digitalsetterbuttons items; this predicate selects gadgets, not values.
            /// </summary>
            private bool PredicateGadgetForButtons(GadgetBase t)
            {
                return t.IsItem("digitalsetterbuttons");
            }

            #region DefaultBackgroundColor
            private void FormatDigitalDefaultButtonMapping(HmiGraphicStateMapping mapping)
            {
                // green
                mapping.BackgroundColor = "#FF8FC73E";
            }
            #endregion


            #endregion

            #region ForAlarmStateIndicator
            private void OnAlarmStatesMappingPropertyChanged(object obj, HmiGraphicStateMappings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.AlarmStatesMappingProperty, value);
            }

            private HmiGraphicStateMappings GetAlarmStateMappings(object ut)
            {
                return GadgetProperties.AlarmStatesMappingProperty.Get(ut);
            }

            private bool PredicateCustomAlarmStateMappings(HmiGraphicStateMappings val)
            {
                return val != null;
            }

            private void OnAlarmStatesMappingDialogResult(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules, HmiGraphicStateMappings result)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.AlarmStatesMappingProperty, result);
            }

            private void UpdateAlarmStatesMapping(object obj,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
            }

            /// <summary>
            /// Builds the alarm state dialog. Values are limited to the Int range and may be mapped
            /// by single value or by range. Its starting content is the first non-null alarm
            /// mapping in the selection or, when there is none, a default taken from the linked
            /// variable's type.
            /// </summary>
            private IDialogLogic<HmiGraphicStateMappings> AlarmStatesMappingDialogFactory(object x,
                SimplePropertyGridRules<HmiGraphicStateMappings> rules)
            {
                object[] unwrappedTargets = SimplePropertyGrid.UnwrapTarget(x);
                HmiGraphicStateMappings alarmStateMappings = unwrappedTargets
                    .Select(ut => GadgetProperties.AlarmStatesMappingProperty.Get(ut))
                    .Where(val => val != null).FirstOrDefault();

                // Only the range info is kept; the bool result of TryGetNumberRangeInfo is not
                // checked, so on failure the default struct is used.
                TypeNumberRangeInfo rangeInfo = default(TypeNumberRangeInfo);
                ((StType)ElementaryType.Int).TryGetNumberRangeInfo(out rangeInfo);
                TypeNumberRangeInfo[] rangeInfos = new[] { rangeInfo };
                StateMappingType[] mappingTypes = new[] { StateMappingType.Value, StateMappingType.Range };

                Item resourcesFolder;
                GadgetBase[] gadgets = ResolveGadgets(unwrappedTargets, out resourcesFolder);
                GadgetBase firstGadget = gadgets.FirstOrDefault();

                // Validation runs against the resolved gadgets with the validators that
                // BuildMultiValidation finds for StatesMappingProperty; a null builder result
                // falls back to a single Ignored.
                Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>> validation =
                    ValidationManager.Current.BuildMultiValidation<HmiGraphicStateMappings>(gadgets,
                        GadgetProperties.StatesMappingProperty, new[] { DefaultValidatorGroup })
                    ?? new Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>>(EmptyMultiValidation<HmiGraphicStateMappings>);

                // Defaults are looked up only when no target has its own mappings. The type
                // section of the link is tried first, and the variable type only when no section
                // is found.
                if (null == alarmStateMappings)
                {
                    HmiLinkBase link = GadgetProperties.VariableProperty.Get(firstGadget);
                    DataTypeSection typeSection;
                    if (LinkHelpers.TryGetTypeSection(link, out typeSection))
                    {
                        IIdentifier identifier;
                        IStTypeHmiGraphicStateMappingsDescriptor descriptor;
                        // The default can come only from a mappings descriptor found on the type;
                        // without one, the mappings stay null and the dialog opens with null.
                        if (typeSection.TryFindDescriptor<IStTypeHmiGraphicStateMappingsDescriptor>(out identifier, out descriptor))
                        {
                            alarmStateMappings = descriptor.GetDefaultHmiGraphicStateMappings(identifier, resourcesFolder);
                        }
                    }
                    else
                    {
                        StType variableType;
                        StType descriptorType;
                        IStTypeHmiGraphicStateMappingsDescriptor descriptor;
                        if (LinkHelpers.TryGetVariableType(link, out variableType)
                            && variableType.TryFindDescriptor<IStTypeHmiGraphicStateMappingsDescriptor>(out descriptorType, out descriptor))
                        {
                            alarmStateMappings = descriptor.GetDefaultHmiGraphicStateMappings(descriptorType, resourcesFolder);
                        }
                    }
                }

                // The image lookup returns the image source of the starting mapping whose Value
                // equals the state, or null; the two flags differ from the int and bool dialogs,
                // which pass false, false and a formatter.
                return new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.HmiGraphicStateMappingsDialog<HmiGraphicStateMappings>(
                    alarmStateMappings, rangeInfos, mappingTypes,
                    dialogValue => validation(dialogValue).PickHighestPriorityResult(),
                    true, false, resourcesFolder, firstGadget,
                    state => alarmStateMappings?.FirstOrDefault(m => m.Value == state)?.ImageSource,
                    null);
            }
            #endregion

            #region ForTextDigitalState/ForValueDigitalState
            private void OnIntTpgStatesMappingPropertyChanged(object obj, HmiGraphicIntTPGStateMappings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.IntTpgStatesMappingProperty, value);
            }

            private HmiGraphicIntTPGStateMappings GetIntTpgStateMappings(object ut)
            {
                return GadgetProperties.IntTpgStatesMappingProperty.Get(ut);
            }

            private bool PredicateCustomIntTpgStateMappings(HmiGraphicIntTPGStateMappings val)
            {
                return val != null;
            }

            private void OnIntTpgStatesMappingDialogResult(object obj,
                SimplePropertyGridRules<HmiGraphicIntTPGStateMappings> rules, HmiGraphicIntTPGStateMappings result)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.IntTpgStatesMappingProperty, result);
            }

            private void UpdateIntTpgStatesMapping(object obj,
                SimplePropertyGridRules<HmiGraphicIntTPGStateMappings> rules)
            {
            }

            /// <summary>
            /// Int text/value state dialog: values are in the Uint range and mapped by single value
            /// only; with no mapping on the selection, it starts from the default set without
            /// images.
            /// </summary>
            private IDialogLogic<HmiGraphicIntTPGStateMappings> IntTpgStatesMappingDialogFactory(object x,
                SimplePropertyGridRules<HmiGraphicIntTPGStateMappings> rules)
            {
                object[] unwrappedTargets = SimplePropertyGrid.UnwrapTarget(x);
                HmiGraphicIntTPGStateMappings mappings = unwrappedTargets
                    .Select(ut => GadgetProperties.IntTpgStatesMappingProperty.Get(ut))
                    .Where(val => val != null).FirstOrDefault();

                TypeNumberRangeInfo rangeInfo = default(TypeNumberRangeInfo);
                ((StType)ElementaryType.Uint).TryGetNumberRangeInfo(out rangeInfo);
                TypeNumberRangeInfo[] rangeInfos = new[] { rangeInfo };
                StateMappingType[] mappingTypes = new[] { StateMappingType.Value };

                Item resourcesFolder;
                GadgetBase[] gadgets = ResolveGadgets(unwrappedTargets, out resourcesFolder);
                GadgetBase firstGadget = gadgets.FirstOrDefault();

                Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>> validation =
                    ValidationManager.Current.BuildMultiValidation<HmiGraphicStateMappings>(gadgets,
                        GadgetProperties.StatesMappingProperty, new[] { DefaultValidatorGroup })
                    ?? new Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>>(EmptyMultiValidation<HmiGraphicStateMappings>);
                // The formatter is non-null only for a single selected gadget (see
                // CreateMappingFormatter).
                Action<HmiGraphicStateMapping> formatter =
                    CreateMappingFormatter(unwrappedTargets, GadgetProperties.IntTpgStatesMappingProperty);

                return new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.HmiGraphicStateMappingsDialog<HmiGraphicIntTPGStateMappings>(
                    mappings ?? HmiGraphicIntTPGStateMappings.DefaultWithoutImages, rangeInfos, mappingTypes,
                    dialogValue => validation(dialogValue).PickHighestPriorityResult(),
                    false, false, resourcesFolder, firstGadget, null, formatter);
            }
            #endregion

            #region ForBoolTextDigitalState
            private void OnBoolTpgStatesMappingPropertyChanged(object obj, HmiGraphicBoolTPGStateMappings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.BoolTpgStatesMappingProperty, value);
            }

            private HmiGraphicBoolTPGStateMappings GetBoolTpgStateMappings(object ut)
            {
                return GadgetProperties.BoolTpgStatesMappingProperty.Get(ut);
            }

            private bool PredicateCustomBoolTpgStateMappings(HmiGraphicBoolTPGStateMappings val)
            {
                return val != null;
            }

            private void OnBoolTpgStatesMappingDialogResult(object obj,
                SimplePropertyGridRules<HmiGraphicBoolTPGStateMappings> rules, HmiGraphicBoolTPGStateMappings result)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.BoolTpgStatesMappingProperty, result);
            }

            private void UpdateBoolTpgStatesMapping(object obj,
                SimplePropertyGridRules<HmiGraphicBoolTPGStateMappings> rules)
            {
            }

            /// <summary>
            /// Bool text state dialog: same flow as the int variant but limited to the Bool range,
            /// starting from the bool default without images.
            /// </summary>
            private IDialogLogic<HmiGraphicBoolTPGStateMappings> BoolTpgStatesMappingDialogFactory(object x,
                SimplePropertyGridRules<HmiGraphicBoolTPGStateMappings> rules)
            {
                object[] unwrappedTargets = SimplePropertyGrid.UnwrapTarget(x);
                HmiGraphicBoolTPGStateMappings mappings = unwrappedTargets
                    .Select(ut => GadgetProperties.BoolTpgStatesMappingProperty.Get(ut))
                    .Where(val => val != null).FirstOrDefault();

                TypeNumberRangeInfo rangeInfo = default(TypeNumberRangeInfo);
                ((StType)ElementaryType.Bool).TryGetNumberRangeInfo(out rangeInfo);
                TypeNumberRangeInfo[] rangeInfos = new[] { rangeInfo };
                StateMappingType[] mappingTypes = new[] { StateMappingType.Value };

                Item resourcesFolder;
                GadgetBase[] gadgets = ResolveGadgets(unwrappedTargets, out resourcesFolder);
                GadgetBase firstGadget = gadgets.FirstOrDefault();

                Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>> validation =
                    ValidationManager.Current.BuildMultiValidation<HmiGraphicStateMappings>(gadgets,
                        GadgetProperties.StatesMappingProperty, new[] { DefaultValidatorGroup })
                    ?? new Func<HmiGraphicStateMappings, IEnumerable<ValidationResult>>(EmptyMultiValidation<HmiGraphicStateMappings>);
                Action<HmiGraphicStateMapping> formatter =
                    CreateMappingFormatter(unwrappedTargets, GadgetProperties.BoolTpgStatesMappingProperty);

                return new RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.HmiGraphicStateMappingsDialog<HmiGraphicBoolTPGStateMappings>(
                    mappings ?? HmiGraphicBoolTPGStateMappings.DefaultWithoutImages, rangeInfos, mappingTypes,
                    dialogValue => validation(dialogValue).PickHighestPriorityResult(),
                    false, false, resourcesFolder, firstGadget, null, formatter);
            }
            #endregion

            #endregion

            #region ValueRules
            /// <summary>
            /// Integer and bool variables both count as integer-valued, so ValueSetter rounds up
            /// values meant for either.
            /// </summary>
            private bool PredicateForIntegerValue(DataTypeSection typeSection)
            {
                ElementaryType.Kind elementaryType = default(ElementaryType.Kind);
                return typeSection.TryGetElementaryTypeKind(out elementaryType)
                    && (elementaryType.IsIntegerKind() || elementaryType.IsBoolKind());
            }

            private bool PredicateForVariableHasIntegerValue(StType type)
            {
                return type.IsIntegerVariableType() || type.IsBoolVariableType();
            }

            /// <summary>
            /// ToString is called on the stored value directly, so the value is expected to be
            /// non-null.
            /// </summary>
            private string ValueGetter<T>(object obj, PropertyDefinitionBase<T> prop)
            {
                return prop.Get(obj).ToString();
            }

            /// <summary>
            /// Parses the text, rounds it up to a whole number when the gadget's linked variable is
            /// integer or bool, and stores it as a nullable double. Example: "2,25" is stored as 3
            /// for an INT variable and as 2.25 for a REAL one; text that fails to parse writes
            /// nothing.
            /// </summary>
            private void ValueSetter<T>(object obj, string value, PropertyDefinitionBase<T> prop)
            {
                double d = 0;

                if (TryParseDouble(value, out d))
                {
                    if (LinkedVariablePredicate(obj, PredicateForIntegerValue, PredicateForVariableHasIntegerValue, emptyResult: false))
                        d = Math.Ceiling(d);

                    // The property is cast to a nullable double property because these value
                    // properties are written as double? whatever T the rules were built for.
                    SetPropertyValueWithInheritance(obj, (object)prop as PropertyDefinitionBase<double?>,
                        (double?)d);
                }
            }

            /// <summary>
            /// Text that fails to parse is reported as InvalidValue. Otherwise the validators see
            /// the parsed and rounded number, before the rounding up that ValueSetter applies for
            /// integer variables.
            /// </summary>
            private Exception ValueValidation<T>(object obj, string value, PropertyDefinitionBase<T> prop)
            {
                ValidationResult result = null;
                double d = 0;
                if (TryParseDouble(value, out d))
                {
                    result = ValidationManager.ValidateThroughValidators<double?>(obj, d,
                        (object)prop as PropertyDefinitionBase<double?>, DefaultValidatorGroup);
                }
                else
                {
                    result = ValidationResult.CreateError(HmiTemplateValidationErrors.InvalidValue);
                }

                return result.ToException();
            }
            #endregion

            #region PopupVariableRules

            #region PredicatesForPopupRules
            /// <summary>
            /// Writable targets pass only when their linked variable is not bool. A gadget with no
            /// link, or an unknown type, also passes, because emptyResult is false and the result
            /// is negated.
            /// </summary>
            private bool BoolVariablePredicate(object obj, Func<DataTypeSection, bool> boolTypeSectionPredicate, Func<StType, bool> boolTypePredicate)
            {
                if (!CommonWriteabilityPredicate(obj))
                {
                    return false;
                }

                return !LinkedVariablePredicate(obj, boolTypeSectionPredicate, boolTypePredicate, emptyResult: false);
            }

            /// <summary>
            /// Like BoolVariablePredicate, but without the mirror check; it is true for anything
            /// not linked to a bool variable.
            /// </summary>
            private bool NonBoolVariablePredicate(object obj)
            {
                return !LinkedVariablePredicate(obj, GeneralIsVariableBool, GeneralIsVariableBool, emptyResult: false);
            }

            private static bool GeneralIsVariableBool(DataTypeSection typeSection)
            {
                ElementaryType.Kind elementaryType = default(ElementaryType.Kind);
                return typeSection.TryGetElementaryTypeKind(out elementaryType)
                    && elementaryType.IsBoolKind();
            }

            private bool GeneralIsVariableBool(StType type)
            {
                return type.IsBoolVariableType();
            }
            #endregion

            /// <summary>
            /// Refreshes on every change of the main variable. The target is cast directly, so it
            /// must raise property change notifications.
            /// </summary>
            private IDisposable VariableSensitivitySource(object obj, Action action)
            {
                return ((INotifyPropertyChanged)obj).AddPropertyChangedHandler(_target =>
                {
                    action();
                }, GadgetProperties.VariableProperty.Name);
            }

            /// <summary>
            /// The popup options are meant for writable gadgets whose variable is not bool.
            /// </summary>
            private bool PopupRulesPredicate(object obj)
            {
                return BoolVariablePredicate(obj, GeneralIsVariableBool, GeneralIsVariableBool);
            }

            private void OnUseTargetDeviceRTCChanged(object obj, bool value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.UseTargetDeviceRTCProperty, value);
            }

            private IDisposable UseDeviceRTCSensitivitySource(object obj, Action action)
            {
                if (obj is INotifyPropertyChanged targetAsNotifyPropertyChanged)
                {
                    return targetAsNotifyPropertyChanged.AddPropertyChangedHandler(
                        _ => action(),
                                            GadgetProperties.VariableProperty.Name);
                }
                return null;
            }

            /// <summary>
            /// The RTC option is available unless the gadget is on a graphic template whose
            /// document is a device HMI; gadgets with no parent item, or in another kind of item,
            /// get true.
            /// </summary>
            private bool UseTargetDeviceRTCPredicate(object obj)
            {
                GadgetBase gadget = obj as GadgetBase;
                if (null != gadget)
                {
                    Item templateItem = gadget.ParentItem;
                    if (templateItem != null && templateItem.TypeId == "hmi_graphic_template")
                    {
                        HmiGraphicTemplate document = templateItem.GetDocument() as HmiGraphicTemplate;

                        // When the document cannot be found as a graphic template, this returns
                        // false, so the option is hidden.
                        return (null != document) && (document.TemplateType != HmiTemplateType.DeviceHmi);
                    }
                }

                return true;
            }
            #endregion

            #region StyleRules
            /// <summary>
            /// An unresolved style reference is poked to the default styles before display; a
            /// missing reference is shown as an empty ItemReference, so the grid always gets a
            /// non-null view.
            /// </summary>
            private ItemView StyleGetter(object obj)
            {
                ItemReference val = GadgetProperties.GadgetStylesProperty.Get(obj);
                if (val != null && !val.IsResolved)
                {
                    GadgetStyleManager.Current.TryPokeDefaultStyles(val);
                }

                // The ItemView built here wraps the value that the style setter later reads back
                // through WrappedItem.
                return new ItemView(val ?? new ItemReference());
            }

            private void StyleSetter(object obj, ItemView value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.GadgetStylesProperty, value.WrappedItem);
            }

            private IEnumerable<ItemView> GetStyles(object obj)
            {
                return GadgetStyleManager.Current.GetAllStyles().Select(refer => new ItemView(refer));
            }
            #endregion

            #region SourceStretchRules
            private void OnStretchPropertyChanged<T>(object obj, GadgetImageStretch value,
				PropertyDefinitionBase<GadgetImageStretch> stretchProp)
            {
				SetPropertyValueWithInheritance(obj, stretchProp, value);
            }

            private IEnumerable<GadgetImageStretch> GetStretchModes(object obj)
            {
                return Enum.GetValues(typeof(GadgetImageStretch)).Cast<GadgetImageStretch>();
            }
            #endregion

            #region SourceMirrorRules
            private void OnMirrorPropertyChanged<T>(object obj, bool value,
				PropertyDefinitionBase<bool> boolProp)
            {
                SetPropertyValueWithInheritance(obj, boolProp, value);
            }
            #endregion

            #region ColorRules
            private void OnColorPropertyChanged<T>(object obj, Color value,
                PropertyDefinitionBase<Color> colorProp)
            {
                SetPropertyValueWithInheritance(obj, colorProp, value);
            }
            #endregion

            #region TemplateLinkRules
            private TemplateLinkView TemplateLinkGetter(object obj)
            {
                return TemplateLinkView.Create(GadgetProperties.TemplateProperty.Get(obj)?.TemplateReference);
            }

            /// <summary>
            /// A null view makes a link from a null reference, which clears the template;
            /// validation below builds the link the same way, so it checks exactly what would be
            /// stored.
            /// </summary>
            private void TemplateLinkSetter(object obj, TemplateLinkView value)
            {
                GraphicTemplateLink link = GraphicTemplateLink.Create(value?.WrappedItem);
                SetPropertyValueWithInheritance(obj, GadgetProperties.TemplateProperty, link);
            }

            private Exception TemplateLinkValidation(object obj, TemplateLinkView value)
            {
                GraphicTemplateLink link = GraphicTemplateLink.Create(value?.WrappedItem);
                return ValidationManager.ValidateThroughValidators<GraphicTemplateLink>(obj, link,
                    GadgetProperties.TemplateProperty, DefaultValidatorGroup).ToException();
            }

            /// <summary>
            /// Only gadgets get template options, from the template manager for that gadget; other
            /// targets get an empty list.
            /// </summary>
            private IEnumerable<TemplateLinkView> GetTemplates(object obj)
            {
                GadgetBase gadget = obj as GadgetBase;
                if (null != gadget)
                {
                    return HmiGraphicTemplateManager.Current.GetTemplatesForGadget(gadget)
                        .Select(templateItem => TemplateLinkView.Create(templateItem.GetRef()));
                }

                return Enumerable.Empty<TemplateLinkView>();
            }
            #endregion

            #region ChartRules

            private void OnChartTypeChanged(object obj, ChartTypes value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ChartTypeProperty, value);
            }

            private IEnumerable<ChartTypes> GetChartTypes(object obj)
            {
                return Enum.GetValues(typeof(ChartTypes)).Cast<ChartTypes>();
            }

            private TimeSpanValue GetSampleRate(object obj)
            {
                return new TimeSpanValue(GadgetProperties.SampleRateProperty.Get(obj));
            }

            private void OnSampleRateChanged(object obj, TimeSpanValue value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.SampleRateProperty, value.TimeSpan.Value);
            }

            private TimeSpanValue GetDuration(object obj)
            {
                return new TimeSpanValue(GadgetProperties.DurationProperty.Get(obj));
            }

            /// <summary>
            /// Durations are stored in whole seconds: when there is a milliseconds part, the value
            /// is rebuilt from days, hours, minutes and seconds. Example: 1 min 30.250 s is stored
            /// as 1 min 30 s.
            /// </summary>
            private void OnDurationChanged(object obj, TimeSpanValue value)
            {
                var newValue = value.TimeSpan.Value;
                if (newValue.Milliseconds != 0)
                {
                    newValue = new TimeSpan(
                        newValue.Days, newValue.Hours, newValue.Minutes, newValue.Seconds);
                }
                SetPropertyValueWithInheritance(obj, GadgetProperties.DurationProperty, newValue);
            }

            private void OnChartLegendPropertyChanged(object obj, ChartLegendSettings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ChartLegendProperty, value);
            }

            private IEnumerable<ChartLegendSettings> GetChartLegendOptions(object obj)
            {
                return Enum.GetValues(typeof(ChartLegendSettings)).Cast<ChartLegendSettings>();
            }

            #endregion

            #region ChartMappingRules

            private void OnChartMappingPropertyChanged(object obj, ChartMappings value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ChartMappingsProperty, value);
            }

            private ChartMappings GetChartMapping(object ut)
            {
                return GadgetProperties.ChartMappingsProperty.Get(ut);
            }

            private bool PredicateCustomChartMapping(ChartMappings val)
            {
                return val != null;
            }

            /// <summary>
            /// The value stored is the result of Clone rather than the object returned by the
            /// dialog; a null result clears the mappings.
            /// </summary>
            private void OnChartMappingDialogResult(object obj,
                SimplePropertyGridRules<ChartMappings> rules, ChartMappings result)
            {
                result = (result != null) ? result.Clone() as ChartMappings : null;
                SetPropertyValueWithInheritance(obj, GadgetProperties.ChartMappingsProperty, result);
            }

            private void UpdateChartMapping(object obj,
                SimplePropertyGridRules<ChartMappings> rules)
            {
            }

            /// <summary>
            /// Chart mapping dialog. The starting mappings are the first non-null ones in the
            /// selection, and the template item is that of the first selected target.
            /// </summary>
            private IDialogLogic<ChartMappings> ChartMappingDialogFactory(object x,
                SimplePropertyGridRules<ChartMappings> rules)
            {
                ChartMappings mappings = SimplePropertyGrid.UnwrapTarget(x)
                    .Select(ut => GadgetProperties.ChartMappingsProperty.Get(ut))
                    .Where(val => val != null).FirstOrDefault();

                Item templateItem = GetHmiTemplateItem(x);
                // Validators come from the link-dialog filter group for value indicator gadgets,
                // so the chart offers the same variables as a value indicator would.
                PropertyValueValidatorBase[] validators = ValidationManager.Current.GetPropertyValidatorsForType(
                    GadgetProperties.VariableProperty, typeof(GadgetBase), "valueindicator",
                    new[] { "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter" }).ToArray();

                // A variable is rejected as soon as one validator reports Error or a higher level;
                // with no validators, every variable is accepted.
                Func<IDialogItemWrapper, bool> variableFilter = wrapper =>
                {
                    for (int i = 0; i < validators.Length; ++i)
                    {
                        if (validators[i].Validate(null, wrapper).Level >= ValidationResult.Levels.Error)
                        {
                            return false;
                        }
                    }
                    return true;
                };

                // The variable tree is built only on first use; the true argument makes the lazy
                // thread-safe. A missing root gives null children.
                var variableItems = new Lazy<IEnumerable<IDialogItemWrapper>>(
                    () => HmiGraphicTemplateManager.Current.CreateHmiVariableDialogRoot(templateItem, variableFilter)?.Children,
                    true);

                return new ChartMappingsDialog(mappings, variableItems, templateItem.GetRefSafe(), variableFilter);
            }

            #endregion

            private void OnSeparatorThicknessPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.SeparatorThicknessProperty, value);
            }

            /// <summary>
            /// Horizontal is stored as true and Vertical as false; the getter below maps back the
            /// same way.
            /// </summary>
            private void OnOrientationPropertyChanged(object obj, GadgetOrientation value)
            {
                SetPropertyValueWithInheritance(obj,
                    GadgetProperties.OrientationProperty, value == GadgetOrientation.Horizontal);
            }

            private GadgetOrientation OnOrientationPropertyRequested(object obj)
            {
                return GadgetProperties.OrientationProperty.Get(obj) ?
                    GadgetOrientation.Horizontal : GadgetOrientation.Vertical;
            }

            /// <summary>
            /// Validators see the boolean that would be stored, not the enum value.
            /// </summary>
            private Exception OnOrientationPropertyValidating(object obj, GadgetOrientation value)
            {
                return ValidationManager.ValidateThroughValidators<bool>(obj,
                    value == GadgetOrientation.Horizontal, GadgetProperties.OrientationProperty,
                    DefaultValidatorGroup).ToException();
            }

            private IEnumerable<GadgetOrientation> OnOrientationPropertyEnumeration(object obj)
            {
                return Enum.GetValues(typeof(GadgetOrientation)).Cast<GadgetOrientation>();
            }

            private void OnInteractiveValuePropertyChanged(object obj, bool value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.InteractiveValueProperty, value);
            }

            private void OnFlowPropertyChanged(object obj, Flow value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.FlowProperty, value);
            }

            private void OnTrackThicknessPropertyChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.TrackThicknessProperty, value);
            }

            private void OnShowTicksChanged(object obj, bool value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.ShowTicksProperty, value);
            }

            private void OnSnapToTicksChanged(object obj, bool value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.SnapToTicksProperty, value);
            }

            private void OnSourceMirrorChanged(object obj, ImageMirror value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.SourceMirrorProperty, value);
            }

            private void OnPopupWidthChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.PopupWidthProperty, value);
            }

            private void OnPopupHeightChanged(object obj, int value)
            {
                SetPropertyValueWithInheritance(obj, GadgetProperties.PopupHeightProperty, value);
            }
        }

        //
        // The following validators are only applied to GadgetStylePreviewViews
        // and are used to give immediate feedback to the user when editing
        // the the default styles for a gadget type via the default style editor
        //
        private class GadgetStyleValidationGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Rules are produced only for properties that have validators in the default group;
            /// all others get EmptyRules&lt;T&gt;. Each rule carries validation alone and no getter
            /// or setter, except the numeric rule, which adds a string getter.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (ValidationManager.Current.HasPropertyValidatorsForProperty(prop, DefaultValidatorGroup))
                {
                    // Min, max and step are edited as text, so their validation parses the text
                    // first.
                    if (prop.Equals(GadgetProperties.MinValueProperty) ||
                        prop.Equals(GadgetProperties.MaxValueProperty) ||
                        prop.Equals(GadgetProperties.StepValueProperty))
                    {
                        return new SimplePropertyGridRules<string>()
                        {
                            Getter = (obj) => prop.Get(obj).ToString(),
                            Validation = (obj, value) =>
                            {
                                double doubleValue;
                                // Text that fails to parse is passed to the validators as null
                                // instead of being rejected here, so they decide how a missing
                                // number is reported.
                                double? numericValue = TryParseDouble(value, out doubleValue) ?
                                    doubleValue : (double?)null;

                                return ValidationManager.ValidateThroughValidators<double?>
                                    (obj, numericValue, (object)prop as PropertyDefinitionBase<double?>, DefaultValidatorGroup)
                                    .ToException();
                            },
                        };
                    }
                    else if (prop.Equals(GadgetProperties.PageIdProperty))
                    {
                        // The page id arrives as a PageReference, and only its id is validated,
                        // against the preview gadget.
                        return new SimplePropertyGridRules<PageReference>()
                        {
                            Validation = (obj, value) =>
                            {
                                if (obj is GadgetStylePreviewView view)
                                {
                                    // The preview view is not a gadget, so the validators run
                                    // against its PreviewGadget; other targets return null,
                                    // meaning no error.
                                    return ValidationManager.ValidateThroughValidators<Guid>
                                        (view.PreviewGadget, value.PageId, GadgetProperties.PageIdProperty, DefaultValidatorGroup)
                                        .ToException();
                                }

                                return null;
                            },
                        };
                    }
                    else if (typeof(T) == typeof(TimeSpan))
                    {
                        // TimeSpan properties are edited through TimeSpanValue; an empty value is
                        // validated as TimeSpan.Zero through GetValueOrDefault.
                        return new SimplePropertyGridRules<TimeSpanValue>()
                        {
                            Validation = (obj, value) =>
                            {
                                if (obj is GadgetStylePreviewView view)
                                {
                                    return ValidationManager.ValidateThroughValidators<T>
                                        (view.PreviewGadget, (T)(object)value.TimeSpan.GetValueOrDefault(), prop, DefaultValidatorGroup)
                                        .ToException();
                                }

                                return null;
                            },
                        };
                    }
                    else
                    {
                        // Every other validated property keeps its own type T and is checked
                        // against the preview gadget.
                        return new SimplePropertyGridRules<T>()
                        {
                            Validation = (obj, value) =>
                            {
                                if (obj is GadgetStylePreviewView view)
                                {
                                    return ValidationManager.ValidateThroughValidators<T>
                                        (view.PreviewGadget, value, prop, DefaultValidatorGroup)
                                        .ToException();
                                }

                                return null;
                            },
                        };
                    }
                }

                return EmptyRules<T>();
            }
        }

        private partial class PageRulesGenerator : SimplePropertyGridRulesGenerator
        {
            #region Title
            /// <summary>
            /// Resets page titles: a regular page found in its template gets a title numbered from
            /// 1 (index 0 gives page 1), and every other page, mirrored or not found, gets the
            /// property's default title.
            /// </summary>
            private void TitleSetter(object x)
            {
                object[] unwrappedPages = SimplePropertyGrid.UnwrapTarget(x);
                foreach (var page in unwrappedPages)
                {
                    if (page is GraphicEditorPage gp)
                    {
                        HmiGraphicTemplate tmpl = gp.ParentTemplate;
                        if (null != tmpl)
                        {
                            // The position in the template's page list decides the number, so the
                            // title follows the page's current position.
                            int index = tmpl.EditorPages.IndexOf(gp);
                            if (-1 != index)
                            {
                                GraphicEditorPageBaseProperties.TitleProperty.Set(page, SH.Format(GT._("Page {0}"), index + 1));
                                continue;
                            }
                        }
                    }

                    GraphicEditorPageBaseProperties.TitleProperty.Set(page, GraphicEditorPageBaseProperties.TitleProperty.DefaultValue);
                }
            }
            #endregion

            #region BackgroundTypes
            private void OnMakeBackgroundColor(object obj)
            {
            }
            #endregion

            #region ImageRules

            /// <summary>
            /// A null or empty dialog result clears the background image; the write is wrapped in a
            /// change context.
            /// </summary>
            private void OnSelectImageDialogResult(object obj,
                    SimplePropertyGridRules<ItemReference> rules,
                    SelectHmiResourceResult result)
            {
                ItemReference newSource = result?.FirstOrDefault()?.GetRefSafe();
                using (new ChangeContext("HmiGraphicEditor-DecreaseButtonSource"))
                {
                    GraphicEditorPageProperties.BackgroundImageSourceProperty.Set(obj, newSource);
                }
            }

            private void UpdateImageSign(object obj,
                SimplePropertyGridRules<ItemReference> rules)
            {
            }

            private SelectHmiResourceDialog SelectImageDialogFactory<T>(object obj,
                SimplePropertyGridRules<ItemReference> rules)
            {
                return CreateSelectHmiResourceDialog(obj, GraphicEditorPageProperties.BackgroundImageSourceProperty);
            }

            /// <summary>
            /// Resource picker for page backgrounds. The starting value is the first non-null
            /// reference; the folders offered are the resources roots of every HMI project in the
            /// solutions that hold the selected pages.
            /// </summary>
            private SelectHmiResourceDialog CreateSelectHmiResourceDialog(object obj,
                SimplePropertyDefinition<ItemReference> prop)
            {
                object[] targets = SimplePropertyGrid.UnwrapTarget(obj);

                ItemReference val = targets.Select(ut => prop.Get(ut))
                    .Where(r => r != null).FirstOrDefault();

                // The walk goes from page to parent item, to the enclosing solution, to each
                // hmi_project child and then to its resources root. Both Distinct calls keep a
                // multi-page selection from listing the same folder more than once.
                ItemReference[] resourceFolders = targets.OfType<GraphicEditorPage>()
                    .Select(page => page.ParentItem).OfType<Item>().Distinct()
                    .Select(parent => parent.ParentsAndSelfFirstOrDefault("solution")).OfType<Item>().Distinct()
                    .SelectMany(solution => solution.Children.WhereIsItem("hmi_project").OfType<Item>())
                    .SelectMany(hmiProj => hmiProj.Children.WhereIsItem("hmi_resources_root_directory").OfType<Item>())
                    .Select(item => item.GetRef()).ToArray();

                return SelectHmiResourceDialog.CreateDialog(
                    resourceFolders, val, DataGridSelectionMode.Single,
                    new[] { "hmi_resources_default_image", "hmi_resources_image" });
            }

            private IEnumerable<GadgetImageStretch> GetBackgroundImageStretchModes(object obj)
            {
                return Enum.GetValues(typeof(GadgetImageStretch)).Cast<GadgetImageStretch>();
            }


            #endregion

            #region GridSizeRules

            /// <summary>
            /// Zero and negative grid sizes are rejected, so 1 is the smallest size accepted; null
            /// means the value is valid.
            /// </summary>
            private Exception GridSizeValidation<T>(object obj, int value)
            {
                if (value <= 0)
                {
                    return new Exception(GT._("Grid size cannot be lower or equal to 0"));
                }
                return null;
            }

            #endregion

            #region UserGroupRules

            private GroupsParameters GetUserGroup<T>(object obj)
            {
                int id = GraphicEditorPageBaseProperties.UserGroupProperty.Get(obj);
                return GroupsEditorHelpers.GetGroupById(id);
            }

            /// <summary>
            /// No selection is stored as group id -1; otherwise the selected group's ID is stored.
            /// </summary>
            private void PopulateUserGroupBox<T>(object obj, GroupsParameters value)
            {
                if (null == value)
                {
                    GraphicEditorPageBaseProperties.UserGroupProperty.Set(obj, -1);
                }
                else
                {
                    GraphicEditorPageBaseProperties.UserGroupProperty.Set(obj, value.ID);
                }
            }

            private IEnumerable<GroupsParameters> GetUserGroupOptions<T>(object wrappedItem)
            {
                return GroupsEditorHelpers.GetGroups(false);
            }

            /// <summary>
            /// Resets the page to the default group's ID.
            /// </summary>
            private void ChangeUserGroup<T>(object obj)
            {
                GraphicEditorPageBaseProperties.UserGroupProperty.Set(obj,
                    GroupsEditorHelpers.GetDefaultGroup().ID);
            }
            #endregion

            #region Style
            private ItemView StyleGetter(object obj)
            {
                var val = GraphicEditorPageProperties.GadgetStylesProperty.Get(obj);
                if (null != val && !val.IsResolved)
                {
                    GadgetStyleManager.Current.TryPokeDefaultStyles(val);
                }

                return new ItemView(val ?? new ItemReference());
            }

            /// <summary>
            /// Setting a style explicitly also raises the IsGadgetStylesSet flag, which marks it as
            /// chosen for this page; ResetStyle clears that flag again.
            /// </summary>
            private void StyleSetter(object obj, ItemView value)
            {
                GraphicEditorPageProperties.GadgetStylesProperty.Set(obj, value.WrappedItem);
                GraphicEditorPageProperties.IsGadgetStylesSetProperty.Set(obj, true);
            }

            private IEnumerable<ItemView> GetStyles(object obj)
            {
                return GadgetStyleManager.Current.GetAllStyles().Select(refer => new ItemView(refer));
            }

            /// <summary>
            /// Regular pages fall back to their template item's style, or to the default when the
            /// page has no parent. The flag is cleared for these pages, while other page kinds only
            /// get the default style.
            /// </summary>
            private void ResetStyle(object x)
            {
                object[] unwrappedPages = SimplePropertyGrid.UnwrapTarget(x);
                if (null != unwrappedPages)
                {
                    foreach (var page in unwrappedPages)
                    {
                        if (page is GraphicEditorPage gep)
                        {
                            Item parent = gep.ParentItem;
                            if (null != parent)
                            {
                                GraphicEditorPageProperties.GadgetStylesProperty.Set(gep,
                                    HmiGraphicTemplateItemProperties.GadgetStylesProperty.Get(parent));
                            }
                            else
                            {
                                GraphicEditorPageProperties.GadgetStylesProperty.Set(gep,
                                    GraphicEditorPageProperties.GadgetStylesProperty.DefaultValue);
                            }
                            GraphicEditorPageProperties.IsGadgetStylesSetProperty.Set(gep, false);
                        }
                        else
                        {
                            GraphicEditorPageProperties.GadgetStylesProperty.Set(page,
                                GraphicEditorPageProperties.GadgetStylesProperty.DefaultValue);
                        }
                    }
                }
            }
            #endregion

            #region Mirroring Rules
            /// <summary>
            /// Mirroring options are shown only for pages whose template item is a UserHmi or
            /// DeviceHmi template.
            /// </summary>
            private bool PredicateGraphicEditorPageBase(object obj)
            {
                if (obj is GraphicEditorPageBase gepb)
                {
                    Item par = gepb.ParentItem;

                    if (null != par)
                    {
                        HmiTemplateType tmplType =
                            HmiGraphicTemplateItemProperties.TypeProperty.Get(par);
                        if (HmiTemplateType.UserHmi == tmplType
                            || HmiTemplateType.DeviceHmi == tmplType)
                        {
                            return true;
                        }
                    }

                }

                return false;
            }

            /// <summary>
            /// Goes from a template reference to its document; a null reference, an unresolved
            /// element or a document of another kind gives null.
            /// </summary>
            private static HmiGraphicTemplate ResolveTemplateReference(ItemReference templateReference)
            {
                if (null != templateReference)
                {
                    Item templateItem = templateReference.Element;
                    if (null != templateItem)
                    {
                        return templateItem.GetDocument() as HmiGraphicTemplate;
                    }
                }

                return null;
            }

            /// <summary>
            /// Pages of the referenced template, or an empty array when it cannot be resolved, so
            /// callers never need a null check.
            /// </summary>
            private IEnumerable<GraphicEditorPageBase> GetEditorPages(ItemReference templateReference)
            {
                HmiGraphicTemplate template = ResolveTemplateReference(templateReference);
                if (null != template)
                {
                    return template.EditorPages;
                }

                return Array.Empty<GraphicEditorPage>();
            }

            #region MirrorTemplateSetter
            private void OnSourcePageChanged(object obj, PageReference value)
            {
                MirroredGraphicEditorPageProperties.SourcePageIdProperty.Set(obj, value.PageId);
            }

            /// <summary>
            /// Finds the stored source page among the regular pages of the linked template; when it
            /// is not found, the id is kept and shown as unresolved.
            /// </summary>
            private PageReference SourcePageGetter<T>(object obj)
            {
                Guid pageId = MirroredGraphicEditorPageProperties.SourcePageIdProperty.Get(obj);
                ItemReference templateReference = MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(obj)?.TemplateReference;
                GraphicEditorPageBase sourcePage = GetEditorPages(templateReference).OfType<GraphicEditorPage>()
                    .FirstOrDefault(p => p.Id.Equals(pageId));

                if (null != sourcePage)
                {
                    return new PageReference(sourcePage);
                }

                return new PageReference(pageId, false);
            }

            /// <summary>
            /// Only regular pages of the linked template are offered as mirror sources, never
            /// mirrored ones.
            /// </summary>
            private IEnumerable<PageReference> GetSourcePages<T>(object obj)
            {
                ItemReference templateReference = MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(obj)?.TemplateReference;
                return GetEditorPages(templateReference).OfType<GraphicEditorPage>().Select(p => new PageReference(p));
            }

            private TemplateLinkView TemplateLinkGetter(object x)
            {
                return TemplateLinkView.Create(MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(x)?.TemplateReference);
            }

            private TemplateLinkView VirtualTemplateLinkGetter(object x)
            {
                return TemplateLinkView.Create(MirroredGraphicEditorPageProperties.VirtualGraphicalTemplateProperty.Get(x)?.TemplateReference);
            }

            /// <summary>
            /// Offers templates that the selected pages may mirror. The smallest template type
            /// among the pages' own templates is found (Unspecified is ignored), and only templates
            /// of that type or a lower one are listed, leaving out the pages' own templates.
            /// </summary>
            private IEnumerable<TemplateLinkView> GetTemplates(object x)
            {
                IEnumerable<Item> unwrappedPages = SimplePropertyGrid.UnwrapTarget(x).OfType<GraphicEditorPageBase>().
                    Select(p => p.ParentTemplate.ParentItem).Distinct();

                // Starts from DeviceHmi, so when every template is Unspecified the limit stays at
                // DeviceHmi; the comparisons follow the underlying order of the enum values.
                HmiTemplateType lowestType = HmiTemplateType.DeviceHmi;
                foreach (Item curTmpl in unwrappedPages)
                {
                    HmiTemplateType tmplType = HmiTemplateItemProperties.TypeProperty.Get(curTmpl);
                    if (tmplType != HmiTemplateType.Unspecified && tmplType < lowestType)
                    {
                        lowestType = tmplType;
                    }
                }

                return HmiGraphicTemplateManager.Current.GetTemplates().Where(
                        template => HmiTemplateItemProperties.TypeProperty.Get(template) <= lowestType).
                    Except(unwrappedPages).Select(template => TemplateLinkView.Create(template.GetRef()));
            }

            /// <summary>
            /// Replaces the page with a mirrored copy at the same index. It copies the page, links
            /// the source template and puts the copy in the old page's place in the template's pages.
            /// </summary>
            private void ConvertToMirroredPage(object target, TemplateLinkView linkView)
            {
                var gep = target as GraphicEditorPageBase;
                if (null == gep)
                {
                    return;
                }

                HmiGraphicTemplate parTmpl = gep.ParentTemplate;
                if (null == parTmpl)
                {
                    return;
                }

                // A page that is missing from its template's list is left as it is.
                int pos = parTmpl.EditorPages.IndexOf(gep);
                if (-1 == pos)
                {
                    return;
                }

                GraphicEditorPageBase newPage = new MirroredGraphicEditorPage();
                Factory.Current.DeepInto(gep, newPage);

                // The source template is set before the page goes into the list, so the page is
                // already linked when it replaces the old one.
                SetSourceTemplate(newPage, linkView);

                parTmpl.EditorPages[pos] = newPage;
            }

            /// <summary>
            /// Links a mirrored page to a template. The first regular page of that template becomes
            /// the source, and any mirrored variable is cleared; with no template or no regular
            /// page, the source page id is unset instead of being set to Guid.Empty.
            /// </summary>
            private void SetSourceTemplate(object target, TemplateLinkView linkView)
            {
                ItemReference templateReference = linkView?.WrappedItem;
                HmiGraphicTemplate template = ResolveTemplateReference(templateReference);
                Guid sourcePageId = Guid.Empty;
                if (null != template)
                {
                    GraphicEditorPage firstPage = template.EditorPages.OfType<GraphicEditorPage>().FirstOrDefault();
                    if (null != firstPage)
                    {
                        sourcePageId = firstPage.Id;
                    }
                }

                // The template link is stored even when the reference cannot be resolved, and the
                // variable is unset every time the template changes, because the previous one
                // belonged to the old source.
                MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Set(target, GraphicTemplateLink.Create(templateReference));
                ((PropertyDefinitionBase)MirroredGraphicEditorPageProperties.VariableProperty).Set(target, PropertyDefinitionBase.UnsetValue);

                if (sourcePageId == Guid.Empty)
                {
                    ((PropertyDefinitionBase)MirroredGraphicEditorPageProperties.SourcePageIdProperty).Set(target, PropertyDefinitionBase.UnsetValue);
                }
                else
                {
                    MirroredGraphicEditorPageProperties.SourcePageIdProperty.Set(target, sourcePageId);
                }
            }

            #endregion

            #region RevertToRegularPage
            /// <summary>
            /// The reverse of ConvertToMirroredPage: the regular copy takes the mirrored page's place.
            /// Pages that are not mirrored, or are not found in their template, are skipped.
            /// </summary>
            private void RevertToRegularPage(object obj)
            {
                object[] wrappedItems = SimplePropertyGrid.UnwrapTarget(obj);
                foreach (var item in wrappedItems.OfType<MirroredGraphicEditorPage>())
                {
                    HmiGraphicTemplate template = item.ParentTemplate;
                    if (null == template)
                    {
                        continue;
                    }

                    // Pages missing from the list are skipped instead of being added.
                    int pos = template.EditorPages.IndexOf(item);
                    if (-1 == pos)
                    {
                        continue;
                    }

                    GraphicEditorPageBase newPage = new GraphicEditorPage();
                    Factory.Current.DeepInto(item, newPage);

                    template.EditorPages[pos] = newPage;
                }
            }

            private void RevertToRegularPageAction<T>(object obj)
            {
                RevertToRegularPage(obj);
            }
            #endregion

            #region MirrorVariable
            private string VariableGetter(object obj)
            {
                HmiLinkBase val = MirroredGraphicEditorPageProperties.VariableProperty.Get(obj);
                if (null != val)
                {
                    return val.ToString();
                }

                return "";
            }

            private void VariableSetter(object obj, string value)
            {
                // empty, this is just a "label"
            }

            /// <summary>
            /// Refreshes when the linked template changes, since that decides whether
            /// MirrorVariablePredicate allows a variable.
            /// </summary>
            private IDisposable VariableSensitivitySource(object obj, Action action)
            {
                if (obj is INotifyPropertyChanged textable)
                {
                    return textable.AddPropertyChangedHandler(_ => action(), MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Name);
                }
                return null;
            }

            /// <summary>
            /// A mirror variable is allowed only for UserHmi or DeviceHmi pages whose linked source
            /// template has a lower type than the page's own template; same-type or unresolved
            /// sources give false.
            /// </summary>
            private bool MirrorVariablePredicate(object obj)
            {
                GraphicEditorPageBase page = obj as GraphicEditorPageBase;
                if (null != page)
                {
                    Item par = page.ParentItem;
                    if (null != par)
                    {
                        HmiTemplateType tmplType = HmiGraphicTemplateItemProperties.TypeProperty.Get(par);
                        if (HmiTemplateType.UserHmi == tmplType
                            || HmiTemplateType.DeviceHmi == tmplType)
                        {
                            HmiGraphicTemplate sourceTemplate = ResolveTemplateReference(
                                MirroredGraphicEditorPageProperties.GraphicalTemplateProperty.Get(obj)?.TemplateReference);
                            if (null != sourceTemplate && sourceTemplate.TemplateType < tmplType)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// The first result item becomes the mirrored page's variable, and a null item clears
            /// it; this write does not use the inheritance bookkeeping used for gadgets.
            /// </summary>
            private void OnSelectHmiVariableDialogResult(object wrappedItem,
                    SimplePropertyGridRules<string> rules,
                    SelectHmiVariableResult result)
            {
                HmiLinkBase newVar = null;

                IDialogItemWrapper wrapper = result.First();
                if (null != wrapper)
                {
                    newVar = RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog.GetHmiLinkFromDialogItem(wrapper);
                }

                MirroredGraphicEditorPageProperties.VariableProperty.Set(wrappedItem, newVar);
            }

            private void UpdateTypedVariable(object obj,
                SimplePropertyGridRules<string> rules)
            {
            }

            private void VariableAction(object obj)
            {
            }

            #endregion
            #endregion
        }


        private partial class HmiGraphicTemplateItemRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Choosing Custom keeps the current width and height but makes them editable; with no
            /// current resolution, the default size is used. Any other choice replaces the
            /// resolution with that predefined one.
            /// </summary>
            private void OnPageResolutionPropertyChanged(object obj, GraphicEditorPageResolutionDefinition value)
            {
                GraphicEditorPageResolution pageRes = HmiGraphicTemplateItemProperties.PageResolution.Get(obj);
                if (value == GraphicEditorPageResolutionDefinition.Custom)
                {
                    if (null != pageRes)
                    {
                        HmiGraphicTemplateItemProperties.PageResolution.Set(obj, new GraphicEditorPageResolution(
                            pageRes.Width, pageRes.Height, true));
                    }
                    else
                    {
                        HmiGraphicTemplateItemProperties.PageResolution.Set(obj, new GraphicEditorPageResolution(
                            GraphicEditorPageResolutionDefinition.Default.Width,
                            GraphicEditorPageResolutionDefinition.Default.Height, true));
                    }
                }
                else
                {
                    HmiGraphicTemplateItemProperties.PageResolution.Set(obj, new GraphicEditorPageResolution(value));
                }
            }

            /// <summary>
            /// The width and height fields are editable only while the stored resolution is marked
            /// editable, which only the Custom choice above produces.
            /// </summary>
            private bool PredicateForCustomObjectValue(object obj)
            {
                GraphicEditorPageResolution pageRes = HmiGraphicTemplateItemProperties.PageResolution.Get(obj);
                return null != pageRes && pageRes.Editable;
            }

            private bool PredicateForCustomObjectValueRestriction(object obj)
            {
                GraphicEditorPageResolution pageRes = HmiGraphicTemplateItemProperties.PageResolution.Get(obj);
                return null != pageRes && pageRes.Editable;
            }

            /// <summary>
            /// Maps the stored resolution back to its named definition through the template
            /// manager.
            /// </summary>
            private GraphicEditorPageResolutionDefinition GetPageResolutionDefinition(object obj)
            {
                return HmiGraphicTemplateManager.Current.GetDefinedResolution(HmiGraphicTemplateItemProperties.PageResolution.Get(obj));
            }

            private IEnumerable<GraphicEditorPageResolutionDefinition> GetDefinedResolutions(object x)
            {
                return HmiGraphicTemplateManager.Current.DefinedResolutions;
            }

            #region StyleRules
            private ItemView StyleGetter(object obj)
            {
                ItemReference val = HmiGraphicTemplateItemProperties.GadgetStylesProperty.Get(obj);
                if (val != null && !val.IsResolved)
                {
                    GadgetStyleManager.Current.TryPokeDefaultStyles(val);
                }

                return new ItemView(val ?? new ItemReference());
            }

            private void StyleSetter(object obj, ItemView value)
            {
                HmiGraphicTemplateItemProperties.GadgetStylesProperty.Set(obj, value.WrappedItem);
            }

            private IEnumerable<ItemView> GetStyles(object obj)
            {
                return GadgetStyleManager.Current.GetAllStyles().Select(
                    refer => new ItemView(refer));
            }

            /// <summary>
            /// Stores the result of Clone on the shared default styles reference instead of that
            /// reference object itself.
            /// </summary>
            private void ResetStyle(object x)
            {
                HmiGraphicTemplateItemProperties.GadgetStylesProperty.Set(x,
                    ((DeferredReference<WeakReferenceKey<Item>>)GadgetStyleManager.DefaultStylesReference).Clone() as ItemReference);
            }
            #endregion

            #region HMI Page precentage height header

            /// <summary>
            /// The header counts as relative whenever a positive percentage is stored.
            /// </summary>
            private bool HmiPageRelativeHeightGetter(object obj)
            {
                return HmiGraphicTemplateItemProperties.HeaderHeightPctProperty.Get(obj) > 0.0;

            }

            /// <summary>
            /// Turning relative height on stores 0.1, a tenth of the page; turning it off stores 0.
            /// </summary>
            private void HmiPageRelativeChanged(object obj, bool value)
            {
                HmiGraphicTemplateItemProperties.HeaderHeightPctProperty.Set(obj, value ? 0.1 : 0.0);
            }

            /// <summary>
            /// Validates the same 0.1 or 0 that HmiPageRelativeChanged would store, through the
            /// header percentage property's validators.
            /// </summary>
            private System.Exception HmiPageRelativeValidation(object obj, bool value)
            {
                return
                    ValidationManager.ValidateThroughValidators<double>(obj, value ? 0.1 : 0.0, //10%
                        HmiGraphicTemplateItemProperties.HeaderHeightPctProperty, DefaultValidatorGroup)
                        .ToException();
            }

            #endregion
        }
    }
}
