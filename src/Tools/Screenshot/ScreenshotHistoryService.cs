using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using sidekick.Core;
using sidekick.UI.Common;

namespace sidekick.Tools.Screenshot
{
    /// <summary>
    /// The one screenshot history shared by the screenshot and reverse image search tools, newest
    /// first. Images copied anywhere else join it through the clipboard service.
    /// </summary>
    public class ScreenshotHistoryService : ViewModelBase, IScreenshotHistoryService
    {
        private readonly IClipboardService _clipboardService;
        private ScreenshotHistoryItem? _selectedItem;

        public ObservableCollection<ScreenshotHistoryItem> History { get; } = new();

        public ScreenshotHistoryItem? SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public ScreenshotHistoryService(IClipboardService clipboardService)
        {
            _clipboardService = clipboardService;
            _clipboardService.ClipboardImageChanged += image => AddHistoryFromCapture(image);
        }

        /// <summary>
        /// Adds the image at the top of the history and selects it.
        /// </summary>
        public ScreenshotHistoryItem AddHistoryFromCapture(BitmapSource croppedBitmap)
        {
            var item = new ScreenshotHistoryItem(croppedBitmap);
            History.Insert(0, item);
            SelectedItem = item;
            return item;
        }

        /// <summary>
        /// Reads the whole file at once, so it is not kept open. Errors reach the caller.
        /// </summary>
        public void LoadImageFromFile(string filePath)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(filePath, UriKind.Absolute);
            bitmap.EndInit();
            bitmap.Freeze();
            AddHistoryFromCapture(bitmap);
        }

        /// <summary>
        /// Monitoring is paused so the copy does not come back as a new entry. The clipboard update
        /// message arrives after SetImage returns, so monitoring resumes only once the dispatcher
        /// is idle again.
        /// </summary>
        public void CopyImageToClipboard(BitmapSource image)
        {
            _clipboardService.PauseMonitoring();
            try
            {
                System.Windows.Clipboard.SetImage(image);
            }
            finally
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(_clipboardService.ResumeMonitoring));
            }
        }
    }
}
