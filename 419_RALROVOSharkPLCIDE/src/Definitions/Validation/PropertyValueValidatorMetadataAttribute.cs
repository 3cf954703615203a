/*
 * Attribute that MEF turns into export metadata for validators. It records the parameter type the
 * validator applies to, an optional type id, and a validator key that falls back to a fixed
 * default group name. AllowMultiple lets one exported member carry several of these attributes.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class PropertyValueValidatorMetadataAttribute : Attribute
    {
        #region Properties

        public string TargetTypeId { get; private set; }

        public Type TargetType { get; private set; }

        public string ValidatorKey { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Callers usually pass only the type, or the type and an id; the key then always takes the
        /// default group string.
        /// </summary>
        public PropertyValueValidatorMetadataAttribute(Type targetType, string targetTypeId = null, string validatorKey = "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")
        {
            TargetType = targetType;
            TargetTypeId = targetTypeId;
            ValidatorKey = validatorKey;
        }

        #endregion
    }
}
