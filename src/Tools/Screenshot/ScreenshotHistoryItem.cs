/*
 * Holds one screenshot for the history list. It keeps the full image, a thumbnail scaled down once
 * at construction, the creation time, and three cached OCR result strings. Each cached string
 * raises a property-change notification through SetProperty when it is set. The constructor always
 * builds the thumbnail through CreateThumbnail, which returns the source image itself when the
 * image is already narrow enough or when scaling throws.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sidekick.UI.Common;

namespace sidekick.Tools.Screenshot
{
    public class ScreenshotHistoryItem : ViewModelBase
    {
        private readonly BitmapSource? _originalImage;
        private readonly BitmapSource? _thumbnailImage;
        private readonly DateTime _timestamp;

        // Cached OCR results per mode (memory only)
        private string _cachedText = string.Empty;    // Standard/Cleanup (OCR)
        private string _cachedTsv = string.Empty;     // Table Mode (TSV)
        private string _cachedCleanText = string.Empty; // Clean Text Mode (Filtered)

        public string CachedText
        {
            get => _cachedText;
            set => SetProperty(ref _cachedText, value);
        }

        public string CachedTsv
        {
            get => _cachedTsv;
            set => SetProperty(ref _cachedTsv, value);
        }

        public string CachedCleanText
        {
            get => _cachedCleanText;
            set => SetProperty(ref _cachedCleanText, value);
        }

        public BitmapSource? OriginalImage => _originalImage;
        public BitmapSource? ThumbnailImage => _thumbnailImage;
        public DateTime Timestamp => _timestamp;
        /// <summary>
        /// Formats the time as a 24-hour clock with seconds, e.g. 14:05:09, with no date.
        /// </summary>
        public string TimestampText => Timestamp.ToString("HH:mm:ss");

        public ScreenshotHistoryItem(BitmapSource originalImage)
        {
            _originalImage = originalImage;
            _thumbnailImage = CreateThumbnail(originalImage, 120); // Max 120px width for thumbnail
            // Local time taken when the item is constructed.
            _timestamp = DateTime.Now;
        }

        private static BitmapSource CreateThumbnail(BitmapSource source, int maxWidth)
        {
            try
            {
                // Images at most maxWidth pixels wide are returned as is, so the thumbnail can be
                // the same object as the original.
                if (source.PixelWidth <= maxWidth) return source;

                double ratio = (double)source.PixelHeight / source.PixelWidth;
                int newWidth = maxWidth;
                // Height keeps the aspect ratio and is truncated. A 1920x1080 source with maxWidth
                // 120 gives a ratio of 0.5625 and a 120x67 thumbnail.
                int newHeight = (int)(maxWidth * ratio);

                // A very wide, short image can truncate to zero height, which is not a usable
                // bitmap size, so it is clamped to 1 pixel.
                if (newHeight <= 0) newHeight = 1;

                // Separate X and Y factors make the result land on the exact integer size computed
                // above.
                var scale = new ScaleTransform((double)newWidth / source.PixelWidth, (double)newHeight / source.PixelHeight);
                return new TransformedBitmap(source, scale);
            }
            catch
            {
                return source;
            }
        }
    }
}
