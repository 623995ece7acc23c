/*
 * Tests the window toggles and dashboard navigation of MainViewModel against a real JSON
 * repository in the test's AppData folder. The first test shows that a toggle rewrites the config
 * without losing fields it does not touch; the second builds the tool list the same way the
 * dashboard tests do.
 */
using sidekick.Infra;
using sidekick.Tools.Dashboard;
using sidekick.Tools.Screenshot;
using sidekick.UI.Main;
using Xunit;

namespace sidekick.Tests
{
    public class MainViewModelTests : AppDataTest
    {
        [Fact]
        public void ToggledWindowOptionIsSavedAndOtherSettingsKept()
        {
            var repo = new JsonSettingsRepository();
            var stored = repo.LoadConfig();
            stored.Language = "ko-KR";
            // The language is saved beforehand so the test can check it survives the toggles'
            // save.
            repo.SaveConfig(stored);

            var vm = new MainViewModel(repo);
            // Each toggle flips the loaded value: AlwaysOnTop starts true from the defaults and
            // ends false, and AutoHide ends true.
            vm.ToggleAutoHideCommand.Execute(null);
            vm.ToggleAlwaysOnTopCommand.Execute(null);

            var config = new JsonSettingsRepository().LoadConfig();
            Assert.True(config.AutoHide);
            Assert.False(config.AlwaysOnTop);
            Assert.Equal("ko-KR", config.Language);
        }

        [Fact]
        public void GoToDashboardMakesTheDashboardCurrent()
        {
            var hotkeys = new RecordingHotkeyService();
            var vm = new MainViewModel(new JsonSettingsRepository());
            var dashboard = new DashboardModule(vm, hotkeys);
            var screenshot = new ScreenshotModule(null!, hotkeys, null!, null!, null!);
            vm.AddTool(dashboard);
            vm.AddTool(screenshot);

            vm.SelectToolCommand.Execute(screenshot);
            Assert.Same(screenshot, vm.CurrentTool);
            // With another tool current, going back to the dashboard becomes available.
            Assert.True(vm.CanGoToDashboard);

            vm.GoToDashboardCommand.Execute(null);
            Assert.Same(dashboard, vm.CurrentTool);
            Assert.True(vm.IsOnDashboard);
        }
    }
}
