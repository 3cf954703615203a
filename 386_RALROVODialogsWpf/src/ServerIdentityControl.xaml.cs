using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Dialogs.Wpf
{
    /// <summary>
    /// Interaction logic for ServerIdentityControl.xaml
    /// </summary>
    public partial class ServerIdentityControl : UserControl
    {
        #region properties

        //  ADDRESS
        public static readonly DependencyProperty AddressProperty =
            System.Windows.DependencyProperty.Register("Address", typeof(string), typeof(ServerIdentityControl),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = string.Empty,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = new PropertyChangedCallback(CheckErrors),
            });

        public string Address
        {
            get { return (string)this.GetValue(AddressProperty); }
            set { this.SetValue(AddressProperty, value); }
        }

        //  USERNAME
        public static readonly DependencyProperty UserNameProperty =
        System.Windows.DependencyProperty.Register("UserName", typeof(string), typeof(ServerIdentityControl),
        new FrameworkPropertyMetadata()
        {
            DefaultValue = string.Empty,
            BindsTwoWayByDefault = true,
            PropertyChangedCallback = new PropertyChangedCallback(CheckErrors),
        });

        public string UserName
        {
            get { return (string)this.GetValue(UserNameProperty); }
            set { this.SetValue(UserNameProperty, value); }
        }

        // PASSWORD
        public static readonly DependencyProperty PasswordProperty =
        System.Windows.DependencyProperty.Register("Password", typeof(string), typeof(ServerIdentityControl),
        new FrameworkPropertyMetadata()
        {
            DefaultValue = string.Empty,
            BindsTwoWayByDefault = true,
            PropertyChangedCallback = new PropertyChangedCallback(PasswordPropertyChanged),
        });

        public string Password
        {
            get { return (string)this.GetValue(PasswordProperty); }
            set { this.SetValue(PasswordProperty, value); }
        }


        // ERRORS
        public static readonly DependencyProperty ErrorsProperty =
                System.Windows.DependencyProperty.Register("Errors", typeof(bool), typeof(ServerIdentityControl),
                new FrameworkPropertyMetadata()
                {
                    DefaultValue = false,
                    BindsTwoWayByDefault = false,
                });

        public bool Errors
        {
            get { return (bool)this.GetValue(ErrorsProperty); }
            set { this.SetValue(ErrorsProperty, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// If Address, Username ... changed, this method gets called, so we can see if we have validation errors or not
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventSArgs</param>
        private static void CheckErrors(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is shared by Address and UserName, so it refreshes Errors whichever one
            // changed.
            ServerIdentityControl credentialsControl = d as ServerIdentityControl;
            if (credentialsControl == null) return;
            credentialsControl.Errors = credentialsControl.HasErrors();

        }

        /// <summary>
        /// If Password changes outside of this control, we have to update the PasswordBox of this control
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventSArgs</param>
        public static void PasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The comparison stops a feedback loop, since setting the PasswordBox raises
            // PasswordChanged, which writes Password back.
            if ((d as ServerIdentityControl).pbPassword.Password != (d as ServerIdentityControl).Password)
                (d as ServerIdentityControl).pbPassword.Password = (d as ServerIdentityControl).Password;
        }

        public ServerIdentityControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the info contained in this control
        /// </summary>
        public void ClearFields()
        {
            Address = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Checks if any validation errors where found
        /// </summary>
        /// <returns>bool: true if validation errors found</returns>
        public bool HasErrors()
        {
            bool hasError = false;
            // Only the address and user name boxes are checked; the password box has no
            // validation.
            if ((bool)tbUserName.GetValue(Validation.HasErrorProperty))
                hasError = true;
            if ((bool)tbURI.GetValue(Validation.HasErrorProperty))
                hasError = true;
            return hasError;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// We cannot in XAML bind between a Textbox and the password field of the PasswordBox control.
        /// Therefor we have to use this event & have to update the asociated controls
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void pbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be bound, so this handler carries the typed value to the
            // dependency property and its two-way binding.
            this.Password = pbPassword.Password;
        }
        #endregion
    }
}
