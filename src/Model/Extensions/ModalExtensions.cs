/*
 * Provides modal progress windows for long-running work. GetModal only builds a ProgressWindow
 * owned by the main window with fixed text, optionally refusing user close requests, and leaves
 * showing and closing it to the caller. DoWorkWithModal ties a BackgroundWorker to such a window:
 * the worker starts once the window has loaded, progress reports update its text, completion
 * closes it, and closing it while work runs requests cancellation. Because ShowDialog blocks,
 * DoWorkWithModal returns only after the window has closed.
 */
using Evvavan.View;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace Evvavan.Model.Extensions
{
    internal static class ModalExtensions
    {
        internal static ProgressWindow GetModal(string workText, bool preventClosing = false)
        {
            ProgressWindow splash = new ProgressWindow
            {
                Owner = Application.Current.MainWindow,
                ProgressText =
                {
                    Text = workText
                }
            };


            // Only the user's close (the close button, Alt+F4, the system menu) is refused, so the
            // caller can still close the window with Close().
            splash.SourceInitialized += delegate (object s, EventArgs initArgs)
            {
                // The hook is installed in SourceInitialized because the window handle exists only
                // from then on. It is installed even when preventClosing is false, and in that
                // case every message passes through.
                HwndSource.FromHwnd(new WindowInteropHelper(splash).Handle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // WM_SYSCOMMAND with SC_CLOSE
                    if (preventClosing && msg == 0x0112 && (wParam.ToInt64() & 0xFFF0) == 0xF060)
                    {
                        handled = true;
                    }
                    return IntPtr.Zero;
                });
            };

            return splash;
        }


        internal static void DoWorkWithModal(this BackgroundWorker bw, bool translateFromEnglish = false, bool preventClosing = false)
        {
            ProgressWindow splash = new ProgressWindow
            {
                Owner = Application.Current.MainWindow
            };
            // Handlers are attached and the worker is started inside Loaded, so no progress update
            // reaches a window that is not yet shown.
            splash.Loaded += delegate (object _, RoutedEventArgs args)
            {
                //handlujeme po dokončení práce
                bw.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs workerArgs)
                {
                    splash.Close();
                };
                bw.ProgressChanged += delegate (object s, ProgressChangedEventArgs progressArgs)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action) (() =>
                    {
                        // UserState must be a string or null, since it is cast directly, and
                        // percentages outside 0..100 leave the text unchanged. Example: state
                        // "Loading" at 42 shows "Loading (42%)", and at 0 shows just "Loading".
                        if (progressArgs.ProgressPercentage >= 0 && progressArgs.ProgressPercentage <= 100)
                        {
                            string text = (string)progressArgs.UserState;
                            if (translateFromEnglish)
                            {
                                text = text.GetKeyForEnglishValue() //nejdříve dostaneme to co se hodnota měla jmenovat v resource pakliže nepřeložena
                                    .TranslateFromEnglish(); //přeložíme
                            }

                            if (progressArgs.ProgressPercentage == 0)
                            {
                                splash.ProgressText.Text = text ?? "";
                            }
                            else
                            {
                                splash.ProgressText.Text = string.Format("{0} ({1}%)", text, progressArgs.ProgressPercentage);
                            }
                        }
                    }));

                };

                bw.RunWorkerAsync();
            };

            //handlujeme co v případě že se preruší okno ale práca stále běží
            splash.Closing += delegate (object s, CancelEventArgs closeArgs)
            {
                // Only a busy worker is cancelled, and CancelAsync requires the worker to support
                // cancellation. With preventClosing, the window stays open until
                // RunWorkerCompleted closes it; IsBusy is false by then, so that close goes
                // through.
                if (bw.IsBusy)
                {
                    if (preventClosing)
                    {
                        closeArgs.Cancel = true;
                    }
                    bw.CancelAsync();
                }
            };


            // Blocks until the window is closed.
            splash.ShowDialog();
        }
    }
}
