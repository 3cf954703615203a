/*
 * Exception for an inconsistent gadget structure, derived from NullReferenceException so handlers
 * for that type also catch it.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Application.Shared
{
    class InconsistentGadgetsStructureException : NullReferenceException
    {
        public InconsistentGadgetsStructureException()
        {
        }
    }
}
