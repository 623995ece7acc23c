/*
 * Code-behind for the cross search panel. It binds the supplied view model as DataContext and
 * accepts image files dragged in from outside. DragOver shows a copy cursor only when at least one
 * dragged path has one of seven image extensions. Drop passes the first such path to the view
 * model's LoadImageFromFile, and other drops are ignored.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace sidekick.Tools.CrossSearch
{
    /// <summary>
    /// Interaction logic for CrossSearchView.xaml
    /// </summary>
    public partial class CrossSearchView : UserControl
    {
        public CrossSearchView(CrossSearchViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // ToLower makes the check case-insensitive, so "Photo.PNG" matches. A path with no
                // extension gives an empty string and is rejected.
                bool hasImage = files != null && files.Any(f => 
                    Path.GetExtension(f).ToLower() == ".png" || 
                    Path.GetExtension(f).ToLower() == ".jpg" || 
                    Path.GetExtension(f).ToLower() == ".jpeg" || 
                    Path.GetExtension(f).ToLower() == ".bmp" || 
                    Path.GetExtension(f).ToLower() == ".gif" || 
                    Path.GetExtension(f).ToLower() == ".tiff" || 
                    Path.GetExtension(f).ToLower() == ".webp");
                
                e.Effects = hasImage ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled stops it from routing further, so the effect chosen here
            // is the one the drag shows.
            e.Handled = true;
        }

        private void UserControl_Drop(object? sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    // If DataContext is not a CrossSearchViewModel, the drop is silently ignored.
                    var viewModel = DataContext as CrossSearchViewModel;
                    if (viewModel != null)
                    {
                        // Only the first matching file is loaded: for ["a.txt", "b.jpg", "c.png"]
                        // that is "b.jpg". This list matches the one in DragOver, so any drag
                        // shown as accepted also loads.
                        var imageFile = files.FirstOrDefault(f => 
                            Path.GetExtension(f).ToLower() == ".png" || 
                            Path.GetExtension(f).ToLower() == ".jpg" || 
                            Path.GetExtension(f).ToLower() == ".jpeg" || 
                            Path.GetExtension(f).ToLower() == ".bmp" || 
                            Path.GetExtension(f).ToLower() == ".gif" || 
                            Path.GetExtension(f).ToLower() == ".tiff" || 
                            Path.GetExtension(f).ToLower() == ".webp");
                        if (imageFile != null)
                        {
                            viewModel.LoadImageFromFile(imageFile);
                        }
                    }
                }
            }
        }
    }
}
