/*
 * Code-behind for the clipboard view that keeps quick slots saved, turns key presses into macro
 * key codes and lets history entries be dragged onto quick slots. Edits and drops reach storage
 * only through ClipboardViewModel.SaveSlots, and only when the view's DataContext is that view
 * model. A left press on the history list stores the pointer position; a later move with the
 * button still held, past the system drag distance, starts a copy drag of the ClipboardItem under
 * the pointer. Quick slots accept only that data type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using sidekick.Core.Models;

namespace sidekick.Tools.Clipboard
{
    public partial class ClipboardView : UserControl
    {
        public ClipboardView()
        {
            InitializeComponent();
        }

        // Auto-save when quick slot text changes
        private void QuickSlot_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is ClipboardViewModel vm)
            {
                vm.SaveSlots();
            }
        }

        private void MacroActionTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The pressed key becomes the step's virtual-key code instead of text. With Alt held,
            // WPF reports Key.System and the real key in SystemKey.
            if (sender is TextBox box && box.DataContext is MacroAction action)
            {
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                // KeyInterop maps the WPF Key to a Win32 virtual-key code, and the box then shows
                // that number.
                action.VirtualKeyCode = KeyInterop.VirtualKeyFromKey(key);
                box.Text = action.VirtualKeyCode.ToString();
                // Marking the event handled keeps the key from also being typed into the box as
                // text.
                e.Handled = true;
            }
        }

        // Auto-save when quick slots are edited
        private void QuickSlotTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is ClipboardViewModel vm)
            {
                vm.SaveSlots();
            }
        }

        // Drag and Drop implementation for History List
        private Point _startPoint;

        private void HistoryList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both this point and the move point are taken relative to the window (null), so their
            // difference is a true pointer offset.
            _startPoint = e.GetPosition(null);
        }

        private void HistoryList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentPoint = e.GetPosition(null);
                var diff = _startPoint - currentPoint;

                // Small jitters during a click stay under the threshold on both axes, so a plain
                // selection click does not start a drag.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var listView = (ListView)sender;
                    var source = e.OriginalSource as DependencyObject;
                    if (source == null)
                        return;

                    // OriginalSource is usually an element inside the row, such as its text, so
                    // the code walks up to the row's container.
                    var listViewItem = FindAncestor<ListViewItem>(source);
                    if (listViewItem == null)
                        return;

                    var item = (ClipboardItem)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                    if (item == null)
                        return;

                    var dragData = new DataObject(typeof(ClipboardItem), item);
                    DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Copy);
                }
            }
        }

        // Drag and Drop implementation for Quick Slots
        private void QuickSlot_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ClipboardItem)))
            {
                // Without this, the slot would not show a copy cursor or receive the drop.
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        private void QuickSlot_PreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ClipboardItem)))
            {
                var item = (ClipboardItem)e.Data.GetData(typeof(ClipboardItem));
                var border = (Border)sender;
                var slot = (QuickSlotItem)border.DataContext;

                if (item != null && slot != null)
                {
                    slot.Content = item.Content;
                    slot.IsMacro = item.IsMacro;
                    slot.MacroActions = item.MacroActions;

                    // Auto-save when dropped
                    if (DataContext is ClipboardViewModel vm)
                    {
                        vm.SaveSlots();
                    }
                }
                // The drop is marked handled even if the item or slot turned out null, so it goes
                // no further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The starting element itself counts as a match; null is returned once the visual tree
        /// root is passed.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T ancestor)
                {
                    return ancestor;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }
    }
}
