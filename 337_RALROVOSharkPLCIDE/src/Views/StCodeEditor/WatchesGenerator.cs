/*
 * Shows the debug values of the variables used on a line, as a boxed "name=value; " row on its own
 * visual row at the start of that line. The row appears only in remote debug mode with the setting
 * enabled. AvalonEdit asks for an element at every offset. ConstructElement pins the document's
 * parse results, finds the expression nodes on the line, resolves each to a Variable and then to a
 * VariableModelReference, and reads the value through ValueView. It returns a FoldingLineElement
 * that forces a break after itself. AddToTextView sets up redraw triggers, including a one-second
 * timer that runs only while the view is active in remote debug mode. After Dispose,
 * ConstructElement throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using Microsoft.Practices.Composite.Presentation.Events;
using Variable=RALROVO.SharkPLC.Compiler.STLib.Variable;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    // The debug engine's value cell (371), not the solution module's ValueView factory this namespace's parent holds
    using ValueView = RALROVO.SharkPLC.IDE.Views.VariableBrowser.ValueView;

    /// <summary>
    /// Element generator that displays the debug values of the variables
    /// used on a line below that line.
    /// </summary>
    public sealed class WatchesGenerator : VisualLineElementGenerator, IVisualLineTransformer, ITextViewConnect, IDisposable
    {
        public static readonly Brush DefaultTextBrush = Brushes.Red;
        /// <summary>
        /// This static brush is shared by all instances and copied into every element and run it
        /// creates.
        /// </summary>
        static Brush textBrush = DefaultTextBrush;

        private sealed class FoldingLineElement : FormattedTextElement
        {
            internal Brush textBrush;

            /// <summary>
            /// This fallback property set is used by CreateTextRun when the element's own
            /// TextRunProperties is null.
            /// </summary>
            internal VisualLineElementTextRunProperties m_LocalProperties;

            public FoldingLineElement(TextLine text, int documentLength, VisualLineElementTextRunProperties properties = null) : base(text, documentLength)
            {
                this.m_LocalProperties = properties;
            }

            public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
            {
                return new FoldingLineTextRun(this, this.TextRunProperties ?? this.m_LocalProperties)
                {
                    textBrush = textBrush
                };
            }
        }

        private sealed class FoldingLineTextRun : FormattedTextRun
        {
            internal Brush textBrush;

            public FoldingLineTextRun(FormattedTextElement element, TextRunProperties properties) : base(element, properties)
            {
            }

            public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
            {
                // Formatting at infinite width measures the whole text. Because origin.Y is the
                // baseline, subtracting Baseline gives the top of the dark gray box. The box is
                // drawn before base.Draw so the text paints on top of it.
                var metrics = this.Format(double.PositiveInfinity);

                var borderPen = new Pen(Brushes.LightGray, 1);
                var rect = new Rect(origin.X, origin.Y - metrics.Baseline, metrics.Width, metrics.Height);
                drawingContext.DrawRectangle(Brushes.DarkGray, borderPen, rect);

                base.Draw(drawingContext, origin, rightToLeft, sideways);
            }
        }

        /// <summary>
        /// Holds the editing-mode event subscription made in AddToTextView.
        /// </summary>
        private IDisposable m_SubscriptionToken;

        /// <summary>
        /// Combines the document's debug-scope handler and the view's IsActive handler into one
        /// disposable.
        /// </summary>
        private IDisposable m_Subscription;

        private bool m_Disposed;

        private static IEnumerable<T> TryFind<T>(IEnumerable<STNode> roots) 
            where T : STNode 
        {
          return roots.SelectMany(
            ast =>
            {
                var tv2 = new SelectVisitor<T>
                {
                  SkipChildren = (n,
                                      v) => (n is TypeSpecNode) || (n is VarDeclNode),
                  Match = (n,
                           v) => n is T,
                  Function = (node,
                              v) => (T)node
                };
                new SimpleTraverser(tv2).RunVisitorOn(ast);
                return tv2.Result;
            });
        }

        private StDocument m_Document;
        private CodeEditorView m_DocumentView;
        /// <summary>
        /// The timer is created by the first UpdateTimer call, which is the one made in
        /// AddToTextView.
        /// </summary>
        private DispatcherTimer m_Timer;

        public WatchesGenerator(CodeEditorView docview)
        {
            m_Document = docview.WrappedItem;
            m_DocumentView = docview;
        }

        /// <summary>
        /// Calls the public static TextFormatter.Create through reflection, passing the owner's
        /// TextFormattingMode value. A null owner throws ArgumentNullException.
        /// </summary>
        public static TextFormatter CreateTextFormatter(DependencyObject owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            var value = owner.GetValue(TextOptions.TextFormattingModeProperty);
            return (TextFormatter)typeof(TextFormatter).InvokeMember("Create", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new[]
            {
                value
            }, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the first interested offset.
        /// </summary>
        /// <returns>The first interested offset.</returns>
        /// <param name="startOffset">Start offset.</param>
        public override int GetFirstInterestedOffset(int startOffset)
        {
            // Every offset is reported, so all filtering happens in ConstructElement.
            return startOffset;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            // Dispose clears m_Document, so construction after disposal fails here with a clear
            // exception instead.
            if (m_Disposed)
            {
                throw new System.InvalidOperationException();
            }
            // The parse results stay pinned for the whole lookup and are released when the using
            // block ends, even if the lookup throws.
            using (m_Document.PinParentPinResults())
            {
                return ConstructElement_NeedsLock(offset);
            }
        }

        private VisualLineElement ConstructElement_NeedsLock(int offset)
        {
            //get the document line for the last position
            TextLocation lastDocumentPosition = CurrentContext.Document.GetLocation(offset);

            var line = CurrentContext.Document.GetLineByOffset(offset);
            if (!EditingModes.RemoteDebug.IsCurrent() || !SettingsService.Current.Settings.ShowDebugValuesInStEditor)
            {
                return null;
            }
            if (lastDocumentPosition.Column != 1 || lastDocumentPosition.IsEmpty)
            {
                return null;
            }
            // ToArray runs the lazy traversal once, so its Length can be checked and the nodes
            // iterated without walking the tree again.
            ExpressionNode[] expressionNodes = 
                TryFind<ExpressionNode>(m_Document.FindNodeInRange(line.Offset, line.EndOffset)).ToArray();
            if (expressionNodes.Length == 0)
            {
                return null;
            }
            DebugScope debugscope = WatchingProperties.DebugScopeProperty.Get(m_Document);
            if ((debugscope == null) || (debugscope.Controller == null))
            {
                return null;
            }
            var builder = new StringBuilder();

            var variablesCandidates = new List<Variable>();
            foreach (ExpressionNode expressionNode in expressionNodes)
            {
                // The node is resolved from its Metadata as LibraryElement, then from
                // TryGetMetadata<LibraryElement>, then from the ExpressionObject of its
                // ExpressionMetadata. The first non-null result is cast to Variable, and nodes
                // that are not variables are skipped.
                var variable = (((STNode) expressionNode).Metadata as LibraryElement ?? ((STNode) expressionNode).TryGetMetadata<LibraryElement>() ??
                                ((STNode) expressionNode).TryGetMetadata<ExpressionMetadata>()?.ExpressionObject) as Variable;
                if (variable == null)
                    continue;

                variablesCandidates.Add(variable);
            }
            if (variablesCandidates.Count == 0)
                return null;
            // Distinct lists a variable that is used several times on the line only once.
            foreach (var variable in 
                variablesCandidates.Distinct())
            {
                // Globals and variables whose parent is a Program, Function or Method are
                // addressed by canonical full name and library name. Any other variable becomes a
                // sub-path ".name" under the debug scope's ScopeRef. When ScopeRef is null, the
                // reference stays null.
                VariableModelReference variableModelReference = null;
                if (variable.VarKind == Variable.Kind.Global)
                    variableModelReference = VariableModelReference.Create(variable.FullNameIdentifier.CanonicalForm.EscapedValue, variable.Library.Name);
                if (null == variableModelReference)
                    if (variable.ParentElement is Program)
                        variableModelReference = VariableModelReference.Create(variable.FullNameIdentifier.CanonicalForm.EscapedValue, variable.Library.Name);
                if (null == variableModelReference)
                    if (variable.ParentElement is Function)
                        variableModelReference = VariableModelReference.Create(variable.FullNameIdentifier.CanonicalForm.EscapedValue, variable.Library.Name);
                if (null == variableModelReference)
                    if (variable.ParentElement is Method)
                        variableModelReference = VariableModelReference.Create(variable.FullNameIdentifier.CanonicalForm.EscapedValue, variable.Library.Name);
                if (null == variableModelReference)
                    variableModelReference = debugscope.ScopeRef?.CreateSubPath(String.Format(".{0}", variable.NameIdentifier.EscapedValue));
                // Variables whose reference is missing or unresolved are left out silently. If
                // none resolve, the row still appears but holds only padding.
                if (variableModelReference != null && variableModelReference.IsResolved)
                {
                    if ((variable.ParentElement is Function) || (variable.ParentElement is Method))
                    {
                        // Function and method locals are read from the stack of the scope's task,
                        // using task 0 when TaskNumber is null.
                        ValueModel valueModel =
                            RuntimeInfoManager.Current.Get(debugscope.Controller, variableModelReference.Element).GetStackValue(debugscope.TaskNumber ?? 0);
                        var valueView = new ValueView(valueModel.VariableModel, valueModel.Controller);
                        // PadRight(41).Remove(40) keeps at most 40 characters and Trim drops the
                        // padding. A 50-character value shows its first 40 characters, while
                        // "TRUE" is padded to 41, cut to 40 and trimmed back to "TRUE".
                        builder.AppendFormat("{0}={1}; ", variable.NameIdentifier.Value, valueView.Value.PadRight(41).Remove(40).Trim());
                    }
                    else
                    {
                        var valueView = new ValueView(variableModelReference.Element, debugscope.Controller);
                        builder.AppendFormat("{0}={1}; ", variable.NameIdentifier.Value, valueView.Value.PadRight(41).Remove(40).Trim());
                    }
                }
            }
            var properties = new VisualLineElementTextRunProperties(CurrentContext.GlobalTextRunProperties);
            // FindResource throws if either watch brush is missing from the application resources.
            properties.SetForegroundBrush((Brush)Application.Current.FindResource("TE_WatchForeground"));
            properties.SetBackgroundBrush((Brush)Application.Current.FindResource("TE_WatchBackground"));
            // The 200-character padding widens the box. A document length of 0 consumes no text,
            // and BreakAlways pushes the line's own text onto the next visual row.
            return new FoldingLineElement(FormattedTextElement.PrepareText(CreateTextFormatter(CurrentContext.TextView), builder.ToString().PadRight(200), properties), 0)
            {
                textBrush = textBrush,
                BreakAfter = LineBreakCondition.BreakAlways
            };
        }
        /// <summary>
        /// The tick handler is attached only when the timer is created, so later calls that pass
        /// null add no handler and only start or stop the timer.
        /// </summary>
        private void UpdateTimer(EventHandler action)
        {
            if (m_Timer == null)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += action;
                m_Timer.Interval = TimeSpan.FromSeconds(1);
            }
            // The timer runs only while the view is active and remote debugging is current. Any
            // other state stops it, which ends the periodic redraws.
            if (m_DocumentView.IsActive && EditingModes.RemoteDebug.IsCurrent())
            {
                m_Timer.Start();
                return;
            }
            else
            {
                m_Timer?.Stop();
            }
        }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
        }

        /// <summary>
        /// This must run before the other triggers fire, because it creates the timer with its
        /// redraw handler and later UpdateTimer(null) calls depend on that timer existing.
        /// </summary>
        public void AddToTextView(TextView textView)
        {
            UpdateTimer((s, args) =>
            {
                textView.Redraw(DispatcherPriority.Loaded);
            });
            // A mode change re-evaluates the timer and redraws at once, so the rows appear or
            // disappear without waiting for a tick.
            m_SubscriptionToken = ApplicationEvents.EditingModeChangedEvent.Subscribe(arg =>
            {
                UpdateTimer(null);
                textView.Redraw(DispatcherPriority.Loaded);
            }, ThreadOption.UIThread);
            m_Subscription = new IDisposable [] {
                m_Document.AddPropertyChangedHandler(arg =>
            {
                // A new debug scope changes which values can be resolved, so the view is redrawn.
                textView.Redraw(DispatcherPriority.Loaded);
            }, WatchingProperties.DebugScopeProperty.Name),
                m_DocumentView.AddPropertyChangedHandler(documentView =>
                {
                    UpdateTimer(null);
                }, "IsActive")}.ToDisposable();
        }

        public void RemoveFromTextView(TextView textView)
        {
        }

        /// <summary>
        /// A repeated call returns early. The flag is set first so that ConstructElement rejects
        /// any later request before the references are cleared.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            m_Subscription.Dispose();
            m_SubscriptionToken.Dispose();
            m_Subscription = null;
            m_Document = null;
            m_Timer?.Stop();
            m_Timer = null;
        }
    }
}
