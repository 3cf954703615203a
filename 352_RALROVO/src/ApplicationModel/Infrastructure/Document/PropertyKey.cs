/*
 * Keys a property value by target object and property definition. Instances come only through
 * KeyManager.GetCreateRecord, so a given pair maps to one record. Create returns that record's
 * key, and CreateRecord returns the record itself. Both pass the same factories for a new
 * PropertyKey and an empty KeyManagerPropertyRecord.
 */
using System;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public sealed class PropertyKey : TupleKey, IWeakReferenceProvider
    {
        /// <summary>
        /// The property definition is stored as the tuple's Index and cast back here.
        /// </summary>
        public PropertyDefinitionBase Property { get { return (PropertyDefinitionBase)Index; } }

        private PropertyKey(TupleKey tuple) : base(tuple)
        {
        }

        public static PropertyKey Create(object target, PropertyDefinitionBase property)
        {
            return KeyManager.GetCreateRecord(target, property,
                x => new PropertyKey(x), (tk, pk) => new KeyManagerPropertyRecord()).Key;
        }

        internal static KeyManagerPropertyRecord CreateRecord(object target, PropertyDefinitionBase property)
        {
            return KeyManager.GetCreateRecord(target, property,
                x => new PropertyKey(x), (tk, pk) => new KeyManagerPropertyRecord());
        }
    }
}
