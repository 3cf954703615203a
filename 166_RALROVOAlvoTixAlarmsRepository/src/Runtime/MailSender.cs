/*
 * Sends one alarm mail synchronously over SMTP using the server, port, credentials and SSL choice
 * carried in a MailInfo, building a new SmtpClient for each call; a null MailInfo does nothing,
 * and send errors reach the caller.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.GSMSMS;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
        internal sealed class MailSender
        {
                public static void SendMail(MailInfo mailInfo)
                {
                        if (mailInfo != null)
                        {
                                SmtpClient smtpClient = new SmtpClient(mailInfo.SmtpServer, mailInfo.SmtpPort);
                                smtpClient.Credentials = new NetworkCredential(mailInfo.SmtpUser, mailInfo.SmtpPassword);
                                smtpClient.EnableSsl = mailInfo.SmtpEnableSsl;
                                if (smtpClient.EnableSsl) {
                                  // ServicePointManager.SecurityProtocol is process-wide, so this
                                  // setting also applies to later connections made elsewhere in
                                  // the application.
                                  ServicePointManager.SecurityProtocol = mailInfo.SmtpSecurityProtocolType;
                                }
                                
                                smtpClient.Send(mailInfo.From, mailInfo.To, mailInfo.Subject, mailInfo.Text);
                        }
                }
        }
}
