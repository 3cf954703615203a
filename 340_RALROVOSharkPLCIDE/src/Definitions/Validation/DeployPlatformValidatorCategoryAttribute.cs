/*
 * Decides whether a property validator that depends on the deploy platform runs for the active
 * platform. Validators are exported through MEF with one or more category attributes. The
 * singleton manager imports all of them with their metadata and, at validation time, checks each
 * category of the matching export against the platform validator's blacklist or whitelist.
 * DeployPlatformSensitivePropertyValueValidator wraps a validation delegate, asks the manager
 * first, and reports OK without calling the delegate when the platform rules it out.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    /// <summary>
    /// AllowMultiple is true, so a validator may carry several categories; CanExecute reads
    /// CategoryKey and FilteringMode from the metadata as parallel arrays with the same index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class DeployPlatformValidatorCategoryAttribute : ExportAttribute
    {
        public string CategoryKey { get; private set; }
        public FilteringModes FilteringMode { get; private set; }

        public DeployPlatformValidatorCategoryAttribute(string categoryKey, FilteringModes state = FilteringModes.All) : base(typeof (IDeployPlatformSensitivePropertyValueValidator))
        {
            CategoryKey = categoryKey;
            FilteringMode = state;
        }
    }

    public class DeployPlatformValidatorCategoryManager
    {
        /// <summary>
        /// Filled by composition in the private constructor; each entry pairs a lazily created
        /// validator with its category metadata.
        /// </summary>
        [ImportMany(typeof(IDeployPlatformSensitivePropertyValueValidator))]
        private Lazy<IDeployPlatformSensitivePropertyValueValidator,
            IDeployPlatformValidatorCategoryMetadata>[] m_CategoricalValidators;
        readonly object m_CompositionLock = new object();

        private static readonly Lazy<DeployPlatformValidatorCategoryManager> m_Current =
            new Lazy<DeployPlatformValidatorCategoryManager>(() => new DeployPlatformValidatorCategoryManager());
        public static DeployPlatformValidatorCategoryManager Current => m_Current.Value;

        /// <summary>
        /// Runs once, through the Lazy behind Current, and composes this instance against the
        /// global container.
        /// </summary>
        private DeployPlatformValidatorCategoryManager()
        {
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }

        /// <summary>
        /// Returns true as soon as one category allows the validator: an All category allows it
        /// unless the platform blacklists it, and any other mode allows it only if the platform
        /// whitelists it. If categories were checked and none allowed it, the result is false; a
        /// validator with no matching export or no categories runs. Example: with categories Motion
        /// (All) and Safety (other mode), a platform that blacklists motion and does not whitelist
        /// Safety gives false, while one that whitelists SAFETY gives true, because names are
        /// compared ignoring case.
        /// </summary>
        public bool CanExecute(IDeployPlatformSensitivePropertyValueValidator validator,
            DeployPlatformRegistration platformRegistration)
        {
            // A null registration gives a null platform validator, which blacklists and whitelists
            // nothing, so All categories then pass and other categories fail.
            var validatorDef = platformRegistration?.Validator;
            var caresAboutValidator = false;

            for (var i = 0; i < m_CategoricalValidators.Length; i++)
            {
                var validatorLazyDef = m_CategoricalValidators[i];
                // Finds the export whose created instance is this validator and skips all others.
                if (validatorLazyDef.GetValue(m_CompositionLock) != validator) continue;

                for (var j = 0; j < validatorLazyDef.Metadata.CategoryKey.Length; j++)
                {
                    var category = validatorLazyDef.Metadata.CategoryKey[j];
                    if (validatorLazyDef.Metadata.FilteringMode[j] == FilteringModes.All)
                    {
                        if (!IsBlacklisted(validatorDef, category))
                        {
                            return true;
                        }
                        else
                        {
                            caresAboutValidator = true;
                        }
                    }
                    else
                    {
                        if (IsWhitelisted(validatorDef, category))
                        {
                            return true;
                        }
                        else
                        {
                            caresAboutValidator = true;
                        }
                    }
                }
            }

            return !caresAboutValidator;
        }

        /// <summary>
        /// A null or empty list means nothing is blacklisted; matching ignores case under invariant
        /// culture rules.
        /// </summary>
        private static bool IsBlacklisted(IDeployPlatformValidator validator, string category)
        {
            if (validator == null) return false;

            var blacklisted = validator.BlacklistedValidatorCategories;
            if (blacklisted == null || blacklisted.Length == 0) return false;

            for (var i = 0; i < blacklisted.Length; i++)
            {
                if (string.Equals(blacklisted[i], category, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test against the whitelist; an empty whitelist allows nothing.
        /// </summary>
        private static bool IsWhitelisted(IDeployPlatformValidator validator, string category)
        {
            if (validator == null) return false;

            var whitelisted = validator.WhitelistedValidatorCategories;
            if (whitelisted == null || whitelisted.Length == 0) return false;

            for (var i = 0; i < whitelisted.Length; i++)
            {
                if (string.Equals(whitelisted[i], category, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class DeployPlatformSensitivePropertyValueValidator<TValue> : PropertyValueValidatorBase<TValue>,
        IDeployPlatformSensitivePropertyValueValidator
    {
        private readonly Func<object, TValue, DeployPlatformRegistration, Item, ValidationResult> m_Validation;

        private readonly bool m_CaresAboutTarget;
        public override bool CaresAboutTarget { get { return m_CaresAboutTarget; } }

        public DeployPlatformSensitivePropertyValueValidator(PropertyDefinitionBase targetProperty,
            Func<object, TValue, DeployPlatformRegistration, Item, ValidationResult> validation,
            bool caresAboutTarget = true, bool coerceOnInvalid = false)
            : base(targetProperty)
        {
            m_Validation = validation;
            m_CaresAboutTarget = caresAboutTarget;
            CoerceOnInvalid = coerceOnInvalid;
        }

        /// <summary>As <see cref="ValidatorImplementation{TValue}.CoerceOnInvalid"/>.</summary>
        public bool CoerceOnInvalid { get; }

        /// <summary>
        /// Uses the platform and the device that are currently active in DeployPlatformsManager.
        /// </summary>
        public override ValidationResult Validate(object target, TValue value)
        {
            var activePlatform = DeployPlatformsManager.Current.ActivePlatform;
            var targetController = DeployPlatformsManager.Current.ActiveDevice;
            return Validate(target, value, activePlatform, targetController);
        }

        public ValidationResult Validate(object target, TValue value,
            DeployPlatformRegistration activePlatform, Item targetDevice)
        {
            if (!DeployPlatformValidatorCategoryManager.Current.CanExecute(this, activePlatform))
            {
                return ValidationResult.OK;
            }

            return m_Validation(target, value, activePlatform, targetDevice);
        }

        /// <summary>
        /// Casts the untyped value to TValue; a value of another type throws InvalidCastException.
        /// </summary>
        ValidationResult IDeployPlatformSensitivePropertyValueValidator.Validate(object target, object value, DeployPlatformRegistration activePlatform, Item targetDevice)
        {
            return Validate(target, (TValue)value, activePlatform, targetDevice);
        }
    }
}
