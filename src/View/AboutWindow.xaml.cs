using Evvavan.Dependencies;
using Evvavan.Resources;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        private ILingManager lingManager;

        public AboutWindow()
        {
            InitializeComponent();

            // GetInstance throws if ILingManager was not registered before this window is
            // constructed.
            lingManager = SimpleIoc.Default.GetInstance<ILingManager>();

            // Set values
            ProgramVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Copyright.Text = string.Format("Copyright ©{0} Example Engineering", DateTime.Now.Year);

            if (lingManager.IsActivated)
            {
                Brand.Text = lang.Brand;
                ActivationDate.Text = lingManager.LastActivationDate.ToString();

                ActivatedPanel.Visibility = Visibility.Visible;
                this.Height = 305;
            }
            else
            {
                Brand.Text = lang.BrandTrial;
                TrialPanel.Visibility = Visibility.Visible;
                // The trial layout needs 30 more pixels than the activated one (335 versus 305).
                this.Height = 335;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
