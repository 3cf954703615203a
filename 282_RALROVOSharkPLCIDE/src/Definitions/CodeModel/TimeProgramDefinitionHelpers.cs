using System;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// (written from its callers: the TPG descriptors, TimeProgramDefinition, 156): conversions of
    /// a time program and its state descriptions. A state description is saved with its value as text
    /// (PersistentStateDescription), written and read back with the plain conversions the HMI's readers
    /// of the same text use (Convert.ToDecimal/ToBoolean).
    /// The program's own forms, the TPG block's value in the image and its ST initial value, are laid out
    /// as the library's TPG blocks declare their TpgValue/Exceptions elements; no part gives that layout
    /// (nor the ST text), so those four conversions are not written: they throw NotSupportedException.
    /// </summary>
    public static class TimeProgramDefinitionHelpers
    {
        public static StateDescription<T> Convert<T>(this PersistentStateDescription description)
        {
            return new StateDescription<T>
            {
                Value = (T)System.Convert.ChangeType(description.Value, typeof(T)),
                Description = description.Description,
                Color = description.Color,
            };
        }

        public static PersistentStateDescription Convert<T>(this StateDescription<T> description)
        {
            return ConvertGeneric(description);
        }

        public static PersistentStateDescription ConvertGeneric(this IStateDescription description)
        {
            return new PersistentStateDescription
            {
                Value = System.Convert.ToString(description.Value),
                Description = description.Description,
                Color = description.Color,
            };
        }

        /// <summary>
        /// The older schedule state descriptions (the View.STTypePropertyGridRules descriptors' defaults)
        /// are saved as the same text.
        /// </summary>
        public static PersistentStateDescription ConvertGeneric(this IScheduleStateDescription description)
        {
            return new PersistentStateDescription
            {
                Value = System.Convert.ToString(description.Value),
                Description = description.Description,
                Color = description.Color,
            };
        }

        /// <summary>The program held in a TPG block's value: its layout is given by no part.</summary>
        public static TimeProgramDefinition<T> Convert<T>(this Value value, PersistentStateDescription[] states)
        {
            throw new NotSupportedException(NoLayout);
        }

        /// <summary>The program packed into the TPG block's existing value: its layout is given by no part.</summary>
        public static Value Convert<T>(this TimeProgramDefinition<T> program, Value existingValue)
        {
            throw new NotSupportedException(NoLayout);
        }

        /// <summary>The program read from its ST initial value: the text form is given by no part.</summary>
        public static TimeProgramDefinition<T> Convert<T>(bool isBase, string definition, int maxSchedules, int maxExceptions, PersistentStateDescription[] states)
        {
            throw new NotSupportedException(NoLayout);
        }

        /// <summary>The program's ST initial value (the older descriptors' name for it).</summary>
        public static string Convert<T>(this TimeProgramDefinition<T> program, string prefix)
        {
            return GetDefinitionString(program, prefix);
        }

        /// <summary>The program's ST initial value: the text form is given by no part.</summary>
        public static string GetDefinitionString<T>(TimeProgramDefinition<T> program, string prefix)
        {
            throw new NotSupportedException(NoLayout);
        }

        private const string NoLayout = "The TPG block's value layout (TpgValue/Exceptions elements) and its ST text form are not known here";
    }
}
