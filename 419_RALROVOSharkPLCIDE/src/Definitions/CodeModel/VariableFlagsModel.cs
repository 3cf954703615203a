/*
 * Keeps a variable's flags as an integer bit set, along with a value waiting to be written and a
 * marker that a write is under way. Changes to Value and ValueToWrite raise notifications through
 * the base class's DoPropertyChange. The static lookups never build a new instance. They go from a
 * variable and controller to its runtime info, and then to the owner's existing Flags. They yield
 * that object only when the info is the owner's root segment at offset zero, and null otherwise.
 */
using System;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public sealed class VariableFlagsModel : PropertyChangedNotifierBase
    {
        #region Methods

        public bool HasFlag(VariableFlags flag)
        {
            // True when any bit of flag is set in Value, so for a combined flag one matching bit
            // is enough; for example Value 5 with flag 4 gives 5 & 4 = 4, which is true.
            return (Value & (int) flag) != 0;
        }

        #endregion

        #region Properties

        public Int32 Value
        {
            get => m_Value;
            set => DoPropertyChange(ref m_Value, nameof(Value), value);
        }

        public Int32 ValueToWrite
        {
            get => m_ValueToWrite;
            set => DoPropertyChange(ref m_ValueToWrite, nameof(ValueToWrite), value);
        }

        public Boolean IsWriteProcess
        {
            get => m_IsWriteProcess;
            // Unlike the other two properties, this setter raises no change notification.
            set => m_IsWriteProcess = value;
        }    

        Int32 m_Value;
        Int32 m_ValueToWrite = -1;
        Boolean m_IsWriteProcess;

        #endregion

        #region Construction

        internal VariableFlagsModel() { }

        public static VariableFlagsModel GetCreate(VariableModel variableModel, Item controller)
        {
            // The success flag is discarded, so a failed lookup returns null to the caller.
            TryGetExisting(variableModel, controller, out VariableFlagsModel result);
            return result;
        }

        public static VariableFlagsModel GetCreate(VariableRuntimeInfo info)
        {
            TryGetExisting(info, out VariableFlagsModel result);
            return result;
        }

        public static bool TryGetExisting(VariableModel target, Item controller , out VariableFlagsModel existing)
        {
            existing = null;

            // Without runtime info registered for this variable and controller pair, the method
            // returns false and existing stays null.
            if (RuntimeInfoManager.Current.TryGetExisting(target, controller, out VariableRuntimeInfo rtInfo) == false)

                return false;            

            return TryGetExisting(rtInfo, out existing);
        }

        public static bool TryGetExisting(VariableRuntimeInfo info, out VariableFlagsModel existing)
        {
            // Only the segment at offset zero that is also the owner's root segment maps to the
            // owner's Flags; a non-null info must have a non-null Owner.
            if (info != null && info.Offset == 0 && (object) info.Owner.RootSegment == info)
            {
                existing = info.Owner.Flags;
                return true;
            }

            existing = null;

            return false;
        }        

        #endregion
    }
}
