/*
 * Backs a dialog that edits a chart's axis and series mappings on clones, so the mappings passed
 * in are not touched by the editing. The constructor copies the source, or the default mappings
 * when none is given, registers the per-series commands and marks the dialog as having a result.
 * Selecting a variable opens a nested variable dialog and writes the picked link back onto the
 * series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using SelectHmiVariableDialog = RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog.SelectHmiVariableDialog;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: the logic of the chart gadget's mappings dialog. It edits copies
    /// of the chart's axes and series; its result is always the mappings as edited. The commands
    /// of <see cref="ChartMappingsDialogCommands"/> act on the series they are given: pick or clear
    /// its variable, remove it, or let its text, format string or unit be inherited again.
    /// </summary>
    public class ChartMappingsDialog : DialogLogicBase<ChartMappings>
    {
        /// <summary>
        /// Built only when a variable is first picked, through Value in SelectVariable.
        /// </summary>
        private readonly Lazy<IEnumerable<IDialogItemWrapper>> m_VariableItems;
        private readonly ItemReference m_Template;
        /// <summary>
        /// Passed to the variable dialog twice, as both of its filter arguments.
        /// </summary>
        private readonly Func<IDialogItemWrapper, bool> m_VariableFilter;

        public ChartMappingsDialog(ChartMappings mappings, Lazy<IEnumerable<IDialogItemWrapper>> variableItems, ItemReference template, Func<IDialogItemWrapper, bool> variableFilter)
        {
            // A null mappings argument falls back to the default mappings, so the dialog always
            // has lists to edit.
            var source = mappings ?? ChartMappings.DefaultMappings;
            m_VariableItems = variableItems;
            m_Template = template;
            m_VariableFilter = variableFilter;
            Axes = new ObservableCollectionImpl<ChartAxisDefinition>();
            // Works on clones of each axis and series rather than the source's own instances.
            Axes.AddRange(source.AxisCollection.Select(a => (ChartAxisDefinition)a.Clone()));
            Series = new ObservableCollectionImpl<ChartSeriesDefinition>();
            Series.AddRange(source.SeriesCollection.Select(s => (ChartSeriesDefinition)s.Clone()));
            // ClearVariable is enabled only when the series has a variable. The Reset commands OR
            // one flag into Inheritance, leaving the other inheritance flags as they were.
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.SelectVariable, SelectVariable, s => s != null),
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.ClearVariable, s => s.Variable = null, s => s?.Variable != null),
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.RemoveEntry, s => Series.Remove(s), s => s != null),
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.ResetText, s => s.Inheritance |= ChartSeriesDefinition.InheritedText, s => s != null),
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.ResetFormatString, s => s.Inheritance |= ChartSeriesDefinition.InheritedFormatString, s => s != null),
                new RoutedCommandModel<ChartSeriesDefinition>(ChartMappingsDialogCommands.ResetUnit, s => s.Inheritance |= ChartSeriesDefinition.InheritedUnit, s => s != null),
            });
            // The result is always available: whatever the lists hold when Result is read.
            HasResult = true;
        }

        public IObservableList<ChartAxisDefinition> Axes { get; }

        public IObservableList<ChartSeriesDefinition> Series { get; }

        /// <summary>
        /// Built fresh on every read from the current lists, so it includes every edit, including
        /// removed series.
        /// </summary>
        public override ChartMappings Result => new ChartMappings(Axes, Series);

        /// <summary>
        /// The series keeps its variable when the nested dialog returns no value or an empty
        /// selection.
        /// </summary>
        private async void SelectVariable(ChartSeriesDefinition series)
        {
            // Preselects the series' current link and allows only a single selection.
            var dialog = SelectHmiVariableDialog.CreateWithPreselectedLink(m_VariableItems.Value, series.Variable,
                DataGridSelectionMode.Single, m_VariableFilter, m_VariableFilter, m_Template, false);
            var result = await dialog.ShowAsync();
            if (result.HasValue && result.Value.FirstOrDefault() is { } wrapper)
                series.Variable = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(wrapper);
        }
    }
}
