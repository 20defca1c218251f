/*
 * Holds a list of property items and compares two containers by the hash codes of their items,
 * ignoring the order of the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvavan.Model.Xbim
{
    public class PropertyItemContainer
    {
        public List<PropertyItem> Items { get; set; }

        public int Count
        {
            get { return Items.Count; }
        }

        public PropertyItemContainer()
        {
            this.Items = new List<PropertyItem>();
        }

        public void Add(PropertyItem item)
        {
            Items.Add(item);
        }

        public override bool Equals(object obj)
        {
            PropertyItemContainer other = obj as PropertyItemContainer;
            if (other == null) return base.Equals(obj);
            // Containers are equal when their item counts match and every hash in this container
            // also appears in the other; repeats are not counted, so hashes {1,1,2} and {1,2,2}
            // compare equal.
            List<int> thisHs = Items.Select(s => s.GetHashCode()).ToList();
            List<int> otherHs = other.Items.Select(s => s.GetHashCode()).ToList();
            if (thisHs.Count != otherHs.Count) return false;
            else {
                foreach (int h in thisHs) {
                    if (!otherHs.Contains(h)) return false;
                }
                return true;
            }
        }
    }
}
