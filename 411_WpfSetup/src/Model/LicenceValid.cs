/*
 * Validation attribute that checks a licence file path. Depending on its two flags, it compares
 * the licence's product name with the expected LicenceProductId, checks that the licence's update
 * limit lies in the future, or does both. FormatErrorMessage builds its text from the state that
 * IsValid leaves behind, so it is meaningful only after a validation run.
 */
using System;
using System.ComponentModel.DataAnnotations;
using WpfSetup.Controller;

namespace WpfSetup.Model
{
    public class LicenceValid : ValidationAttribute
    {
        /// <summary>
        /// Logged product name
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Selected product name
        /// </summary>
        private string _SelectedProductName;
        public string SelectedProductName { get { return _SelectedProductName; } set { _SelectedProductName = value; } }

        /// <summary>
        /// Id of availible product in registry
        /// </summary>
        private string _LicenceProductId;
        public string LicenceProductId { get { return _LicenceProductId; } set { _LicenceProductId = value; } }

        /// <summary>
        /// Licence file path
        /// </summary>
        private string _LicencePath;
        public string LicencePath { get { return _LicencePath; } set { _LicencePath = value; } }

        private LicenceValidatorController LicenceValidator { get; set; }
        public bool CheckUpdateLimit { get { return _CheckUpdateLimit; } set { _CheckUpdateLimit = value; } }
        private bool _CheckUpdateLimit = false;
        public bool CheckProductId { get { return _CheckProductId; } set { _CheckProductId = value; } }
        private bool _CheckProductId = false;

        public LicenceValid() {}

        public override bool IsValid(object value)
        {
            // The validated value must be the licence path as a string, since any other type makes
            // the cast throw; the path is also kept for IsProductIdValid.
            LicenceValidator = new LicenceValidatorController((string)value);
            LicencePath = (string)value;

            // With both flags set, both checks run before either result is used, so
            // SelectedProductName is filled in for the error message.
            if (CheckProductId && CheckUpdateLimit) 
            {
                bool ProductIdValid = IsProductIdValid();
                bool UpdateLimitValid = IsUpdateLimitValid();
                if (!ProductIdValid) return false;
                if (!UpdateLimitValid) return false;

                return true;
            }
            else if (CheckProductId)
            {
                return IsProductIdValid();
            }
            else if (CheckUpdateLimit)
            {
                return IsUpdateLimitValid();
            }
            // With neither flag set, every value is rejected.
            return false;
        }

        private bool IsProductIdValid() 
        {
            // Stores the product name read from the licence so that FormatErrorMessage can look it
            // up later.
            _SelectedProductName = new LicenceValidatorController(LicencePath).GetProductName();
            if (_SelectedProductName == LicenceProductId) return true;
            else return false;
        }

        private bool IsUpdateLimitValid() 
        {
            DateTime Date = LicenceValidator.GetUpdateLimit();
            // A limit equal to the current local time already counts as expired.
            if (Date > DateTime.Now) return true;
            else return false;
        }

        /// <summary>
        /// Chooses the message from the two licence lookups. The same licence with CheckUpdateLimit
        /// asks for an upgrade, and different licences with CheckProductId names both of them. Any
        /// other combination gives the generic text.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            Licence SelectedLicence = LicenceFormaterController.GetLicenceByKey(SelectedProductName);
            Licence ExpectedLicence = LicenceFormaterController.GetLicenceByKey(LicenceProductId);

            // Check equals
            if (SelectedLicence.Equals(ExpectedLicence)) 
            {
                if (CheckUpdateLimit) 
                {
                    return "Please upgrade your licence";
                }
            }
            else 
            {
                if (CheckProductId) 
                {
                    return $"Wrong product licence. \r\n \r\n Selected: {SelectedLicence.DisplayName} \r\n Expected: {ExpectedLicence.DisplayName}";
                }
            }

            return "Licence file error";
        }
    }
}
