/*
 * Abstracts the save and open file dialogs, each returning a nullable path string.
 */
namespace sidekick.Core;

public interface IFileDialogService
{
    string? ShowSaveFileDialog(string filter, string defaultExt, string fileName);
    string? ShowOpenFileDialog(string filter);
}
