/*
 * Unit tests for three core pieces: looking up localized strings and the change notice sent when
 * the language changes, a quick slot taking its content from a clipboard item, and saving, loading
 * and default values in the JSON settings repository. The localization tests use the shared
 * LocalizationManager singleton, so they remove their handler afterwards and check only events
 * raised during their own run. The repository tests read and write config.json under the AppData
 * folder that the AppDataTest base class provides.
 */
using System.ComponentModel;
using sidekick.Core;
using sidekick.Core.Models;
using sidekick.Infra;
using Xunit;

namespace sidekick.Tests
{
    public class LocalizationManagerTests
    {
        [Fact]
        public void MissingKeyComesBackUnchangedAndEmptyKeyAsEmpty()
        {
            // A key with no translation comes back as given, while a known key resolves, both
            // through GetString and through the indexer.
            Assert.Equal("Dashboard_ToolCrossSearch", LocalizationManager.Instance.GetString("Dashboard_ToolCrossSearch"));
            Assert.Equal("Dashboard", LocalizationManager.Instance[LocalizationKeys.ToolNameDashboard]);
            Assert.Equal(string.Empty, LocalizationManager.Instance.GetString(string.Empty));
        }

        [Fact]
        public void LanguageChangeRaisesAnEmptyPropertyName()
        {
            var manager = LocalizationManager.Instance;
            var names = new List<string?>();
            PropertyChangedEventHandler handler = (_, e) => names.Add(e.PropertyName);
            manager.PropertyChanged += handler;
            try
            {
                // The first assignment switches between the two languages, so it is a real change
                // whatever language earlier tests left behind; the second assigns the same value
                // again, and the single expected event shows that a no-op assignment raises
                // nothing.
                manager.CurrentLanguage = manager.CurrentLanguage == "en-US" ? "ko-KR" : "en-US";
                manager.CurrentLanguage = manager.CurrentLanguage;
            }
            finally
            {
                manager.PropertyChanged -= handler;
            }
            // An empty property name tells WPF bindings that every property changed, so all bound
            // localized strings refresh at once.
            Assert.Equal(new string?[] { string.Empty }, names);
        }
    }

    public class QuickSlotItemTests
    {
        [Fact]
        public void SetContentTakesTextAndACopyOfTheMacroSteps()
        {
            var steps = new List<MacroAction> { new MacroAction { ActionType = "KeyPress", VirtualKeyCode = 65 } };
            var slot = new QuickSlotItem();

            // The command takes the ClipboardItem as its parameter.
            slot.SetContentCommand.Execute(new ClipboardItem { Content = "macro", IsMacro = true, MacroActions = steps });

            Assert.Equal("macro", slot.Content);
            Assert.True(slot.IsMacro);
            // The slot holds a different list instance with equal contents, so later changes to
            // the clipboard item's list do not reach the slot.
            Assert.NotSame(steps, slot.MacroActions);
            Assert.Equal(steps, slot.MacroActions);
        }
    }

    public class JsonSettingsRepositoryTests : AppDataTest
    {
        [Fact]
        public void SavedConfigLoadsBackWithExactlyItsSlots()
        {
            var config = new AppConfig
            {
                Language = "ko-KR",
                QuickSlots = new List<QuickSlotItem> { new QuickSlotItem { Content = "one" }, new QuickSlotItem { Content = "two" } }
            };
            // A fresh AppConfig already has four launcher slots, as the defaults test below
            // expects, so index 3 is the last one.
            config.LauncherSlots[3].FilePath = "/tmp/tool.exe";
            new JsonSettingsRepository().SaveConfig(config);

            // A second repository instance makes sure the values come from the file and not from
            // state held by the first.
            var loaded = new JsonSettingsRepository().LoadConfig();

            // Exactly two slots come back, so the loader neither pads the list nor merges in the
            // three default quick slots.
            Assert.Equal(new[] { "one", "two" }, loaded.QuickSlots.Select(s => s.Content));
            Assert.Equal(new[] { 0, 1, 2, 3 }, loaded.LauncherSlots.Select(s => s.SlotIndex));
            Assert.Equal("/tmp/tool.exe", loaded.LauncherSlots[3].FilePath);
            Assert.Equal("ko-KR", loaded.Language);
        }

        [Fact]
        public void MissingOrBrokenFileGivesTheDefaults()
        {
            var repo = new JsonSettingsRepository();
            // Nothing has been written yet, so the load falls back to defaults, which have three
            // quick slots.
            Assert.Equal(3, repo.LoadConfig().QuickSlots.Count);

            Directory.CreateDirectory(Path.Combine(AppData, "sideKick"));
            // Malformed JSON must not throw; it gives the same defaults as a missing file.
            File.WriteAllText(Path.Combine(AppData, "sideKick", "config.json"), "{ not json");
            var config = repo.LoadConfig();
            Assert.Equal(3, config.QuickSlots.Count);
            Assert.Equal(4, config.LauncherSlots.Count);
            Assert.True(config.AlwaysOnTop);
        }
    }
}
