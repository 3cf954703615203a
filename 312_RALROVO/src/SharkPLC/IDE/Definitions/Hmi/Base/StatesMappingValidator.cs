/*
 * Supplies a shared validator for plain HmiStateMapping sets through Current, while the public
 * constructor still allows separate instances.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public class StatesMappingValidator : StatesMappingValidatorBase<HmiStateMapping, HmiStateMappings>
    {
        /// <summary>
        /// Lazy creates the instance on the first access to Current, once, even when callers arrive
        /// concurrently.
        /// </summary>
        private static readonly Lazy<StatesMappingValidator> m_Current =
            new Lazy<StatesMappingValidator>(() => new StatesMappingValidator());

        public static StatesMappingValidator Current
        {
            get
            {
                return m_Current.Value;
            }
        }

        public StatesMappingValidator(): base() { }
    }
}
