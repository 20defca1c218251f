/*
 * Wraps an IXbimViewModel node for data binding as a tree of view models whose children are built
 * on first access, with selection and expansion flags that raise PropertyChanged. It also keeps a
 * three-state check value. Setting IsChecked pushes a definite value down to all descendants. Each
 * parent then recomputes its own state from its children: all alike gives that value, and a mix
 * gives null. InitialiseExclusions seeds these check states from a list of entity labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xbim.Ifc.ViewModels;

namespace Evvavan.Model.Xbim {
    public class XbimElementViewModel : INotifyPropertyChanged {

        //variables to track whether it is checked, selected or expanded
        bool? isChecked;
        bool selected;
        bool isExpanded;

        /// <summary>
        /// Children and InitialiseExclusions both dereference this field, so it must be non-null
        /// before either is used.
        /// </summary>
        IXbimViewModel element;
        public event PropertyChangedEventHandler PropertyChanged;

        public IXbimViewModel Element {
            get { return element; }
            set {
                element = value;
            }
        }
        List<XbimElementViewModel> children;
        XbimElementViewModel parent;


        public XbimElementViewModel Parent { get => parent; set => parent = value; }

        /// <summary>
        /// A new node starts expanded with IsChecked null; its children stay unbuilt until Children
        /// is first read.
        /// </summary>
        public XbimElementViewModel(IXbimViewModel element) {
            Element = element;
            IsExpanded = true;
        }

        /// <summary>
        /// The first read builds this level from element.Children, and assigning null here causes a
        /// rebuild on the next read.
        /// </summary>
        public List<XbimElementViewModel> Children {
            get {
                if (this.children == null)
                    ExpandChildren();
                return this.children;
            }
            set {
                this.children = value;
            }
        }

        public bool IsInitiallySelected { get; private set; }
        public string Name => element?.Name;
        public bool Selected {
            get {
                return this.selected;
            }
            set {
                this.selected = value;
                this.OnPropertyChanged("Selected");
            }
        }

        public bool IsExpanded {
            get { return this.isExpanded; }
            set {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        public bool? IsChecked {
            get { return this.isChecked; }
            set {

                this.SetIsChecked(value, true, true);
            }
        }

        /// <summary>
        /// Because this reads Children, a node whose children were never built first builds them
        /// from element and then appends the new child.
        /// </summary>
        public void AddChild(XbimElementViewModel child) {
            child.Parent = this;
            this.Children.Add(child);
        }

        private void ExpandChildren() {
            this.children = new List<XbimElementViewModel>();
            foreach (var child in element.Children)
                this.AddChild(new XbimElementViewModel(child));
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent) {
            // This check ends the propagation, because a node that is set to the value it already
            // holds does nothing. Children are updated with updateParent false, so this node's
            // parent is verified only once. A null value is never pushed down.
            if (value != isChecked) {
                isChecked = value;
                if (updateChildren && isChecked.HasValue)
                    this.Children.ForEach(c => c.SetIsChecked(this.IsChecked, true, false));
                if (updateParent && parent != null)
                    this.parent.VerifyCheckState();
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Examples: children true, true, false give null; all true give true; no children leave
        /// null. updateChildren is false so the children's mixed states are not overwritten.
        /// </summary>
        private void VerifyCheckState() {
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i) {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current) {
                    state = null;
                    break;
                }
            }
            this.SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Walks the whole tree, building every level, and points each child's parent back at its
        /// container.
        /// </summary>
        private void Initialize() {
            foreach (var child in Children) {
                child.parent = this;
                child.Initialize();
            }
        }

        private void OnPropertyChanged(string prop) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// An excluded node becomes false, which also unchecks its subtree, and its children are
        /// not visited. An included node becomes true and pushes true downward first. The recursion
        /// then flips excluded descendants to false, and their ancestors recompute to null.
        /// </summary>
        public void InitialiseExclusions(List<int> excludedLabels) {
            if (excludedLabels.Contains(element.EntityLabel)) {
                IsChecked = false;
                return;
            } else {
                IsChecked = true;
                foreach (var child in Children)
                    child.InitialiseExclusions(excludedLabels);
            }
        }
    }
}
