// Stand-in for the Windows Installer DTF (Microsoft.Deployment.WindowsInstaller): only the members the
// installer 411 calls (reading and writing the Property and Feature tables of an .msi). It calls
// msi.dll as DTF does; msi.dll is Windows-only, so here the calls end in DllNotFoundException.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode { ReadOnly = 0, Transact = 1, Direct = 2 }

    public class InstallerException : Exception
    {
        public InstallerException(uint error) : base("Windows Installer error " + error) { }
    }

    public class Record : IDisposable
    {
        internal readonly object[] Fields;

        public Record(params object[] fields)
        {
            Fields = fields;
        }

        internal IntPtr CreateHandle()
        {
            IntPtr handle = Msi.MsiCreateRecord((uint)Fields.Length);
            for (int i = 0; i < Fields.Length; i++)
                Msi.MsiRecordSetString(handle, (uint)(i + 1), Convert.ToString(Fields[i]));
            return handle;
        }

        public void Dispose() { }
    }

    public class Database : IDisposable
    {
        private IntPtr _handle;

        public Database(string filePath) : this(filePath, DatabaseOpenMode.ReadOnly) { }

        public Database(string filePath, DatabaseOpenMode mode)
        {
            Msi.Check(Msi.MsiOpenDatabase(filePath, (IntPtr)(int)mode, out _handle));
        }

        public object ExecuteScalar(string sql, Record record)
        {
            IList values = Query(sql, record);
            return values.Count > 0 ? values[0] : null;
        }

        /// <summary>
        /// Only the first field of each row comes back here, always as a string, and ExecuteScalar
        /// shares this; DTF's ExecuteQuery returns every field of every row, integers as ints.
        /// </summary>
        public IList ExecuteQuery(string sql)
        {
            return Query(sql, null);
        }

        /// <summary>
        /// Each statement is committed at once here, whereas in DTF Execute does not commit and a
        /// Transact database keeps its changes until Database.Commit is called.
        /// </summary>
        public void Execute(string sql, Record record)
        {
            Query(sql, record);
            Msi.Check(Msi.MsiDatabaseCommit(_handle));
        }

        private IList Query(string sql, Record record)
        {
            var values = new ArrayList();
            Msi.Check(Msi.MsiDatabaseOpenView(_handle, sql, out IntPtr view));
            IntPtr parameters = record == null ? IntPtr.Zero : record.CreateHandle();
            try
            {
                Msi.Check(Msi.MsiViewExecute(view, parameters));
                while (Msi.MsiViewFetch(view, out IntPtr row) == 0)
                {
                    uint size = 1024;
                    var text = new StringBuilder((int)size);
                    Msi.MsiRecordGetString(row, 1, text, ref size);
                    values.Add(text.ToString());
                    Msi.MsiCloseHandle(row);
                }
            }
            finally
            {
                if (parameters != IntPtr.Zero) Msi.MsiCloseHandle(parameters);
                Msi.MsiCloseHandle(view);
            }
            return values;
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero) Msi.MsiCloseHandle(_handle);
            _handle = IntPtr.Zero;
        }
    }

    internal static class Msi
    {
        internal static void Check(uint error)
        {
            if (error != 0) throw new InstallerException(error);
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiOpenDatabase(string path, IntPtr persist, out IntPtr handle);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);
        [DllImport("msi.dll")] internal static extern uint MsiViewExecute(IntPtr view, IntPtr record);
        [DllImport("msi.dll")] internal static extern uint MsiViewFetch(IntPtr view, out IntPtr record);
        [DllImport("msi.dll")] internal static extern uint MsiDatabaseCommit(IntPtr database);
        [DllImport("msi.dll")] internal static extern IntPtr MsiCreateRecord(uint fields);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiRecordSetString(IntPtr record, uint field, string value);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)] internal static extern uint MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint size);
        [DllImport("msi.dll")] internal static extern uint MsiCloseHandle(IntPtr handle);
    }
}
