/*
 * Shows OCR results in a small window that holds three text variants: plain, tab-separated and
 * clean. Only the plain text appears in the text box. Each copy button puts its own variant on the
 * clipboard and then closes the window. Clipboard exceptions are swallowed, so the window closes
 * either way.
 */
using System.Windows;

namespace sidekick.Tools.Screenshot
{
    public partial class ScreenshotResultWindow : Window
    {
        private readonly string _text;
        private readonly string _tsvText;
        private readonly string _cleanText;

        public ScreenshotResultWindow(string text, string tsvText, string cleanText)
        {
            InitializeComponent();
            _text = text;
            _tsvText = tsvText;
            _cleanText = cleanText;
            
            // The plain text is shown by default.
            ResultTextBox.Text = _text;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Position: Bottom Right
            try
            {
                var desktopWorkingArea = SystemParameters.WorkArea;
                // Places the window 20 pixels in from the bottom-right corner of the work area,
                // which excludes the taskbar.
                this.Left = desktopWorkingArea.Right - this.Width - 20;
                this.Top = desktopWorkingArea.Bottom - this.Height - 20;
            }
            catch 
            {
                // Used only if reading the work area or setting the position throws.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnCopyNormalClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.SetText(_text);
            }
            catch { /* Ignore clipboard errors */ }
            // Closes whether or not the copy succeeded.
            this.Close();
        }

        private void OnCopyExcelClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tab-separated text, so a paste into a spreadsheet fills separate cells.
                System.Windows.Clipboard.SetText(_tsvText);
            }
            catch { /* Ignore */ }
            this.Close();
        }

        private void OnCopyCleanClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the filtered variant, which is never shown in the text box.
                System.Windows.Clipboard.SetText(_cleanText);
            }
            catch { /* Ignore */ }
            this.Close();
        }
    }
}
