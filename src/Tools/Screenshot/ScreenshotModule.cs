/*
 * Adapts the screenshot tool to the host's module interface and stores the injected services.
 * Initialize builds a ScreenshotViewModel from those services. The first GetView call creates a
 * single ScreenshotView, and later calls return that same view. Hotkey registration and removal
 * are forwarded to the view model and do nothing until Initialize has run, either directly or
 * through GetView.
 */
using System.Windows;
using System.Windows.Controls;
using sidekick.Core;

namespace sidekick.Tools.Screenshot
{
    public class ScreenshotModule : IToolModule
    {
        private readonly IClipboardService _clipboardService;
        private readonly IHotkeyService _hotkeyService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IScreenshotHistoryService _historyService;
        private ScreenshotView? _view;
        private ScreenshotViewModel? _viewModel;

        /// <summary>
        /// Read from the localization manager on every access, so the name follows the current
        /// language.
        /// </summary>
        public string ToolName => LocalizationManager.Instance["ScreenshotHistory"];
        public string ToolIcon => "📷";
        public bool IsEnabled { get; set; } = true;

        public ScreenshotModule(
            IClipboardService clipboardService,
            IHotkeyService hotkeyService,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            IScreenshotHistoryService historyService)
        {
            _clipboardService = clipboardService;
            _hotkeyService = hotkeyService;
            _fileDialogService = fileDialogService;
            _messageDialogService = messageDialogService;
            _historyService = historyService;
        }

        public void Initialize()
        {
            // Calling this again replaces the view model, but a view that already exists keeps its
            // DataContext on the earlier instance.
            _viewModel = new ScreenshotViewModel(_clipboardService, _hotkeyService, _fileDialogService, _messageDialogService, _historyService);
        }

        public UserControl GetView()
        {
            if (_view == null)
            {
                if (_viewModel == null)
                {
                    // Ensures a view model exists before the view is built, which the
                    // null-forgiving operator below relies on.
                    Initialize();
                }
                _view = new ScreenshotView(_viewModel!);
            }
            return _view;
        }

        public void RegisterHotkeys()
        {
            _viewModel?.RegisterGlobalHotkeys();
        }

        public void UnregisterHotkeys()
        {
            _viewModel?.UnregisterGlobalHotkeys();
        }
    }
}
