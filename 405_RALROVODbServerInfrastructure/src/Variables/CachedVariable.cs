/*
 * Pairs a Variable with its keys already converted to name-cache ids, so lookups can compare
 * integer key ids instead of key strings. Id and UserId read through to the wrapped Variable on
 * every call, so they follow later changes to it.
 */
using System;
using System.Globalization;

namespace RALROVO.Db.Server.Infrastructure.Variables
{
    // Changing data from struct to immutable class is not recommended because it does not work well with the
    // RaceConditionDictionary class. This class is public only for better performance.
    public struct CachedVariable
    {
        private Variable m_Variable;
        private KeyIdValue[] m_Keys;

        // Do not cache fields from the value type VariableId, that would copy the whole structure and make it slower
        public CachedVariable(Variable variable, KeyIdValue[] keys)
        {
            // A default CachedVariable skips these checks and holds a null Variable, so its Id,
            // UserId and GetIdAsString cannot be used.
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            m_Variable = variable;
            m_Keys = keys;
        }

        public VariableId Id
        {
            get { return m_Variable.Id; }
        }

        public Variable Variable
        {
            get { return m_Variable; }
        }

        public KeyIdValue[] Keys
        {
            get { return m_Keys; }
        }

        public Guid UserId
        {
            get { return m_Variable.UserId; }
        }

        /// <summary>
        /// Produces the same text as Variable.GetIdAsString for the wrapped variable.
        /// </summary>
        public string GetIdAsString(string childId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", this.m_Variable.Id.Value, childId);
        }
    }
}
