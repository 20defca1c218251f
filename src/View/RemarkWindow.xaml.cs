using System.Windows;

namespace Evvavan.View
{
    /// <summary>
    /// Asks for the text of a new remark; DialogResult is true once a non-empty text was accepted.
    /// </summary>
    public partial class RemarkWindow : Window
    {
        public RemarkWindow()
        {
            InitializeComponent();
        }

        public string Remark => this.RemarkText.Text.Trim();

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.Remark))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Evvavan.Resources.lang.CommentViewerEmptyComment, Evvavan.Resources.lang.CommentViewerEmptyCommentTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.DialogResult = true;
        }
    }
}
