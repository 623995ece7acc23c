/*
 * Tests the dashboard view model against a real MainViewModel and JSON repository, with hotkey
 * registrations captured by RecordingHotkeyService. Where it can, each test checks an effect three
 * ways: on the live view model, in the reloaded config, and on a freshly built DashboardViewModel
 * that reads the saved state. Launcher slots are filled with small files written under the test's
 * AppData folder, and their hotkeys are looked up by id in the recorder's Registered map.
 */
using sidekick.Core;
using sidekick.Infra;
using sidekick.Tools.Dashboard;
using sidekick.Tools.Screenshot;
using sidekick.UI.Main;
using Xunit;

namespace sidekick.Tests
{
    public class DashboardViewModelTests : AppDataTest
    {
        /// <summary>
        /// One recorder is shared by both modules and the view model, so every registration lands
        /// in the same map.
        /// </summary>
        private readonly RecordingHotkeyService _hotkeys = new();
        private readonly JsonSettingsRepository _repo;
        private readonly MainViewModel _main;
        private readonly ScreenshotModule _screenshot;
        private readonly DashboardViewModel _vm;

        /// <summary>
        /// Joined as MainWindow joins them; the dashboard builds its view model once every tool is
        /// added.
        /// </summary>
        public DashboardViewModelTests()
        {
            _repo = new JsonSettingsRepository();
            _main = new MainViewModel(_repo);
            // Only the hotkey service is supplied; the other dependencies get null! because these
            // tests do not exercise them.
            _screenshot = new ScreenshotModule(null!, _hotkeys, null!, null!, null!);
            _main.AddTool(new DashboardModule(_main, _hotkeys));
            _main.AddTool(_screenshot);
            _vm = new DashboardViewModel(_main, _hotkeys);
        }

        /// <summary>
        /// Expected location of a slot's own copy of a dropped file: AppData/SideKick/Slots/name.
        /// </summary>
        private string SlotCopy(string name) => Path.Combine(AppData, "SideKick", "Slots", name);

        private string NewFile(string name)
        {
            var dir = Path.Combine(AppData, "drop");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // Three arbitrary bytes are enough, because only the file's existence, name and
            // extension matter here.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        [Fact]
        public void ChoosingKoreanAppliesAndSavesIt()
        {
            _vm.SelectedLanguageItem = _vm.Languages.Single(l => l.Code == "ko-KR");

            Assert.Equal("ko-KR", LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("ko-KR", _repo.LoadConfig().Language);
            // The third check shows that a new view model takes its selected language from the
            // saved config.
            Assert.Equal("ko-KR", new DashboardViewModel(_main, _hotkeys).SelectedLanguageItem?.Code);
        }

        [Fact]
        public void HidingAToolRemovesItsTileAndSavesIt()
        {
            _vm.VisibilityItems.Single(i => i.TitleKey == "Dashboard_ToolColorPicker").IsVisible = false;

            Assert.DoesNotContain(_vm.Tiles, t => t.TitleKey == "Dashboard_ToolColorPicker");
            // Hidden tools are stored by their title keys.
            Assert.Equal(new[] { "Dashboard_ToolColorPicker" }, _repo.LoadConfig().HiddenTools);
            Assert.DoesNotContain(new DashboardViewModel(_main, _hotkeys).Tiles, t => t.TitleKey == "Dashboard_ToolColorPicker");
        }

        [Fact]
        public void DroppedImageIsCopiedNamedAndGetsItsHotkey()
        {
            _vm.RegisterFileToSlot(0, NewFile("shot.png"));

            var slot = _vm.LauncherSlots[0];
            // An image is copied into the Slots folder as slot_<index><extension>, and the display
            // name is the dropped file's name without its extension.
            Assert.Equal(SlotCopy("slot_0.png"), slot.FilePath);
            Assert.True(File.Exists(slot.FilePath));
            Assert.Equal("shot", slot.DisplayName);
            // Slot hotkeys use id 200 plus the slot index, modifier value 1 and the digit of index
            // + 1: slot 0 gets id 200 with '1', and slot 2 below gets id 202 with '3'.
            Assert.Equal((1, (int)'1'), _hotkeys.Registered[200]);
            Assert.Equal(SlotCopy("slot_0.png"), _repo.LoadConfig().LauncherSlots[0].FilePath);
        }

        [Fact]
        public void OtherFileIsReferencedWhereItIs()
        {
            var path = NewFile("notes.txt");
            _vm.RegisterFileToSlot(2, path);

            Assert.Equal(path, _vm.LauncherSlots[2].FilePath);
            Assert.Equal("notes", _vm.LauncherSlots[2].DisplayName);
            // A non-image file is used from where it lies, and the Slots folder is never created.
            Assert.False(Directory.Exists(Path.Combine(AppData, "SideKick", "Slots")));
            Assert.Equal((1, (int)'3'), _hotkeys.Registered[202]);
        }

        [Fact]
        public void ClearingASlotEmptiesItDeletesItsCopyAndFreesItsHotkey()
        {
            _vm.RegisterFileToSlot(0, NewFile("shot.png"));

            // The command takes the slot itself as its parameter.
            _vm.ClearSlotCommand.Execute(_vm.LauncherSlots[0]);

            Assert.False(_vm.LauncherSlots[0].HasFile);
            Assert.False(File.Exists(SlotCopy("slot_0.png")));
            Assert.False(_hotkeys.Registered.ContainsKey(200));
            Assert.False(_repo.LoadConfig().LauncherSlots[0].HasFile);
        }

        [Fact]
        public void SlotHotkeysSwitchedOffAreReleasedAndSaved()
        {
            _vm.RegisterFileToSlot(1, NewFile("shot.bmp"));

            // Switching the option off releases every slot hotkey and saves the flag.
            _vm.IsQuickSlotHotkeyActive = false;

            Assert.Empty(_hotkeys.Registered);
            Assert.False(_repo.LoadConfig().IsQuickSlotHotkeyActive);
            // Registering again while the option is off adds nothing, so the flag controls
            // registration as well as release.
            _vm.RegisterQuickSlotHotkeys();
            Assert.Empty(_hotkeys.Registered);
        }

        [Fact]
        public void TilesOpenTheirToolAndToollessTilesDoNothing()
        {
            _vm.NavigateCommand.Execute(_vm.Tiles.Single(t => t.TitleKey == "Dashboard_ToolScreenshotHistory"));
            Assert.Same(_screenshot, _main.CurrentTool);

            // The color picker and settings tiles have no tool behind them, so navigating to them
            // leaves the screenshot tool current.
            _vm.NavigateCommand.Execute(_vm.Tiles.Single(t => t.TitleKey == "Dashboard_ToolColorPicker"));
            _vm.NavigateCommand.Execute(_vm.Tiles.Single(t => t.TitleKey == "Dashboard_ToolSettings"));
            Assert.Same(_screenshot, _main.CurrentTool);
        }
    }
}
