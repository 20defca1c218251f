using Evvavan.Model.Configuration;
using Evvavan.Model.Project;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Evvavan.View
{
    /// <summary>
    /// Menu item whose children come from ItemsSource. A click on a child raises ItemClicked with the
    /// child MenuItem as sender (its DataContext is the item) and the item's key: the Key of a
    /// pair, the path of a recent file or the name of a branch.
    /// </summary>
    public class ItemsMenu : MenuItem
    {
        public event EventHandler<string> ItemClicked;

        public ItemsMenu()
        {
            this.AddHandler(ClickEvent, new RoutedEventHandler(this.OnItemClick));
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            // Click bubbles, so only the containers generated for this menu's own items count.
            var item = e.OriginalSource as MenuItem;
            if (item == null || ItemsControlFromItemContainer(item) != this)
            {
                return;
            }

            var data = item.DataContext;
            var key = data is KeyValuePair<string, string> pair ? pair.Key
                : data is RecentFile recentFile ? recentFile.FilePath
                : (data as EvvavanProjectItem)?.Metadata?.Name;
            this.ItemClicked?.Invoke(item, key);
        }
    }
}
