/*
 * Defines the fixed set of elementary types (signed and unsigned integers, BOOL, bit strings,
 * reals, times and dates), with one shared instance per kind, each named by a lowercase
 * identifier. GetTypename and GetType use a Kind value directly as an array index. TypeIdent,
 * ElementaryTypeInstances and the canonical Kind members must therefore stay in the same order.
 * The constructor reads TypeIdent, which is possible only because static initializers run in
 * textual order and TypeIdent is declared above the instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Semantic representation of elementary Types.
    /// </summary>
    public class ElementaryType : Type
    {
        #region Implementation

        #region State

        #endregion

        #endregion

        #region API

        #region Child Editing

        #endregion

        /// <summary>
        /// Canonical kinds run from SINT = 0 through LDT. The later members are alternate spellings
        /// that share a canonical member's value, so any of them selects the same array slot.
        /// </summary>
        public enum Kind
        {
            SINT = 0,
            INT,
            DINT,
            LINT,

            USINT,
            UINT,
            UDINT,
            ULINT,

            BOOL,

            BYTE,
            WORD, DWORD, LWORD,

            REAL, LREAL,
            TIME, DATE, TOD, DT,

            LTIME, LDATE, LTOD, LDT,

            // kinds the IDE (419) names that this compiler has no type of: strings and pointers
            String, Pbyte, Pword, Plong, Pptr, Pbool, Pstring, Ppstring,

            // the IDE's (419) names of the kinds above
            Sint = SINT, Int = INT, Dint = DINT, Lint = LINT,
            Usint = USINT, Uint = UINT, Udint = UDINT, Ulint = ULINT,
            Bool = BOOL,
            Byte = BYTE, Word = WORD, Dword = DWORD, Lword = LWORD,
            Real = REAL, Lreal = LREAL,
            Time = TIME, Date = DATE, Tod = TOD, Dt = DT,
            TIME_OF_DAY = TOD, TIMEOFDAY = TOD, DATE_AND_TIME = DT,
            Ltime = LTIME, Ldate = LDATE, Ltod = LTOD, Ldt = LDT,
            LTIME_OF_DAY = LTOD, LTIMEOFDAY = LTOD, LDATE_AND_TIME = LDT
        }

        /// <summary>
        /// Lowercase names given to the shared instances; TypeIdent lists them in Kind order.
        /// </summary>
        public const string SINT = "sint",
                            INT = "int", DINT = "dint", LINT = "lint";

        public const string USINT = "usint", UINT = "uint", UDINT = "udint", ULINT = "ulint";

        public const string BOOL = "bool";

        public const string BYTE = "byte", WORD = "word", DWORD = "dword", LWORD = "lword";

        public const string REAL = "real", LREAL = "lreal";
        public const string TIME = "time", DATE = "date", TOD = "tod", DT = "dt",
                            LTIME = "ltime", LDATE = "ldate", LTOD = "ltod", LDT = "ldt";

        public static readonly CasePreservingIdentifier[] TypeIdent = new[]
        {
            SINT, INT, DINT, LINT, USINT, UINT, UDINT, ULINT, BOOL, BYTE, WORD, DWORD, LWORD, REAL, LREAL, TIME, DATE, TOD, DT,
            LTIME, LDATE, LTOD, LDT
        }.Select(s => CasePreservingIdentifier.Create(s)).ToArray();

        public static readonly ElementaryType
            Sint = new ElementaryType(Kind.SINT),
            Int = new ElementaryType(Kind.INT),
            Dint = new ElementaryType(Kind.DINT),
            Lint = new ElementaryType(Kind.LINT),
            Usint = new ElementaryType(Kind.USINT),
            Uint = new ElementaryType(Kind.UINT),
            Udint = new ElementaryType(Kind.UDINT),
            Ulint = new ElementaryType(Kind.ULINT),
            Bool = new ElementaryType(Kind.BOOL),
            Byte = new ElementaryType(Kind.BYTE),
            Word = new ElementaryType(Kind.WORD), Dword = new ElementaryType(Kind.DWORD), Lword = new ElementaryType(Kind.LWORD),
            Real = new ElementaryType(Kind.REAL), Lreal = new ElementaryType(Kind.LREAL),
            Time = new ElementaryType(Kind.TIME), Date = new ElementaryType(Kind.DATE), Tod = new ElementaryType(Kind.TOD), Dt = new ElementaryType(Kind.DT),
            Ltime = new ElementaryType(Kind.LTIME), Ldate = new ElementaryType(Kind.LDATE), Ltod = new ElementaryType(Kind.LTOD), Ldt = new ElementaryType(Kind.LDT);

        internal static readonly ElementaryType[] ElementaryTypeInstances =
        {
            Sint, Int, Dint, Lint, Usint, Uint, Udint, Ulint, Bool, Byte, Word, Dword, Lword, Real, Lreal, Time, Date, Tod, Dt, Ltime, Ldate, Ltod, Ldt
        };

        /// <summary>
        /// Exposes the same array as ElementaryTypeInstances, typed as a read-only list.
        /// </summary>
        public static IReadOnlyList<ElementaryType> ElementaryTypes = ElementaryTypeInstances;

        /// <summary>
        /// Indexes TypeIdent by the kind's numeric value. For example, Kind.Bool equals BOOL = 8,
        /// which yields the identifier for "bool".
        /// </summary>
        public static CasePreservingIdentifier GetTypename(Kind kind)
        {
            return TypeIdent[(int)kind];
        }

        /// <summary>
        /// Returns the shared instance, so elementary types can be compared by reference;
        /// Kind.TIME_OF_DAY and Kind.TOD return the same object.
        /// </summary>
        public static ElementaryType GetType(Kind kind)
        {
            return ElementaryTypeInstances[(int)kind];
        }

        #region Metadata

        public Kind Type => m_Type;

        #endregion

        #region Child Editing

        #region Childs

        protected override bool CanHoldChildren => false;

        #endregion

        #endregion

        #endregion

        #region Construction

        #region State
        private Kind m_Type;
        /// <summary>
        /// Structural hash computed on the first read of TypeHash and reused after that.
        /// </summary>
        private readonly Lazy<LibraryElementHash> m_PrecalculatedHash;
        #endregion

        /// <summary>
        /// Private, so the static fields above are the only instances.
        /// </summary>
        private ElementaryType(Kind kind)
        {
            m_Type = kind;
            NameIdentifier = GetTypename(kind);
            m_PrecalculatedHash = new Lazy<LibraryElementHash>(() => TypeStructuralEqualityComparer.CreateElementaryTypeHash(this));
        }

        #endregion

        internal LibraryElementHash TypeHash => m_PrecalculatedHash.Value;
    }
}
