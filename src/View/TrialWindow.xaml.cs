/*
 * Trial window that takes its view model from the DataContext set up by InitializeComponent, hands
 * that view model a reference back to the window, and listens on the default messenger. A close
 * attempt is cancelled unless the view model allows closing or reports activation, and a cancelled
 * close sends a notification instead. One incoming notification closes the window once activation
 * is reported. The hyperlink either sends a notification or opens its URI.
 */
using Evvavan.Resources;
using Evvavan.Model.Extensions;
using Evvavan.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Evvavan.View
{
	/// <summary>
	/// Interaction logic for TrialWindow.xaml
	/// </summary>
	public partial class TrialWindow : Window
	{
		private const string productUrl = "https://webshop.example/en/home/productgroup/13/";
		public TrialViewModel ViewModel { get; set; }

		public TrialWindow()
		{
			InitializeComponent();

            // This read must follow InitializeComponent, because the XAML assigns DataContext
            // there.
            var vm = (this.DataContext as TrialViewModel);

			if (vm != null)
			{
				this.ViewModel = vm;
				this.ViewModel.View = this;
			}

			this.Closing += TrialWindow_Closing;

			RegisterMessenger();
		}

		private void RegisterMessenger()
		{
			Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
		}

		private void MessageReceived(NotificationMessage message)
		{
			if (message.Notification == "d5b627ba-49d6-48d4-a5e2-2733a72e3e1c" && ViewModel.IsActivated)
			{
				this.Close();
			}
		}

		private void TrialWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ViewModel.AllowClosing)
				return;

			if (ViewModel.IsActivated)
				return;

			Messenger.Default.Send(new NotificationMessage(this, "d5b627ba-49d6-48d4-a5e2-2733a72e1e5f"));

			// Cancelling keeps the window open, so closing is handed over to whatever answers the
			// notification sent just above.
			e.Cancel = true;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			if (ViewModel.AllowActivationWindow)
			{
				Messenger.Default.Send(new NotificationMessage(this, "d5b627ba-49d6-48d4-a5e2-2733a72e3e1d"));
			}
			else
			{
				Process.Start(e.Uri.ToString());
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(productUrl);
		}
	}
}
