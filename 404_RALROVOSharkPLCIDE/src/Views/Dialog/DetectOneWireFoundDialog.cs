/*
 * Shows the 1-Wire sensors found by detection so the user can pick one and choose prototypes. The
 * constructor wraps each detected sensor in a view, and each view loads its compatible prototypes.
 * Turning the release-only switch reloads those lists on every view. Changing the selected sensor
 * calls UpdateResult, which decides whether the dialog may proceed and writes the choice back into
 * the shared DetectOneWireResult.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectOneWireFoundDialog : DialogLogicBase<DriverCommandCommissioningResult>, ILocallyCommandable, ICommandable, ICanClose
    {
        /// <summary>
        /// Starts true because each OneWireSensorView loads its prototypes with the release-only
        /// filter on, so this flag matches the lists before the user first toggles it.
        /// </summary>
        bool m_UseOnlyReleaseStatus = true;
        public bool UseOnlyReleaseStatus
        {
            get
            {
                return m_UseOnlyReleaseStatus;
            }
            set
            {
                DoPropertyChange(ref m_UseOnlyReleaseStatus, "UseOnlyReleaseStatus", value);
                // The flag is stored first so the reload below reads the new value.
                InvalidateCompatiblePrototypes();
                RaisePropertyChanged(nameof(DetectedSensors));
            }
        }

        bool m_HaveToSelectSensor;

        OneWireSensor m_SelectedSensor;
        readonly OneWireSensorView[] m_DetectedSensors;

        /// <summary>
        /// Cleared in the constructor when no selection is required, so the hint only shows when a
        /// pick is needed.
        /// </summary>
        string m_Hint = GT._("Select one of the detected sensor and click Next to continue");
        public string Hint
        {
            get
            {
                return m_Hint;
            }
        }

        public IEnumerable<OneWireSensorView> DetectedSensors
        {
            get
            {
                return m_DetectedSensors;
            }
        }

        public string DetectedCountMessage
        {
            get
            {
                return SH.Format(GT._("Found {0} sensors"), m_DetectedSensors.Count());
            }
        }

        public OneWireSensor SelectedSensor
        {
            get
            {
                return m_SelectedSensor;
            }
            set
            {
                DoPropertyChange(ref m_SelectedSensor, nameof(SelectedSensor), value);
                UpdateResult();
            }
        }

        public bool HaveToSelectSensor
        {
            get
            {
                return m_HaveToSelectSensor;
            }
        }

        public DetectOneWireFoundDialog(DetectOneWireResult result, bool haveToSelectSensor)
        {
            Result = result;

            m_HaveToSelectSensor = haveToSelectSensor;
            RaisePropertyChanged(nameof(HaveToSelectSensor));
            // The flag is fixed for the dialog's lifetime; it is only read again in UpdateResult.
            if (!m_HaveToSelectSensor)
            {
                m_Hint = null;
            }

            DetectOneWireResult detectOneWireResult = result;
            m_DetectedSensors =
                detectOneWireResult.DetectedSensors.Select(
                    x => new OneWireSensorView(x)).ToArray();

            // Runs once so that HasResult and ErrorMessage are valid before any selection. With
            // haveToSelectSensor true, the dialog starts blocked and shows the error.
            UpdateResult();
        }

        string m_ErrorMessage;
        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
            }
        }

        /// <summary>
        /// Always false, so the dialog cannot be closed directly.
        /// </summary>
        public bool CanClose => false;

        void InvalidateCompatiblePrototypes()
        {
            foreach(var sensor in m_DetectedSensors)
            {
                sensor.FillCompatiblePrototypes(m_UseOnlyReleaseStatus);
            }
        }

        /// <summary>
        /// Decides whether the dialog may proceed. For example, with m_HaveToSelectSensor true and
        /// no sensor selected, HasResult is false and an error is shown. Once a sensor is picked,
        /// HasResult becomes true and the error clears. When no selection is required, the result
        /// is accepted even with a null SelectedSensor, and that null is written to the result.
        /// </summary>
        void UpdateResult()
        {
            if (SelectedSensor == null && m_HaveToSelectSensor)
            {
                HasResult = false;
                ErrorMessage = GT._("Sensor has to be selected to continue");
                return;
            }

            HasResult = true;
            ErrorMessage = null;
            (Result as DetectOneWireResult).SelectedSensor = SelectedSensor;
        }
    }
}
