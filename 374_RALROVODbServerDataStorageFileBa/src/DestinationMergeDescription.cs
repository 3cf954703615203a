/*
 * Holds the destination assignments of a merge and turns them into the list of intervals that data
 * for one timeline is written to. GetAssignmentConditions asks each assignment for an overlapping
 * interval and makes sure every assignment it picks owns a temporary timeline. It then appends a
 * catch-all interval on the first assignment. The temporary timelines are stored on the
 * assignments themselves, so they persist across calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace RALROVO.Db.Server.DataStorage.FileBackend
{
    public class DestinationMergeDescription
    {
        private List<VariablePermanentFileAssignment> m_DestinationAssignments;

        public List<VariablePermanentFileAssignment> DestinationAssignments { get { return m_DestinationAssignments; } }

        public DestinationMergeDescription(IEnumerable<VariablePermanentFileAssignment> destinationAssignments)
        {
            if (destinationAssignments == null) { throw new ArgumentNullException("destinationAssignments"); }

            // Copies the sequence, so later changes to the caller's collection do not alter the
            // destinations.
            m_DestinationAssignments = new List<VariablePermanentFileAssignment>(destinationAssignments);
        }

        /// <summary>
        /// Gets a list of targed time intervals (permanent files). Sideeffect: Creates temporary timelines in parents assignments.
        /// </summary>
        internal List<AssignmentConditions> GetAssignmentConditions(String timeLineId, DateTime from, DateTime to)
        {
            if (m_DestinationAssignments.Count < 1)
            {
                throw new ArgumentException("No permanent file assignments.");
            }

            List<AssignmentConditions> result = new List<AssignmentConditions>();

            AssignmentConditions assignmentConditions;
            foreach (VariablePermanentFileAssignment assignment in m_DestinationAssignments)
            {
                if (assignment.AcceptsTimeLine(timeLineId, from, to, out assignmentConditions))
                {
                    EnsureTemporaryTimeLine(ref assignmentConditions, timeLineId);
                    result.Add(assignmentConditions);
                }
            }

            // remap outside data to the first item
            assignmentConditions = new AssignmentConditions(m_DestinationAssignments[0], DateTime.MinValue, DateTime.MaxValue);
            EnsureTemporaryTimeLine(ref assignmentConditions, timeLineId);
            result.Add(assignmentConditions);

            return result;
        }

        private static void EnsureTemporaryTimeLine(ref AssignmentConditions conds, string timeLineId)
        {
            // Creates the timeline only once per assignment; a later call for another timeline id
            // keeps the existing one.
            if (conds.Parent.TemporaryTimeLine_MustRemainInternal == null)
            {
                conds.Parent.TemporaryTimeLine_MustRemainInternal = new TimeLine(timeLineId);
            }
        }
    }
}
