/*
 * Builds view models that edit the schedule and schedule-exception entries of time programs for
 * several selected targets at once. Each Generate method reads every target's
 * TimeProgramDefinition through the supplied getter and transposes the per-target arrays, so that
 * one editor holds the entry at the same index from every target. Each editor creates its
 * property-grid views lazily over its Values array, which the object initializer in Generate sets
 * before the editor is returned. TpgEditorCommands exposes an Open routed command that is exported
 * for composition.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using System;
using System.Linq;
using static RALROVO.Core.Gettext.GT;
using System.Windows;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.TpgEditor
{
    /// <summary>
    /// A class allowing to create a schedule timing editor with common UI elements.
    /// </summary>
    public class ScheduleEditor<T> : ApplicationModel.ViewModelBase
    {
        /// <summary>
        /// Generates an editor for the whole targets.
        /// </summary>
        public static ScheduleEditor<T>[] Generate
            (
                Object[] targets,
                Func<Object, TimeProgramDefinition<T>> getter
            )
        {
            // The query is deferred: getter runs once per target only when ToArray enumerates it
            // on the next line.
            var scheduleTargets =
                from t in targets
                let p = getter(t)
                select p.Schedules;

            var schedules = scheduleTargets.ToArray();
            // The number of editors comes from the first target's schedule array. With no targets,
            // schedules[0] throws IndexOutOfRangeException. A target with fewer entries makes p[i]
            // throw, and extra entries on a longer target are left out.
            var targetLength = schedules[0].Length;
            var flattenTargets = new ScheduleDefinition<T>[targetLength][];
            for (int i = 0; i < flattenTargets.Length; i++)
            {
                // Each row collects the i-th schedule of every target. For example, targets A and
                // B with three schedules each give three rows of two, and row 1 is {A[1], B[1]}.
                // ToArray runs inside the loop, so every row uses the current i.
                flattenTargets[i] = schedules
                    .Select(p => p[i])
                    .ToArray();
            }

            // One editor is made per row, so editing a field writes the same value into that index
            // of every target.
            var result =
                from tuple in flattenTargets
                select new ScheduleEditor<T>()
                {
                    // The private setter can be reached here because Generate is declared in the
                    // same class.
                    Values = tuple,
                };
            var editors = result.ToArray();
            return editors;
        }

        /// <summary>
        /// The constructor is private, so instances come only from Generate. The Lazy factories
        /// read Values when they first run, not when they are built, which lets the initializer set
        /// Values after construction.
        /// </summary>
        ScheduleEditor()
        {
            // GenerateSingle gets this editor as owner, the entries to edit, a label, per-entry
            // read and write delegates, a default, flags and wrapping rules.
            m_StateEditor = new Lazy<ApplicationModel.IViewModel>(() => SimplePropertyGrid.GenerateSingle(
                this,
                this.Values,
                "state",
                x => x.Value,
                (x, value) => x.Value = value,
                default(T),
                PropertyFlags.Editable | PropertyFlags.Visible | PropertyFlags.Inline,
                new SimplePropertyGridRules[] { new CommonWrappingRules<Object>() }));

            // From is edited as UInt16 with a default of 0. The type must match the cast in
            // StartingMinuteEditor.
            m_StartingMinuteEditor = new Lazy<ApplicationModel.IViewModel>(() => SimplePropertyGrid.GenerateSingle(
                this,
                this.Values,
                _("start minute"),
                x => x.From,
                (x, value) => x.From = value,
                (UInt16)0,
                PropertyFlags.Editable | PropertyFlags.Visible | PropertyFlags.Inline,
                new SimplePropertyGridRules[] { new CommonWrappingRules<Object>() }));
        }

        private Lazy<ApplicationModel.IViewModel> m_StateEditor;
        private Lazy<ApplicationModel.IViewModel> m_StartingMinuteEditor;

        #region Properties to expose the model

        /// <summary>
        /// Gets the underlaying values.
        /// </summary>
        /// <value>The values.</value>
        public ScheduleDefinition<T>[] Values
        {
            get;
            private set;
        }

        /// <summary>
        /// Property to expose the state editor.
        /// </summary>
        public SimplePropertyView<T> StateEditor
        {
            // Reading this property creates the view on first access. The cast expects
            // GenerateSingle to have returned a SimplePropertyView of T.
            get { return (SimplePropertyView<T>)m_StateEditor.Value; }
        }

        /// <summary>
        /// Property to expose the starting minute editor.
        /// </summary>
        public SimplePropertyView<UInt16> StartingMinuteEditor
        {
            // The cast relies on the UInt16 default given to the factory, which sets the view's
            // value type.
            get { return (SimplePropertyView<UInt16>)m_StartingMinuteEditor.Value; }
        }

        #endregion
    }

    /// <summary>
    /// A class allowing to create a schedule exception timing editor with common UI elements.
    /// </summary>
    public class ScheduleExceptionEditor<T> : ApplicationModel.ViewModelBase
    {
        static InitialValueResolver m_InitValResolver = new InitialValueResolver();

        /// <summary>
        /// Generates an editor for the whole targets.
        /// </summary>
        public static ScheduleExceptionEditor<T>[] Generate
        (
            Object[] targets,
            Func<Object, TimeProgramDefinition<T>> getter
        )
        {
            // Same transposition as ScheduleEditor.Generate, applied to each target's Exceptions,
            // with the same length rules.
            var scheduleTargets =
                from t in targets
                let p = getter(t)
                select p.Exceptions;

            var schedules = scheduleTargets.ToArray();
            var targetLength = schedules[0].Length;
            var flattenTargets = new ScheduleExceptionDefinition<T>[targetLength][];
            for (int i = 0; i < flattenTargets.Length; i++)
            {
                flattenTargets[i] = schedules
                    .Select(p => p[i])
                    .ToArray();
            }

            var result =
                from tuple in flattenTargets
                select new ScheduleExceptionEditor<T>()
                {
                    // Each exception editor gets one row, holding that exception index across all
                    // targets.
                    Values = tuple
                };
            var editors = result.ToArray();
            return editors;
        }

        ScheduleExceptionEditor()
        {
            m_StateEditor = new Lazy<ApplicationModel.IViewModel>(() => SimplePropertyGrid.GenerateSingle(
                this,
                this.Values,
                "state",
                x => x.Value,
                (x, value) => x.Value = value,
                default(T),
                PropertyFlags.Editable | PropertyFlags.Visible | PropertyFlags.Inline,
                new SimplePropertyGridRules[] { new CommonWrappingRules<Object>() }));

            // Exception minutes are UInt32 (0u), not UInt16 as in schedules, so the matching views
            // are SimplePropertyView of UInt32.
            m_StartingMinuteEditor = new Lazy<ApplicationModel.IViewModel>(() => SimplePropertyGrid.GenerateSingle(
                this,
                this.Values,
                _("start minute"),
                x => x.From,
                (x, value) => x.From = value,
                0u,
                PropertyFlags.Editable | PropertyFlags.Visible | PropertyFlags.Inline,
                new SimplePropertyGridRules[] { new CommonWrappingRules<Object>() }));

            // To is edited the same way as From. Both properties are set on every entry in Values.
            m_EndingMinuteEditor = new Lazy<ApplicationModel.IViewModel>(() => SimplePropertyGrid.GenerateSingle(
                this,
                this.Values,
                _("end minute"),
                x => x.To,
                (x, value) => x.To = value,
                0u,
                PropertyFlags.Editable | PropertyFlags.Visible | PropertyFlags.Inline,
                new SimplePropertyGridRules[] { new CommonWrappingRules<Object>() }));
        }

        #region Properties to expose the model

        /// <summary>
        /// Gets the underlaying values.
        /// </summary>
        /// <value>The values.</value>
        public ScheduleExceptionDefinition<T>[] Values
        {
            get;
            private set;
        }

        /// <summary>
        /// Property to expose the state editor.
        /// </summary>
        public SimplePropertyView<T> StateEditor
        {
            get { return (SimplePropertyView<T>)m_StateEditor.Value; }
        }

        /// <summary>
        /// Property to expose the starting minute editor.
        /// </summary>
        public SimplePropertyView<UInt32> StartingMinuteEditor
        {
            get { return (SimplePropertyView<UInt32>)m_StartingMinuteEditor.Value; }
        }

        /// <summary>
        /// Property to expose the ending minute editor.
        /// </summary>
        public SimplePropertyView<UInt32> EndingMinuteEditor
        {
            // As with the other view properties, the first read builds the view and later reads
            // return the same instance.
            get { return (SimplePropertyView<UInt32>)m_EndingMinuteEditor.Value; }
        }

        private Lazy<ApplicationModel.IViewModel> m_StateEditor;
        private Lazy<ApplicationModel.IViewModel> m_StartingMinuteEditor;
        private Lazy<ApplicationModel.IViewModel> m_EndingMinuteEditor;

        #endregion
    }

    /// <summary>
    /// Description of TpgEditorCommands.
    /// </summary>
    public static class TpgEditorCommands
    {
        /// <summary>
        /// The Open command associated with the TPG editor.
        /// </summary>
        [Export]
        public static readonly RoutedCommand Open =
            new RoutedCommand("Open", typeof(TpgEditorCommands));
    }
}
