/*
 * Hooks the cross search tool into the host as an IToolModule. Its view model is built from the
 * screenshot history service. The view is created on the first GetView call, and that same
 * instance is returned on every later call.
 */
using System.Windows.Controls;
using sidekick.Core;
using sidekick.UI.Common;

namespace sidekick.Tools.CrossSearch
{
    public class CrossSearchModule : IToolModule
    {
        private readonly IClipboardService _clipboardService;
        private readonly IHotkeyService _hotkeyService;
        private readonly IScreenshotHistoryService _historyService;
        
        private CrossSearchView? _view;
        private CrossSearchViewModel? _viewModel;

        public string ToolName => LocalizationManager.Instance["Dashboard_ToolCrossSearch"];
        public string ToolIcon => Constants.CrossSearchIcon;
        private bool _isEnabled = true;
        public bool IsEnabled { get => _isEnabled; set => _isEnabled = value; }

        public CrossSearchModule(IClipboardService clipboardService, IHotkeyService hotkeyService, IScreenshotHistoryService historyService)
        {
            _clipboardService = clipboardService;
            _hotkeyService = hotkeyService;
            _historyService = historyService;
        }

        public void Initialize()
        {
            _viewModel = new CrossSearchViewModel(_historyService);
        }

        public UserControl GetView()
        {
            if (_view == null)
            {
                // The host may ask for the view before calling Initialize, so the view model is
                // created here if needed and the view never receives null.
                if (_viewModel == null) Initialize();
                _view = new CrossSearchView(_viewModel!);
            }
            return _view;
        }

        public void RegisterHotkeys()
        {
        }

        public void UnregisterHotkeys()
        {
        }
    }
}
