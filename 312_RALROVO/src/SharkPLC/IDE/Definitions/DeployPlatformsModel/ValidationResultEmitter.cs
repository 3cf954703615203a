using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Logging;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Adopts <see cref="SharkProjectValidator"/> message to trace entries maintaining correct hierarchy item references.
    /// </summary>
    public class ValidationResultEmitter : IValidationResultEmitter
    {
        #region Ctors
        /// <summary>
        /// ValidationResultEmitter. CTOR
        /// </summary>
        /// <param name="targetDevice">Device (client/server) item being deployed to</param>
        /// <param name="templateItem">item which got validated</param>
        /// <param name="logCategory">Current instance prefix for Trace.TraceEntries</param>
        public ValidationResultEmitter(Item targetDevice, Item templateItem, string logCategory)
        {
            // The constructor stores the category as given plus the device name, so a category
            // built by Create already containing the name repeats it.
            m_TemplateItem = templateItem;
            m_TargetDevice = targetDevice;
            // targetDevice must not be null, since its name is read here.
            m_LogCategory = logCategory + targetDevice.GetName();
        }
        #endregion

        #region Member
        /// <summary>
        /// Provides a default implementation for converting a ValidationResult instance into a trace entry message
        /// </summary>
        /// <param name="validationResult">ValidationResult instance to be formated</param>
        /// <param name="property">Property definition which evaluated the validationResult (null if not provided)</param>
        /// <returns>formated result</returns>
        public virtual string FormatValidationResult(ValidationResult validationResult, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase property = null)
        {
            // Range results carry current, maximum and percentage, so they get a richer line, e.g.
            // "Memory 75/100 (75%)"; the percentage prints with at most one decimal.
            if (validationResult is RangeValidationResult)
            {
                var rangeInfo = validationResult as RangeValidationResult;
                if (property != null)
                    return string.Format("{0}: {1} {2}/{3} ({4:0.#}%)", property.GetMetadataDisplayName(), rangeInfo.Message, rangeInfo.Current, rangeInfo.Max, rangeInfo.Pct);
                else
                    return string.Format("{0} {1}/{2} ({3:0.#}%)", rangeInfo.Message, rangeInfo.Current, rangeInfo.Max, rangeInfo.Pct);
            }

            // With a property the message is prefixed by its display name, giving "Name: message".
            if (property != null)
                return string.Format("{0}: {1}", property.GetMetadataDisplayName(), validationResult.Message);

            return validationResult.Message;
        }

        /// <summary>
        /// Emit a validation result as a trace entry
        /// </summary>
        /// <param name="validationResult">validation result instance to translate to a trace entry</param>
        /// <param name="templateItems">template items hierarchy for referencing the origin of the trace entry</param>
        /// <param name="line">line to reference</param>
        /// <param name="column">column to reference</param>
        /// <param name="property">PropertyDefinition of the item which got evaluated for <paramref name="validationResult"/> (for traceing purposes only)</param>
        /// <param name="traceProps">arbitrary value trace entry property setters</param>
        public virtual void EmitValidationResult(ValidationResult validationResult, Item[] templateItems = null, int line = -1, int column = -1, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase property = null, params FactoryPrototypeSetter[] traceProps)
        {
            // A null result or a level of None or lower produces no trace entry at all.
            if (validationResult == null)
                return;
            if (validationResult.Level <= ValidationResult.Levels.Ok)
                return;

            // When templateItems is null the entry falls back to the single template item given at
            // construction.
            var traceEntry = new CommonTraceEntryContent()
            {
                Category = m_LogCategory,
                Item = m_TargetDevice,
                SubItems = templateItems ?? new[] { m_TemplateItem },
                Message = FormatValidationResult(validationResult, property),
                Line = line,
                Column = column
            };

            // list of arbitrary values to be declared when creating the trace entry
            if (traceProps != null)
                foreach (var prop in traceProps)
                    prop.Property.Set(traceEntry, prop.Value);

            // Levels are checked from highest down, so each result is emitted exactly once under
            // the most severe matching kind.
            if (validationResult.Level >= ValidationResult.Levels.Error)
            {
                // use special error tags for marking as errors in Validation view (Tasks (1) view!)
                CommonTaskHelpers.EmitError(traceEntry, SharkIdeInfTraceTags.ValidationEngine);
                return;
            }

            if (validationResult.Level >= ValidationResult.Levels.Warning)
            {
                CommonTaskHelpers.EmitWarning(traceEntry, SharkIdeInfTraceTags.ValidationEngine);
                return;
            }

            // Anything above None but below Warn is emitted as info.
            CommonTaskHelpers.EmitInfo(traceEntry, SharkIdeInfTraceTags.ValidationEngine);
        }
        #endregion

        #region Static Helpers
        /// <summary>
        /// Cleans all result sections
        /// </summary>
        public static void ClearValidationResults()
        {
            // All three result sections are cleared, so validation output does not sit beside
            // stale deploy or build results.
            SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.DeployEngine);
            SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.BuildEngine);
            SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.ValidationEngine);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static ValidationResultEmitter Create(RALROVO.ApplicationModel.Infrastructure.Document.Item targetDevice, RALROVO.ApplicationModel.Infrastructure.Document.Item templateItem, string logFormat)
        {
            // The format string is required because it builds the category; it receives the device
            // name as {0} and the template name as {1}.
            if (string.IsNullOrEmpty(logFormat))
                throw new ArgumentNullException("logFormat");

            // The device name is appended again by the constructor after this formatted category.
            var logCategory = string.Format(logFormat, targetDevice.GetName(), templateItem.GetName());
            return new ValidationResultEmitter(targetDevice, templateItem, logCategory);
        }
        #endregion

        #region Accessibles

        /// <summary>
        /// Fixed at construction; every entry from this instance shares this category, device and
        /// template item.
        /// </summary>
        string m_LogCategory; // cached log category (build engine sequence <parent device name>)
        Item m_TargetDevice; // device (client/server) item being deployed to
        Item m_TemplateItem; // item which got validated
        #endregion
    }
}
