/*
 * Keeps an observable screenshot history with a settable selected item and property-change
 * notifications, adds entries built from cropped captures, loads images from file paths, and
 * copies bitmaps to the clipboard.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using sidekick.Tools.Screenshot;

namespace sidekick.Core;

public interface IScreenshotHistoryService : INotifyPropertyChanged
{
    ObservableCollection<ScreenshotHistoryItem> History { get; }
    ScreenshotHistoryItem? SelectedItem { get; set; }
    ScreenshotHistoryItem AddHistoryFromCapture(System.Windows.Media.Imaging.BitmapSource croppedBitmap);
    void LoadImageFromFile(string filePath);
    void CopyImageToClipboard(System.Windows.Media.Imaging.BitmapSource image);
}
