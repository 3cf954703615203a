/*
 * Paged query over the history of file operations, filtered by time range, key and author. Each
 * returned item pairs a FileKey with one operation record, and the output also returns a
 * NextOffset. All members except Items are public fields, which Newtonsoft.Json serializes just
 * like properties.
 */
using RALROVO.Core.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class ReadFileHistoryInput
    {
        public DateTime? DateTimeFrom;
        public DateTime? DateTimeTo;
        public FileKey FileKeyFilter;
        public String AuthorFilter;
        public Boolean ReturnDataxByScada;
        public Boolean DoNotSortEveryTime;
        /// <summary>
        /// Offset and Count select the page within the matching items.
        /// </summary>
        public int Offset;
        public int Count;
    }
    public class ReadFileHistoryOutput
    {
        public IList<ReadFileHistoryOutputItem> Items { get; set; }
        public int NextOffset;
    }

    public class ReadFileHistoryOutputItem
    {
        public FileKey FileKey;
        public ReadFileHistoryOutputItemOperation Operation;
    }

    public class ReadFileHistoryOutputItemOperation
    {
        public FileOperationType Operation;
        /// <remarks>Can be empty</remarks>
        public String Author;
        /// <remarks>Always utc</remarks>
        public DateTime Timestamp;
        /// <remarks>Can be empty</remarks>
        public String Comment;
        /// <remarks>Can be null</remarks>
        public FileVariation AddInfo;
    }
}
