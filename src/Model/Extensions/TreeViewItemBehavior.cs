/*
 * Adds an attached bool property to tree view items that scrolls an item into view when the
 * property turns true. Requests are debounced: after one item is brought into view, further
 * requests are ignored until a 500 ms timer fires and clears the flag. The static start and end
 * events bracket each scroll that does happen.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Evvavan.Model.Extensions
{
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty = DependencyProperty.RegisterAttached("BringIntoViewWhenSelected", typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));
        public static bool GetBringIntoViewWhenSelected(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(BringIntoViewWhenSelectedProperty);
        }

        public static void SetBringIntoViewWhenSelected(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(BringIntoViewWhenSelectedProperty, value);
        }

        public static event EventHandler BringIntoViewStarted;

        public static event EventHandler BringIntoViewEnded;

        static bool debounceActive = false;
        static object debounceLock = new object();
        private static Timer debounceTimer;
        /// <summary>
        /// Quiet period in milliseconds, the unit System.Timers.Timer takes.
        /// </summary>
        const double debounce = 500;

        static void OnBringIntoViewWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var item = depObj as TreeViewItem;
            if (item == null)
                return;

            if (!(e.NewValue is bool))
                return;

            // Only a change to true acts; setting the property to false does nothing.
            if ((bool)e.NewValue)
            {
                lock (debounceLock)
                {
                    if (debounceActive)
                        return;

                    // Both events are raised inside the lock on the calling thread, so handlers
                    // run while the debounce state is held.
                    BringIntoViewStarted?.Invoke(item, EventArgs.Empty);
                    item.BringIntoView();

                    debounceActive = true;
                    if (debounceTimer == null)
                    {
                        debounceTimer = new Timer(debounce);
                        debounceTimer.Elapsed += OnDebounceTimerElapsed;
                        debounceTimer.Start();
                    }

                    BringIntoViewEnded?.Invoke(item, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and disposes the timer after its first tick so it does not
        /// repeat, letting the next request create a fresh one.
        /// </summary>
        private static void OnDebounceTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (debounceLock)
            {
                debounceActive = false;
                if (debounceTimer != null)
                {
                    debounceTimer.Dispose();
                    debounceTimer = null;
                }
            }
        }
    }
}
