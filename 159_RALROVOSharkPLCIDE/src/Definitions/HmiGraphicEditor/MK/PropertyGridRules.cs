/*
 * Registers property-grid rule generators for gadgets, gadget style previews, graphic editor pages
 * and graphic template items. The gadget generator builds rules through GenerateRulesForImpl and
 * can then wrap each property's view in an inheritable-property wrapper. The wrapper step is
 * chosen per value type through a cached, reflection-built generic method.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK {
    static partial class PropertyGridRules {
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static SimplePropertyGridPart m_GadgetRulesGenerator = new GadgetRulesGenerator(true);

        /// <summary>
        /// Same generator as for gadgets, but with wrapping turned off, so preview properties keep
        /// their plain views.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetStylePreviewView))]
        private static SimplePropertyGridPart m_GadgetStylePreviewGenerator = new GadgetRulesGenerator(false);

        [ItemDefinition]
        [Definition(typeof(GraphicEditorPage))]
        private static SimplePropertyGridPart m_GraphicEditorPageRulesGenerator = new GraphicEditorPageRulesGenerator();

        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        private static SimplePropertyGridPart m_GraphicTemplateItemRulesGenerator = new GraphicTemplateItemRulesGenerator();
		
		internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator {
            /// <summary>
            /// When true, every non-null rules result gets its view wrapped by Wrap.
            /// </summary>
            private bool m_UseInheritanceWrapper;

            public GadgetRulesGenerator(bool useInheritanceWrapper) {
                m_UseInheritanceWrapper = useInheritanceWrapper;
            }

			/// <summary>
			/// Rules come from GenerateRulesForImpl first; wrapping and the empty fallback are
			/// applied afterwards.
			/// </summary>
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target) {
                var result = this.GenerateRulesForImpl<T>(prop, targetSource, target);
				if (m_UseInheritanceWrapper && result != null) {
					var valueType = result.ValueType;
					// The cache is read without the lock first and read again under the lock at
					// 43, so the closed method is built once per value type.
					var wrapper = (FastMethodInfo)m_Wrappers[valueType];
					if (wrapper == null) {
						lock (m_Wrappers) {
							wrapper = (FastMethodInfo)m_Wrappers[valueType];
                            if (wrapper == null) {
								// The value type is only known at runtime, so the generic Wrap is
								// closed over it through reflection.
								var method = typeof(GadgetRulesGenerator).GetMethod("Wrap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
								method = method.MakeGenericMethod(valueType);
								m_Wrappers[valueType] = wrapper = new FastMethodInfo(method);
							}
						}
					}
					result = (SimplePropertyGridRules)wrapper.Invoke(null, new object[] { result });
				}
				// A null result becomes empty rules of type T.
				return result ?? SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}

			static SimplePropertyGridRules Wrap<TType>(SimplePropertyGridRules<TType> rules) {
				// This check keeps an already wrapped view from being wrapped a second time.
				if (!(rules.View is HmiGraphicGadgetInheritablePropertyViewWrapper<TType>)) {
					var view = rules.View;
					rules.View = new HmiGraphicGadgetInheritablePropertyViewWrapper<TType>(view);
				}
				return rules;
			}
		}
    }
}
