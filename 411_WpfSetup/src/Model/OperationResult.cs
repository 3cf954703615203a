/*
 * Bindable result of a setup step, carrying a success flag, a message, a severity and a step type
 * that selects the UI view. Predefined results are kept as private static templates. Every public
 * accessor returns a fresh shallow copy, so a caller can change the Message or OperationName of
 * its copy without altering the template or any other caller's result.
 */
using System;
using WpfSetup.Helpers;

namespace WpfSetup.Model
{
    public class OperationResult : PropertyChangedNotifierBase, ICloneable
    {
        /// <summary>
        /// Message, Result and OperationName raise change notifications when set;
        /// OperationResultSeverity and ActionStepType do not raise one.
        /// </summary>
        private string _Message;

        /// <summary>
        /// Text with operatation results or cause of failure.
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        private bool _Result;

        /// <summary>
        /// Result of the operation.
        /// </summary>
        public bool Result
        {
            get { return _Result; }
            set { _Result = value;
                RaisePropertyChanged(nameof(Result));
            }
        }

        private OperationResultSeverity _OperationResultSeverity;

        /// <summary>
        /// Defines Severity level of result status. 
        /// </summary>
        public OperationResultSeverity OperationResultSeverity
        {
            get { return _OperationResultSeverity; }
            set { _OperationResultSeverity = value; }
        }

        private ActionStepType _ActionStepType;

        /// <summary>
        /// UI Indicator: Defines UI view. 
        /// </summary>
        public ActionStepType ActionStepType
        {
            get { return _ActionStepType; }
            set { _ActionStepType = value; }
        }

        private string _OperationName;

        /// <summary>
        /// Name of operation which produced this result.
        /// Internal use only.
        /// </summary>
        public string OperationName
        {
            get { return _OperationName; }
            set { _OperationName = value;
                RaisePropertyChanged(nameof(OperationName));
                }
        }

        #region Generic results

        /// <summary>
        /// Every template here is built with an empty operation name and the default NotSet step
        /// type unless one is given.
        /// </summary>
        private static readonly OperationResult _ResultOK =
            new OperationResult(string.Empty, true, "Success", OperationResultSeverity.Success);

        public static OperationResult ResultOK
        {
            get
            {
                // Returns a clone rather than the template itself, so edits to the returned object
                // never reach _ResultOK.
                return _ResultOK.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultCannotStartService =
            new OperationResult(string.Empty, false, "Service is installed, but cannot be started.", OperationResultSeverity.Error);

        public static OperationResult ResultCannotStartService
        {
            get
            {
                return _ResultCannotStartService.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultCannotGenerateConfiguration =
            new OperationResult(string.Empty, false, "Configuration generation error.", OperationResultSeverity.Error);

        public static OperationResult ResultCannotGenerateConfiguration
        {
            get
            {
                return _ResultCannotGenerateConfiguration.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultServiceNotRemoved =
            new OperationResult(string.Empty, false, "Service was not removed correctly.", OperationResultSeverity.Warning);

        public static OperationResult ResultServiceNotRemoved
        {
            get
            {
                return _ResultServiceNotRemoved.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultCannotRemoveIISSite =
            new OperationResult(string.Empty, false, "Cannot remove Website from IIS.", OperationResultSeverity.Warning);

        public static OperationResult ResultCannotRemoveIISSite
        {
            get
            {
                return _ResultCannotRemoveIISSite.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultCannotStopIISSite =
            new OperationResult(string.Empty, false, "Cannot stop existing Site from IIS.", OperationResultSeverity.Warning);

        public static OperationResult ResultCannotStopIISSite
        {
            get
            {
                return _ResultCannotStopIISSite.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultSetupIISSiteFailed =
            new OperationResult(string.Empty, false, "IIS Website setup failed.", OperationResultSeverity.Warning);

        public static OperationResult ResultSetupIISSiteFailed
        {
            get
            {
                return _ResultSetupIISSiteFailed.Clone() as OperationResult;
            }
        }

        private static readonly OperationResult _ResultGenericError =
            new OperationResult(string.Empty, false, "Generic error", OperationResultSeverity.Error);

        public static OperationResult ResultGenericError
        {
            get { return _ResultGenericError.Clone() as OperationResult; }
        }

        #endregion

        #region Backup results

        /// <summary>
        /// The prepared and in-progress backup results carry Result false with NotSet severity;
        /// only the in-progress result sets a step type, BackupRunning.
        /// </summary>
        private static readonly OperationResult _ResultBackupPrepared =
            new OperationResult(string.Empty, false, "Backup prepared.", OperationResultSeverity.NotSet);

        public static OperationResult ResultBackupPrepared
        {
            get { return _ResultBackupPrepared.Clone() as OperationResult; }
        }

        private static readonly OperationResult _ResultBackupInProgress =
            new OperationResult(string.Empty, false, "Backup in progress.", OperationResultSeverity.NotSet, ActionStepType.BackupRunning);

        public static OperationResult ResultBackupInProgress
        {
            get { return _ResultBackupInProgress.Clone() as OperationResult; }
        }

        /// <summary>
        /// The finished backup results each set a BackupComplete, BackupWarning or BackupError step
        /// type that matches their severity.
        /// </summary>
        private static readonly OperationResult _ResultBackupComplete =
            new OperationResult(string.Empty, true, "Backup complete.", OperationResultSeverity.Success, ActionStepType.BackupComplete);

        public static OperationResult ResultBackupComplete
        {
            get { return _ResultBackupComplete.Clone() as OperationResult; }
        }

        private static readonly OperationResult _ResultBackupWarning =
            new OperationResult(string.Empty, true, "Backup completed with warning.", OperationResultSeverity.Warning, ActionStepType.BackupWarning);

        public static OperationResult ResultBackupWarning
        {
            get { return _ResultBackupWarning.Clone() as OperationResult; }
        }

        private static readonly OperationResult _ResultBackupError =
            new OperationResult(string.Empty, true, "Backup cannot be completed.", OperationResultSeverity.Error, ActionStepType.BackupError);

        public static OperationResult ResultBackupError
        {
            get { return _ResultBackupError.Clone() as OperationResult; }
        }

        #endregion

        /// <summary>
        /// All five values go through the property setters, so the notifying ones already raise
        /// change events during construction; actionStepType defaults to NotSet.
        /// </summary>
        public OperationResult(string operationName, bool result, string message, OperationResultSeverity operationResultSeverity,
            ActionStepType actionStepType = ActionStepType.NotSet)
        {
            OperationName = operationName;
            Message = message;
            Result = result;
            OperationResultSeverity = operationResultSeverity;
            ActionStepType = actionStepType;
        }

        public override string ToString()
        {
            // Arguments are ordered as Result, severity, message: ResultOK prints "True | Success
            // - Success" and ResultCannotStartService prints "False | Error - Service is
            // installed, but cannot be started."
            return string.Format("{0} | {2} - {1}", Result, Message, OperationResultSeverity);
        }

        /// <summary>
        /// MemberwiseClone copies the fields one by one; the data fields declared in this class are
        /// strings, a bool and enums, so the copy needs no deeper cloning for them.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Typed entry point that goes through the explicit ICloneable implementation and casts
        /// back; every static accessor above calls it.
        /// </summary>
        public OperationResult Clone()
        {
            return ((ICloneable)this).Clone() as OperationResult;
        }
    }
}
