/*
 * Represents the generic ANY_* type categories, with one shared instance per Kind, each named by
 * its enum member's text such as ANY_NUM. Equality and hashing depend only on the Kind. Two
 * GenericType objects of the same kind therefore compare equal even when they are distinct
 * instances.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Generic Type
    /// </summary>
    public class GenericType : Type
    {
        #region API

        #region Child Editing

        #endregion

        public enum Kind
        {
            ANY,
            ANY_DERIVED,
            ANY_ELEMENTARY,
            ANY_MAGNITUDE,
            ANY_NUM,
            ANY_REAL,
            ANY_INT,
            ANY_BIT,
            ANY_STRING,
            ANY_DURATION,
            ANY_DATE,
            ANY_POINTER,
            ANY_REF
        }

        public static readonly GenericType
            Any = new GenericType(Kind.ANY),
            AnyDerived = new GenericType(Kind.ANY_DERIVED),
            AnyElementary = new GenericType(Kind.ANY_ELEMENTARY),
            AnyMagnitude = new GenericType(Kind.ANY_MAGNITUDE),
            AnyNum = new GenericType(Kind.ANY_NUM),
            AnyReal = new GenericType(Kind.ANY_REAL),
            AnyInt = new GenericType(Kind.ANY_INT),
            AnyBit = new GenericType(Kind.ANY_BIT),
            AnyDate = new GenericType(Kind.ANY_DATE),
            AnyDuration = new GenericType(Kind.ANY_DURATION),
            AnyString = new GenericType(Kind.ANY_STRING),
            AnyPointer = new GenericType(Kind.ANY_POINTER),
            AnyRef = new GenericType(Kind.ANY_REF);

        /// <summary>
        /// Lists every instance, but not in Kind declaration order: AnyDate comes before
        /// AnyDuration and AnyString here. Indexing this array with a Kind value does not give the
        /// matching instance.
        /// </summary>
        internal static readonly GenericType[] GenericTypeInstances =
        {
            Any, AnyDerived, AnyElementary, AnyMagnitude, AnyNum, AnyReal, AnyInt, AnyBit, AnyDate, AnyDuration, AnyString, AnyPointer, AnyRef
        };

        #endregion

        #region Implementation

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
        #endregion

        private GenericType(Kind kind)
        {
            m_Type = kind;
            NameIdentifier = CasePreservingIdentifier.Create(kind.ToString());
        }

        #endregion

        #region Type System

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        /// <summary>
        /// Requires exactly the same runtime class and then compares kinds. This agrees with
        /// GetHashCode, which hashes only the kind.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj) || GetType() != obj.GetType())
                return false;
            return ((GenericType) obj).Type == Type;
        }

        #endregion
    }
}
