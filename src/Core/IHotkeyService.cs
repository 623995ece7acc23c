/*
 * Binds hotkeys by integer id to actions, and unregisters them one at a time or all at once.
 */
namespace sidekick.Core;

public interface IHotkeyService
{
    bool RegisterHotkey(int id, int fsModifiers, int vk, Action action);
    void UnregisterHotkey(int id);
    void UnregisterAll();
}
