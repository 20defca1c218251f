/*
 * Queues work onto the WPF application's dispatcher from view models, user controls or windows.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evvavan.Model.Extensions
{
    public static class ViewModelExtensions
    {
        public static void Dispatch(this GalaSoft.MvvmLight.ViewModelBase viewModel, System.Action dispatch)
        {
            // The receiver is unused; BeginInvoke returns at once and later runs the action on the
            // UI thread at Send, the highest dispatcher priority.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, dispatch);
        }

        public static void Dispatch(this UserControl control, System.Action dispatch)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, dispatch);
        }

        public static void Dispatch(this Window control, System.Action dispatch)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, dispatch);
        }
    }
}
