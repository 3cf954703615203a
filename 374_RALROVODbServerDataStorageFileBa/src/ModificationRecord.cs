/*
 * Value record of one change to stored data: when it was made, which timeline ids it touches, its
 * kind and the From–To range it covers; CreateDeletionRecord fills it as a DeleteData entry.
 */
using System;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public struct ModificationRecord
    {
        public DateTime TimeStamp;
        public String[] TimeLineIds;
        public ModificationKind Kind;
        public DateTime From;
        public DateTime To;

        public static ModificationRecord CreateDeletionRecord(DateTime stamp, String[] timelineIds, DateTime from, DateTime to)
        {
            return new ModificationRecord()
            {
                Kind = ModificationKind.DeleteData,
                TimeStamp = stamp,
                TimeLineIds = timelineIds,
                From = from,
                To = to
            };
        }
    }
}
