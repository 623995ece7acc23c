using sidekick.Core;
using sidekick.UI.Common;
using System.Windows.Controls;

namespace sidekick.Tools.Clipboard
{
    /// <summary>
    /// Clipboard module that provides clipboard history and quick slots functionality
    /// </summary>
    public class ClipboardModule : IToolModule
    {
        private readonly IClipboardService _clipboardService;
        private readonly IHotkeyService _hotkeyService;
        private readonly ISettingsRepository _settingsRepository;
        private ClipboardView? _view;
        private ClipboardViewModel? _viewModel;

        /// <summary>
        /// Gets the display name of the tool.
        /// </summary>
        public string ToolName => LocalizationManager.Instance["Clipboard"];

        /// <summary>
        /// Gets the icon for the tool (Unicode character or path).
        /// </summary>
        public string ToolIcon => "📋";

        /// <summary>
        /// Gets a value indicating whether the tool is currently enabled.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public ClipboardModule(
            IClipboardService clipboardService,
            IHotkeyService hotkeyService,
            ISettingsRepository settingsRepository,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService)
        {
            _clipboardService = clipboardService;
            _hotkeyService = hotkeyService;
            _settingsRepository = settingsRepository;
            // The view model is built eagerly so hotkeys can be registered before GetView is ever
            // called. The dialog services go only to the view model.
            _viewModel = new ClipboardViewModel(
                _clipboardService,
                _hotkeyService,
                _settingsRepository,
                fileDialogService,
                messageDialogService
            );
        }

        /// <summary>
        /// Nothing to do here, because all setup happens in the constructor.
        /// </summary>
        public void Initialize()
        {
        }

        public UserControl GetView()
        {
            // The view is created once and reused, so every call returns the same control bound to
            // the same view model.
            if (_view == null)
            {
                _view = new ClipboardView
                {
                    DataContext = _viewModel
                };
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
