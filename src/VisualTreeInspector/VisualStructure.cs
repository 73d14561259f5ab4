/*
 * Captures a snapshot of a visual tree, where each node records an element's name, type, hash
 * code, public property values and item count. Each node recurses into the element's visual
 * children. The constructor does all the work by calling BuildTree, which builds a child node for
 * every child VisualTreeHelper returns, except nulls and Inspector instances. Property wraps one
 * reflected property together with the value it held when read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SilverlightSnoop;

namespace VisualTreeInspector {
    public class VisualStructure {
        /// <summary>
        /// Counts all descendants: each child adds one plus its own total, so a node with two
        /// children that each have one child gives 2 + 1 + 1 = 4.
        /// </summary>
        public int TotalChildren {
            get {
                int ret = 0;
                foreach (var child in Children) {
                    ret++;
                    ret += child.TotalChildren;
                }
                return ret;
            }
        }
        /// <summary>
        /// Counts direct children only.
        /// </summary>
        public int LocalChildren {
            get {
                return Children.Count;
            }
        }
        private ObservableCollection<VisualStructure> _Children = new ObservableCollection<VisualStructure>();
        private List<Property> _Properties = new List<Property>();

        public VisualStructure(DependencyObject elem) {
            BuildTree(elem);
        }

        public ObservableCollection<VisualStructure> Children {
            get {
                return _Children;
            }
        }
        private int _TotalItems;
        /// <summary>
        /// Item count of an ItemsControl; zero for other elements, or when the walk throws before
        /// the count is set.
        /// </summary>
        public int TotalItems {
            get {
                return _TotalItems;
            }
        }
        private int _HashCode;
        /// <summary>
        /// Hash code the element had when this node was built; it is not refreshed later.
        /// </summary>
        public int HashCode {
            get { return _HashCode; }
        }
        private string _Name;
        public string Name {
            get {
                return _Name;
            }
        }
        /// <summary>
        /// A null Name and an empty Name both become "No Name", so Name is never null or empty
        /// after construction.
        /// </summary>
        void GetNameOfObject(DependencyObject elem) {
            var name = elem.GetValue(FrameworkElement.NameProperty);
            if (name != null)
                if (!name.ToString().Equals(string.Empty))
                    _Name = name.ToString();
                else
                    _Name = "No Name";
            else
                _Name = "No Name";
        }
        private string _Type;
        public string Type {
            get {
                return _Type;
            }
        }
        void BuildTree(DependencyObject elem) {
            GetNameOfObject(elem);
            // Properties are read before the try block, so they are kept even if the child walk
            // below throws.
            foreach (PropertyInfo prop in elem.GetType().GetProperties()) {
                Properties.Add(new Property(prop, elem));
            }
            _Type = elem.GetType().FullName;
            _HashCode = elem.GetHashCode();
            // Any exception here is swallowed, which keeps the children added so far and leaves
            // the item count wherever it got.
            try {
                int count = VisualTreeHelper.GetChildrenCount(elem);
                if (count > 0) {
                    for (int childnum = 0; childnum < count; childnum++) {
                        DependencyObject child = VisualTreeHelper.GetChild(elem, childnum);
                        // Skipping an Inspector also leaves out its whole subtree.
                        if (child == null || child is Inspector)
                            continue;
                        Children.Add(new VisualStructure(child));
                    }
                }
                // When ItemsSource is bound it is counted by enumeration; Items.Count is used only
                // when no source is set.
                if (elem is ItemsControl) {
                    ItemsControl items = elem as ItemsControl;
                    var coll= items.ItemsSource;
                    int i = 0;
                    if (coll != null) {
                        foreach (var item in coll) {
                            i++;
                        }
                        _TotalItems = i;
                    } else {
                        _TotalItems = items.Items.Count;
                    }
                } else {
                    _TotalItems = 0;
                }
            } catch (Exception) {
            }
        }

        public List<Property> Properties {
            get { return _Properties; }
        }
    }
    public class Property {
        private object _Value;
        private string _Name;
        private Type _Type;
        /// <summary>
        /// Setting Value replaces only the stored value; nothing is written back to the element.
        /// </summary>
        public object Value {
            get {
                return _Value;
            }
            set {
                _Value = value;
            }
        }
        public string Name {
            get {
                return _Name;
            }
            set {
                _Name = value;
            }
        }
        public Type Type {
            get {
                return _Type;
            }
            set {
                _Type = value;
            }
        }
        object _orig;
        public Property(PropertyInfo property, object orig) {
            // Name and Type come from the PropertyInfo alone, so they are set even when reading
            // the value fails.
            Name = property.Name;
            Type = property.PropertyType;
            // An indexer, a write-only property or a getter that throws leaves the value null, so
            // the element still gets its node.
            try {
                Value = property.GetValue(orig, null);
            } catch (Exception) {
            }
            _prop=property;
            _orig=orig;
        }

        PropertyInfo _prop;
    }
}
