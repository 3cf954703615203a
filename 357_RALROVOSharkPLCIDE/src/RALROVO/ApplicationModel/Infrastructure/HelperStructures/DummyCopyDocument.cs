/*
 * A binary document with no content of its own. When it is stored, it reads the file named by a
 * FileInfo property of an owner object and writes those bytes through the base StoreTo. Loading
 * does nothing.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using System;
using System.IO;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure.HelperStructures
{
    public class DummyCopyDocument : BinaryDocument
    {
        private PropertyDefinitionBase<FileInfo>? m_FileInfoProperty;
        /// <summary>
        /// Weak, so this document does not keep its owner alive. If the owner is gone, StoreTo
        /// writes nothing.
        /// </summary>
        private WeakReference? m_OwnerRef;

        public DummyCopyDocument(PropertyDefinitionBase<FileInfo> source, object owner)
        {
            Data = new byte[0];
            m_FileInfoProperty = source;
            m_OwnerRef = KeyManager.GetCreateWeakRef(owner);
        }

        public override void LoadFrom(Stream documentData)
        {
        }

        public override void StoreTo(Stream documentData)
        {
            if (m_OwnerRef == null || m_FileInfoProperty == null)
                return;

            var owner = m_OwnerRef.Target;

            if (owner == null)
                return;

            var fileInfo = m_FileInfoProperty.Get(owner);

            if (fileInfo == null)
                return;

            // The bytes are read under FileAccessLock with read sharing. base.StoreTo runs only if
            // the result is success, and Data is set back to null afterwards in either case.
            if (fileInfo.Exists)
            {
                if (FileAccessLock.PerformActionSafe(fileInfo, fs =>
                    {
                        if (fs != null)
                        {
                            Data = new byte[fs.Length];
                            fs.Read(Data, 0, Data.Length);
                            fs.Close();
                        }
                    }, FileMode.Open, FileAccess.Read, FileShare.Read) == FileAccessResult.Sucess)
                    base.StoreTo(documentData);

                Data = null;
            }
        }
    }
}
