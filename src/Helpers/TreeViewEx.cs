/*
 * TreeView whose top-level items must all be CountryModel instances, because the size handler
 * casts each item to that type while enumerating. The built-in SelectedItem is read-only, so
 * selection is mirrored into the settable SelectedItem_ property. A single click on an item that
 * has children selects it, toggles its expansion and scrolls it into view, and double-clicks are
 * swallowed. When the control's height drops to zero, every realized country collapses and a flag
 * resets. The next time the height exceeds one, the selected country is revealed once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Draberia.Model;

namespace Draberia.Helpers
{
    public class TreeViewEx : TreeView
    {
        #region Selected Item Dependency Property
        /// <summary>
        /// Has no change callback, and only the SelectedItemChanged handler writes to it, so
        /// setting it from a binding does not select anything in the tree.
        /// </summary>
        public static readonly DependencyProperty SelectedItem_Property =
            DependencyProperty.Register("SelectedItem_", typeof(object),
                typeof(TreeViewEx), new UIPropertyMetadata(null));
        #endregion

        /// <summary>
        /// Limits the reveal of the selected country to once per visible period; it is cleared only
        /// when the height returns to zero.
        /// </summary>
        bool _isAlreadyExpanded;

        public TreeViewEx()
        {
            SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(TreeView_SelectedItemChanged);
            PreviewMouseDown += new MouseButtonEventHandler(TreeView_PreviewMouseDown);
            SizeChanged += new SizeChangedEventHandler(TreeViewEx_SizeChanged);
        }

        private void TreeViewEx_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize;
            if (newSize.Height == 0)
            {
                foreach (CountryModel c in Items)
                {
                    // ContainerFromItem returns null for items whose containers are not generated
                    // yet, and those items are skipped.
                    var treeViewItem = ItemContainerGenerator.ContainerFromItem(c) as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        treeViewItem.IsExpanded = false;
                    }
                }

                _isAlreadyExpanded = false;
            }

            newSize = e.NewSize;
            // Heights of 0 and 1 are ignored. Because BringIntoView toggles expansion, the
            // selected country, which was collapsed while hidden, is expanded when the tree is
            // shown again.
            if (newSize.Height > 1 && !_isAlreadyExpanded)
            {
                _isAlreadyExpanded = true;

                foreach (CountryModel c in Items)
                {
                    if (c.IsSelected)
                    {
                        var treeViewItem = ItemContainerGenerator.ContainerFromItem(c) as TreeViewItem;
                        if (treeViewItem != null)
                        {
                            BringIntoView(treeViewItem);
                        }
                    }
                }
            }
        }

        public object SelectedItem_
        {
            get { return (object)GetValue(SelectedItem_Property); }
            set { SetValue(SelectedItem_Property, value); }
        }

        void TreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking double-clicks as handled keeps the default double-click expansion toggle
            // from undoing the toggle made on the first click.
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
                return;
            }
            // Matches the exact TreeViewItem type only, not subclasses, and gives null when no
            // ancestor matches, for example after a click outside any item.
            var treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

            // Leaf items are left to the default TreeView click handling.
            if (treeViewItem != null && treeViewItem.Items.Count > 0)
            {
                BringIntoView(treeViewItem);
            }
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null selection is not mirrored, so SelectedItem_ keeps the last non-null item.
            if (SelectedItem != null)
            {
                SetValue(SelectedItem_Property, SelectedItem);
            }
        }

        void BringIntoView(TreeViewItem treeViewItem)
        {
            treeViewItem.Focus();
            treeViewItem.IsSelected = true;
            // Toggles expansion, so a click on an expanded item collapses it.
            treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
            treeViewItem.BringIntoView();

            if (treeViewItem.IsExpanded)
            {
                // Estimates the expanded height by counting each child as tall as the item itself;
                // for an ActualHeight of 20 and 5 children, 20 + 100 gives a 120-unit rectangle.
                var height = treeViewItem.ActualHeight + (treeViewItem.ActualHeight * treeViewItem.Items.Count);
                var rect = new Rect(0, 0, treeViewItem.ActualWidth, height);

                treeViewItem.BringIntoView(rect);
            }
        }

        DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // The loop stops at the first exact type match or at the top of the visual tree, where
            // GetParent returns null.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }
    }
}
