using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Evvavan.Model.Xbim
{
    /// <summary>
    /// Check box tree node for the view configuration; Tag is the shown object, and its children
    /// come from Tag when it is an ITreeElement, created on first read.
    /// </summary>
    public class ObjectViewModel : INotifyPropertyChanged
    {
        private List<ObjectViewModel> children;
        private bool? isChecked;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; set; }

        public string Header => Tag?.ToString();

        /// <summary>
        /// New children take this node's check state.
        /// </summary>
        public List<ObjectViewModel> Children
        {
            get
            {
                if (children == null)
                {
                    children = (Tag as ITreeElement)?.GetChildren().ToList() ?? new List<ObjectViewModel>();
                    children.ForEach(c => c.IsChecked = isChecked);
                }
                return children;
            }
        }

        /// <summary>
        /// Checking or unchecking a node does the same to the children already created.
        /// </summary>
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                if (value.HasValue)
                {
                    children?.ForEach(c => c.IsChecked = value);
                }
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
