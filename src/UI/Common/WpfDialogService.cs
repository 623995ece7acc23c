using System.Windows;
using Microsoft.Win32;
using sidekick.Core;

namespace sidekick.UI.Common
{
    /// <summary>
    /// File dialogs and message boxes for the tools. The file dialogs return the chosen path, or
    /// null when the user cancels.
    /// </summary>
    public class WpfDialogService : IFileDialogService, IMessageDialogService
    {
        public string? ShowSaveFileDialog(string filter, string defaultExt, string fileName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = filter,
                DefaultExt = defaultExt,
                FileName = fileName
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public string? ShowOpenFileDialog(string filter)
        {
            var dialog = new OpenFileDialog { Filter = filter };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public void ShowMessage(string message, string title)
        {
            MessageBox.Show(message, title);
        }

        public bool ShowConfirmDialog(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
