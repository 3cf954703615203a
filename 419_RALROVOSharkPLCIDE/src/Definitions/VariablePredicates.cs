/*
 * Defines named predicates that classify variables and library elements, each exported through MEF
 * as a VariablePredicate under a string key constant. The type predicates unwrap derived types
 * down to a non-derived base, then test membership in fixed sets of elementary types or check for
 * an enumerated type. The generic predicates judge a variable model and a library element by
 * separate lambdas. The GUI-mode predicate ignores its target and answers from the current editing
 * mode, calling back when that mode changes.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class VariablePredicates
    {
        // Do not change predicate key 
        public const string BoolTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.BoolTypes";
        public const string RealTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.RealTypes";
        public const string TimeTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.TimeTypes";
        public const string DateTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.DateTypes";
        public const string IntegerTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.IntegerTypes";
        public const string EnumTypesKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.EnumTypes";
        public const string AnyVariableKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable";
        public const string VariableInstanceKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.VariableInstance";
        public const string HasMetadataKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.HasMetadata";

        /// <summary>
        /// Unlike the other keys, this string value keeps the "Key" suffix; the key text must stay
        /// as it is.
        /// </summary>
        public const string NormalGuiModeKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.NormalGuiModeKey";

        #region Types

        /// <summary>
        /// These sets are read only after a type has been unwrapped, so derived types never need to
        /// be listed here.
        /// </summary>
        private static readonly HashSet<Type> m_RealTypes = new HashSet<Type>()
        {
            ElementaryType.Real,
            ElementaryType.Lreal,
        };
        private static readonly HashSet<Type> m_IntTypes = new HashSet<Type>()
        {
            ElementaryType.Byte,
            ElementaryType.Word,
            ElementaryType.Dword,
            ElementaryType.Lword,
            ElementaryType.Sint,
            ElementaryType.Usint,
            ElementaryType.Int,
            ElementaryType.Uint,
            ElementaryType.Dint,
            ElementaryType.Udint,
            ElementaryType.Lint,
            ElementaryType.Ulint
        };

        /// <summary>
        /// Dt and Ldt also appear in the date set, so a DT or LDT variable satisfies both the time
        /// and the date predicates.
        /// </summary>
        private static readonly HashSet<Type> m_TimeTypes = new HashSet<Type>()
        {
            ElementaryType.Dt,
            ElementaryType.Time,
            ElementaryType.Tod,
            ElementaryType.Ldt,
            ElementaryType.Ltime,
            ElementaryType.Ltod
        };

        private static readonly HashSet<Type> m_DateTypes = new HashSet<Type>()
        {
            ElementaryType.Date,
            ElementaryType.Dt,
            ElementaryType.Ldate,
            ElementaryType.Ldt
        };

        #endregion

        /// <summary>
        /// The first delegate answers once from the current mode. The second also subscribes to
        /// mode changes so the caller can re-evaluate.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly StatePredicate m_NormalGuiModePredicate = new StatePredicate(NormalGuiModeKey,
            () =>
            {
                return GuiModes.NormalMode.IsCurrent();
            },
            action =>
            {
                var isCurrent = GuiModes.NormalMode.IsCurrent();
                // The callback runs on every editing-mode change whatever the event argument, and
                // the subscription itself is returned as the handle.
                var disposable = ApplicationEvents.EditingModeChangedEvent.Subscribe(_ =>
                {
                    action();
                });

                // The mode is read before subscribing, so the first answer reflects the state at
                // subscription time.
                return Tuple.Create(
                    isCurrent,
                    (IDisposable)disposable);
            });

        /// <summary>
        /// Every variable model passes, while a library element passes only when it is a Variable.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_AnyVariablePredicate = new VariableGenericPredicate(AnyVariableKey,
         vm => true,
         libEl => libEl is Variable);

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_BoolPredicate = new VariableTypePredicate(BoolTypesKey,
            type =>
            {
                if (type == null)
                    return false;

                // The loop follows BaseType until the type is no longer derived; for example, an
                // alias of an alias of BOOL resolves to BOOL. If a base is null, the loop stops
                // there and the tests below give false.
                while (type is DerivedType dt)
                    type = dt.BaseType;

                // Equals is called on the known Bool instance, so an unwrapped null base simply
                // yields false.
                return ElementaryType.Bool.Equals(type);
            });

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_RealPredicate = new VariableTypePredicate(RealTypesKey,
            type =>
            {
                if (type == null)
                    return false;

                while (type is DerivedType dt)
                    type = dt.BaseType;

                // For example, a type derived from LREAL counts as real after unwrapping.
                return m_RealTypes.Contains(type);
            });

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_IntPredicate = new VariableTypePredicate(IntegerTypesKey,
            type =>
            {
                if (type == null)
                    return false;

                while (type is DerivedType dt)
                    type = dt.BaseType;

                return m_IntTypes.Contains(type);
            });

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_TimePredicate = new VariableTypePredicate(TimeTypesKey,
            type =>
            {
                if (type == null)
                    return false;

                while (type is DerivedType dt)
                    type = dt.BaseType;

                return m_TimeTypes.Contains(type);
            });

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_DatePredicate = new VariableTypePredicate(DateTypesKey,
            type =>
            {
                if (type == null)
                    return false;

                while (type is DerivedType dt)
                    type = dt.BaseType;

                return m_DateTypes.Contains(type);
            });

        [Export(typeof(VariablePredicate))]
        private static readonly VariableTypePredicate m_EnumPredicate = new VariableTypePredicate(EnumTypesKey, 
            type =>
            {
                if (type == null)
                    return false;

                while (type is DerivedType dt)
                    type = dt.BaseType;

                // Unwrapping first means an alias of an enumeration also counts as an enum.
                return type is EnumeratedType;
            });

        /// <summary>
        /// A library element qualifies only as a global variable or as a variable whose parent is a
        /// Program; every variable model qualifies.
        /// </summary>
        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_VariableInstancePredicate = new VariableGenericPredicate(VariableInstanceKey,
            vm => true,
            libEl => libEl is Variable var && (var.VarKind == Variable.Kind.Global || var.ParentElement is Program));

        [Export(typeof(VariablePredicate))]
        private static readonly VariablePredicate m_HasMetadataPredicate = new VariableGenericPredicate(HasMetadataKey,
            vm => vm.TryGetExistingRef(out VariableModelReference vmRef) && MetadataReference.TryGetExisting(vmRef, out MetadataReference metaRef) && metaRef.IsResolved,
            libEl => libEl.TryGetExistingRef(out LibraryElementReference libElRef) && MetadataReference.TryGetExisting(libElRef, out MetadataReference metaRef) && metaRef.IsResolved);
    }
}
