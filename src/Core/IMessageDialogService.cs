/*
 * Shows titled messages and confirmation prompts; a confirmation returns a bool answer.
 */
namespace sidekick.Core;

public interface IMessageDialogService
{
    void ShowMessage(string message, string title);
    bool ShowConfirmDialog(string message, string title);
}
