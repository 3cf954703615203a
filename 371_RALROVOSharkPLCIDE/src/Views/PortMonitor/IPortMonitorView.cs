/*
 * Port monitor view model contract that exposes the text document and a word-wrap switch. It
 * refreshes content from a channel state model and reacts to invalidation. The scroll-to-end
 * adapter hooks the editor only when paired with this type.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using ICSharpCode.AvalonEdit.Document;

namespace RALROVO.SharkPLC.IDE.Views.PortMonitor
{
    public interface IPortMonitorView : IViewModel, IFocusable, IGuiContextProvider, IActivable, IDisposable
    {
        TextDocument Document { get; }
        bool WordWrap { get; set; }
        void TryUpdateContent(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.ChannelStateModel channelStateModel);
        void OnInvalidated();
    }
}
