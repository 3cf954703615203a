/*
 * Wraps FtpWebRequest to list, download, upload and delete files on one FTP host with fixed
 * credentials. Every remote path goes through GetNormalizedPath, which joins it onto the host
 * stored by the constructor. Listing and deleting block the caller and return parsed results.
 * Downloads and uploads start an asynchronous request and return at once, carrying an FtpState
 * from one callback to the next. Progress and completion are reported only through the four
 * events, raised from those callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Schema;
using System.Xml;
using System.Text;

namespace RALROVO.FtpClient
{
    /// <summary>
    /// Percentage is an integer from 0 to 100, or 0 when the total size is unknown.
    /// </summary>
    public delegate void ProgressChangedDelegate(object sender, int percentage);
    /// <summary>
    /// The error argument is null when the operation succeeded.
    /// </summary>
    public delegate void FTPOperationCompletedDelegate(object sender, Exception error);

    public enum FileType { Directory, File }
    /// <summary>
    /// This type shares its name with System.IO.FileInfo, so code in this namespace that needs the
    /// file-system type must qualify it in full, as the upload callback does.
    /// </summary>
    public struct FileInfo
    {
        public FileType FileType;
        public string Name;
        public long Size;
    }

    /// <summary>
    /// One instance is created per transfer and passed as the AsyncState through its chain of
    /// callbacks, so the request, local file name, outcome and server status travel together across
    /// threads.
    /// </summary>
    public class FtpState
    {
        /// <summary>
        /// Volatile because the callbacks write it on a thread other than the one that started the
        /// transfer.
        /// </summary>
        private volatile bool m_operation_finished;

        private string localFileName;

        private FtpWebRequest request;
        private Exception operationException;

        private string status;

        public FtpState()
        {
            m_operation_finished = false;
        }

        public bool OperationFinished
        {
            get { return m_operation_finished; }
            set{ m_operation_finished = value; }
        }

        public FtpWebRequest Request
        {
            get {return request;}
            set { request = value; }
        }

        public string LocalFileName
        {
            get { return localFileName; }
            set { localFileName = value; }
        }

        public Exception OperationException
        {
            get { return operationException; }
            set { operationException = value; }
        }

        public string StatusDescription
        {
            get { return status; }
            set { status = value; }
        }
    }

    public class RALROVOFtpClient
    {
        public event ProgressChangedDelegate OnDownloadProgressChanged;
        public event FTPOperationCompletedDelegate OnDownloadCompleted;

        public event ProgressChangedDelegate OnUploadProgressChanged;
        public event FTPOperationCompletedDelegate OnUploadCompleted;

        private string m_host;
        private string m_user_name;
        private string m_password;

        /// <summary>
        /// Left false by the three-argument constructor, so passive mode is only turned on through
        /// the four-argument overload.
        /// </summary>
        private bool m_UsePassiveMode;

        public RALROVOFtpClient(string host, string user_name, string password, bool usePassiveMode) : this(host, user_name, password)
        {
            m_UsePassiveMode = usePassiveMode;
        }

        public RALROVOFtpClient(string host, string user_name, string password)
        {
            // Trailing slashes are removed so GetNormalizedPath can add exactly one '/' between
            // host and path.
            m_host = host.TrimEnd('/');
            m_user_name = user_name;
            m_password = password;
        }

        /// <summary>
        /// List the content of the directory specified
        /// </summary>
        ///
        public List<FileInfo> ListFiles(string directory, out FtpStatusCode responseStatus)
        {
            // The raw listing comes back as bytes; a null buffer means the request failed, and the
            // result is then an empty list with responseStatus holding the server's code, if any.
            byte[] buffer = GetResponseContent(directory, WebRequestMethods.Ftp.ListDirectoryDetails, out responseStatus);
            List<FileInfo> result = new List<FileInfo>();

            if (buffer != null)
            {

                string[] response = Encoding.ASCII.GetString(buffer).Split('\n');
                string responseLine;

                // FileInfo is a struct, so each Add stores a copy and reusing item does not change
                // entries already added.
                FileInfo item = new FileInfo();

                foreach (string line in response)
                {
                    // Any line that does not fit the fixed-column layout is skipped: an empty
                    // trailing line throws on responseLine[0], a line shorter than 55 characters
                    // throws in Substring, and a non-numeric size column throws in XmlConvert.
                    try
                    {
                        responseLine = line.Trim('\r');
                        item.FileType = responseLine[0] == 'd' ? FileType.Directory : FileType.File;
                        // The name is taken as everything from column 55 to the end of the line,
                        // so names containing spaces stay whole.
                        item.Name = responseLine.Substring(55);
                        if (item.FileType == FileType.Directory)
                        {
                            //Directory file size misrepresents the total files size.
                            item.Size = 0;
                        }
                        else
                        {
                            // The size is read from the 14 characters starting at column 27,
                            // trimmed, and parsed as a 64-bit integer.
                            item.Size = XmlConvert.ToInt64(responseLine.Substring(27, 14).Trim());
                        }

                        result.Add(item);
                    }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads the specified file.
        /// </summary>
        /// 
        public bool DownloadFile(string local_name, string remote_directory, string remote_name)
        {
            // The remote URI is the normalized directory, which always ends in '/', followed
            // directly by the file name.
            Uri uri = new Uri(GetNormalizedPath(remote_directory) + remote_name);
            FtpState state = new FtpState();
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.UsePassive = m_UsePassiveMode;
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(m_user_name, m_password);
            state.Request = request;
            state.LocalFileName = local_name;

            // Returns before any data moves; the true result only means the request was started,
            // and the outcome arrives later through OnDownloadCompleted.
            request.BeginGetResponse(new AsyncCallback(EndGetDownloadResponseCallback), state);

            return true;
        }

        /// <summary>
        /// Uploads a file to the FTP server
        /// </summary>
        ///
        public bool UploadFile(string local_name, string remote_directory, string remote_name)
        {
            Uri uri = new Uri(GetNormalizedPath(remote_directory) + remote_name);
            FtpState state = new FtpState();
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.UsePassive = m_UsePassiveMode;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(m_user_name, m_password);
            state.Request = request;
            state.LocalFileName = local_name;

            // The upload proceeds in two callback stages: the request stream is written first,
            // then the server response is awaited.
            request.BeginGetRequestStream(new AsyncCallback(EndGetUploadStreamCallback), state);

            return true;
        }

        /// <summary>
        /// Copies the local file into the request stream in 2 KB blocks, then starts waiting for
        /// the server response. Completion is reported here only when this stage fails. On success,
        /// EndGetUploadResponseCallback raises it instead.
        /// </summary>
        private void EndGetUploadStreamCallback(IAsyncResult ar)
        {
            FtpState state = (FtpState)ar.AsyncState;
            Stream requestStream = null;
            try
            {
                requestStream = state.Request.EndGetRequestStream(ar);

                //Copy the file contents to the request stream 
                const int bufferLength = 2048;
                byte[] buffer = new byte[bufferLength];
                int readBytes = 0;
                int totalReadBytes = 0;
                int pc;

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(state.LocalFileName);
                // Cast to int, so the progress total is only correct for files smaller than 2 GB.
                int fileSize = (int)fileInfo.Length;


                using (FileStream fs = new FileStream(state.LocalFileName, FileMode.Open, FileAccess.Read))
                {
                    do
                    {
                        // The loop ends after a read returns 0. That last pass writes nothing but
                        // reports progress once more.
                        readBytes = fs.Read(buffer, 0, bufferLength);
                        requestStream.Write(buffer, 0, readBytes);
                        totalReadBytes += readBytes;
                        if (OnUploadProgressChanged != null)
                        {
                            // 100L keeps the product in 64 bits: for a 5000-byte file, after one
                            // 2048-byte block this gives 204800 / 5000 = 40.
                            pc = fileSize <= 0 ? 0 : (int)((100L * totalReadBytes) / fileSize);
                            OnUploadProgressChanged(this, pc);
                        }
                    }
                    while (readBytes != 0);
                }

                // The stream must be closed before BeginGetResponse, because closing it completes
                // the data sent to the server.
                requestStream.Close();

                state.Request.BeginGetResponse(new AsyncCallback(EndGetUploadResponseCallback), state);
            }
            catch (Exception e)
            {
                state.OperationException = e;
                state.OperationFinished = true;
            }

            if (state.OperationException != null && OnUploadCompleted != null)
            {
                OnUploadCompleted(this, state.OperationException);
            }

        }

        private void EndGetDownloadResponseCallback(IAsyncResult ar)
        {
            FtpState state = (FtpState)ar.AsyncState;
            FtpWebResponse response = null;
            try
            {
                response = (FtpWebResponse)state.Request.EndGetResponse(ar);
                // ContentLength is zero or negative when the server did not report a size, and
                // progress is then reported as 0.
                int fileSize = (int)response.ContentLength;

                try
                {
                    // FileMode.Create overwrites any existing local file of the same name.
                    using (FileStream fs = new FileStream(state.LocalFileName, FileMode.Create))
                    {
                        const int bufferLength = 2048;
                        byte[] buffer = new byte[bufferLength];
                        int readBytes = 0;
                        int totalReadBytes = 0;


                        do
                        {
                            readBytes = response.GetResponseStream().Read(buffer, 0, bufferLength);
                            totalReadBytes += readBytes;
                            fs.Write(buffer, 0, readBytes);
                            if (OnDownloadProgressChanged != null)
                            {
                                if (fileSize <= 0)
                                {
                                    OnDownloadProgressChanged(this, 0);
                                }
                                else
                                {
                                    // For a 5000-byte file, 2048 bytes read gives (100 * 2048) /
                                    // 5000 = 40; the final total of 5000 gives 100.
                                    OnDownloadProgressChanged(this, (int)((100L * totalReadBytes) / fileSize));
                                }
                            }
                        }
                        while (readBytes > 0);
                    }
                }
                finally
                {
                    response.Close();

                    state.StatusDescription = response.StatusDescription;
                    state.OperationFinished = true;
                }
            }
            catch (Exception e)
            {
                state.OperationException = e;
                state.OperationFinished = true;
            }

            // Raised on both success and failure; the second argument is null only when no
            // exception was caught.
            if (OnDownloadCompleted != null)
            {
                OnDownloadCompleted(this, state.OperationException);
            }
        }

        /// <summary>
        /// Final upload stage: reads the server's reply, records its status, and reports completion
        /// with any error.
        /// </summary>
        private void EndGetUploadResponseCallback(IAsyncResult ar)
        {
            FtpState state = (FtpState)ar.AsyncState;
            FtpWebResponse response = null;
            try
            {
                response = (FtpWebResponse)state.Request.EndGetResponse(ar);
                response.Close();

                state.StatusDescription = response.StatusDescription;
                state.OperationFinished = true;
            }
            catch (Exception e)
            {
                state.OperationException = e;
                state.OperationFinished = true;
            }

            if (OnUploadCompleted != null)
            {
                OnUploadCompleted(this, state.OperationException);
            }
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// 
        public bool DeleteFile(string remote_directory, string remote_name)
        {
            // Delete runs synchronously, and the result is true when the file is gone after the
            // call.
            FtpWebRequest request = GetRequest(GetNormalizedPath(remote_directory) + remote_name, WebRequestMethods.Ftp.DeleteFile);
            FtpWebResponse response = null;
            try
            {
                response = (FtpWebResponse)request.GetResponse();
                return response.StatusCode == FtpStatusCode.FileActionOK;
            }
            catch (WebException ex)
            {
                FtpWebResponse resp = ex.Response as FtpWebResponse;
                // A reply of ActionNotTakenFileUnavailable also counts as success. Every other
                // failure, including one without an FTP response, falls through to return false.
                if (resp != null && resp.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return true;
                }
            }
            catch { }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the contents of the directory
        /// </summary>
        /// 
        private byte[] GetResponseContent(string directory, string method, out FtpStatusCode responseStatus)
        {
            responseStatus = FtpStatusCode.Undefined;

            FtpWebRequest request = GetRequest(GetNormalizedPath(directory), method);

            if (request != null)
            {
                FtpWebResponse response = null;
                try
                {
                    response = (FtpWebResponse)request.GetResponse();


                    byte[] buffer = new byte[1024];
                    int responseLength;

                    using (MemoryStream ms = new MemoryStream())
                    {

                        // Reads in 1 KB chunks until the stream returns 0, collecting everything
                        // in memory; the final zero-length write adds nothing.
                        do
                        {
                            responseLength = response.GetResponseStream().Read(buffer, 0, 1024);
                            ms.Write(buffer, 0, responseLength);
                        }
                        while (responseLength > 0);

                        // Rewinds the memory stream and copies its whole content into an exactly
                        // sized array.
                        byte[] result = new byte[ms.Length];
                        ms.Position = 0;
                        ms.Read(result, 0, (int)ms.Length);
                        responseStatus = response.StatusCode;

                        return result;
                    }
                }

                catch (WebException ex)
                {
                    FtpWebResponse resp = ex.Response as FtpWebResponse;
                    if (resp != null)
                    {
                        // On failure the caller still gets the server's status code through the
                        // out parameter, while the method returns null.
                        responseStatus = resp.StatusCode;
                    }
                }
                finally
                {
                    if (response != null)
                    {
                        response.GetResponseStream().Close();
                        response.Close();
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Creates an FtpWebRequest object for the given Uri and FTP Method
        /// </summary>
        /// 
        private FtpWebRequest GetRequest(string uri, string method)
        {
            FtpWebRequest result = (FtpWebRequest)FtpWebRequest.Create(uri);
            result.UsePassive = m_UsePassiveMode;
            result.Method = method;
            result.Credentials = new NetworkCredential(m_user_name, m_password);
            result.KeepAlive = false;
            // Binary mode is set only on requests built here, which covers listing and deleting;
            // the transfer methods build their own requests.
            result.UseBinary = true;
            return result;
        }

        /// <summary>
        /// Normalizes the given path, with reference to the host name.
        /// Ensures the constructed Uri has a '/' propert placement
        /// </summary>
        /// 
        private string GetNormalizedPath(string path)
        {
            if (path == null || path.Length == 0)
            {
                //A zero length path indicates the FTP root directory
                return m_host + "/";
            }

            if (path[0] != '/')
            {
                path = '/' + path;
            }

            path = m_host + path;

            // Trimming before appending collapses any run of trailing slashes, so "a//" and "a"
            // both end as ".../a/".
            return path.TrimEnd('/') + '/';
        }
    }
}
