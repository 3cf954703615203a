using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed partial class ReplicateValueDialog
    {
        /// <summary>
        /// (the run the Replicate command starts never came; written from the dialog's callbacks and its
        /// per-target write): connects as RefreshValue does, writes the edited value to every enabled target in
        /// turn with the progress shown and each target's status marked, until done or cancelled; a connection
        /// error is shown as the alert, and the connection is always closed.
        /// </summary>
        private void Replicate()
        {
            m_TokenSource = new CancellationTokenSource();
            var token = m_TokenSource.Token;
            GlobalContext.UIContext.Send(OnReplicationStarting, null);
            try
            {
                GlobalContext.UIContext.Post(OnConnecting, null);
                for (int attempt = 0; ; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        m_Access.Connect();
                        break;
                    }
                    catch (SscpErrorException) when (attempt < 2) { }
                }

                var targets = TargetsView.Targets.Where(target => target.CommEnabled).ToArray();
                for (int i = 0; i < targets.Length; i++)
                {
                    token.ThrowIfCancellationRequested();
                    var index = i;
                    GlobalContext.UIContext.Post(_ => SetProgress(0, targets.Length, index, SH.Format(GT._("Replicating {0} of {1}..."), index + 1, targets.Length)), null);
                    var target = targets[i];
                    var status = Replicate(target);
                    GlobalContext.UIContext.Post(_ => target.Status = status, null);
                }
                GlobalContext.UIContext.Post(_ => SetProgress(0, targets.Length, targets.Length, GT._("Done")), null);
            }
            catch (SscpErrorException exc)
            {
                GlobalContext.UIContext.Post(_ => AlertMessage = $"Error: {exc.ErrorCode}", null);
            }
            catch (System.OperationCanceledException) { }
            finally
            {
                m_Access.Disconnect();
                GlobalContext.UIContext.Post(OnReplicationFinished, null);
                m_TokenSource?.Dispose();
                m_TokenSource = null;
            }
        }
    }
}
