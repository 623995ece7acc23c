using sidekick.Core;
using sidekick.UI.Common;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace sidekick.UI.Main
{
    /// <summary>
    /// Holds the tool list, the current tool and three window preferences for the main window.
    /// Preferences are read once in the constructor; each later change reloads the stored config,
    /// overwrites those three values and saves it. Changing the current tool raises the dependent
    /// properties and reroutes hotkeys so that, among clipboard, dashboard and screenshot modules,
    /// only the current one holds its hotkeys. The dashboard is found by its ToolName "Dashboard"
    /// for navigation and the settings toggle.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private readonly ObservableCollection<IToolModule> _tools = new ObservableCollection<IToolModule>();
        /// <summary>
        /// When null, the constructor uses default settings and SaveSettings does nothing.
        /// </summary>
        private readonly ISettingsRepository? _settingsRepository;
        private IToolModule? _currentTool;
        private bool _alwaysOnTop;
        private bool _autoHide;
        private bool _closeToTray;

        public ISettingsRepository? SettingsRepository => _settingsRepository;


        public ObservableCollection<IToolModule> Tools => _tools;

        public IToolModule? CurrentTool
        {
            get => _currentTool;
            set
            {
                // The extra notifications and hotkey rerouting run only when SetProperty reports a
                // change.
                if (SetProperty(ref _currentTool, value))
                {
                    OnPropertyChanged(nameof(CurrentToolView));
                    OnPropertyChanged(nameof(IsOnDashboard));
                    OnPropertyChanged(nameof(CanGoToDashboard));
                    UpdateHotkeyRouting();
                }
            }
        }

        /// <summary>
        /// Calls GetView on every read of the property.
        /// </summary>
        public object? CurrentToolView => _currentTool?.GetView();

        public bool AlwaysOnTop
        {
            get => _alwaysOnTop;
            set
            {
                // The constructor assigns the backing fields directly, so loading settings does
                // not trigger a save.
                if (SetProperty(ref _alwaysOnTop, value))
                {
                    SaveSettings();
                }
            }
        }

        public bool AutoHide
        {
            get => _autoHide;
            set
            {
                if (SetProperty(ref _autoHide, value))
                {
                    SaveSettings();
                }
            }
        }

        public bool CloseToTray
        {
            get => _closeToTray;
            set
            {
                if (SetProperty(ref _closeToTray, value))
                {
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// All dashboard detection in this class relies on the exact name "Dashboard".
        /// </summary>
        public bool IsOnDashboard => CurrentTool?.ToolName == "Dashboard";
        public bool CanGoToDashboard => !IsOnDashboard;

        public ICommand ToggleAlwaysOnTopCommand { get; }
        public ICommand ToggleAutoHideCommand { get; }
        public ICommand SelectToolCommand { get; }
        public ICommand GoToDashboardCommand { get; }
        public ICommand ToggleSettingsCommand { get; }

        public MainViewModel(ISettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;

            // A missing config falls back to default values.
            var config = _settingsRepository?.LoadConfig() ?? new sidekick.Core.Models.AppConfig();
            _alwaysOnTop = config.AlwaysOnTop;
            _autoHide = config.AutoHide;
            _closeToTray = config.CloseToTray;

            // The language is changed only when one was stored.
            if (config.Language != null)
            {
                sidekick.Core.LocalizationManager.Instance.CurrentLanguage = config.Language;
            }

            ToggleAlwaysOnTopCommand = new RelayCommand(ToggleAlwaysOnTop);
            ToggleAutoHideCommand = new RelayCommand(ToggleAutoHide);
            SelectToolCommand = new RelayCommand(SelectTool);
            GoToDashboardCommand = new RelayCommand(GoToDashboard);
            ToggleSettingsCommand = new RelayCommand(ToggleSettings);
        }

        public void AddTool(IToolModule tool)
        {
            _tools.Add(tool);
            // Only the first added tool becomes current; at that moment it is the only tool, so
            // just its hotkeys register, and later additions are not rerouted until the selection
            // changes.
            if (_currentTool == null)
            {
                CurrentTool = tool;
            }
        }

        private void SaveSettings()
        {
            if (_settingsRepository == null) return;

            // Reloaded so that fields this class does not own, such as the language, are kept when
            // saving.
            var config = _settingsRepository.LoadConfig() ?? new sidekick.Core.Models.AppConfig();
            config.AlwaysOnTop = AlwaysOnTop;
            config.AutoHide = AutoHide;
            config.CloseToTray = CloseToTray;
            _settingsRepository.SaveConfig(config);
        }

        private void UpdateHotkeyRouting()
        {
            // Iterate over all tools with the selected one last: Windows refuses a keystroke that
            // another id still holds, so the others release theirs before it registers its own.
            foreach (var tool in Tools.OrderBy(t => t == CurrentTool))
            {
                // Example: with Dashboard, Clipboard and Screenshot and Clipboard current, the
                // order is Dashboard, Screenshot, Clipboard; the first two unregister, then
                // Clipboard registers. Other module types are skipped.
                if (tool is Tools.Clipboard.ClipboardModule cb)
                {
                    if (CurrentTool == cb) cb.RegisterHotkeys();
                    else cb.UnregisterHotkeys();
                }
                else if (tool is Tools.Dashboard.DashboardModule dsb)
                {
                    if (CurrentTool == dsb) dsb.RegisterHotkeys();
                    else dsb.UnregisterHotkeys();
                }
                else if (tool is Tools.Screenshot.ScreenshotModule sc)
                {
                    if (CurrentTool == sc) sc.RegisterHotkeys();
                    else sc.UnregisterHotkeys();
                }
            }
        }

        private void ToggleAlwaysOnTop()
        {
            AlwaysOnTop = !AlwaysOnTop;
        }

        private void ToggleAutoHide()
        {
            AutoHide = !AutoHide;
        }

        private void SelectTool(object? parameter)
        {
            if (parameter is IToolModule tool)
            {
                CurrentTool = tool;
            }
        }

        private void GoToDashboard()
        {
            // With no dashboard in the list the command does nothing.
            var dashboard = _tools.FirstOrDefault(t => t.ToolName == "Dashboard");
            if (dashboard != null)
            {
                CurrentTool = dashboard;
            }
        }

        private void ToggleSettings()
        {
            // Find the dashboard module and toggle its settings mode
            var dashboardModule = _tools.FirstOrDefault(t => t.ToolName == "Dashboard") as Tools.Dashboard.DashboardModule;
            if (dashboardModule != null)
            {
                dashboardModule.GetView(); // Ensures ViewModel is initialized
                // May be null until the view has been created, hence the GetView call above.
                var vm = dashboardModule.ViewModel;
                if (vm != null)
                {
                    // From another tool it always opens the dashboard in settings mode; on the
                    // dashboard it flips between settings and normal mode.
                    if (CurrentTool != dashboardModule)
                    {
                        CurrentTool = dashboardModule;
                        vm.IsSettingsMode = true;
                    }
                    else
                    {
                        vm.IsSettingsMode = !vm.IsSettingsMode;
                    }
                }
            }
        }
    }
}
