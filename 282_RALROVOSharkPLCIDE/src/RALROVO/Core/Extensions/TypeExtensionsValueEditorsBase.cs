using System;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.ImageParser;
using ST = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// Custom Extension methods for identifying special types.
    /// </summary>
    public static class TypeExtensionsValueEditorsBase
    {
        /// <summary>
        /// Test if the type is an Alarm.
        /// </summary>
        public static Boolean IsAlarm(this ST.Type type)
        {
            AlarmTypeDescriptor descriptor;
            // The lookup goes through the shared descriptor manager for the compiler type, whereas
            // the DataTypeSection overloads ask the section itself for its descriptor.
            return StTypeDescriptorManager.Current.TryGetDescriptor<AlarmTypeDescriptor>(type, out descriptor);
        }

        /// <summary>
        /// Test if the type section is an Alarm.
        /// </summary>
        public static Boolean IsAlarm(this DataTypeSection typeSection)
        {
            AlarmTypeDescriptor descriptor;
            // The descriptor found is discarded; only whether an alarm descriptor is attached to
            // the section matters.
            return typeSection.TryFindDescriptor<AlarmTypeDescriptor>(out descriptor);
        }

        /// <summary>
        /// Test if the type is an AlarmPoint.
        /// </summary>
        public static Boolean IsAlarmPoint(this ST.Type type)
        {
            AlarmPointTypeDescriptor descriptor;
            return StTypeDescriptorManager.Current.TryGetDescriptor<AlarmPointTypeDescriptor>(type, out descriptor);
        }

        /// <summary>
        /// Test if the type section is an AlarmPoint.
        /// </summary>
        public static Boolean IsAlarmPoint(this DataTypeSection typeSection)
        {
            AlarmPointTypeDescriptor descriptor;
            return typeSection.TryFindDescriptor<AlarmPointTypeDescriptor>(out descriptor);
        }

        /// <summary>
        /// Test if the type is an BOOL_TPG.
        /// </summary>
        public static Boolean IsBoolTPG(this ST.Type type)
        {
            IStTypeTpgDescriptor descriptor;
            // Only a time program whose descriptor reports a Boolean value type counts, so an int
            // or float time program returns false here.
            return
                type.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(Boolean));
        }

        /// <summary>
        /// Test if the type section is an BOOL_TPG.
        /// </summary>
        public static Boolean IsBoolTPG(this DataTypeSection typeSection)
        {
            IStTypeTpgDescriptor descriptor;
            return
                typeSection.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(Boolean));
        }

        /// <summary>
        /// Test if the type is an INT_TPG.
        /// </summary>
        public static Boolean IsIntTPG(this ST.Type type)
        {
            IStTypeTpgDescriptor descriptor;
            // An INT time program is recognised by a UInt16 value type, so a time program with any
            // other integer width does not match.
            return
                type.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(UInt16));
        }

        /// <summary>
        /// Test if the type section is an INT_TPG.
        /// </summary>
        public static Boolean IsIntTPG(this DataTypeSection typeSection)
        {
            IStTypeTpgDescriptor descriptor;
            return
                typeSection.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(UInt16));
        }

        /// <summary>
        /// Test if the type section is an FLOAT_TPG.
        /// </summary>
        public static Boolean IsDoubleTPG(this DataTypeSection typeSection)
        {
            IStTypeTpgDescriptor descriptor;
            // A FLOAT time program is recognised by a Single value type, not Double, despite the
            // method name.
            return
                typeSection.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(Single));
        }

        /// <summary>
        /// Test if the type is an FLOAT_TPG.
        /// </summary>
        public static Boolean IsDoubleTPG(this ST.Type type)
        {
            IStTypeTpgDescriptor descriptor;
            return
                type.IsTPG(out descriptor)
                && descriptor.ValueType.Equals(typeof(Single));
        }

        /// <summary>
        /// Test if the type is an TPG.
        /// </summary>
        public static Boolean IsTPG(this ST.Type type)
        {
            IStTypeTpgDescriptor descriptor;
            return type.IsTPG(out descriptor);
        }

        /// <summary>
        /// Test if the type section is an TPG.
        /// </summary>
        public static Boolean IsTPG(this DataTypeSection typeSection)
        {
            IStTypeTpgDescriptor descriptor;
            return typeSection.IsTPG(out descriptor);
        }

        /// <summary>
        /// Test if the type is an TPG.
        /// </summary>
        public static Boolean IsTPG(this ST.Type type, out IStTypeTpgDescriptor descriptor) =>
            StTypeDescriptorManager.Current.TryGetDescriptor<IStTypeTpgDescriptor>(type, out descriptor);

        /// <summary>
        /// Test if the type section is an TPG.
        /// </summary>
        public static Boolean IsTPG(this DataTypeSection typeSection, out IStTypeTpgDescriptor tpgDescriptor)
        {
            IStTypeTpgDescriptor descriptor;
            // The out parameter is set on both paths, to the descriptor when one is found and to
            // null otherwise, so callers may read it after a false result.
            if (typeSection.TryFindDescriptor<IStTypeTpgDescriptor>(out descriptor))
            {
                tpgDescriptor = descriptor;
                return true;
            }
            // Callers that test the result first never dereference this null descriptor.
            tpgDescriptor = null;
            return false;
        }
    }
}
