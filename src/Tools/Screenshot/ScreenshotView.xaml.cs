/*
 * Code-behind for the screenshot tab. It binds to the supplied view model and asks it to check the
 * clipboard for an image whenever the control loads. It also accepts image files dragged in from
 * the file system. Drag-over shows a copy cursor only when at least one path has a listed image
 * extension, and a drop loads the first such file through the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace sidekick.Tools.Screenshot
{
    public partial class ScreenshotView : UserControl
    {
        public ScreenshotView(ScreenshotViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            
            // Loaded fires again whenever the control re-enters the visual tree, so the clipboard
            // check repeats each time.
            Loaded += (_, _) => viewModel.CheckClipboardImageAvailability();
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                bool isImage = files != null && files.Any(f =>
                {
                    // Lower-casing makes the match case-insensitive, so PHOTO.PNG is accepted.
                    var ext = System.IO.Path.GetExtension(f).ToLower();
                    return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".gif" || ext == ".tiff" || ext == ".webp";
                });
                e.Effects = isImage ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marks the event handled so the effect chosen here stands.
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    if (DataContext is ScreenshotViewModel vm)
                    {
                        // Uses the same extension list as OnDragOver. Only the first matching file
                        // is loaded, and any other files in a multi-file drop are ignored.
                        var file = files.FirstOrDefault(f =>
                        {
                            var ext = System.IO.Path.GetExtension(f).ToLower();
                            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".gif" || ext == ".tiff" || ext == ".webp";
                        });
                        if (file != null)
                        {
                            vm.LoadImageFromFile(file);
                        }
                    }
                }
            }
        }
    }
}
