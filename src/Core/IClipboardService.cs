/*
 * Defines the clipboard contract: two events report new text items and images, the history can be
 * read, added to, pruned or cleared, and monitoring can be paused and resumed.
 */
using System.Collections.Generic;
using sidekick.Core.Models;

namespace sidekick.Core;

public interface IClipboardService
{
    event Action<ClipboardItem> ClipboardChanged;
    event Action<System.Windows.Media.Imaging.BitmapSource> ClipboardImageChanged;
    IReadOnlyList<ClipboardItem> GetHistory();
    void CopyToClipboard(string text);
    void ClearHistory();
    void RemoveHistoryItem(ClipboardItem item);
    void AddHistoryItem(ClipboardItem item);
    void PauseMonitoring();
    void ResumeMonitoring();
}
