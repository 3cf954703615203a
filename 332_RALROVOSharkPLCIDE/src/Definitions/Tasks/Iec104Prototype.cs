/*
 * Holds one IEC 104 data point as a value type, together with its settings, its variable bindings
 * and any collected warnings. IsIncomplete reports points whose entered variable names did not
 * resolve, and it checks the timestamp, comm-error and flags bindings only when the ASDU type uses
 * them.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.ImageParser.Tasks;
using RALROVO.SharkPLC.ImageParser.Variables;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public struct Iec104Prototype
    {
        public int Line;
        public uint Address;
        public Iec104ASDUType Type;
        public Iec104ASDUReason Group;
        public bool IsSpontatenous;
        public float Threshold;
        public string Note;
        public Iec104IntervalType DefaultInterval;
        /// <summary>
        /// Because this is a struct holding a List reference, copies share one list, so a warning
        /// added through one copy shows in all of them.
        /// </summary>
        public List<string> Warnings;
        public VariablePrototype MappedVariable;
        public VariablePrototype TimestampVariable;
        public VariablePrototype CommErrorVariable;
        public VariablePrototype FlagsVariable;
        

        public bool IsIncomplete
        {
            get
            {
                // A binding counts as unresolved only when RawInput has text but Reference is
                // null; blank RawInput with a null Reference is just unset, so a time-type point
                // with empty timestamp text is not incomplete.
                if 
                (
                    (MappedVariable.Reference == null && !string.IsNullOrEmpty(MappedVariable.RawInput)) ||
                    (Iec104Helpers.IsTimeType(Type) && TimestampVariable.Reference == null && !string.IsNullOrEmpty(TimestampVariable.RawInput)) ||
                    (Iec104Helpers.IsCommErrorType(Type) && CommErrorVariable.Reference == null && !string.IsNullOrEmpty(CommErrorVariable.RawInput)) ||
                    (Iec104Helpers.IsFlagsVariableType(Type) && FlagsVariable.Reference == null && !string.IsNullOrEmpty(FlagsVariable.RawInput))
                )
                {
                    return true;
                }

                return false;
            }
        }
    }
}
