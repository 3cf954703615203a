/*
 * A case-insensitive identifier interned through a shared cache, so each lowercased spelling maps
 * to one instance and equality can rest on reference checks. Create looks text up
 * case-insensitively and on a miss stores a lowercased, string-interned copy. The constructor
 * records whether the text needs dollar-sign escaping, which drives OptEscapedValue, Measure and
 * WriteTo, while ToString always gives the escaped form.
 */
using RALROVO.Core.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    public sealed class CanonicalIdentifier : IIdentifier, IEquatable<IIdentifier>, IFormattable, IComparable<IIdentifier>
    {
        /// <summary>
        /// Just to avoid duplicate instance of same const strings.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CanonicalIdentifier> m_Cache =
            new ConcurrentDictionary<string, CanonicalIdentifier>(10, 1000, StringComparer.InvariantCultureIgnoreCase);


        /// <summary>
        /// Relies on m_Cache being declared above it, since static fields initialize in order;
        /// while this runs Empty is still null, so Create skips its empty-string shortcut and Empty
        /// goes through the cache.
        /// </summary>
        public static readonly CanonicalIdentifier Empty = Create(string.Empty);
        
        /// <summary>
        /// Gives an access to case sensitive identifier.
        /// </summary>
        public static CanonicalIdentifier Create(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }

            var outValue = Empty;
            if (value == string.Empty && Empty != null)
            {
                return Empty;
            }

            // The lookup ignores case, so "Foo" finds an entry stored as "foo"; GetOrAdd returns
            // whichever instance won if another thread added the same key meanwhile.
            if (!m_Cache.TryGetValue(value, out outValue))
            {
                var notDifferent = string.Intern(value.ToLowerInvariant());

                //reevaluate as race condition can occur
                outValue = m_Cache.GetOrAdd(notDifferent, key => new CanonicalIdentifier(key));
            }

            return outValue;
        }

        #region Implementation of IIdentifier

        public IIdentifier CanonicalForm => this;

        public string Value => this.m_Value;

        public string OptEscapedValue => ContainsSpecialCharacters ? this.EscapedValue : this.m_Value;

        public string EscapedValue => "$" + this.m_Value + "$";

        public bool ContainsSpecialCharacters => this.m_ContainsSpecialCharacters;
        public bool IsSimple => true;

        public bool StartsWith(string param)
        {
            return !string.IsNullOrEmpty(param) && this.CanonicalForm.Value.StartsWith(param, StringComparison.InvariantCultureIgnoreCase);
        }

        bool IIdentifier.CanonicalEquals(ReadOnlySpan<char> other)
        {
            return other.InvariantCaseLessEquals(this.m_Value.AsSpan());
        }

        #endregion

        #region Compare

        public override bool Equals(object obj)
        {
            return obj is IIdentifier && this.Equals((IIdentifier) obj);
        }

        /// <summary>
        /// Zero in m_HashCode means not yet computed; the stored value is lowercased, so spellings
        /// differing only in case share the hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (m_HashCode != 0)
            {
                return m_HashCode;
            }

            return m_HashCode = this.m_Value.GetHashCode();
        }

        /// <summary>
        /// Equal when other is this instance, when other is a compound that considers itself equal
        /// to this, or when other's canonical form is this instance; reference checks suffice
        /// because Create keeps one instance per lowercased value.
        /// </summary>
        public bool Equals(IIdentifier other)
        {
            if (other == null)
            {
                return false;
            }

            // Case preserving compound identifier can contain CanonicalIdentifier : this is because the insensitive case is in a compound
            if (!ReferenceEquals(this, other) && (!(other is ICompoundIdentifier) || !other.Equals(this)) && !ReferenceEquals(other.CanonicalForm, this))
            {
                return false;
            }

            return true;
        }

        public int CompareTo(IIdentifier other)
        {
            // string.CompareTo compares with the current culture, not ordinally.
            var indent = other.CanonicalForm;
            return this.Value.CompareTo(indent.Value);
        }

        #endregion

        #region Overrides of Object

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Escaped whatever the format: abc prints as $abc$.
            return EscapedValue;
        }

        public override string ToString()
        {
            return this.ToString(string.Empty, null);
        }

        #endregion

        private CanonicalIdentifier(string value)
        {
            if (value == null)
            {
                ExceptionsWrapper.ThrowNullArgumentException();
            }

            if (value == string.Empty)
            {
                m_HashCode = 0;
                m_Value = value;
                return;
            }

            m_HashCode = 0;
            m_Value = value;

            // Text is plain only if it starts with an underscore or ASCII letter and continues
            // with underscores, ASCII letters or digits: _a1 is plain, 1ab or a-b is special; the
            // loop stops at the first offending character.
            for (var i = 0; i < value.Length; i++)
            {
                if (i == 0)
                {
                    this.m_ContainsSpecialCharacters = value[i] != '_' && !IsLetter(value[i]);
                }
                else
                {
                    this.m_ContainsSpecialCharacters = value[i] != '_' && !IsLetter(value[i]) && !IsNumber(value[i]);
                }

                if (this.m_ContainsSpecialCharacters)
                {
                    break;
                }
            }
        }

        public static bool IsLetter(char c) => c >= 0x41 && c <= 0x5a || c >= 0x61 && c <= 0x7a;

        public static bool IsNumber(char c) => c >= 0x30 && c <= 0x39;

        /// <summary>
        /// The buffer must hold at least Measure(type) characters; the escaped form writes $, the
        /// value, then $.
        /// </summary>
        public int WriteTo(IdentifierRenderType type, bool useCanonicalForm, Span<char> buffer)
        {
            if (type == IdentifierRenderType.EscapedValue || (type == IdentifierRenderType.OptEscapedValue && ContainsSpecialCharacters))
            {
                buffer[0] = '$';
                m_Value.AsSpan().CopyTo(buffer.Slice(1));
                buffer[m_Value.Length+1] = '$';
                return m_Value.Length + 2;
            }

            m_Value.AsSpan().CopyTo(buffer);
            return m_Value.Length;
        }

        public int Measure(IdentifierRenderType type) 
        {
            if (type == IdentifierRenderType.EscapedValue || (type == IdentifierRenderType.OptEscapedValue && ContainsSpecialCharacters))
            {
                return m_Value.Length + 2;
            }

            return m_Value.Length;

        }

        #region Fields

        private bool m_ContainsSpecialCharacters;
        private string m_Value;
        private int m_HashCode;

        #endregion
    }
}
