/*
 * Tracks a single running action so the UI can bind to its busy flag, its cancellation token and
 * its latest message. CreateContext builds an ActionContext, which refuses to start while another
 * is still held. On the UI context it synchronously sets IsExecuting, optionally clears the
 * message and runs onBegin. The caller then reads Token, reports progress through Notify and must
 * dispose the context, usually with using. Disposing frees the slot, clears the status text, runs
 * onFinish and requeries commands. Message is one shared object that is changed in place, with
 * change notification raised on "Message".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public sealed class ActionMediator : RALROVO.Core.Utility.PropertyChangedNotifierBase
    {
        /// <summary>
        /// Flags let tags combine; All is 15, the union of the four single bits, and is used to
        /// clear every kind of message at once.
        /// </summary>
        [Flags]
        public enum MessageTag
        {
            None = 0,
            Status = 1,
            Hint = 2,
            Warning = 4,
            Error = 8,
            All = Status | Hint | Warning | Error
        }

        /// <summary>
        /// Only one instance exists per mediator; Notify overwrites both properties and raises the
        /// change on the owner's Message property, not on these.
        /// </summary>
        public sealed class ActionMessage
        {
            public string Content { get; set; }

            public MessageTag Tag { get; set; }
        }

        /// <summary>
        /// Scopes one operation: it owns the cancellation source and the begin and finish
        /// callbacks, and it frees the owner's slot when disposed.
        /// </summary>
        public sealed class ActionContext : IDisposable
        {
            readonly ActionMediator m_Owner;
            CancellationTokenSource m_TokenSource;
            readonly object _lock = new object();

            public Action OnBegin { get; private set; }
            public Action OnFinish { get; private set; }
            public CancellationToken Token => m_TokenSource.Token;

            public ActionContext(ActionMediator owner, Action onBegin = null, Action onFinish = null, bool clearMessages = true)
            {
                m_Owner = owner;

                // Only one action at a time: the owner's m_Context stays set until Dispose, so a
                // second CreateContext before then throws here.
                if (m_Owner.m_Context != null)
                    throw new InvalidOperationException("Ongoing action present already.");

                m_TokenSource = new CancellationTokenSource();

                OnBegin = onBegin;
                OnFinish = onFinish;

                // Send runs synchronously, so IsExecuting is true and onBegin has run before the
                // constructor returns.
                RALROVO.ApplicationModel.Infrastructure.GlobalContext.UIContext.Send(_ =>
                {
                    m_Owner.IsExecuting = true;

                    // Null content with All resets both the text and the tag of the shared
                    // message.
                    if (clearMessages)
                        Notify(null, ActionMediator.MessageTag.All);

                    OnBegin?.Invoke();
                });
            }

            public void Notify(string content, MessageTag tag = MessageTag.Status)
            {
                m_Owner.Notify(content, tag);
            }

            /// <summary>
            /// The lock is shared with Dispose; once disposed, m_TokenSource is null and Cancel
            /// does nothing.
            /// </summary>
            public void Cancel()
            {
                lock (_lock)
                {
                    if (m_TokenSource != null && !m_TokenSource.IsCancellationRequested)
                        m_TokenSource.Cancel();
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    // Clearing the slot first lets a later CreateContext succeed.
                    m_Owner.m_Context = null;
                    m_TokenSource.Dispose();
                    m_TokenSource = null;

                    RALROVO.ApplicationModel.Infrastructure.GlobalContext.UIContext.Send(_ =>
                    {
                        m_Owner.IsExecuting = false;
                        // Null content with the Status tag clears the shown text at the end of the
                        // action.
                        Notify(null, ActionMediator.MessageTag.Status);
                        OnFinish?.Invoke();
                        // Makes WPF re-evaluate the CanExecute of commands now that the action has
                        // ended.
                        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                    });
                }
            }
        }


        readonly ActionMessage m_Message = new ActionMessage();
        ActionContext m_Context;
        bool m_IsExecuting;

        public ActionMessage Message => m_Message;

        public bool IsExecuting
        {
            get => m_IsExecuting;

            private set
            {
                ChangeProperty(ref m_IsExecuting, value);
            }
        }

        /// <summary>
        /// With no running action this is CancellationToken.None, which never signals.
        /// </summary>
        public CancellationToken Token => m_Context?.Token ?? CancellationToken.None;

        public void Cancel()
        {
            m_Context?.Cancel();
        }

        /// <summary>
        /// m_Context is assigned only after the constructor returns, so a throw on a busy mediator
        /// leaves the current context in place.
        /// </summary>
        public ActionContext CreateContext(Action onBegin = null, Action onFinish = null, bool clearMessages = true)
        {
            m_Context = new ActionContext(this, onBegin, onFinish, clearMessages);
            return m_Context;
        }

        /// <summary>
        /// The Message reference never changes, so raising the change on "Message" is what makes
        /// bindings re-read Content and Tag.
        /// </summary>
        public void Notify(string content, MessageTag tag)
        {
            Message.Content = content;
            Message.Tag = tag;
            RaisePropertyChanged("Message");
        }

        /// <summary>
        /// Shows the status for the given time (10000 ms by default); Cancel ends the delay early,
        /// and the swallowed exception lets using still dispose the context and reset the state.
        /// </summary>
        public async Task SimulateActivity(string status, int millisecondsDuration = 10000)
        {
            using (var context = CreateContext())
            {
                context.Notify(status, ActionMediator.MessageTag.Status);

                try
                {
                    await Task.Delay(millisecondsDuration, context.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}
