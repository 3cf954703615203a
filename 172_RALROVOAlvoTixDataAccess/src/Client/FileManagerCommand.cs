/*
 * File manager helpers for both ends of a transfer: listing a directory, streaming a file in
 * chunks over a BinaryWriter or BinaryReader, deleting files, and creating or removing
 * directories. Each operation catches its own exceptions and returns them instead of throwing.
 * FileOperationResult then maps such an exception, or null for success, to an error code and a
 * message. The executed_on_runtime flag picks RemoteDirectory or LocalDirectory as the base path,
 * so one FileOperationInfo names the source on one side and the target on the other.
 */
using System;
using System.Collections;
using System.IO;

namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;

    public struct FileOperationResult
    {
        public FileManagerErrorCode ErrorCode;
        public string ExceptionMessage;

        /// <summary>
        /// A null exception means success: OK with an empty message. Any exception maps to IOError
        /// with its message.
        /// </summary>
        public static FileOperationResult CreateFileOperationResult(Exception exc)
        {
            FileOperationResult foi = new FileOperationResult();
            if (exc != null)
            {
                foi.ErrorCode = FileManagerErrorCode.IOError;
                foi.ExceptionMessage = exc.Message;
            }
            else
            {
                foi.ErrorCode = FileManagerErrorCode.OK;
                foi.ExceptionMessage = "";
            }
            return foi;
        }
    }

    public class FileManagerCommand
    {
        private FileManagerCommandType m_command;
        private string m_command_path;
        private FileOperationInfo m_file_operation_info;
        private DirectoryOperationInfo m_directory_operation_info;

        /// <summary>
        /// Builds a folder listing: a ".." entry first unless the path is its own root, then
        /// subfolders, then files with their sizes. A missing folder yields only the ".." entry, or
        /// an empty list at a root.
        /// </summary>
        public static ArrayList ScanFiles(string path)
        {
            ArrayList res = new ArrayList();

            if (path != Path.GetPathRoot(path))
            {
                FileItem dir_up_item = new FileItem();
                dir_up_item.Name = "..";
                dir_up_item.Date = DateTime.Now;
                dir_up_item.ItemType = FileItemType.Directory;
                res.Add(dir_up_item);
            }

            DirectoryInfo di = new DirectoryInfo(path);
            if (di.Exists)
            {
                foreach (DirectoryInfo dir_info in di.GetDirectories())
                {
                    FileItem item = new FileItem();
                    item.ItemType = FileItemType.Directory;
                    item.Name = dir_info.Name;
                    item.Date = dir_info.LastWriteTime;
                    res.Add(item);
                }

                foreach (FileInfo file_info in di.GetFiles())
                {
                    FileItem item = new FileItem();
                    item.ItemType = FileItemType.File;
                    item.Name = file_info.Name;
                    item.Date = file_info.LastWriteTime;
                    item.Size = file_info.Length;
                    res.Add(item);
                }

            }
            return res;
        }

        private static bool ArraysAreEqual(byte[] a1, byte[] a2)
        {
            // Null on either side counts as unequal, even when both are null.
            if (a1 == null || a2 == null) return false;
            
            if (a1.Length != a2.Length)
                return false;
            for (int i = 0; i < a1.Length; i++)
                if (a1[i] != a2[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Receives a file in the format SendFile writes: each chunk is an Int16 length followed by
        /// that many bytes, and a chunk shorter than 16384 ends the file. Data goes to a .tmp file
        /// first and replaces the target only after a complete transfer, so an interrupted transfer
        /// leaves no partial file under the real name. Returns the caught exception, or null.
        /// </summary>
        public static Exception SaveFile(FileOperationInfo fo, BinaryReader reader, SendDataDelegate send_data, 
                                        bool executed_on_runtime, CancelFileTransferDelegate cancel_file_transfer)
        {
            try
            {
                string fname = (executed_on_runtime ? fo.RemoteDirectory : fo.LocalDirectory) + fo.FileName;
                string tempfname = fname + ".tmp";
                short chunk_length;
                double readed_bytes = 0;
                double total_bytes;
                
                // For a zero-byte file the divisor 1 avoids division by zero.
                if (fo.FileSize == 0)
                    total_bytes = 1;        // anyway progress will be 100
                else
                    total_bytes = fo.FileSize;


                using (FileStream fs = new FileStream(tempfname, FileMode.Create))
                {
                    do
                    {
                        chunk_length = reader.ReadInt16();
                        // A -1 from the sender writes nothing and ends the loop, since it is not
                        // 16384; the code after the loop then treats the transfer as cancelled.
                        readed_bytes += chunk_length;

                        if (chunk_length > 0)
                        {
                            byte[] buf = reader.ReadBytes(chunk_length);
                            fs.Write(buf, 0, chunk_length);
                        }

                        // Progress in percent: for example, 32768 of 65536 bytes gives 50.
                        if (cancel_file_transfer != null
                            && cancel_file_transfer(100 * readed_bytes / total_bytes))
                        {
                            // Cancel file upload
                            chunk_length = -1;
                            // On cancel the receiver sends -1 and then 50 random bytes, and waits
                            // one second. It then watches the incoming bytes through a sliding
                            // 50-byte window until they match those bytes or about 11 idle
                            // one-second waits have passed.
                            send_data(chunk_length);
                            byte[] pattern_bytes = new byte[50];
                            Random rnd = new Random();

                            for (int i = 0; i < 50; ++i)
                            {
                                pattern_bytes[i] = (byte)rnd.Next(255);
                                send_data(pattern_bytes[i]);
                            }

                            System.Threading.Thread.Sleep(1000);
                            System.Net.Sockets.NetworkStream ns = reader.BaseStream as System.Net.Sockets.NetworkStream;
                            // Without a network stream, the wait for the returned bytes is
                            // skipped.
                            if (ns == null)
                                break;

                            // Let's try to get ACK response
                            byte[] ack_buf = new byte[50];
                            int n_writing_tries = 11;

                            // At first, we have to get pattern until the AVAILABLE flag is false
                            while (ns.DataAvailable)
                            {
                                for (int i = 1; i < 50; ++i)
                                    ack_buf[i - 1] = ack_buf[i]; 
                                ack_buf[49] = reader.ReadByte();
                            }


                            do
                            {
                                if (ns.DataAvailable)
                                {
                                    for (int i = 1; i < 50; ++i)
                                        ack_buf[i - 1] = ack_buf[i];
                                    ack_buf[49] = reader.ReadByte();
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    --n_writing_tries;

                                    // The match is tested only when no more bytes are waiting, so
                                    // the window then holds the newest 50 bytes.
                                    if (ArraysAreEqual(ack_buf, pattern_bytes))
                                        break;
                                }
  
                            } while (n_writing_tries > 0);

                            // Leaving the chunk loop with chunk_length at -1 marks the transfer as
                            // cancelled.
                            break;

                        }
                    } while (chunk_length == 16384);
                }

                if (chunk_length > -1)   // Not canceled
                {
                    // An existing target is deleted first, because File.Move does not overwrite.
                    if (File.Exists(fname))
                        File.Delete(fname);

                    File.Move(tempfname, fname);
                }
                else
                {
                    File.Delete(tempfname);
                    // This exception is caught below and returned like any other error.
                    throw new ApplicationException("File transfer interrupted");
                }

                FileInfo fi = new FileInfo(fname);
                // Copies the sender's time stamp, so both sides report the same last write time.
                fi.LastWriteTime = fo.LastWriteTime;
                fi.Refresh();
            }
            catch (Exception exc)
            {
                return exc;
            }

            return null;
        }

        /// <summary>
        /// The sending side of SaveFile: the file in chunks of an Int16 length and its bytes, the last one
        /// shorter than 16384 (maybe 0); -1 when cancelled.
        /// </summary>
        public static Exception SendFile(FileOperationInfo fo, BinaryWriter writer, bool executed_on_runtime, CancelFileTransferDelegate cancel_file_transfer)
        {
            try
            {
                using (FileStream fs = new FileStream((executed_on_runtime ? fo.RemoteDirectory : fo.LocalDirectory) + fo.FileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] buf = new byte[16384];
                    short chunk_length;
                    do
                    {
                        // Cancellation is checked before each chunk; Math.Max keeps an empty file
                        // from dividing by zero.
                        if (cancel_file_transfer != null && cancel_file_transfer(100.0 * fs.Position / Math.Max(fs.Length, 1)))
                        {
                            writer.Write((short)-1);
                            throw new ApplicationException("File transfer interrupted");
                        }
                        // A file whose size is an exact multiple of 16384 ends with a zero-length
                        // chunk, because only a short chunk stops the loop.
                        chunk_length = (short)fs.Read(buf, 0, buf.Length);
                        writer.Write(chunk_length);
                        writer.Write(buf, 0, chunk_length);
                    } while (chunk_length == 16384);
                }
            }
            catch (Exception exc)
            {
                return exc;
            }
            return null;
        }

        public static Exception DeleteFile(FileOperationInfo fo)
        {
            try
            {
                // Always works in RemoteDirectory; a missing file is not an error.
                string fname = fo.RemoteDirectory + fo.FileName;
                if (File.Exists(fname))
                    File.Delete(fname);
            }
            catch (Exception exc)
            {
                return exc;
            }

            return null;
        }

        public static Exception DoDirectoryOperation(DirectoryOperationInfo doi)
        {
            try
            {
                // Creating an existing directory or deleting a missing one does nothing.
                // Directory.Delete without recursion fails on a non-empty directory, and that
                // exception is returned.
                if (doi.CreateDirectory)
                {
                    if (!Directory.Exists(doi.RemoteDirectory + doi.DirectoryName))
                        Directory.CreateDirectory(doi.RemoteDirectory + doi.DirectoryName);
                }
                else
                {
                    if (Directory.Exists(doi.RemoteDirectory + doi.DirectoryName))
                        Directory.Delete(doi.RemoteDirectory + doi.DirectoryName);
                }
            }
            catch (Exception exc)
            {
                return exc;
            }
            return null;
        }


        public static FileOperationInfo PrepareFileToSend(string file_name, string local_directory, string remote_directory, bool executed_on_runtime)
        {
            FileOperationInfo foi = new FileOperationInfo();
            foi.LastException = null;
            foi.FileName = file_name;
            foi.LocalDirectory = local_directory;
            foi.RemoteDirectory = remote_directory;

            // Reads the time stamp and size from the side that holds the file. FileInfo.Length
            // throws for a missing file, and unlike the other helpers this method does not catch
            // it.
            FileInfo fi = new FileInfo((executed_on_runtime ? remote_directory : local_directory) + file_name);
            foi.LastWriteTime = fi.LastWriteTime;
            foi.FileSize = fi.Length;
            return foi;
        }

        public FileManagerCommandType Command
        {
            get { return m_command; }
        }

        public string CommandPath
        {
            get { return m_command_path; }
            set { m_command_path = value; }
        }

        public FileOperationInfo FileOperation
        {
            get { return m_file_operation_info; }
            set { m_file_operation_info = value; }
        }

        public DirectoryOperationInfo DirectoryOperation
        {
            get { return m_directory_operation_info; }
            set { m_directory_operation_info = value; }
        }

        public FileManagerCommand(FileManagerCommandType command)
        {
            m_command = command;
        }
    }
}
