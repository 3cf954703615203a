/*
 * Describes a half-open time interval [From, To) that an assignment owns for a timeline, with
 * Parent pointing back to that assignment; Accepts tests one timestamp against the interval.
 */
using System;
using System.Diagnostics.Contracts;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    internal struct AssignmentConditions
    {
        /// <summary>
        /// Inclusive
        /// </summary>
        public DateTime From;
        /// <summary>
        /// Exclusive
        /// </summary>
        public DateTime To;
        internal VariablePermanentFileAssignment Parent;

        public AssignmentConditions(VariablePermanentFileAssignment parent, DateTime from, DateTime to)
        {
            this.From = from;
            this.To = to;
            Parent = parent;
        }

        internal bool Accepts(DateTime timestamp)
        {
            return this.From <= timestamp && this.To > timestamp;
        }

        /// <summary>
        /// From equals To here, so Accepts returns false for every timestamp, and Parent is null.
        /// </summary>
        public static readonly AssignmentConditions Empty = new AssignmentConditions(null, DateTime.MinValue, DateTime.MinValue);
    }
}
