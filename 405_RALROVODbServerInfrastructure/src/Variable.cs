/*
 * Defines variable identity: VariableId wraps a non-empty string, Variable ties an id to a key
 * array and an owning user Id, and VariableIdComparer orders variables by their id text. A
 * timeline id is formed from the variable id, a dot and a child id; GetIdAsString builds it and
 * TryParseTimeLineId splits it at the last dot. DeepClone and Clone rebuild ids and pass keys
 * through KeyValuePair.Clone, validating both again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Comparer for the Variable class that compares using the <see cref="Variable.Id"/> property.
    /// </summary>
    public class VariableIdComparer : IComparer<Variable>
    {
        public static readonly VariableIdComparer Default = new VariableIdComparer();

        /// <summary>
        /// Nulls sort before any variable; otherwise the order comes from string.Compare, which
        /// follows the current culture rather than ordinal order.
        /// </summary>
        public int Compare(Variable x, Variable y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }
            else
            {
                return string.Compare(x.Id.Value, y.Id.Value);
            }
        }
    }

    /// <summary>
    /// Variable Id value must be string.
    /// </summary>
    public struct VariableId : IComparable<VariableId>
    {
        /// <summary>
        /// Null in a default VariableId; the constructor and the setter never store null or empty.
        /// </summary>
        private string m_Value;

        public string Value
        {
            get { return m_Value; }
            set
            {
                CheckIdParam(value);
                m_Value = value;
            }
        }

        public VariableId(string id)
        {
            CheckIdParam(id);
            m_Value = id;
        }

        private static void CheckIdParam(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("ID cannot be null or empty.");
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", this.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive, so "A" and "a" are different ids.
        /// </summary>
        public static bool operator == (VariableId x, VariableId y)
        {
            return x.Value == y.Value;
        }

        public static bool operator !=(VariableId x, VariableId y)
        {
            return x.Value != y.Value;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VariableId))
            {
                return false;
            }
            return Value == ((VariableId)obj).Value;
        }

        /// <summary>
        /// Uses culture-sensitive string comparison, as VariableIdComparer does.
        /// </summary>
        public int CompareTo(VariableId other)
        {
            return m_Value.CompareTo(other.m_Value);
        }

    }

    /// <summary>
    /// Represents a variable, meaning, a timeline identified by an ID and a list of optional keys.
    /// </summary>
    public class Variable
    {
        /// <summary>
        /// Child id for a variable's main timeline; for id "1.AAA.XYZ.BB",
        /// GetIdAsString(MainTimeLineChildId) gives "1.AAA.XYZ.BB.main".
        /// </summary>
        public const string MainTimeLineChildId = "main";

        private VariableId m_Id;

        /// <summary>
        /// Gets or sets the unique ID for this variable. Cannot be <c>null</c> or empty.
        /// <c>1.AAA.XYZ.BB</c>
        /// </summary>
        public VariableId Id
        {
            get { return m_Id; }
            set
            {
                CheckIdParam(value);
                m_Id = value;
            }
        }

        private KeyValuePair[] m_Keys;

        /// <summary>
        /// Gets or sets a list of keys corresponding to this variable. All fields are mandatory.
        /// </summary>
        public KeyValuePair[] Keys
        {
            get { return m_Keys; }
            set
            {
                CheckKeysParam(value);
                m_Keys = value;
            }
        }

        private Guid m_UserId;

        /// <summary>
        /// Gets or sets the Id of the user that owns this Variable.
        /// </summary>
        public Guid UserId
        {
            get { return m_UserId; }
            set { m_UserId = value; }
        }

        public Variable()
        {
        }

        /// <summary>
        /// Validates all three arguments before assigning anything and keeps only the user's Id,
        /// not the User object.
        /// </summary>
        public Variable(User user, VariableId id, KeyValuePair[] keys)
        {
            CheckUserParam(user);
            CheckIdParam(id);
            CheckKeysParam(keys);

            m_Id = id;
            m_Keys = keys;
            m_UserId = user.Id;
        }

        /// <summary>
        /// Leaves UserId as Guid.Empty; DeepClone sets it immediately afterwards.
        /// </summary>
        private Variable(VariableId id, KeyValuePair[] keys)
        {
            CheckIdParam(id);
            CheckKeysParam(keys);

            m_Id = id;
            m_Keys = keys;
        }

        /// <summary>
        /// Generates a new GUID for a variable. 
        /// </summary>
        public static VariableId GenerateNewId()
        {
            // XmlConvert renders the GUID in its standard hyphenated form, which contains no dot,
            // so a timeline id built from it splits back at the last dot into the same id.
            return new VariableId(XmlConvert.ToString(Guid.NewGuid()));
        }

        // Returns false and null if format is not valid
        public static bool TryParseTimeLineId(string timeLineId, out string varId, out string childId)
        {
            varId = childId = null;
            if (timeLineId == null)
                return false;
            // The last dot separates the child: "1.AAA.XYZ.BB" gives varId "1.AAA.XYZ" and childId
            // "BB".
            int indexOf = timeLineId.LastIndexOf('.');
            // No dot (index -1) or a leading dot (index 0) fails, so "abc" and ".x" both return
            // false with both outputs null.
            if (indexOf <= 0)
                return false;
            varId = timeLineId.Substring(0, indexOf);
            // A trailing dot leaves an empty child: "a." gives varId "a" and childId "".
            if (indexOf < timeLineId.Length)
                childId = timeLineId.Substring(indexOf + 1);
            else
                childId = null;
            return true;   
        }        

        /// <summary>
        /// childId is not checked; a null childId yields the id followed by a trailing dot.
        /// </summary>
        public string GetIdAsString(string childId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", this.m_Id.Value, childId);
        }


        private void CheckKeysParam(KeyValuePair[] keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }
            if (!KeyValuePair.CheckKeys(keys, true))
            {
                throw new ArgumentException("keys are invalid");
            }
        }

        private void CheckUserParam(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
        }

        /// <summary>
        /// Catches a default VariableId, whose Value is null, which the VariableId type cannot
        /// prevent on its own.
        /// </summary>
        private void CheckIdParam(VariableId id)
        {
            if (string.IsNullOrEmpty(id.Value))
            {
                throw new ArgumentException("Variable id cannot have a default value.");
            }
        }

        /// <summary>
        /// Builds a new VariableId from the same string and passes the keys through
        /// KeyValuePair.Clone; the private constructor validates both again before UserId is copied
        /// over.
        /// </summary>
        public Variable DeepClone()
        {
            Variable clone = new Variable(
                new VariableId(m_Id.Value),
                KeyValuePair.Clone(this.m_Keys)
                ) {
                UserId = this.m_UserId,
            };
            return clone;
        }

        /// <summary>
        /// Null in gives null out; otherwise each element is deep-cloned in order, and a null
        /// element would throw.
        /// </summary>
        public static List<Variable> Clone(List<Variable> variables)
        {
            if (variables != null)
            {
                List<Variable> l = new List<Variable>(variables.Count);
                for (int i = 0; i < variables.Count; ++i)
                {
                    l.Add(variables[i].DeepClone());
                }
                return l;
            }
            else
            {
                return null;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", this.m_Id.Value);
        }
    }
}
