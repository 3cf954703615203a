/*
 * Defines editor-side temporary properties for HMI text: which text gadget definition a target
 * displays, its default gadget and its default text template. DefaultTextGadget wraps the
 * string-valued DefaultTextGadget_Internal, which stores only a definition key and is backed by
 * HmiTextProperties.DefaultTextGadget. When no key is stored, the getter derives a gadget from the
 * target's IEC variable type. DefaultHmiTextTemplate is backed by
 * HmiTextProperties.DefaultHmiTextTemplate and falls back to GetDefaultDefaultHmiTextTemplate,
 * which searches variable-level, then type-level, then any manager-offered template.
 * TextDisplayType reads and replaces the gadget instance held in HmiTextProperties.TextGadget.
 */
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Property definitions and the helper getters, setters and fallback generators they are built
    /// from.
    /// </summary>
    public static class HmiTextTemporaryProperties
    {

        #region DefaultTextGadget
        /// <summary>
        /// Getter for DefaultTextGadget.
        /// If DefaultTextGadget_Internal holds no key, the definition will be generated via GenerateDefaultTextGadgetType.
        /// </summary>
        /// <param name="target">My target object.</param>
        /// <returns>The related IHmiTextGadgetDefinition or null if none can be found.</returns>
        private static IHmiTextGadgetDefinition Getter_DefaultTextGadget(object target)
        {
            if (target == null)
            {
                return null;
            }
            // A stored key is matched against the current manager's definitions on every get. A
            // key with no matching definition yields null and does not fall back to generation.
            string defintionKey = DefaultTextGadget_Internal.Get(target);
            if (defintionKey != null)
            {
                return HmiTextGadgetManager.Current.HmiTextGadgetDefinitions.FirstOrDefault(def => def.Key == defintionKey);
            }
            // The generated definition is not written back, so it is recomputed on each get while
            // no key is stored.
            return GenerateDefaultTextGadgetType(target);
        }

        /// <summary>
        /// Setter for DefaultTextGadget.
        /// The related DefaultTextGadget_Internal per target will be set.
        /// </summary>
        /// <param name="target">My target object.</param>
        /// <param name="value">The IHmiTextGadgetDefinition whose key is to be set.</param>
        private static void Setter_DefaultTextGadget(object target, IHmiTextGadgetDefinition value)
        {
            if (target == null)
            {
                return;
            }
            if (value == null)
            {
                // Clearing the key makes later gets fall back to GenerateDefaultTextGadgetType
                // again.
                DefaultTextGadget_Internal.Set(target, null);
                return;
            }
            DefaultTextGadget_Internal.Set(target, value.Key);
        }
        /// <summary>
        /// automatically generator from IHmiTextGadgetDefinition in relation to the IEC type of your variable
        /// </summary>
        /// <param name="propertyGridTarget">myi target object, like fdbNode, VariableModel </param>
        /// <returns></returns>
        private static IHmiTextGadgetDefinition GenerateDefaultTextGadgetType(object propertyGridTarget)
        {
            if (propertyGridTarget == null)
            {
                return null;
            }
            IHmiTextGadgetDefinition retval = null;

            // For an FBD node, the variable is looked up by the node's full name as a compound
            // identifier within the project's module. If that element is not a Variable, retval
            // stays null and the manager fallback below decides.
            if (propertyGridTarget is FbdNode)
            {
                FbdNode node = (FbdNode)propertyGridTarget;

                Variable variableModel = LibraryElementReference.Create(node.GetFullNameAsIdentifier().AsCompound(), CompilationProperties.ModuleNameProperty.Get(node.Project))
                                                                                    .Element as Variable;
                if(variableModel != null)
                {
                    retval = DisplayTypeMapper.GetDefaultGadgetForVariableType(variableModel.Type);
                }
            }

            if (propertyGridTarget is VariableModel)
            {
                // The as cast hands the mapper null when the model's type is not an STLib Type.
                retval = DisplayTypeMapper.GetDefaultGadgetForVariableType(((VariableModel)propertyGridTarget).Type as Type);
            }

            // A gadget mapped from the variable type wins over the manager's list of allowed
            // gadgets.
            if (retval != null)
            {
                return retval;
            }
            // This is the last resort: the first gadget the manager allows for this target, or
            // null when it allows none.
            return HmiTextGadgetManager.Current.GetAllowedTextGadgetDefinitionForTarget(propertyGridTarget).FirstOrDefault();
        }

        /// <summary>
        /// Resolution order: a template set directly on the resolved variable or type, then the
        /// default template of the code unit declaring the type, then the first template the
        /// manager offers for the object. The first two results are stored onto the target with Set
        /// before returning. The third is not stored and is wrapped in a new TemplateLink on each
        /// call.
        /// </summary>
        private static TemplateLink GetDefaultDefaultHmiTextTemplate(object propertyGridTarget)
        {
            if(propertyGridTarget == null)
            {
                return null;
            }
            if (propertyGridTarget is FbdNode || propertyGridTarget is VariableModel)
            {
                // Only FbdNode and VariableModel targets take this path. Other targets go straight
                // to the manager lookup at the end.
                LibraryElement varibaleOrType = HmiTemporaryProperties.ResolveVariable(propertyGridTarget);
                if (varibaleOrType != null)
                {
                    //templates that use the variable directly, all in all we should try do depracate this option, as it makes more sense for the 
                    //resulting template to operate at type level
                    TemplateLink templateForReference = DefaultHmiTextTemplate.GetWithoutDefaultValueGenerator(varibaleOrType);
                    if (templateForReference != null)
                    {
                        // The found link is written to the target before it is returned.
                        DefaultHmiTextTemplate.Set(propertyGridTarget, templateForReference);
                        return templateForReference;
                    }

                    Type type = null;
                    // A Variable contributes its declared type and a Type is used as is. Any other
                    // element leaves type null.
                    if(varibaleOrType is Variable)
                    {
                        type = ((Variable)varibaleOrType).Type;
                    }
                    if(varibaleOrType is Type)
                    {
                        type = (Type)varibaleOrType;
                    }
                    //next try a default template from the type of the variable that uses the perferred way for this type
                    //(the perferred way is not a real UX concept yet, therso take the first that can be resolved for the type)
                    Document.Item codeUnit = FindTypeCodeUnit(type);
                    if(codeUnit != null)
                    {
                        // This uses Get, not GetWithoutDefaultValueGenerator as the variable
                        // lookup above does.
                        templateForReference = DefaultHmiTextTemplate.Get(codeUnit);
                        if (templateForReference != null)
                        {
                            DefaultHmiTextTemplate.Set(propertyGridTarget, templateForReference);
                            return templateForReference;
                        }
                    }
                }
            }
            // The final fallback is used when nothing was found above or when the target is
            // neither an FbdNode nor a VariableModel.
            Document.Item item = HmiTextTemplateManager.Current.GetTemplatesForObject(propertyGridTarget).FirstOrDefault();
            if (item != null)
            {
                return new TemplateLink(item.GetRef());
            }
            return null;
        }

        /// <summary>
        /// Finds the document item of the module that declares type through
        /// ModuleItemOriginsDictionary. It then scans that item's direct children for a "codeunit"
        /// whose declaration reference resolves to this same type. It returns null when the module
        /// is not registered, its item does not resolve, or no child matches.
        /// </summary>
        static Document.Item FindTypeCodeUnit(Type type)
        {
            string moduleName = type.GetModuleName();
            ItemReference itemReference;
            if (TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(moduleName, out itemReference))
            {
                Document.Item item = itemReference.Element;
                if (item != null)
                {
                    foreach (object codeUnit in item.Children)
                    {
                        // Only direct children are checked, so a code unit nested deeper under the
                        // module item is not found.
                        if (codeUnit.IsItem("codeunit"))
                        {
                            LibraryElementReference declarationReference = CodeUnitProperties.DeclarationReference.Get(codeUnit);
                            if (declarationReference != null && declarationReference.Element == type)
                            {
                                return codeUnit as Document.Item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion DefaultTextGadget
        #region TextDisplayType
        /// <summary>
        /// TextDisplayType property definition that picks off IHMiTextGadget.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiTextMenuEntry))]
        public static readonly TemporaryPropertyDefinition<IHmiTextGadgetDefinition, object> TextDisplayType =
            new TemporaryPropertyDefinition<IHmiTextGadgetDefinition, object>(
                "Temporary.HmiEditor.TextDisplayType",
                target =>
                {
                    // The getter reports the definition of the gadget instance currently stored,
                    // or null when there is none.
                    IHmiTextGadget tg = HmiTextProperties.TextGadget.Get(target);
                    if (tg != null)
                        return tg.GadgetDefinition;
                    return null;
                },
                (target, value) =>
                {
                    if (target == null)
                        return;

                    if (value == null)
                    {
                        HmiTextProperties.TextGadget.Set(target, null);
                        return;
                    }

                    // A fresh gadget is created from the definition's Type through its
                    // parameterless constructor. If that object is not an IHmiTextGadget,
                    // tgInstance is null and the Set below clears the stored gadget.
                    IHmiTextGadget tgInstance = Activator.CreateInstance(value.Type) as IHmiTextGadget;
                    if (tgInstance != null)
                    {
                        IHmiTextGadget textGadget = HmiTextProperties.TextGadget.Get(target);
                        if (textGadget != null)
                        {
                            // Picking the gadget type already in use returns early, so the
                            // existing instance and its contents stay untouched.
                            if (textGadget.GetType().Equals(tgInstance.GetType()))
                                return;
                            // Switching to a different type copies contents from the old gadget
                            // into the new instance.
                            HmiTextGadgetManager.Current.InitHmiTextGadgetFromOtherGadget(tgInstance, textGadget, false);

                        }
                        else
                        {
                            // init default contents
                            HmiTextGadgetManager.Current.InitHmiTextGadget(tgInstance);
                        }
                    }
                    // The new instance replaces whatever gadget was stored.
                    HmiTextProperties.TextGadget.Set(target, tgInstance);
                }
            );
        #endregion TextDisplayType
        #region DefaultTextGadget
        /// <summary>
        /// Exposes a gadget definition while persisting only its key through
        /// DefaultTextGadget_Internal. The internal property refers to itself through a lambda so
        /// that it can name itself inside its own initializer.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<IHmiTextGadgetDefinition, object> DefaultTextGadget =
            new TemporaryPropertyDefinition<IHmiTextGadgetDefinition, object>(
                "Temporary.HmiEditor.DefaultTextGadgetDefinition",
                Getter_DefaultTextGadget,
                Setter_DefaultTextGadget
            );

        /// <summary>
        /// backing  definition for metadata
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> DefaultTextGadget_Internal =
             AdvancedTemporaryProperty<string>.Create(key: "Metadata", sourceProperty: HmiTextProperties.DefaultTextGadget,
             defaultValueOverride: HmiTemporaryProperties.CreateInheritedGet<string>(() => DefaultTextGadget_Internal, null));
        #endregion
        #region DefaultHmiTextTemplate
        /// <summary>
        /// Stored under the "Metadata" key and backed by HmiTextProperties.DefaultHmiTextTemplate.
        /// When no value is present, GetDefaultDefaultHmiTextTemplate supplies one.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<TemplateLink> DefaultHmiTextTemplate =
             AdvancedTemporaryProperty<TemplateLink>.Create(key: "Metadata", sourceProperty: HmiTextProperties.DefaultHmiTextTemplate,

             defaultValueOverride: GetDefaultDefaultHmiTextTemplate);
        #endregion DefaultTextTemplate
    }
}
