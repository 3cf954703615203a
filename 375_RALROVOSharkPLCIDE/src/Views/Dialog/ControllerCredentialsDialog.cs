/*
 * Collects the username and password for attaching to a controller and writes both straight into
 * the shared AttachControllerDialogResult. The password is held only in a WPF PasswordBox that the
 * view hands in. Its PasswordChanged event, like the Username setter, calls UpdateResult, which
 * copies both values into the result and turns HasResult on once a username is present. Disposal
 * removes the event handler and drops the box.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ControllerCredentialsDialog : DialogLogicBase<ControllerOperationResultBase>
    {
        #region Fields

        private string m_Username;
        private PasswordBox m_PasswordBox;

        /// <summary>
        /// Initial hint text shown next to the fields. It can be replaced through HintMessage.
        /// </summary>
        private string m_HintMessage = GT._("Default values are admin/rw");

        #endregion

        #region Properties

        public string HintMessage
        {
            get => m_HintMessage;
            set => ChangeProperty(ref m_HintMessage, value);
        }

        public string ErrorMessage => "";

        /// <summary>
        /// Every edit is pushed into the result at once, so no separate commit step is needed when
        /// the dialog closes.
        /// </summary>
        public string Username
        {
            get => m_Username;
            set
            {
                ChangeProperty(ref m_Username, value);
                UpdateResult();
            }
        }

        /// <summary>
        /// Reads from and writes to the attached PasswordBox. Before a box is attached, reads give
        /// null and writes are ignored, with no change notification.
        /// </summary>
        public string Password
        {
            get => m_PasswordBox?.Password;
            set
            {
                if (m_PasswordBox != null)
                {
                    m_PasswordBox.Password = value;
                    RaisePropertyChanged(nameof(Password));
                    UpdateResult();
                }
            }
        }

        /// <summary>
        /// The setter moves the PasswordChanged subscription from the old box to the new one, so
        /// only one box ever updates the result. It also seeds the new box with the password
        /// already stored in the result.
        /// </summary>
        public PasswordBox PasswordBox
        {
            get => m_PasswordBox;
            set
            {
                if (m_PasswordBox != null) m_PasswordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;

                m_PasswordBox = value;

                if (m_PasswordBox != null)
                {
                    m_PasswordBox.Password = (Result as AttachControllerDialogResult).Password;
                    m_PasswordBox.PasswordChanged += OnPasswordBoxPasswordChanged;
                }
            }
        }

        #endregion

        #region Constructors

        public ControllerCredentialsDialog(ControllerOperationResultBase result)
        {
            Result = result;

            if (result is AttachControllerDialogResult attachControllerResult)
            {
                m_Username = attachControllerResult.Username;
            }

            // The dialog can be confirmed right away when the result already carries a username.
            HasResult = !string.IsNullOrEmpty(m_Username);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only a non-empty username makes the result available. An empty password is accepted.
        /// </summary>
        private void UpdateResult()
        {
            if (Result is AttachControllerDialogResult attachControllerResult)
            {
                attachControllerResult.Username = m_Username;
                attachControllerResult.Password = m_PasswordBox?.Password;
            }

            HasResult = !string.IsNullOrEmpty(m_Username);
        }

        private void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs args)
        {
            UpdateResult();
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();

            if (m_PasswordBox != null) m_PasswordBox.PasswordChanged -= OnPasswordBoxPasswordChanged;

            m_PasswordBox = null;
        }

        #endregion
    }
}
