/*
 * Code-behind that lets a file be dragged onto a launcher slot. Slot_DragOver shows a link effect
 * only for file-drop data. Slot_Drop takes the slot from the sender's DataContext and the view
 * model from the view's DataContext, then registers the dropped path.
 */
using sidekick.Core;
using sidekick.Core.Models;
using System.Windows;
using System.Windows.Controls;

namespace sidekick.Tools.Dashboard
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        private void Slot_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking it handled stops the event from bubbling further.
            e.Handled = true;
        }

        private void Slot_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    var border = sender as FrameworkElement;
                    var slotItem = border?.DataContext as LauncherSlotItem;
                    var viewModel = this.DataContext as DashboardViewModel;

                    // If either DataContext is not the expected type, the drop is ignored.
                    if (slotItem != null && viewModel != null)
                    {
                        // Only the first path is used; dropping three files registers just
                        // files[0].
                        viewModel.RegisterFileToSlot(slotItem.SlotIndex, files[0]);
                    }
                }
            }
        }
    }
}
