/*
 * Screen regions and image files become entries in a shared history service, and this view model
 * runs Windows OCR on a preprocessed copy of each image and stores three text forms on the item:
 * raw text, a tab-separated reconstruction and a cleaned form. The selection lives in the history
 * service; this class mirrors it through the service's PropertyChanged event and keeps the editor
 * text and the selected item's CachedText in step both ways. CachedText also serves as the
 * "already processed" marker: a non-empty value makes OCR skip, except that the parameterless
 * extract command retries on the placeholder or a stored failure. Commands then save the image or
 * copy any of the three text forms to the clipboard.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sidekick.Core;
using sidekick.UI.Common;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

using AppClipboard = System.Windows.Clipboard;

namespace sidekick.Tools.Screenshot;

public class ScreenshotViewModel : ViewModelBase
{
    private readonly IClipboardService _clipboardService;
    private readonly IHotkeyService _hotkeyService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IScreenshotHistoryService _historyService;

    /// <summary>
    /// The service's own collection is returned, so items the service adds from captures or file
    /// loads show up in bound views with no extra notification from this class.
    /// </summary>
    public ObservableCollection<ScreenshotHistoryItem> History => _historyService.History;
    public ScreenshotHistoryItem? SelectedItem
    {
        get => _historyService.SelectedItem;
        // Only a changed value is forwarded. Change notifications for SelectedItem and its
        // dependent properties are raised when the service reports its own change, in
        // OnHistoryServicePropertyChanged, not here.
        set
        {
            if (_historyService.SelectedItem != value)
            {
                _historyService.SelectedItem = value;
            }
        }
    }

    public bool HasSelection => SelectedItem != null;

    public BitmapSource? SelectedImage => SelectedItem?.OriginalImage;
    
    private string _textEditorContent = string.Empty;
    /// <summary>
    /// Editor edits are written into the selected item's CachedText, so typed text becomes what
    /// CopyText copies and what the OCR path treats as an existing result. With no selection the
    /// text is held only in this field.
    /// </summary>
    public string TextEditorContent
    {
        get => _textEditorContent;
        set
        {
            if (SetProperty(ref _textEditorContent, value) && SelectedItem != null)
            {
                SelectedItem.CachedText = value;
            }
        }
    }

    private bool _isClipboardImageAvailable = false;
    public bool IsClipboardImageAvailable
    {
        get => _isClipboardImageAvailable;
        set => SetProperty(ref _isClipboardImageAvailable, value);
    }

    private bool _isOcrLanguageMissingNoticeVisible = false;
    public bool IsOcrLanguageMissingNoticeVisible
    {
        get => _isOcrLanguageMissingNoticeVisible;
        set => SetProperty(ref _isOcrLanguageMissingNoticeVisible, value);
    }

    private string _ocrLanguageMissingNoticeText = string.Empty;
    public string OcrLanguageMissingNoticeText
    {
        get => _ocrLanguageMissingNoticeText;
        set => SetProperty(ref _ocrLanguageMissingNoticeText, value);
    }

    public ICommand CaptureCommand { get; }
    public ICommand ExtractTextCommand { get; }
    public ICommand SaveImageCommand { get; }
    public ICommand CopyTextCommand { get; }
    public ICommand CopyTsvCommand { get; }
    public ICommand CopyCleanTextCommand { get; }
    public ICommand OpenLanguageSettingsCommand { get; }

    public ScreenshotViewModel(IClipboardService clipboardService, IHotkeyService hotkeyService, IFileDialogService fileDialogService, IMessageDialogService messageDialogService, IScreenshotHistoryService historyService)
    {
        _clipboardService = clipboardService;
        _hotkeyService = hotkeyService;
        _fileDialogService = fileDialogService;
        _messageDialogService = messageDialogService;
        _historyService = historyService;
        
        CaptureCommand = new RelayCommand(async _ => await CaptureScreenAsync());
        ExtractTextCommand = new RelayCommand(async _ => await ExtractTextAsync());
        // The item commands cast their parameter with as, so a missing parameter or one of another
        // type becomes null and each handler falls back to the current selection.
        SaveImageCommand = new RelayCommand(param => SaveImage(param as ScreenshotHistoryItem));
        CopyTextCommand = new RelayCommand(param => CopyText(param as ScreenshotHistoryItem));
        CopyTsvCommand = new RelayCommand(param => CopyTsv(param as ScreenshotHistoryItem));
        CopyCleanTextCommand = new RelayCommand(param => CopyCleanText(param as ScreenshotHistoryItem));
        OpenLanguageSettingsCommand = new RelayCommand(_ => OpenWindowsOcrSettings());
        
        // Gives IsClipboardImageAvailable a real value before the first capture or file load
        // refreshes it.
        CheckClipboardImageAvailability();
        
        _historyService.PropertyChanged += OnHistoryServicePropertyChanged;
    }

    /// <summary>
    /// When the service's selection changes, the dependent properties are re-raised and the editor
    /// is loaded from the new item's cached text, or empty when nothing is selected. The setter
    /// then writes that same value back into the item, which leaves it unchanged.
    /// </summary>
    private void OnHistoryServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IScreenshotHistoryService.SelectedItem))
        {
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectedImage));
            TextEditorContent = _historyService.SelectedItem?.CachedText ?? string.Empty;
        }
    }
    
    /// <summary>
    /// A flat copy of one OCR word's bounding box. Coordinates are in pixels of the bitmap handed
    /// to the recognizer, which may be padded and scaled, so only relative distances between words
    /// are meaningful.
    /// </summary>
    private class WordDto
    {
        public string Text { get; set; } = string.Empty;
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Right => X + Width;
    }

    /// <summary>
    /// Flattens every word from every OCR line, groups the words into visual rows, orders the rows
    /// top to bottom and the words left to right, then joins each row with a tab or a space
    /// depending on the horizontal gap. With no words it returns an empty string.
    /// </summary>
    private string ReconstructTableString(Windows.Media.Ocr.OcrResult ocrResult)
    {
        var words = new List<WordDto>();
        foreach (var line in ocrResult.Lines)
        {
            foreach (var word in line.Words)
            {
                words.Add(new WordDto
                {
                    Text = word.Text,
                    X = word.BoundingRect.X,
                    Y = word.BoundingRect.Y,
                    Width = word.BoundingRect.Width,
                    Height = word.BoundingRect.Height
                });
            }
        }

        if (words.Count == 0) return string.Empty;

        // Group words into rows based on vertical center alignment
        // Sort by top edge ascending so rows are built from top to bottom
        var sortedWords = words.OrderBy(w => w.Y).ToList();

        var rows = new List<List<WordDto>>();
        foreach (var word in sortedWords)
        {
            bool matched = false;
            foreach (var row in rows)
            {
                // Row bounds are recomputed from all current members on each test, so a row's band
                // grows as words join it. A word joins the first row, in creation order, whose
                // band contains its center. Example: a row with top 95, bottom 118 and average
                // height 20 has a tolerance of 8, so it accepts centers from 87 to 126; a word at
                // Y 100 with height 20 has center 110 and joins.
                double rowTop = row.Min(w => w.Y);
                double rowBottom = row.Max(w => w.Y + w.Height);
                double avgHeight = row.Average(w => w.Height);
                
                double wordCenter = word.Y + word.Height / 2.0;
                
                // If the word's center falls within the row's bounds plus a dynamic tolerance
                if (wordCenter >= rowTop - (avgHeight * 0.4) && wordCenter <= rowBottom + (avgHeight * 0.4))
                {
                    row.Add(word);
                    matched = true;
                    break;
                }
            }
            if (!matched)
            {
                // A word that fits no existing row starts a new one, so the number of rows is at
                // most the number of words.
                rows.Add(new List<WordDto> { word });
            }
        }

        // Sort top to bottom rows; within rows, sort left to right structurally
        var sortedRows = rows.OrderBy(r => r.Average(w => w.Y + w.Height / 2.0)).ToList();

        var sb = new System.Text.StringBuilder();
        // Rows are ordered by the mean vertical center of their words, not by their first word,
        // because a row can collect words whose tops differ.
        foreach (var row in sortedRows)
        {
            var rowWords = row.OrderBy(w => w.X).ToList();
            if (rowWords.Count == 0) continue;

            // The column break threshold scales with text size. Example: an average height of 20
            // gives a threshold of 36, so a gap of 40 becomes a tab and a gap of 10 becomes a
            // space. Overlapping boxes give a negative gap and therefore a space.
            double rowAvgHeight = rowWords.Average(w => w.Height);
            
            sb.Append(rowWords[0].Text);
            for (int i = 1; i < rowWords.Count; i++)
            {
                var prev = rowWords[i - 1];
                var curr = rowWords[i];

                double gap = curr.X - prev.Right;
                
                if (gap > rowAvgHeight * 1.8)
                {
                    sb.Append("\t");
                }
                else
                {
                    sb.Append(" ");
                }
                sb.Append(curr.Text);
            }
            sb.AppendLine();
        }

        // TrimEnd drops the newline that AppendLine adds after the last row.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// This works on the raw OCR text, not on the reconstructed table. Three vertical-bar
    /// characters become spaces, and runs of tabs shrink pair by pair. Example: "a\t\t\tb" becomes
    /// "a \tb" after one pass, and the loop stops because no "\t\t" remains.
    /// </summary>
    private string CleanTableString(string tableText)
    {
        if (string.IsNullOrEmpty(tableText)) return string.Empty;

        var cleaned = tableText.Replace("|", " ").Replace("│", " ").Replace("｜", " ");
        while (cleaned.Contains("\t\t"))
        {
            cleaned = cleaned.Replace("\t\t", " ");
        }
        return cleaned.Trim();
    }

    /// <summary>
    /// Counts characters that fall in the Unicode Hangul syllable block or either Hangul jamo
    /// block. It returns 0 for null or empty input, so callers can divide by the text length only
    /// after checking that the text is non-empty.
    /// </summary>
    private static int CountHangul(string? txt)
    {
        if (string.IsNullOrEmpty(txt)) return 0;
        int count = 0;
        foreach (char c in txt)
        {
            if ((c >= 0xAC00 && c <= 0xD7A3) || (c >= 0x1100 && c <= 0x11FF) || (c >= 0x3131 && c <= 0x318F))
                count++;
        }
        return count;
    }

    public void RegisterGlobalHotkeys()
    {
    }

    public void UnregisterGlobalHotkeys()
    {
    }
    
    public void Cleanup()
    {
        UnregisterGlobalHotkeys();
    }

    /// <summary>
    /// UseShellExecute is required because the file name is an ms-settings URI for the shell to
    /// resolve, not an executable. Any failure is swallowed, so the command simply does nothing.
    /// </summary>
    private void OpenWindowsOcrSettings()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "ms-settings:regionlanguage",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // Ignore if settings cannot be opened
        }
    }

    /// <summary>
    /// Clipboard access can throw, for example while another process holds the clipboard, and any
    /// exception is reported as "no image" rather than surfaced.
    /// </summary>
    public void CheckClipboardImageAvailability()
    {
        try
        {
            IsClipboardImageAvailable = AppClipboard.ContainsImage();
        }
        catch
        {
            IsClipboardImageAvailable = false;
        }
    }

    /// <summary>
    /// The history service does the actual load; any exception it throws becomes an error dialog,
    /// and in that case the clipboard check is skipped.
    /// </summary>
    public void LoadImageFromFile(string filePath)
    {
        try
        {
            _historyService.LoadImageFromFile(filePath);
            CheckClipboardImageAvailability();
        }
        catch (Exception ex)
        {
            _messageDialogService.ShowMessage("Error loading image from file: " + ex.Message, "Error");
        }
    }

    /// <summary>
    /// Does nothing without a main window. Otherwise it hides that window, opens the capture
    /// overlay modally, records any cropped result as a new history item, runs OCR on it and opens
    /// the result window.
    /// </summary>
    private async Task CaptureScreenAsync()
    {
        var mainWindow = Application.Current.MainWindow;
        if (mainWindow == null) return;

        try
        {
            mainWindow.Hide();
            await Task.Delay(300); // Wait for window animation to hide

            var captureWnd = new ScreenshotCaptureWindow();
            // ShowDialog blocks until the overlay closes. A null CroppedResult means no region was
            // taken, so nothing is added.
            captureWnd.ShowDialog();

            if (captureWnd.CroppedResult != null)
            {
                var bitmap = captureWnd.CroppedResult;
                var newItem = _historyService.AddHistoryFromCapture(bitmap);
                // OCR is awaited before the result window opens, because that window reads the
                // cached strings once, at construction.
                await ExtractTextAsync(newItem);
                
                ShowResultWindow(newItem);
            }
        }
        catch (Exception ex)
        {
            _messageDialogService.ShowMessage($"Capture error: {ex.Message}", "Error");
        }
        finally
        {
            // Runs after success, cancel or error alike, so the main window always comes back, and
            // the clipboard state is refreshed afterwards.
            mainWindow.Show();
            mainWindow.Activate();
            CheckClipboardImageAvailability();
        }
    }

    private void ShowResultWindow(ScreenshotHistoryItem item)
    {
        // The strings are passed as they are at this moment; a later change to the item's cached
        // values does not reach an already open window.
        new ScreenshotResultWindow(item.CachedText, item.CachedTsv, item.CachedCleanText) { Owner = Application.Current.MainWindow }.Show();
    }

    /// <summary>
    /// The command entry point works only on the selection. A real cached result is reused without
    /// running OCR; an empty value, the placeholder or a stored failure triggers a fresh run.
    /// </summary>
    private async Task ExtractTextAsync()
    {
        if (SelectedItem == null)
        {
            _messageDialogService.ShowMessage("No screenshot selected to extract text from.", "Error");
            return;
        }

        try
        {
            // If an OCR result is already cached, just reopen it visually without re-running OCR.
            // A stored failure is not a result, so OCR runs again.
            if (!string.IsNullOrEmpty(SelectedItem.CachedText) && SelectedItem.CachedText != "(No text found)" && !SelectedItem.CachedText.StartsWith("OCR failed: "))
            {
                TextEditorContent = SelectedItem.CachedText;
                return;
            }

            // Show the empty state placeholder while running OCR
            _textEditorContent = "(No text found)";
            // The field is set directly so the placeholder is not written into the item's
            // CachedText through the setter; the notification still makes the editor show it.
            OnPropertyChanged(nameof(TextEditorContent));
            // This clear is required: the overload returns at once on any non-empty CachedText, so
            // without it a stored failure would never be retried.
            SelectedItem.CachedText = string.Empty;
            await ExtractTextAsync(SelectedItem);
        }
        catch (Exception ex)
        {
            _messageDialogService.ShowMessage("Error running OCR: " + ex.Message, "Error");
        }
    }

    /// <summary>
    /// The worker both the capture path and the command use. It preprocesses the image, picks a
    /// recognizer, stores the three text forms on the item, and updates the editor only if the item
    /// is still selected.
    /// </summary>
    private async Task ExtractTextAsync(ScreenshotHistoryItem item)
    {
        // Any exception below leaves "OCR failed: ..." in CachedText and shows it in the editor.
        // An extract of the selected item clears it and retries.
        try
        {
            // Return if already processed
            if (!string.IsNullOrEmpty(item.CachedText))
            {
                return;
            }

            // Apply preprocessing: convert to grayscale, normalize contrast (invert if dark), and add border padding for OCR
            BitmapSource preprocessedBitmap;
            try
            {
                // Gray8 is one byte per pixel, which is why the stride equals the width and the
                // pixel array is height × width bytes.
                var grayBitmap = new FormatConvertedBitmap(item.OriginalImage, PixelFormats.Gray8, null, 0);
                int width = grayBitmap.PixelWidth;
                int height = grayBitmap.PixelHeight;
                int stride = width;
                var pixels = new byte[height * stride];
                grayBitmap.CopyPixels(pixels, stride, 0);

                // Compute mean brightness (sample about 1000 pixels for performance)
                long totalBrightness = 0;
                int sampled = 0;
                // Sampling keeps the mean cheap. Example: a 500×400 image has 200000 pixels,
                // giving an interval of 200 and exactly 1000 samples. Images under 2000 pixels use
                // an interval of 1 and read every pixel.
                int sampleInterval = Math.Max(1, pixels.Length / 1000);
                for (int idx = 0; idx < pixels.Length; idx += sampleInterval)
                {
                    totalBrightness += pixels[idx];
                    sampled++;
                }
                double avgBrightness = sampled > 0 ? (double)totalBrightness / sampled : 255.0;

                // Per-pixel contrast normalization (binarization/contrast enhancement)
                var lutArray = new byte[256];
                // A mean below 120 selects the inverting table. Example for a dark image: value 30
                // inverts to 225, which is above 150, so it becomes 255; value 200 becomes 55. For
                // a light image, value 125 maps to 75 × 255 / 150 = 127 in integer math.
                bool isDark = avgBrightness < 120.0;
                for (int v = 0; v < 256; v++)
                {
                    if (isDark)
                    {
                        // Dark background: invert and push light values above 150 to white
                        int inverted = 255 - v;
                        if (inverted > 150) inverted = 255;
                        lutArray[v] = (byte)inverted;
                    }
                    else
                    {
                        // Light background: contrast boost (50-200 -> 0-255)
                        if (v < 50) lutArray[v] = 0;
                        else if (v > 200) lutArray[v] = 255;
                        else lutArray[v] = (byte)((v - 50) * 255 / 150);
                    }
                }

                // Apply the look-up table to binarize
                for (int idx = 0; idx < pixels.Length; idx++)
                {
                    // Each pixel is replaced by its table entry, so the 256-entry table is
                    // computed once instead of per pixel.
                    pixels[idx] = lutArray[pixels[idx]];
                }

                // Add white border padding (margin) around the image to help OCR engine detect text bounding boxes at edges
                int padding = 15;
                // Example: a 100×40 crop becomes 130×70 with 15 white pixels on every side.
                int paddedWidth = width + padding * 2;
                int paddedHeight = height + padding * 2;
                int paddedStride = paddedWidth;
                var paddedPixels = new byte[paddedHeight * paddedStride];
                for (int idx = 0; idx < paddedPixels.Length; idx++)
                {
                    // The whole padded buffer starts white so the border stays white after the
                    // image rows are copied into its center.
                    paddedPixels[idx] = 255;
                }

                for (int row = 0; row < height; row++)
                {
                    int srcOffset = row * stride;
                    // Each source row lands padding rows down and padding bytes in, which places
                    // the image centered in the border.
                    int destOffset = (row + padding) * paddedStride + padding;
                    System.Buffer.BlockCopy(pixels, srcOffset, paddedPixels, destOffset, width);
                }

                var paddedBitmap = BitmapSource.Create(
                    paddedWidth, paddedHeight,
                    grayBitmap.DpiX, grayBitmap.DpiY,
                    PixelFormats.Gray8,
                    grayBitmap.Palette,
                    paddedPixels,
                    paddedStride);

                // Scale up very small crops (< 2400 width OR < 1800 height) so Windows OCR can accurately recognize text
                if (paddedWidth < 2400 || paddedHeight < 1800)
                {
                    // Example: 130×70 is under both limits, so it is scaled to 260×140. A result
                    // that is only wide enough is still doubled if its height is under 1800.
                    var scaleTransform = new ScaleTransform(2.0, 2.0);
                    paddedBitmap = new TransformedBitmap(paddedBitmap, scaleTransform);
                }

                // Freezing makes the bitmap read-only before it is encoded.
                paddedBitmap.Freeze();
                preprocessedBitmap = paddedBitmap;
            }
            catch (Exception)
            {
                // Any preprocessing failure falls back to the untouched original image, so OCR
                // still runs.
                preprocessedBitmap = item.OriginalImage;
            }

            // The image goes through a PNG byte array because the WinRT decoder reads an encoded
            // stream, not a WPF bitmap.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(preprocessedBitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            var imageBytes = stream.ToArray();

            // Create in-memory stream for Windows OCR API
            using var randomAccessStream = new InMemoryRandomAccessStream();
            using (var dataWriter = new DataWriter(randomAccessStream.GetOutputStreamAt(0)))
            {
                dataWriter.WriteBytes(imageBytes);
                // StoreAsync commits the written bytes to the stream before the writer is disposed
                // and the decoder reads from it.
                await dataWriter.StoreAsync();
            }

            // Load SoftwareBitmap for OCR
            var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(randomAccessStream);
            using var softwareBitmap = await decoder.GetSoftwareBitmapAsync();

            // Try to resolve preferred languages: en-US and ko-KR
            var enLang = OcrEngine.AvailableRecognizerLanguages.FirstOrDefault(l => l.LanguageTag.StartsWith("en", StringComparison.OrdinalIgnoreCase));
            var koLang = OcrEngine.AvailableRecognizerLanguages.FirstOrDefault(l => l.LanguageTag.StartsWith("ko", StringComparison.OrdinalIgnoreCase));

            // Each engine is created only if a matching recognizer language is installed, and it
            // may still be null, which selects one of the four branches below.
            var enOcrEngine = enLang != null ? OcrEngine.TryCreateFromLanguage(enLang) : null;
            var koOcrEngine = koLang != null ? OcrEngine.TryCreateFromLanguage(koLang) : null;

            OcrResult? recognizedResult = null;
            OcrEngine? successfulEngine = null;

            if (enOcrEngine != null && koOcrEngine != null)
            {
                // Run both recognizers on the preprocessed image
                var enResult = await enOcrEngine.RecognizeAsync(softwareBitmap);
                var koResult = await koOcrEngine.RecognizeAsync(softwareBitmap);

                // Keep the first result only when it holds enough Hangul characters
                bool useEn = false;
                if (enResult != null && !string.IsNullOrEmpty(enResult.Text))
                {
                    int hangulEn = CountHangul(enResult.Text);
                    // The ratio is taken over the whole text length, spaces included. Example: 5
                    // Hangul in 100 characters gives 0.05 and passes the first test; 3 in 20 gives
                    // 0.15 and passes the second; 3 in 50 gives 0.06 and fails both.
                    double ratioEn = (double)hangulEn / enResult.Text.Length;

                    // At least 5 Hangul characters with a ratio of 3% (0.03), or fewer characters with a ratio of 10%
                    if (hangulEn >= 5 && ratioEn >= 0.03)
                    {
                        useEn = true;
                    }
                    else if (hangulEn > 0 && hangulEn < 5 && ratioEn >= 0.1)
                    {
                        useEn = true;
                    }
                }

                if (useEn)
                {
                    recognizedResult = enResult;
                    successfulEngine = enOcrEngine;
                }
                else
                {
                    // Otherwise the Korean result is preferred, and the English one is used only
                    // when the Korean result is null; the engine follows whichever result was
                    // kept.
                    recognizedResult = koResult ?? enResult;
                    successfulEngine = koResult != null ? koOcrEngine : enOcrEngine;
                }
                
                // Both languages installed, hide notice
                IsOcrLanguageMissingNoticeVisible = false;
            }
            else if (enOcrEngine != null)
            {
                recognizedResult = await enOcrEngine.RecognizeAsync(softwareBitmap);
                successfulEngine = enOcrEngine;

                // Detect if reading is bad due to missing language dictionary
                bool isBadReading = false;
                if (recognizedResult != null && !string.IsNullOrEmpty(recognizedResult.Text))
                {
                    int hangulCount = CountHangul(recognizedResult.Text);

                    // The text is known to be non-empty here, so the division is safe.
                    double hangulRatio = (double)hangulCount / recognizedResult.Text.Length;

                    // Enough Hangul characters in the result point to Korean text that needs the
                    // missing Korean recognizer
                    if (hangulCount >= 5 && hangulRatio >= 0.03)
                    {
                        isBadReading = true;
                    }
                }

                if (isBadReading)
                {
                    OcrLanguageMissingNoticeText = "Korean characters detected! Install Korean OCR settings for a perfectly legible screenshot capture of characters";
                    IsOcrLanguageMissingNoticeVisible = true;
                }
                else
                {
                    IsOcrLanguageMissingNoticeVisible = false;
                }
            }
            else if (koOcrEngine != null)
            {
                // Korean alone is recognized, and the notice shown is always the one for English.
                recognizedResult = await koOcrEngine.RecognizeAsync(softwareBitmap);
                successfulEngine = koOcrEngine;
                
                // Only one of the preferred language packs is installed
                OcrLanguageMissingNoticeText = "Install English characters to enable support for Engligh characters ";
                IsOcrLanguageMissingNoticeVisible = true;
            }
            else
            {
                // With neither preferred language available, the engine built from the user's
                // profile languages is tried, and the install notice is shown whether or not it
                // exists.
                var userEngine = OcrEngine.TryCreateFromUserProfileLanguages();
                if (userEngine != null)
                {
                    recognizedResult = await userEngine.RecognizeAsync(softwareBitmap);
                    successfulEngine = userEngine;
                }

                // Preferred language packs are missing
                OcrLanguageMissingNoticeText = "To use OCR, install languages by \nSettings → Time & Language → Language & region → English/Korean (Ready for Handwriting) →Add a language";
                IsOcrLanguageMissingNoticeVisible = true;
            }

            // Covers the cases of no engine, no result, or empty text. Whatever partial values
            // exist are stored, and only then is CachedText replaced with a message when it is
            // still empty.
            if (successfulEngine == null || recognizedResult == null || string.IsNullOrEmpty(recognizedResult.Text))
            {
                item.CachedText = recognizedResult?.Text ?? string.Empty;
                item.CachedTsv = recognizedResult != null ? ReconstructTableString(recognizedResult) : string.Empty;
                item.CachedCleanText = recognizedResult != null ? CleanTableString(recognizedResult.Text) : string.Empty;
                if (string.IsNullOrEmpty(item.CachedText))
                {
                    // The message is stored only when no engine was created. An engine that found
                    // nothing leaves CachedText empty, so a later extract runs OCR again.
                    item.CachedText = successfulEngine == null ? "No text detected by any language recognizer." : string.Empty;
                }
                if (SelectedItem == item)
                {
                    TextEditorContent = item.CachedText;
                }
                return;
            }

            item.CachedText = recognizedResult.Text;
            item.CachedTsv = ReconstructTableString(recognizedResult);
            item.CachedCleanText = CleanTableString(recognizedResult.Text);
            
            if (SelectedItem == item)
            {
                // The editor is refreshed only when this item is still the selection; its setter
                // writes the same text back into the item.
                TextEditorContent = item.CachedText;
            }
        }
        catch (Exception ex)
        {
            // Store the error in the cached text instead of showing a dialog
            item.CachedText = "OCR failed: " + ex.Message;
            // The failure text stays in CachedText, which the parameterless extract recognizes by
            // its prefix and retries.
            if (SelectedItem == item)
            {
                TextEditorContent = item.CachedText;
            }
        }
    }

    /// <summary>
    /// A null item, or a parameter that was not an item, falls back to the selection; with neither,
    /// the method returns without opening a dialog.
    /// </summary>
    private void SaveImage(ScreenshotHistoryItem? item)
    {
        if (item == null)
        {
            item = SelectedItem;
        }

        if (item == null) return;
        try
        {
            // The default name uses the local time to the second. An empty or null path means the
            // dialog was cancelled, and nothing is written.
            var filePath = _fileDialogService.ShowSaveFileDialog("PNG Image (*.png)|*.png", ".png", $"Screenshot_{DateTime.Now:yyyyMMdd_HHmmss}.png");
            if (!string.IsNullOrEmpty(filePath))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(item.OriginalImage));
                // FileMode.Create overwrites an existing file of the same name.
                using var stream = new FileStream(filePath, FileMode.Create);
                encoder.Save(stream);
            }
        }
        catch (Exception ex)
        {
            _messageDialogService.ShowMessage("Error saving image: " + ex.Message, "Error");
        }
    }

    /// <summary>
    /// Copies whatever CachedText holds, including edits made in the editor or a stored failure
    /// message. Empty text leaves the clipboard untouched, and clipboard errors are ignored.
    /// </summary>
    private void CopyText(ScreenshotHistoryItem? item)
    {
        if (item == null)
        {
            item = SelectedItem;
        }
        if (item == null) return;
        try
        {
            string textToCopy = item.CachedText;
            if (!string.IsNullOrEmpty(textToCopy))
            {
                AppClipboard.SetText(textToCopy);
            }
        }
        catch
        {
            // Ignore silently
        }
    }

    /// <summary>
    /// The same fallback and empty-text rule, applied to the tab-separated reconstruction, which is
    /// filled only by an OCR run that produced a result.
    /// </summary>
    private void CopyTsv(ScreenshotHistoryItem? item)
    {
        if (item == null)
        {
            item = SelectedItem;
        }
        if (item == null) return;
        try
        {
            string textToCopy = item.CachedTsv;
            if (!string.IsNullOrEmpty(textToCopy))
            {
                AppClipboard.SetText(textToCopy);
            }
        }
        catch
        {
            // Ignore silently
        }
    }

    /// <summary>
    /// The same fallback and empty-text rule, applied to the cleaned form of the raw OCR text.
    /// </summary>
    private void CopyCleanText(ScreenshotHistoryItem? item)
    {
        if (item == null)
        {
            item = SelectedItem;
        }
        if (item == null) return;
        try
        {
            string textToCopy = item.CachedCleanText;
            if (!string.IsNullOrEmpty(textToCopy))
            {
                AppClipboard.SetText(textToCopy);
            }
        }
        catch
        {
            // Ignore silently
        }
    }
}
