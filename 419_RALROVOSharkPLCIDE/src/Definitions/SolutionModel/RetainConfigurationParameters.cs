/*
 * Holds a controller's retain-memory write-limit settings: a cycle limit and a time limit, each
 * with its own on/off flag. These are checked against the controller's hardware capabilities. The
 * availability and user-configurability methods read capability flags either from a passed
 * ControllerHwCapabilities or from the controller item. Validate reads the capabilities from the
 * controller and applies the availability checks. It then tests the range and forced-enable rules
 * for the cycle limit before the time limit, stopping at the first failure.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class RetainConfigurationParameters : Parameters
    {
        /// <summary>
        /// Flagged obsolete and not read by Validate.
        /// </summary>
        [ItemDefinition, Definition(typeof(RetainConfigurationParameters))]
        public static readonly PropertyDefinitionBase<bool> EnableProperty =
            PropertyDefinitions.DefineSimple("Controller.RetainConfiguration.Enable", true, null, PropertyFlags.Obsolete);

        [ItemDefinition, Definition(typeof(RetainConfigurationParameters))]
        public static readonly PropertyDefinitionBase<bool> UseCycleLimitProperty =
            PropertyDefinitions.DefineSimple("Controller.RetainConfiguration.UseCycleLimit", false);

        /// <summary>
        /// Zero by default. It is checked against the hardware bounds only while
        /// UseCycleLimitProperty is true.
        /// </summary>
        [ItemDefinition, Definition(typeof(RetainConfigurationParameters))]
        public static readonly PropertyDefinitionBase<uint> CycleLimitForSaveProperty =
            PropertyDefinitions.DefineSimple("Controller.RetainConfiguration.CycleLimitForSave", 0u);

        [ItemDefinition, Definition(typeof(RetainConfigurationParameters))]
        public static readonly PropertyDefinitionBase<bool> UseTimeLimitProperty =
            PropertyDefinitions.DefineSimple("Controller.RetainConfiguration.UseTimeLimit", false);

        [ItemDefinition, Definition(typeof(RetainConfigurationParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> TimeLimitForSaveProperty =
            PropertyDefinitions.DefineSimple("Controller.RetainConfiguration.TimeLimitForSave", default(TimeSpan));

        /// <summary>
        /// Available when the cycles flag is 1 or 2, and a missing key reads as 0. Capabilities
        /// that are missing or not loaded give false. The controller argument is ignored when
        /// capabilities are passed in.
        /// </summary>
        public bool IsCycleLimitAvailable(Item controller, ControllerHwCapabilities ctrlHwCapabilities = null)
        {
            var hwCfg = ctrlHwCapabilities ?? (ControllerHwCapabilities)ControllerProperties.HwCapabilities.Get(controller);
            if (hwCfg != null && hwCfg.Loaded)
            {
                var fCycleLimAvailable = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.available", 0);
                return fCycleLimAvailable == 1 || fCycleLimAvailable == 2;
            }

            return false;
        }

        /// <summary>
        /// Stricter than availability: only flag value 1 counts, so a value of 2 is available but
        /// not editable. The disableedit flag must also be 0.
        /// </summary>
        public bool IsCycleLimitUserConfigurable(Item controller, ControllerHwCapabilities ctrlHwCapabilities = null)
        {
            var hwCfg = ctrlHwCapabilities ?? (ControllerHwCapabilities)ControllerProperties.HwCapabilities.Get(controller);
            if (hwCfg != null && hwCfg.Loaded)
            {
                var fCycleLimAvailable = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.available", 0);
                var fCycleLimDisableEdit = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.disableedit", 0);

                return fCycleLimAvailable == 1 && fCycleLimDisableEdit == 0;
            }

            return false;
        }

        /// <summary>
        /// Unlike the cycle limit, the time limit is available only for flag value 1.
        /// </summary>
        public bool IsTimeLimitAvailable(Item controller, ControllerHwCapabilities ctrlHwCapabilities = null)
        {
            var hwCfg = ctrlHwCapabilities ?? (ControllerHwCapabilities)ControllerProperties.HwCapabilities.Get(controller);
            if (hwCfg != null && hwCfg.Loaded)
            {
                var fTimeLimAvailable = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.available", 0);
                return fTimeLimAvailable == 1;
            }

            return false;
        }

        public bool IsTimeLimitUserConfigurable(Item controller, ControllerHwCapabilities ctrlHwCapabilities = null)
        {
            var hwCfg = ctrlHwCapabilities ?? (ControllerHwCapabilities)ControllerProperties.HwCapabilities.Get(controller);
            if (hwCfg != null && hwCfg.Loaded)
            {
                var fTimeLimAvailable = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.available", 0);
                var fTimeLimDisableEdit = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.disableedit", 0);

                return fTimeLimAvailable == 1 && fTimeLimDisableEdit == 0;
            }

            return false;
        }

        /// <summary>
        /// checkCycleLimit and checkTimeLimit let a caller test a candidate value instead of the
        /// stored one. propertyGridValidation only picks the message wording. Capabilities that are
        /// missing or not loaded fail the check with an empty description.
        /// </summary>
        public bool Validate(Item controller, uint? checkCycleLimit, TimeSpan? checkTimeLimit, bool propertyGridValidation, out string errorDescription)
        {
            errorDescription = string.Empty;

            var hwCfg = (ControllerHwCapabilities)ControllerProperties.HwCapabilities.Get(controller);
            if (hwCfg != null && hwCfg.Loaded)
            {
                if (IsCycleLimitAvailable(null, hwCfg))
                {
                    var fCycleLimForce = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.force", 0);

                    if (UseCycleLimitProperty.Get(this))
                    {
                        uint cycleLim = checkCycleLimit != null ? checkCycleLimit.Value : CycleLimitForSaveProperty.Get(this);

                        // A missing min reads as 0 and a missing max as int.MaxValue, cast to
                        // uint. Example: with min 10 and max 1000, limits of 5 or 1001 fail, while
                        // 10 and 1000 pass.
                        var cyleLimMin = (uint)hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.min", 0);
                        var cyleLimMax = (uint)hwCfg.TryGetValue("capabilities.memory.retain.writelimits.cycles.max", int.MaxValue);
                        if (cycleLim < cyleLimMin || cycleLim > cyleLimMax)
                        {
                            if (propertyGridValidation)
                            {
                                errorDescription = SH.Format(GT._("Valid range is {0} to {1}.\nCycle limit is out of range."), cyleLimMin, cyleLimMax);
                            }
                            else
                            {
                                errorDescription = SH.Format(GT._("Cycle limit for retain configuration is out of valid range ({0} to {1})"), cyleLimMin, cyleLimMax);
                            }

                            return false;
                        }
                    }
                    else
                    {
                        // When the force flag is 1, switching the cycle limit off is an error. Any
                        // other value allows disabling it.
                        if (fCycleLimForce == 1)
                        {
                            errorDescription = GT._("Cycle limit for retain configuration cannot be disabled");
                            return false;
                        }
                    }
                }

                // Reached only when the cycle limit passed or is unavailable, so at most one error
                // description is returned.
                if (IsTimeLimitAvailable(null, hwCfg))
                {
                    var fTimeLimitForce = hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.force", 0);

                    if (UseTimeLimitProperty.Get(this))
                    {
                        var timeLim = checkTimeLimit != null ? checkTimeLimit.Value : TimeLimitForSaveProperty.Get(this);
                        // The bounds come in milliseconds. For example, minms 1000 and maxms 60000
                        // accept 1 s up to 1 min inclusive.
                        var timeLimMin = TimeSpan.FromMilliseconds(hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.minms", 0));
                        var timeLimMax = TimeSpan.FromMilliseconds(hwCfg.TryGetValue("capabilities.memory.retain.writelimits.time.maxms", int.MaxValue));

                        if (timeLim < timeLimMin || timeLim > timeLimMax)
                        {
                            if (propertyGridValidation)
                            {
                                errorDescription = SH.Format(GT._("Valid range is {0} to {1}.\nTime limit is out of range."), timeLimMin, timeLimMax);
                            }
                            else
                            {
                                errorDescription = SH.Format(GT._("Time limit for retain configuration is out of valid range ({0} to {1})"), timeLimMin, timeLimMax);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        if (fTimeLimitForce == 1)
                        {
                            errorDescription = GT._("Time limit for retain configuration cannot be disabled");
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }


            // Also reached when the hardware offers neither limit.
            return true;
        }
    }
}
