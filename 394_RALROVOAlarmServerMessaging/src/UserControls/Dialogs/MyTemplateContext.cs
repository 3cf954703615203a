/*
 * Gives the message-template code a context built from MessageTemplateEditor's static state: its
 * active points count as the actual set, nothing counts as added or removed, and point paths come
 * from the editor's path map.
 */
namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    using System.Linq;
    using RALROVO.AlarmServer.Messaging.MessageTemplate;
    using RALROVO.AlarmServer.Shared.Definition;

    public class MyTemplateContext : MessageTemplateContext
    {
        public MyTemplateContext()
        {
            this.Actual = MessageTemplateEditor.m_ActivePoints;
            // With both sets empty, the context describes the active points as they are, with no
            // pending additions or removals.
            this.Added = Enumerable.Empty<AlarmPoint>();
            this.Removed = Enumerable.Empty<AlarmPoint>();
        }

        public override string GetPointPath(AlarmPoint ap)
        {
            return MessageTemplateEditor.m_Ap2PathMap[ap];
        }
    }
}
