/*
 * Sends mail through a notification gateway without blocking callers. QueueSendMail only enqueues
 * a message. The worker queue later hands batches to SendMailMessage, which turns each message
 * into a gateway mail request and sends the whole batch in one call. That call goes through a
 * client built from the configured gateway URI and timeout.
 */
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationGate.Shared.RemoteData;
using RALROVO.Core.Rest.RemoteData;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Ntp.Multithreading;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using RALROVO.NetCore.SCADA.Server.Configuration;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Server.Kernel
{
  public class NotificationServices : INotificationServices
  {
    private readonly AsyncWorkerQueue<RALROVOMailMessage> m_MailQueue;
    private readonly NotificationGateClient m_NotificationGateClient;
    private readonly string m_DefaultSmtpChannel;
    private readonly Microsoft.Extensions.Logging.ILogger m_Logger;

    public NotificationServices(Microsoft.Extensions.Logging.ILogger logger, NotificationGateConfig notificationGateConfig)
    {
      m_MailQueue = new AsyncWorkerQueue<RALROVOMailMessage>(logger, SendMailMessage, 10, 1000);
      m_Logger = logger;
      // An empty or missing channel name is stored as null rather than as an empty string.
      m_DefaultSmtpChannel = (string.IsNullOrEmpty(notificationGateConfig.DefaultSmtpChannel) ? null : notificationGateConfig.DefaultSmtpChannel);

      m_NotificationGateClient = new NotificationGateClient(new Uri(notificationGateConfig.Uri), new TimeSpan?(notificationGateConfig.Timeout));
    }

    private async Task SendMailMessage(IEnumerable<RALROVOMailMessage> items)
    {
      try
      {
        List<SendMailRequest> mails = new();
        foreach (RALROVOMailMessage mailMessage in items)
        {
          // From is sent as the sender's display name, and PlainText chooses plain text over HTML.
          // Each mail is valid for one hour (UTC) from the moment the batch is built.
          var mail = new SendMailRequest
          {
            SmtpConfigId = m_DefaultSmtpChannel,
            AddrTo = mailMessage.To,
            AddrToBcc = mailMessage.ToBcc,
            AddrToCc = mailMessage.ToCc,
            AddrFromDisplayName = mailMessage.From,
            MessageType = mailMessage.PlainText ? MailContentType.PlainText : MailContentType.Html,
            Message = mailMessage.BodyText,
            Subject = mailMessage.Subject,
            Validity = DateTime.UtcNow.AddHours(1)
          };
          mails.Add(mail);
        }
        var mailsBatchRequest = new SendMailBatchRequest { Mails = mails.ToArray() };
        var globalRequest = new GlobalRequest<SendMailBatchRequest>(new(), mailsBatchRequest);
        await m_NotificationGateClient.SendMailBatch(globalRequest);
      }
      catch (Exception ex)
      {
        // The error is logged, and after a 2.5 s pause it is rethrown so the failure reaches the
        // queue instead of being swallowed here.
        m_Logger?.LogError(string.Format("Error while sending mails: {0}", ex));
        await Task.Delay(2500);
        throw;
      }
    }

    #region INotificationServices Members

    /// <summary>
    /// Send errors surface on the queue's worker, not in this call.
    /// </summary>
    public void QueueSendMail(RALROVOMailMessage message)
    {
      m_MailQueue.Add(message);
    }

    #endregion INotificationServices Members
  }

}
