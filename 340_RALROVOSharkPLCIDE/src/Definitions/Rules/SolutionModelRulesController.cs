/*
 * Keeps a parsed form of each controller's or project's compiled VM image in step with the raw
 * image. When such an item is added to the solution, a handler is attached that reparses the image
 * whenever the compiled image property changes. The handler's subscription is kept in a transient
 * property on the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.ImageParser;
using static RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Rules
{
    internal static class SolutionModelRulesController
    {
        #region escapes

#pragma warning disable CS0649
        [ItemDefinition, Definition("controller")]
        private static readonly PropertyDefinitionBase<IDisposable> VMImageChangedHandlerSubscriptionProperty =
            DefineSimple<IDisposable>(nameof(VMImageChangedHandlerSubscriptionProperty), null, null,
                PropertyFlags.Transient);
#pragma warning restore CS0649

        #endregion

        #region image_update

        /// <summary>
        /// Parses the compiled image and builds a map from section keys to the non-internal
        /// variable and data-type sections. If the image is empty or parsing fails, both derived
        /// properties are unset.
        /// </summary>
        internal static void UpdateItemsImage(Item plcOrProject)
        {
            Image parsedVmImage = null;
            try
            {
                var compiledImage = CompilationProperties.CompiledVmImageProperty.Get(plcOrProject);
                if (!compiledImage.IsEmpty)
                    parsedVmImage =
                        Image.Parse(compiledImage.Data, false);
            }
            catch (Exception)
            {
            }

            if (parsedVmImage is not null)
            {
                var variableSections = parsedVmImage
                    .Sections
                    .OfType<ProgramPartSection>()
                    .Where(s => s is VariableSection or DataTypeSection &&
                                !s.IsInternal());
                var sectionMap = new Dictionary<SectionMapKey, ProgramPartSection>();
                foreach (var sectionSymbol in variableSections)
                {
                    // Add throws on a duplicate key, so the first section with a given key wins,
                    // and later ones or sections whose key cannot be computed are skipped.
                    try
                    {
                        sectionMap.Add(sectionSymbol.GetSectionMapKey(), sectionSymbol);
                    }
                    catch (Exception)
                    {
                    }
                }

                CompilationProperties.ParsedVmImageProperty.Set(plcOrProject, parsedVmImage);
                CompilationProperties.SectionMapProperty.Set(plcOrProject, sectionMap);
            }
            else
            {
                // Unsetting the properties removes stale results from a previous image.
                CompilationProperties.ParsedVmImageProperty.Set(plcOrProject,
                    PropertyDefinitionBase.UnsetValue);
                CompilationProperties.SectionMapProperty.Set(plcOrProject,
                    PropertyDefinitionBase.UnsetValue);
            }
        }

        #endregion

        #region rule_subscriptions

#pragma warning disable CS0169
#pragma warning disable 169
        [EventSubscription]
        private static readonly IDisposable PlcAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
        {
            // Runs on the UI thread and only for items filtered as controller or project.
            VMImageChangedHandlerSubscriptionProperty.Set(x,
                x.AddPropertyChangedHandler(UpdateItemsImage, CompilationProperties.CompiledVmImageProperty.Name));
        }, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread,
            x => x.IsAnyItemOf("controller", "project"));
#pragma warning restore
#pragma warning restore CS0169

        #endregion
    }
}
