/*
 * Plugs the dashboard into the tool host as a module with a localized name and a fixed icon. The
 * view and its view model are built lazily on the first GetView call, or by an explicit
 * Initialize, and share the MainViewModel and hotkey service given to the constructor. Hotkey
 * register and unregister calls go to the view model and do nothing until it exists.
 */
using sidekick.Core;
using sidekick.UI.Main;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace sidekick.Tools.Dashboard
{
    public class DashboardModule : sidekick.Core.IToolModule
    {
        private readonly MainViewModel _mainViewModel;
        private readonly IHotkeyService _hotkeyService;
        private DashboardView? _dashboardView;
        private DashboardViewModel? _viewModel;

        /// <summary>
        /// Read from LocalizationManager on every get, so the name follows a language switch.
        /// </summary>
        public string ToolName => LocalizationManager.Instance.GetString(LocalizationKeys.ToolNameDashboard);
        public string ToolIcon => "🏗";

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }

        public DashboardModule(MainViewModel mainViewModel, IHotkeyService hotkeyService)
        {
            _mainViewModel = mainViewModel;
            _hotkeyService = hotkeyService;
        }

        public DashboardViewModel? ViewModel 
        { 
            get => _viewModel; 
            private set => _viewModel = value; 
        }

        /// <summary>
        /// Each call builds a new view model and view, replacing any earlier pair.
        /// </summary>
        public void Initialize()
        {
            _viewModel = new DashboardViewModel(_mainViewModel, _hotkeyService);
            _dashboardView = new DashboardView { DataContext = _viewModel };
            // Routing skipped the slot hotkeys while no view model existed, so a current dashboard
            // registers them now.
            if (_mainViewModel.CurrentTool == this) _viewModel.RegisterQuickSlotHotkeys();
        }

        public UserControl GetView()
        {
            if (_dashboardView == null)
            {
                Initialize();
            }
            return _dashboardView!;
        }

        /// <summary>
        /// The null-conditional call means requests made before Initialize are silently ignored.
        /// </summary>
        public void RegisterHotkeys()
        {
            _viewModel?.RegisterQuickSlotHotkeys();
        }

        public void UnregisterHotkeys()
        {
            _viewModel?.UnregisterQuickSlotHotkeys();
        }
    }
}
