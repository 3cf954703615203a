/*
 * Reads a variable record only as far as needed to learn its latest good-through time. After
 * DeserializeBase has filled LastRegionPos, DeserializeMaxGtStamp seeks to that region and reads
 * it without all chunks. It then takes GoodThrough from the first MaxGt value.
 */
using System;
using System.Diagnostics;
using System.IO;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.DataStorage.FileBackend.Indexing {
    internal class CacheVariable : BaseVariable {
        private DateTime m_MaxGtStamp = DateTime.MinValue;

        internal CacheVariable(uint elmPos)
            : base(elmPos) {
        }

        internal DateTime MaxGtStamp {
            get { return m_MaxGtStamp; }
        }

        internal void DeserializeMaxGtStamp(Stream stream) {
            if (LastRegionPos == 0) {
                throw new InvalidOperationException("LastRegionPos is 0");
            }
            stream.Position = LastRegionPos;
            DiskRegion region = new DiskRegion();
            region.Deserialize(stream, false);
            if (region.Bag.MaxGtValues.Length > 0) {
                m_MaxGtStamp = region.Bag.MaxGtValues[0].GoodThrough;
            }
            // A stamp left at DateTime.MinValue is traced as an error rather than thrown.
            if (m_MaxGtStamp == DateTime.MinValue) {
                RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Reading of MaxGtStamp failed for variable: '{0}'", InnerId);
            }
        }
    }
}
