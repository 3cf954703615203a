using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using RALROVO.FtpClient;
using System.Net;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// Uploads or deletes files over FTP while a progress form is shown. The caller's thread waits
    /// but keeps pumping window messages.
    /// </summary>
    class FtpUploader : IDisposable
    {
        private string           mFtpUserName;
        private string           mFtpPassword;

        volatile private bool m_finished;
        volatile private Exception m_last_transfer_error;
        private ProgressForm m_progress_form;

        private RALROVOFtpClient m_ftp_client;

        public Exception LastTransferError { get { return m_last_transfer_error; } }

        public FtpUploader(Form progressFormOwner, string host, string user_name, string password, bool usePassiveMode)
        {
            m_finished = false;
            m_last_transfer_error = null;

            m_progress_form = new ProgressForm(progressFormOwner);

            m_ftp_client = new RALROVOFtpClient(host, user_name, password, usePassiveMode);
            m_ftp_client.OnUploadCompleted += new FTPOperationCompletedDelegate(m_ftp_client_OnUploadCompleted);
            m_ftp_client.OnUploadProgressChanged += new ProgressChangedDelegate(m_ftp_client_OnUploadProgressChanged);
        }

        void m_ftp_client_OnUploadProgressChanged(object sender, int percentage)
        {
            // The progress event can come from outside the UI thread, so the bar is updated
            // through Invoke on the form. This call blocks until the UI thread runs it.
            m_progress_form.Invoke(new ProgressChangedDelegate(UpdateProgress), sender, percentage);
        }

        void m_ftp_client_OnUploadCompleted(object sender, Exception error)
        {
            // The upload loop polls these two fields from the UI thread, which is why both are
            // volatile.
            m_finished = true;
            m_last_transfer_error = error;
        }

        #region Interface methods
        /// <summary>
        /// The finalizer disposes the form from the finalizer thread, and Dispose suppresses the
        /// finalizer after it has closed the form once.
        /// </summary>
        ~FtpUploader()
        {
            Close();
        }
        private void Close()
        {
            m_progress_form.Dispose();
        }
        #endregion


        private void UpdateProgress(object sender, int progress_percentage)
        {
            m_progress_form.pbProgress.Value = progress_percentage;
        }

        private void HideProgressForm()
        {
            m_progress_form.Hide();
        }

        private void ShowProgressForm(string action_description)
        {
            m_progress_form.pbProgress.Value = 0;
            m_progress_form.lbProgress.Text = action_description;
            m_progress_form.Show();

            // Lets the form paint before the blocking work starts.
            Application.DoEvents();
        }

        internal const int DefaultFtpServerPort = 21;

        /// <summary>
        /// Returns true only if the client reports completion without error before
        /// utc_expiration_time. Returns false at once for a null stream, without showing the form.
        /// A timeout gives false but leaves LastTransferError as null.
        /// </summary>
        public bool UploadFromStream(Stream stream, string remote_file_name, string remote_dir, DateTime utc_expiration_time, string action_description)
        {
            // Reset transfer state
            m_finished = false;
            m_last_transfer_error = null;
            bool result = false;

            if (stream != null)
            {
                // The FTP client uploads from a path, so the stream is first copied to a temp
                // file. The finally block always removes that file.
                string local_temp_file = Path.GetTempFileName();

                ShowProgressForm(action_description);

                try
                {
                    using (FileStream local_stream = new FileStream(local_temp_file, FileMode.Create))
                    {
                        // Reads the whole stream from its start until the length is filled or the
                        // stream ends. Streams longer than int.MaxValue do not fit the cast.
                        byte[] buffer = new byte[stream.Length];
                        stream.Position = 0;
                        int total_read = 0;
                        int read;
                        while (total_read < buffer.Length && (read = stream.Read(buffer, total_read, buffer.Length - total_read)) > 0)
                        {
                            total_read += read;
                        }
                        local_stream.Write(buffer, 0, total_read);
                    }

                    m_ftp_client.UploadFile(local_temp_file, remote_dir, remote_file_name);

                    // Waits for OnUploadCompleted or the deadline. DoEvents keeps the UI and the
                    // progress Invoke calls running, and the 200 ms sleep limits busy polling.
                    while (! m_finished && utc_expiration_time > DateTime.UtcNow)
                    {
                        Application.DoEvents();
                        Thread.Sleep(200);
                    }

                    // The deadline is checked again, so a completion that lands just after expiry
                    // still counts as a failure.
                    result = utc_expiration_time > DateTime.UtcNow && m_last_transfer_error == null;
                }
                finally
                {
                    HideProgressForm();
                    if (File.Exists(local_temp_file))
                    {
                        File.Delete(local_temp_file);
                    }
                }
            }
            else
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Exceptions from the client are stored in LastTransferError and turned into a false
        /// result. The progress form is hidden in every case.
        /// </summary>
        public bool DeleteFile(string remote_directory, string file_to_delete, string action_description)
        {
            try
            {
                ShowProgressForm(action_description);

                // Reset transfer state
                m_last_transfer_error = null;

                try
                {
                    return m_ftp_client.DeleteFile(remote_directory, file_to_delete);
                }
                catch (System.Exception ex)
                {
                    m_last_transfer_error = ex;
                    return false;
                }
            }
            finally
            {
                HideProgressForm();
            }
        }

        void IDisposable.Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }


        #region Static methods
        /// <summary>
        /// Tries each name and password pair by listing "/". The first pair that is not rejected
        /// with NotLoggedIn wins, even if the listing failed for some other reason. If every pair
        /// is rejected or an exception is thrown, it falls back to "ftp"/"ftp".
        /// </summary>
        internal static void DetectUserNameAndPassword(string host, out string userName, out string password, bool usePassiveMode)
        {
            try
            {
                string[] knownUserNames = new string[] { "<FTP_USER_NAME>", "ftp"};
                string[] knownPasswords = new string[] { "<FTP_PASSWORD>", "ftp"};

                // The two arrays are indexed together, so they must keep the same length and
                // order.
                for (int i = 0; i < knownUserNames.Length; i++)
                {
                    userName = knownUserNames[i];
                    password = knownPasswords[i];

                    RALROVOFtpClient ftpClient = new RALROVOFtpClient(host, userName, password, usePassiveMode);

                    FtpStatusCode failureReason;
                    var files = ftpClient.ListFiles("/", out failureReason);

                    if (failureReason != FtpStatusCode.NotLoggedIn)
                    {
                        // No login failure, we found the correct credentials
                        return;
                    }
                }
            }
            catch
            { 
                // Ignore all exceptions here and let
                // the defaults be
            }

            userName = "ftp";
            password = "ftp";
        }
        #endregion
    }
}
