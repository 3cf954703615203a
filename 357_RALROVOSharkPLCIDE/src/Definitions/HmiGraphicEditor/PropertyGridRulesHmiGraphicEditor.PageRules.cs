using System.Linq;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    static partial class PropertyGridRulesHmiGraphicEditor
    {
        private partial class PageRulesGenerator
        {
            /// <summary>
            /// The page properties' rules, put together from the generator's own pieces: the title resets to
            /// "Page n", the user group is chosen among the groups (reset to the default group), the grid size is
            /// validated, the background image is chosen in the resource dialog, the styles among the styles (reset to
            /// the template's). A regular page of a user or device HMI becomes a mirror by choosing a template; a
            /// mirror's template link resets it to a regular page, its source page is one of that template's pages, its
            /// variable is chosen in the variable dialog. A property without pieces keeps its default view.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(GraphicEditorPageBaseProperties.TitleProperty))
                    return new SimplePropertyGridRules<string> { View = new ResetPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop), TitleSetter) };
                if (prop.Equals(GraphicEditorPageBaseProperties.UserGroupProperty))
                    return new SimplePropertyGridRules<GroupsParameters>
                    {
                        Getter = GetUserGroup<T>,
                        Setter = PopulateUserGroupBox<T>,
                        OptionGenerator = GetUserGroupOptions<T>,
                        View = new ResetPropertyViewWrapper<GroupsParameters>(new SimplePropertyView<GroupsParameters>(target, prop), ChangeUserGroup<T>),
                    };
                if (prop.Equals(GraphicEditorPageProperties.GridSizeProperty))
                    return new SimplePropertyGridRules<int> { Validation = GridSizeValidation<T> };
                if (prop.Equals(GraphicEditorPageProperties.BackgroundProperty))
                    return new SimplePropertyGridRules<Color> { View = new ResetPropertyViewWrapper<Color>(new SimplePropertyView<Color>(target, prop), OnMakeBackgroundColor) };
                if (prop.Equals(GraphicEditorPageProperties.BackgroundImageSourceProperty))
                    return new SimplePropertyGridRules<ItemReference>
                    {
                        View = new OpenDialogPropertyViewWrapper<ItemReference, SelectHmiResourceResult>(new SimplePropertyView<ItemReference>(target, prop), false,
                            SelectImageDialogFactory<T>, OnSelectImageDialogResult, UpdateImageSign, GT._("Select image")),
                    };
                if (prop.Equals(GraphicEditorPageProperties.BackgroundImageStretchProperty))
                    return new SimplePropertyGridRules<GadgetImageStretch> { OptionGenerator = GetBackgroundImageStretchModes };
                if (prop.Equals(GraphicEditorPageProperties.GadgetStylesProperty))
                    return new SimplePropertyGridRules<ItemView>
                    {
                        Getter = StyleGetter,
                        Setter = StyleSetter,
                        OptionGenerator = GetStyles,
                        View = new ResetPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>(target, prop), ResetStyle),
                    };

                // mirroring
                if (prop.Equals(MirroredGraphicEditorPageProperties.VirtualGraphicalTemplateProperty))
                    return new SimplePropertyGridRules<TemplateLinkView>
                    {
                        Getter = VirtualTemplateLinkGetter,
                        Setter = ConvertToMirroredPage,
                        OptionGenerator = GetTemplates,
                        VisibilityPredicate = PredicateGraphicEditorPageBase,
                    };
                if (prop.Equals(MirroredGraphicEditorPageProperties.GraphicalTemplateProperty))
                    return new SimplePropertyGridRules<TemplateLinkView>
                    {
                        Getter = TemplateLinkGetter,
                        Setter = SetSourceTemplate,
                        OptionGenerator = GetTemplates,
                        View = new ResetPropertyViewWrapper<TemplateLinkView>(new SimplePropertyView<TemplateLinkView>(target, prop), RevertToRegularPageAction<T>),
                    };
                if (prop.Equals(MirroredGraphicEditorPageProperties.SourcePageIdProperty))
                    return new SimplePropertyGridRules<PageReference> { Getter = SourcePageGetter<T>, Setter = OnSourcePageChanged, OptionGenerator = GetSourcePages<T> };
                if (prop.Equals(MirroredGraphicEditorPageProperties.VariableProperty))
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = VariableGetter,
                        Setter = VariableSetter,
                        VisibilityPredicate = MirrorVariablePredicate,
                        Sensitivity = VariableSensitivitySource,
                        View = new ResetPropertyViewWrapper<string>(
                            new OpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(new SimplePropertyView<string>(target, prop), false,
                                VariableDialogFactory, OnSelectHmiVariableDialogResult, UpdateTypedVariable, GT._("Select variable")),
                            VariableAction),
                    };

                return EmptyRules<T>();
            }

            /// <summary>
            /// The mirror variable's dialog offers the variables of the page's own template, the first
            /// selected page's variable preselected.
            /// </summary>
            private SelectHmiVariableDialog VariableDialogFactory(object obj, SimplePropertyGridRules<string> rules)
            {
                object[] pages = SimplePropertyGrid.UnwrapTarget(obj);
                HmiLinkBase existingLink = pages.Select(page => MirroredGraphicEditorPageProperties.VariableProperty.Get(page)).FirstOrDefault(link => link != null);
                Item templateItem = pages.OfType<GraphicEditorPageBase>().Select(page => page.ParentItem).FirstOrDefault(item => item != null);
                return CreateSelectHmiVariableDialog(pages, templateItem, MirroredGraphicEditorPageProperties.VariableProperty, existingLink);
            }
        }

        private partial class HmiGraphicTemplateItemRulesGenerator
        {
            /// <summary>
            /// The graphic template item's rules, from the generator's own pieces: the page resolution is
            /// chosen among the defined resolutions, the page width and height are writable while it is custom, the
            /// styles are chosen among the styles (reset to the default styles), the header is shown as on or off.
            /// A property without pieces keeps its default view.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(HmiGraphicTemplateItemProperties.PageResolution))
                    return new SimplePropertyGridRules<GraphicEditorPageResolutionDefinition>
                    {
                        Getter = GetPageResolutionDefinition,
                        Setter = OnPageResolutionPropertyChanged,
                        OptionGenerator = GetDefinedResolutions,
                    };
                if (prop.Equals(HmiGraphicTemplateItemProperties.PageWidth))
                    return new SimplePropertyGridRules<int> { WriteabilityPredicate = PredicateForCustomObjectValue };
                if (prop.Equals(HmiGraphicTemplateItemProperties.PageHeight))
                    return new SimplePropertyGridRules<int> { WriteabilityPredicate = PredicateForCustomObjectValueRestriction };
                if (prop.Equals(HmiGraphicTemplateItemProperties.GadgetStylesProperty))
                    return new SimplePropertyGridRules<ItemView>
                    {
                        Getter = StyleGetter,
                        Setter = StyleSetter,
                        OptionGenerator = GetStyles,
                        View = new ResetPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>(target, prop), ResetStyle),
                    };
                if (prop.Equals(HmiGraphicTemplateItemProperties.HeaderHeightPctProperty))
                    return new SimplePropertyGridRules<bool>
                    {
                        Getter = HmiPageRelativeHeightGetter,
                        Setter = HmiPageRelativeChanged,
                        Validation = HmiPageRelativeValidation,
                    };

                return EmptyRules<T>();
            }
        }
    }
}
