/*
 * Depth-first helpers over IGenericTreeItem trees, where each item holds an optional Node value, a
 * Children collection and a Parent link. Iterate, Find and Flatten walk downward in pre-order: an
 * item's own Node comes before its children, and children are visited in collection order.
 * FindParent and FindRoot walk upward through Parent instead. A null Node is skipped but its
 * children are still visited, and a null Children collection ends that branch. AddChild keeps
 * Parent consistent with Children, which the upward walks rely on.
 */
using System;
using System.Collections.Generic;
using Evvavan.Model.Tree;

namespace Evvavan.Model.Extensions
{
    public static class GenericTreeExtensions
    {
        /// <summary>
        /// Recursion depth equals the tree height, and a null item is a no-op.
        /// </summary>
        public static void Iterate<E>(this IGenericTreeItem<E> currentItem, Action<E> iterative)
        {
            if (currentItem != null)
            {
                if (currentItem.Node != null)
                {
                    iterative(currentItem.Node);
                }

                if (currentItem.Children != null)
                {
                    foreach (var child in currentItem.Children)
                    {
                        child.Iterate(iterative);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item in pre-order whose Node satisfies the predicate. A matching
        /// ancestor therefore wins over a matching descendant, and an earlier sibling subtree wins
        /// over a later one. Returns null when nothing matches or the item is null.
        /// </summary>
        public static IGenericTreeItem<E> Find<E>(this IGenericTreeItem<E> currentItem, Func<E, bool> predicate)
        {
            if (currentItem != null)
            {
                if (currentItem.Node != null)
                {
                    if (predicate(currentItem.Node))
                    {
                        return currentItem;
                    }
                }

                if (currentItem.Children != null)
                {
                    foreach (var child in currentItem.Children)
                    {
                        var result = Find(child, predicate);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the item itself first, then its ancestors nearest-first, so the closest match
        /// upward is returned. Siblings and descendants are never examined.
        /// </summary>
        public static IGenericTreeItem<E> FindParent<E>(this IGenericTreeItem<E> currentItem, Func<E, bool> predicate)
        {
            if (currentItem != null)
            {
                if (currentItem.Node != null)
                {
                    if (predicate(currentItem.Node))
                    {
                        return currentItem;
                    }
                }

                if (currentItem.Parent != null)
                {
                    var result = FindParent(currentItem.Parent, predicate);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs Parent links until it reaches an item without a parent, so a parentless item is
        /// its own root.
        /// </summary>
        public static IGenericTreeItem<E> FindRoot<E>(this IGenericTreeItem<E> currentItem)
        {
            if (currentItem != null)
            {
                if (currentItem.Parent == null)
                {
                    return currentItem;
                }

                var result = FindRoot(currentItem.Parent);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }


        /// <summary>
        /// Vrací všechny úrovně stromu jako seznam
        /// </summary>
        public static IEnumerable<E> Flatten<E>(this IGenericTreeItem<E> currentItem)
        {
            // As an iterator, nothing runs until enumeration, and the tree is read as it stands at
            // that moment. Each nested level re-yields the values produced by its child's Flatten.
            if (currentItem != null)
            {
                if (currentItem.Node != null)
                {
                    yield return currentItem.Node;
                }

                if (currentItem.Children != null)
                {

                    foreach (var child in currentItem.Children)
                    {
                        foreach (var x in child.Flatten())
                        {
                            yield return x;
                        }
                    }
                }
            }
        }


        public static void AddChild<E>(this IGenericTreeItem<E> currentItem, IGenericTreeItem<E> newItem)
        {
            // Parent is set before the item joins Children, and Children must be non-null. An item
            // that already had another parent also stays in that parent's Children.
            newItem.Parent = currentItem;
            currentItem.Children.Add(newItem);
        }
    }
}
