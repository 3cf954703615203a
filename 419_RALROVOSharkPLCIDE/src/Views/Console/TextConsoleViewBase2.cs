/*
 * Shows trace output as plain timestamped text in an AvalonEdit TextDocument. Trace events that
 * pass Filter are turned into a string by ProcessEntry and split into lines by OnEntry. Each line
 * is added to Entries, whose CollectionChanged handler appends it to Document. Compilation start
 * and the Clear command empty both Entries and the whole document.
 */
namespace RALROVO.SharkPLC.IDE.Views.Console {
    #region using

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.Events;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using System;
    using System.Windows.Input;
    using RALROVO.Core.Logging;
    using static RALROVO.Core.Gettext.GT;
    using ICSharpCode.AvalonEdit.Document;
    using System.Collections.Specialized;
    using Microsoft.Practices.Composite.Presentation.Events;

    #endregion

    [ToolView]
    public class TextConsoleViewBase2 :
        ViewModelBase, IToolView {
        /// <summary>
        /// Each string line is stored here as well as rendered into Document.
        /// </summary>
        private IObservableList<string> m_Entries;
        public IObservableList<string> Entries {
            get { return m_Entries; }
        }

        public TextDocument Document { get; private set; }

        public System.Windows.Media.Imaging.BitmapSource Icon {
            get {
                return BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/output_16_enabled.png"));
            }
        }

        /// <summary>
        /// The chained constructor first sets Filter to Empty, and this assignment then replaces
        /// it. The trace subscription reads Filter each time an event arrives, so the new filter
        /// takes effect.
        /// </summary>
        public TextConsoleViewBase2()
            : this(_("Output"))
        {
            Filter = TraceTagsFilter.Any(SharkIdeInfTraceTags.Information, SharkIdeInfTraceTags.Warnings, SharkIdeInfTraceTags.Errors);
        }

        public TextConsoleViewBase2(string name) {
            Name = name;
            Document = new TextDocument();
            // A size limit of 0 keeps no undo history, so appended output never builds up in the
            // undo stack.
            Document.UndoStack.SizeLimit = 0;

            Filter = TraceTagsFilter.Empty;

            m_Entries = new ObservableCollectionImpl<string>();
            m_Entries.CollectionChanged += OnEntriesCollectionChanged;

            // Removes the text from offset 0 to the end of the last line, which is the whole
            // document; the count check skips this when there are no lines.
            BuildEvents.CompilationStartedEvent.Subscribe(x => {
                Entries.Clear();
                var count = Document.Lines.Count;
                if (count > 0)
                {
                    Document.Remove(0, Document.Lines[count - 1].EndOffset);
                }
            }, ThreadOption.UIThread, null);

            // Runs on the UI thread, and only for events whose tags match the current Filter.
            ApplicationEvents.TraceEvent.Subscribe(OnEntry, ThreadOption.UIThread, x => Filter.Match(x.TraceTags));

            // Clear works the same way as a compilation start, and its can-execute check always
            // returns true.
            CommandList.AddRange(new ICommand[] {
                new RoutedCommandModel<object>(BaseCommands.Clear, x => {
                    Entries.Clear();
                    var count = Document.Lines.Count;
                    if (count > 0)
                    {
                        Document.Remove(0, Document.Lines[count - 1].EndOffset);
                    }
                }, x => true)
            });

            ContextsList.Add(this);
        }

        /// <summary>
        /// A single timestamp in the culture's long time pattern is used for every item in one
        /// change, so a batch shares one time, for example "[14:05:09] Build ok". Items that are
        /// not strings are skipped.
        /// </summary>
        private void OnEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                var now = System.DateTime.Now.ToString("T");

                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    var stringItem = e.NewItems[i] as string;

                    if (stringItem != null)
                    {
                        var text = "[" + now + "] " + stringItem;
                        var lineCount = Document.Lines.Count;

                        if (lineCount > 0)
                        {
                            // Adds a line break before the text at the end of the last line so
                            // that each entry starts on its own line.
                            Document.Insert(Document.Lines[lineCount - 1].EndOffset, Environment.NewLine + text);
                        }
                        else
                        {
                            Document.Insert(0, text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits on Environment.NewLine and on "\n" while keeping empty pieces, so "a\r\n\r\nb"
        /// gives "a", "" and "b" on Windows, each added as a separate entry.
        /// </summary>
        protected virtual void OnEntry(object entry) {
            foreach (var item in ProcessEntry(entry).Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None))
            {
                Entries.Add(item);
            }
        }

        /// <summary>
        /// Subclasses override this to format an entry; the default uses ToString.
        /// </summary>
        protected virtual string ProcessEntry(object entry) {
            return entry.ToString();
        }
        #region IContextProvider Members

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnFocused() {
            // Adds this view's lookup as a child of the global UI context lookup whenever the view
            // gains focus.
            GlobalContext.LookupManager.UIContextLookup.AddChild(GlobalContext.LookupManager.GetLookup(this, true));
        }

        #endregion

        #region IToolView Members

        public string Name { get; private set; }
        public ToolViewDock DefaultDock { get { return ToolViewDock.Bottom; } }
        public TraceTagsFilter Filter { get; set; }
        #endregion

        #region IViewModel Members
        public System.Collections.Generic.IEnumerable<ModeIdentity> Modes { get { return GlobalContext.ModeManager.Modes; } }
        #endregion

        #region IIdentification Members

        public string Id {
            get { return "TEXT_CONSOLE"; }
        }

        #endregion
    }
}
