/*
 * Adds an image preview to the property grid for items of type "hmi_resources_default_image" and
 * "hmi_resources_image". Two static parts are registered for both types through their definition
 * attributes. The entry generator decides whether the preview property appears at all. The rules
 * generator then gives that property a getter and a custom-editor view whose editor action does
 * nothing, so the preview can be shown but not edited.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;


namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.View
{
    public class PropertyGridRulesHmiResourceItem
    {

        public PropertyGridRulesHmiResourceItem()
        {
        }

        #region Custom Editors and Property View definition


        [ItemDefinition]
        [Definition("hmi_resources_default_image")]
        [Definition("hmi_resources_image")]
        private static SimplePropertyGridPart m_HmiResourceItemRules = new HmiResourceItemPropertyGridRulesGenerator();

        [ItemDefinition]
        [Definition("hmi_resources_default_image")]
        [Definition("hmi_resources_image")]
        private static SimplePropertyGridPart m_HmiResourceItemPropertyGenererator = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // The preview is listed only when every selected target is an Item of one of the two
            // image types, so a mixed selection shows nothing; an empty selection passes this All
            // check.
            if (target.All(t => (t is Item) && ((Item)t).IsAnyItemOf("hmi_resources_default_image", "hmi_resources_image")))
            {
                return new[]
                {
                    HmiResourceItemProperties.ImagePreviewProperty
                };
            }
            else
            {
                return Enumerable.Empty<PropertyDefinitionBase>();
            }

        });

        public class HmiResourceItemPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            #region SimplePropertyGridRulesGenerator implementation
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Rules are built only when T is HmiImageResource and the property is the preview
                // property; any other combination falls through to EmptyRules.
                if (typeof(T).Equals(typeof(HmiImageResource)))
                {
                    if (prop.Equals(HmiResourceItemProperties.ImagePreviewProperty))
                    {
                        // The type check above ensures this cast matches, so resourceImageProp is
                        // the same definition typed as HmiImageResource for the getter.
                        var resourceImageProp = prop as PropertyDefinitionBase<HmiImageResource>;

                        var rules = new SimplePropertyGridRules<HmiImageResource>()
                        {
                            Getter = x => resourceImageProp.Get(x),
                            View = new CustomEditorPropertyViewWrapper<HmiImageResource>(new SimplePropertyView<HmiImageResource>(target, prop), (x, y) =>
                            {
                                return null; // no action
                            }, false)
                        };
                        return rules;

                    }
                }

                // Properties not handled above get empty rules from the base generator.
                return EmptyRules<T>();
            }
            #endregion
        }

 
        #endregion
    }
}
