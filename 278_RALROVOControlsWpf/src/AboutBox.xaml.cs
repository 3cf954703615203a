using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using RALROVO.Core.Extensibility;
using System.Windows.Shapes;

namespace RALROVO.Controls.Wpf
{
	public partial class AboutBox : System.Windows.Window, ICommonDialog
    {
        /// <summary>
        /// Background brush for the bottom strip, made a dependency property so the XAML can bind
        /// to it; it defaults to WhiteSmoke.
        /// </summary>
        public System.Windows.Media.Brush BottomStripBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(BottomStripBackgroundProperty); }
            set { SetValue(BottomStripBackgroundProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty BottomStripBackgroundProperty =
           System.Windows.DependencyProperty.Register("BottomStripBackground", typeof(System.Windows.Media.Brush), typeof(AboutBox),
           new UIPropertyMetadata(Brushes.WhiteSmoke));

        /// <summary>
        /// Arbitrary content shown as the logo; the constructor replaces the null default with a
        /// filled Rectangle, so setting this afterwards swaps the logo.
        /// </summary>
        public object LogoContent
        {
            get { return this.GetValue(LogoContentProperty); }
            set { this.SetValue(LogoContentProperty, value); }
        }

        public static readonly DependencyProperty LogoContentProperty =
            DependencyProperty.Register("LogoContent", typeof(object), typeof(AboutBox), new PropertyMetadata(null));

        /// <summary>
        /// Extra content placed by the XAML; it stays null unless a caller sets it.
        /// </summary>
        public object OptionalContent
        {
            get { return this.GetValue(OptionalContentProperty); }
            set { this.SetValue(OptionalContentProperty, value); }
        }

        public static readonly DependencyProperty OptionalContentProperty =
            DependencyProperty.Register("OptionalContent", typeof(object), typeof(AboutBox), new UIPropertyMetadata(null));


        public string ProductName
        {
            get { return TextBlock_ProductName.Text; }
            // The window title is rebuilt from the localized About resource and the new name, so
            // setting ProductName after construction keeps the title and the heading in step; the
            // other setters change only their own element.
            set { TextBlock_ProductName.Text = value; this.Title = RALROVO.Controls.Wpf.Resources.AboutBox.About + " " + TextBlock_ProductName.Text; }
        }
        public string ProductSlogan
        {
            get { return TextBlock_ProductSlogan.Text; }
            set { TextBlock_ProductSlogan.Text = value; }
        }
        public string AssemblyTitle
        {
            get { return TextBlock_AssemblyTitle.Text; }
            set { TextBlock_AssemblyTitle.Text = value; }
        }
        public string AssemblyVersion
        {
            get { return TextBlock_AssemblyVersion.Text; }
            set { TextBlock_AssemblyVersion.Text = value; }
        }
        public string AssemblyCompany
        {
            get { return TextBlock_AssemblyCompany.Text; }
            set { TextBlock_AssemblyCompany.Text = value; }
        }
        public string AssemblyCopyright
        {
            get { return TextBlock_AssemblyCopyright.Text; }
            set { TextBlock_AssemblyCopyright.Text = value; }
        }
        public string AssemblyDescription
        {
            get { return TextBox_AssemblyDescription.Text; }
            set { TextBox_AssemblyDescription.Text = value; }
        }
        public string CompanyWWW
        {
            get { return TextBlock_CompanyWWW.Text; }
            set { TextBlock_CompanyWWW.Text = value; }
        }
        public string AnotherWWW
        {
            get { return TextBlock_AnotherWWW.Text; }
            set { TextBlock_AnotherWWW.Text = value; }
        }
        public string OptionalTextLeft
        {
            get { return TextBlock_OptionalTextLeft.Text; }
            set { TextBlock_OptionalTextLeft.Text = value; }
        }
        public string OptionalTextRight
        {
            get { return TextBlock_OptionalTextRight.Text; }
            set { TextBlock_OptionalTextRight.Text = value; }
        }

        public AboutBox()
        {
            this.InitializeComponent();
            // Each value is read by reflection on the entry assembly at this moment, not on the
            // assembly holding this control, so a host application sees its own product data.
            TextBlock_ProductName.Text = m_AssemblyProduct;
			TextBlock_AssemblyTitle.Text = m_AssemblyTitle;
			TextBlock_AssemblyVersion.Text = m_AssemblyVersion;
			TextBlock_AssemblyCompany.Text = m_AssemblyCompany;
			TextBlock_AssemblyCopyright.Text = m_AssemblyCopyright;
			TextBox_AssemblyDescription.Text = m_AssemblyDescription;
            this.Title = RALROVO.Controls.Wpf.Resources.AboutBox.About + " " + m_AssemblyProduct;
            // The logo is a Rectangle painted with a brush looked up in this window's resources;
            // the as cast leaves Fill null if that resource is not a Brush.
            Rectangle image = new Rectangle();
            image.Fill = this.Resources["JalmeDorLogo"] as Brush;
            LogoContent = image;
		}

        private string m_AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                    return "";
                else
                    return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        private string m_AssemblyTitle
		{
			get
			{
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if(attributes.Length != 0)
				{
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
				}
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().CodeBase);
			}
		}

		private string m_AssemblyVersion
		{
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
		}

		private string m_AssemblyCompany
		{
			get
			{
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                    return "";
                else
					return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}

		private string m_AssemblyCopyright
		{
			get
			{
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                    return "";
                else
					return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		private string m_AssemblyDescription
		{
			get
			{
				object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (attributes.Length == 0)
					return "";
				else
					return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

    	/// <summary>
    	/// Hands the displayed text to Process.Start, so whatever the CompanyWWW property was last
    	/// set to is what gets launched; the AnotherWWW handler below works the same way.
    	/// </summary>
    	private void TextBlock_CompanyWWW_MouseDown(object sender, MouseButtonEventArgs e)
		{
            Process.Start(TextBlock_CompanyWWW.Text);
		}

		private void TextBlock_AnotherWWW_MouseDown(object sender, MouseButtonEventArgs e)
		{
            Process.Start(TextBlock_AnotherWWW.Text);
		}

        #region ICommonDialog Members

        /// <summary>
        /// Explicit implementation that forwards to Window.ShowDialog, so the dialog is modal and
        /// returns its DialogResult.
        /// </summary>
        bool? ICommonDialog.ShowDialog()
        {
            return this.ShowDialog();
        }

        #endregion
    }
}
