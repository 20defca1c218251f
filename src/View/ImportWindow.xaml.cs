using Evvavan.Model;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow : Window
    {
        public ImportWindow()
        {
            InitializeComponent();

            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(NotificationMessage message)
        {
            // Ok (after a valid import) and Cancel of ImportViewModel both send CloseImportInitiated.
            if (message.Notification == MessagingConstants.CloseImportInitiated) { this.Close(); }
        }

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }
    }
}
