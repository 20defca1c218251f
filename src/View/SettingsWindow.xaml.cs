using Evvavan.Model;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(NotificationMessage message)
        {
            // Ok and Cancel of SettingsViewModel both send CloseSettingsInitiated.
            if (message.Notification == MessagingConstants.CloseSettingsInitiated) { this.Close(); }
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }
    }
}
