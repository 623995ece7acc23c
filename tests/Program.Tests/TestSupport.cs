using sidekick.Core;
using Xunit;

// Tests share %AppData% (through XDG_CONFIG_HOME) and the LocalizationManager singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sidekick.Tests
{
    /// <summary>
    /// Gives each test an empty AppData folder: on Linux, ApplicationData is XDG_CONFIG_HOME.
    /// </summary>
    public abstract class AppDataTest : IDisposable
    {
        protected readonly string AppData;

        protected AppDataTest()
        {
            AppData = Path.Combine(Path.GetTempPath(), "sidekick-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        public void Dispose() => Directory.Delete(AppData, true);
    }

    /// <summary>
    /// Stands in for the Win32 hotkey service and keeps what is registered.
    /// </summary>
    public class RecordingHotkeyService : IHotkeyService
    {
        public readonly Dictionary<int, (int Modifiers, int Vk)> Registered = new();
        public readonly List<int> Unregistered = new();

        public bool RegisterHotkey(int id, int fsModifiers, int vk, Action action)
        {
            Registered[id] = (fsModifiers, vk);
            return true;
        }

        public void UnregisterHotkey(int id)
        {
            Registered.Remove(id);
            Unregistered.Add(id);
        }

        public void UnregisterAll() => Registered.Clear();
    }
}
