/*
 * Closes this window when a NotificationMessage carrying ActivationWindowCloseInitiated arrives
 * through the default MVVM Light messenger, so other code can close it without holding a
 * reference. The constructor registers for these messages after InitializeComponent, and any other
 * notification is ignored.
 */
using Evvavan.Model;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace Evvavan.View
{
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    public partial class ActivationWindow : Window
    {
        public ActivationWindow()
        {
            InitializeComponent();

            RegisterMessenger();
        }

        private void RegisterMessenger()
        {
            Messenger.Default.Register<NotificationMessage>(this, MessageReceived);
        }

        private void MessageReceived(NotificationMessage message)
        {
            if (message.Notification == MessagingConstants.ActivationWindowCloseInitiated) { this.Close(); }
        }
    }
}
