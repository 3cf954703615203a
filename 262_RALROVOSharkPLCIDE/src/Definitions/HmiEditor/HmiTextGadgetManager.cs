using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler.STLib;
using Bindable.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class HmiTextGadgetManager
    {

        /// <summary>
        /// Single shared instance, created lazily on first access through the static Lazy field.
        /// </summary>
        public static HmiTextGadgetManager Current
        {
            get { return m_Current.Value; }
        }

        /// <summary>
        /// Only the text-display definitions out of all registered gadget definitions.
        /// </summary>
        public IEnumerable<IHmiTextGadgetDefinition> HmiTextGadgetDefinitions
        {
            get { return HmiGadgetManager.Current.HmiGadgetDefinitions.OfType<IHmiTextGadgetDefinition>(); }
        }

        /// <summary>
        /// Возвращает все доступные дэфолтные компоненты, которые можно включать в дерево с переданными компонентами. 
        /// Если один из компонентов - меню и хотя бы один из переданных уже содержит детей, 
        /// то будут доступны только те компоненты, которые могут содержать дочерние компоненты
        /// </summary>
        /// <param name="gadgets">Редактируемые в данный момент визуальные компоненты</param>
        /// <returns>Перечисление доступных определений текстовых компонентов HMI</returns>        
        public IEnumerable<IHmiTextGadgetDefinition> GetAllowedGadgetDefinitionsToSwitch(IEnumerable<IHmiTextGadget> gadgets)
        {
            //Отфильтруем компоненты, чтобы не было Null (да и тип проверим)
            gadgets = gadgets.OfType<IHmiTextGadget>();
            // With nothing to compare against, every text gadget definition is offered.
            if (!gadgets.Any()) return HmiTextGadgetDefinitions;
            //Проверим, есть ли менюшки
            bool hasMenu = false;
            // A menu restricts the choice only if some selected entry already has children, since
            // switching it to a gadget that cannot host children would orphan them.
            if (gadgets.Any(gadget => gadget.CanAddChildren))
            {
                if (gadgets.Select(gadget => HmiTextTemplateManager.Current.GetEntryFromGadget(gadget)).OfType<HmiTextMenuEntry>().Any(entry => entry.Children.Any()))
                {
                    hasMenu = true;
                }
            }
            
            // Definitions are collected once each, so several gadgets of the same kind count as
            // one for the switch check.
            var gadgetDefinitions = gadgets
                .Select(g => g.GadgetDefinition)
                .Where(def => def != null)
                .Distinct();
            // the definitions every selected gadget may switch to
            var allowedPerDefinition = gadgetDefinitions.Select(def => HmiGadgetManager.Current.GetAllowedDefinitionsToSwitch(def)).ToList();
            var allowedDefinitions = (allowedPerDefinition.Count == 0 ? Enumerable.Empty<IHmiGadgetDefinition>() : allowedPerDefinition.Aggregate((all, next) => all.Intersect(next))).OfType<IHmiTextGadgetDefinition>();
            if (hasMenu)
            {
                // Keeps the existing child entries valid after the switch.
                allowedDefinitions = allowedDefinitions.Where(def => def.CanHostChildren);
            }
            return allowedDefinitions;
        }

        /// <summary>
        /// Returns null when no definition fits the link; the link is only stored on a gadget that
        /// was actually created.
        /// </summary>
        public IHmiTextGadget CreateTextLinkedGadget(HmiLinkBase link, bool initDefaultValues = false)
        {
            var generatedGadget = _CreateTextLinkedGadget(link);
            if (generatedGadget != null)
            {
                HmiTextGadgetProperties.Link.Set(generatedGadget, link);
                if (initDefaultValues)
                {
                    // Defaults are applied after the link is set, so defaults that depend on the
                    // link can see it.
                    InitHmiTextGadget(generatedGadget);
                }
            }
            return generatedGadget;
        }

        /// <summary>
        /// Picks a definition in order of priority: the target's own default, then the mapped data
        /// type or variable type, then the first definition the validators allow for the target.
        /// </summary>
        private IHmiTextGadget _CreateTextLinkedGadget(HmiLinkBase link)
        {
            if (link == null)
                return null;
            IHmiTextGadgetDefinition definition = null;
            var target = link.TargetObject;
            if (target != null)
            {
                definition =
                    HmiTextTemporaryProperties.DefaultTextGadget.Get(target);
            }
            if (definition == null)
            {
                DataTypeSection targetTypeSection;
                if (LinkHelpers.TryGetTypeSection(link, out targetTypeSection))
                {
                    definition = DisplayTypeMapper.GetDefaultGadgetForTypeSection(targetTypeSection);
                }
                else
                {
                    RALROVO.SharkPLC.Compiler.STLib.Type targetVarType;
                    if (LinkHelpers.TryGetVariableType(link, out targetVarType))
                    {
                        definition = DisplayTypeMapper.GetDefaultGadgetForVariableType(targetVarType);
                    }
                }
                // Links to an external program, direct or wrapped in a chain link, always get the
                // template gadget, overriding any type mapping above.
                if (link is ExternalProgramLink || (link as IHmiChainLink)?.InnerLink is ExternalProgramLink)
                    definition = global::RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTextGadgetDefinitions.HmiTemplateGadget;
            }
            // Last resort; yields null when no validator accepts any definition for the target.
            if (definition == null && target != null)
            {
                definition = GetAllowedTextGadgetDefinitionForTarget(target).FirstOrDefault();
            }
            if (definition != null)
            {
                // The definition type must have a public parameterless constructor and implement
                // IHmiTextGadget, or the result is null.
                return Activator.CreateInstance(definition.Type) as IHmiTextGadget;
            }
            else
                return null;
        }

        /// <summary>
        /// Properties in excludedProperties keep their current values; a null list excludes
        /// nothing.
        /// </summary>
        public void InitHmiTextGadget(IHmiTextGadget targetGadget, IEnumerable<PropertyDefinitionBase> excludedProperties = null)
        {
            if (excludedProperties == null)
            {
                excludedProperties = Enumerable.Empty<PropertyDefinitionBase>();
            }

            var defaultProperties =
                DefinitionManager.Current.Properties.Where(
                    x => 
                    x.IsCopyable && 
                    !x.IsReadonly && 
                    !MetadataBaseProperties.DontExportProperty.Get(x) && 
                    x.IsDefinedFor(targetGadget)).Except(excludedProperties).ToList();

            // The link goes first because defaults of other properties may be derived from the
            // link value.
            if (defaultProperties.Contains(HmiTextGadgetProperties.Link))
            {
                defaultProperties.Remove(HmiTextGadgetProperties.Link);
                defaultProperties.Insert(0, HmiTextGadgetProperties.Link);
            }

            foreach (var prop in defaultProperties)
            {
                object value;
                if (HmiGadgetManager.Current.TryGetDefaultValueForProperty(prop, targetGadget, out value, true))
                {
                    prop.Set(targetGadget, value);
                }
            }
        }

        /// <summary>
        /// Переносит все значения (наследованные или нет - параметр <c>asDirectValues</c>) указанных свойств sourceProp из sourceGadget в targetGadget,
        /// которые могут быть скопированы в targetGadget Дополнительные значения копируются только в том случае, 
        /// если они отсутствовали для sourceGadget.
        /// </summary>
        /// <param name="targetGadget">Компонент-цель</param>
        /// <param name="sourceGadget">Компонен-источник</param>
        public void InitHmiTextGadgetFromOtherGadget(
            IHmiTextGadget targetGadget,
            IHmiTextGadget sourceGadget,
            bool asDirectValues = false)
        {
            // Only properties the source has explicitly set, and that both gadgets agree to
            // transfer, are copied.
            var defaultProperties =
                DefinitionManager.Current.Properties.Where(
                    x =>
                    x.IsCopyable &&
                    !x.IsReadonly &&
                    x.IsDefinedFor(sourceGadget) &&
                    x.IsDefinedFor(targetGadget) &&
                    !MetadataBaseProperties.DontExportProperty.Get(x) &&
                    !x.HasDefaultValue(sourceGadget) && 
                    sourceGadget.ShouldCopyPropertyToAnotherGadget(x, targetGadget, asDirectValues) && 
                    targetGadget.CanPastePropertyFromAnotherGadget(x, sourceGadget)).ToList();

            // All source values are read before any is written, so a write to the target cannot
            // change what is read next.
            foreach (var pair in defaultProperties.Select(x => new FactoryPrototypeSetter(x, x.Get(sourceGadget))))
            {
                pair.Property.Set(targetGadget, pair.Value);
            }

            // Copied properties are excluded, so the defaults only fill in the rest and do not
            // overwrite copied values.
            InitHmiTextGadget(targetGadget, defaultProperties);
        }

        /// <summary>
        /// Возвращает список всех линков в переданных компонентах.
        /// </summary>
        /// <param name="gadgets">Перечисляемые компоненты</param>
        /// <param name="ignoreNull">Игнорировать ли значения линков, равные Null</param>
        /// <param name="ignoreInherited">Игнорировать ли линки, которые наследованы</param>
        /// <returns>Кортеж компонентов, содержащих линки, линками и их свойствами.</returns>
        public IEnumerable<Tuple<IHmiTextGadget, HmiLinkBase, PropertyDefinitionBase<HmiLinkBase>>> ExtractLinksFromTextGadgets(
            IEnumerable<IHmiTextGadget> gadgets,
            bool ignoreNull = true, 
            bool ignoreInherited = true)
        {
            foreach (var tuple in HmiGadgetManager.Current.ExtractLinksFromGadgets(gadgets, ignoreNull))
            {
                var gadget = tuple.Item1 as IHmiTextGadget;
                // The cast assumes every gadget passed in is a text gadget; a non-text gadget
                // would give null here and throw.
                if (ignoreInherited && gadget.InheritanceInfo.GetInheritanceInfoForProperty(tuple.Item3) != HmiInheritance.DirectValue)
                    continue;
                else
                    yield return new Tuple<IHmiTextGadget, HmiLinkBase, PropertyDefinitionBase<HmiLinkBase>>(gadget, tuple.Item2, tuple.Item3);
            }
        }

        /// <summary>
        /// Проверяет возможность такой цели (компонента проекта, библиотеки и т.д.) иметь в компоненте самой себя. 
        /// Это типичный случай для кнопок и Checkbox'ов. Если в компоненте нет нужных свойств (например, линков, 
        /// которые можно или нельзя задавать при наличии такой цели), то считается, что можно задать такой компонент.
        /// </summary>
        /// <param name="target">Цель для компонента</param>
        /// <param name="gadgetDefinition">Компонент, в который устанавливают цель.</param>
        /// <returns>Возможность такой привязки цели к компоненту.</returns>
        public bool IsTargetValidForTextGadgetDefition(object target, IHmiTextGadgetDefinition gadgetDefinition)
        {
            // True only if no validator reports an error and at least one gave a non-ignored
            // result; with no applicable validators the answer is false.
            var targets = ValidationManager.Current.GetPropertyValidatorsForTarget(HmiTextTemporaryProperties.DefaultTextGadget, target, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup");
            bool atLeastOne = false;
            foreach (var val in targets)
            {
                var result = val.Validate(target, gadgetDefinition);
                if (result.Level >= ValidationResult.Levels.Error)
                    return false;
                if (result != ValidationResult.Ignored)
                    atLeastOne = true;
            }
            return atLeastOne;
        }

        /// <summary>
        /// Фильтрует компоненты, дабы левые из них не попадали наружу. А также в дропдаун компонентов не попадали ненужные из них
        /// Эти свойства должны быть вложенными или задейстованными, без них ничего не будет.
        /// ИСПОЛЬЗОВАТЬ В КОМПОНЕНТАХ НЕ ПРОПИСЫВАТЬ!!!
        /// Если же под какой-то компонент не нужно фильтрация - просто добавить его в список игнора.
        /// </summary>
        public IEnumerable<IHmiTextGadgetDefinition> GetAllowedTextGadgetDefinitionForTarget(object target)
        {
            // Validators are materialized once because they are reused for every definition.
            var validators = ValidationManager.Current.GetPropertyValidatorsForTarget(HmiTextTemporaryProperties.DefaultTextGadget, target, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup").ToArray();
            foreach (var def in HmiTextGadgetDefinitions)
            {
                bool hasAtLeastOne = false;
                bool hasError = false;

                foreach (var val in validators)
                {
                    var result = val.Validate(target, def);
                    if (result.Level >= ValidationResult.Levels.Error)
                    {
                        hasError = true;
                        // One error rejects the definition, so the remaining validators are
                        // skipped.
                        break;
                    }
                    if (result != ValidationResult.Ignored)
                        hasAtLeastOne = true;
                }

                // A definition that no validator speaks for is left out, so it does not appear in
                // the dropdown.
                if (!hasError && hasAtLeastOne) yield return def;
            }
        }

        /// <summary>
        /// Фильтр для диалога выбора свойства по умолчанию для переданного компонента
        /// </summary>
        /// <param name="prop">Свойство для компонента</param>
        /// <returns>Фильтрованные существующие компоненты</returns>
        public Func<IDialogItemWrapper, bool> CreateAddVariableDialogFilter(PropertyDefinitionBase prop)
        {
            //Стремно для кнопок
            var textGadgets = HmiTextGadgetDefinitions.Select(def => def.EmptyInstance).OfType<IHmiTextGadget>().ToArray();
            // The arrays are filled from the front; only the first count slots are used, and
            // gadgets with no validators are skipped.
            var count = 0;
            var validationTargets = new IHmiTextGadget[textGadgets.Length];
            var validators = new PropertyValueValidatorBase[textGadgets.Length][];
            for (var i = 0; i < textGadgets.Length; i++)
            {
                var currValidators = ValidationManager.Current.GetPropertyValidatorsForTarget(prop, textGadgets[i], "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter").ToArray();
                //Если валидаторов нет, значит его и не валидировать вообще
                if (!currValidators.Any()) continue;
                //Остальное тут, короче, и если хоть один сработал - то и valid
                validationTargets[count] = textGadgets[i];
                validators[count++] = currValidators;
            }
            // A null filter means the dialog shows all items unfiltered.
            if (count == 0) return null; //Фильтр не нужен

            // An item passes if any one gadget accepts it, meaning all of that gadget's validators
            // return no error. A null result counts as no error.
            return wrapper =>
            {
                for (var i = 0; i < count; i++)
                {
                    bool valid = true;
                    for (var j = 0; j < validators[i].Length; j++)
                    {
                        var res = validators[i][j].Validate(validationTargets[i], wrapper);
                        if (res != null && res.Level >= ValidationResult.Levels.Error)
                        {
                            valid = false;
                            break;
                        }
                    }
                    if (valid) return true;
                }
                return false;

            };
        }
        
        private static readonly Lazy<HmiTextGadgetManager> m_Current = new Lazy<HmiTextGadgetManager>(() => new HmiTextGadgetManager());
    }
}
