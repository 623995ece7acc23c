namespace sidekick.Core
{
    /// <summary>
    /// Keys passed to LocalizationManager. A key that the tables lack is shown as itself.
    /// </summary>
    public static class LocalizationKeys
    {
        /// <summary>
        /// MainViewModel finds the dashboard by the ToolName "Dashboard", which is this key.
        /// </summary>
        public const string ToolNameDashboard = "Dashboard";

        public const string ToolsClipboardCurrentProfilePrefix = "tools.clipboard.profile.current.prefix";
        public const string ToolsClipboardCurrentProfileSuffix = "tools.clipboard.profile.current.suffix";
        public const string ToolsClipboardFileDefaultName = "tools.clipboard.file.default_name";
        /// <summary>
        /// Goes to the file dialogs as their filter, so the key itself is a working filter.
        /// </summary>
        public const string ToolsClipboardFileFilter = "tools.clipboard.file.filter (*.json)|*.json";
        public const string ToolsClipboardInvalidFileText = "tools.clipboard.load.invalid_file";
        public const string ToolsClipboardListMacroFormat = "tools.clipboard.list.macro_format";
        public const string ToolsClipboardLoadErrorTitle = "tools.clipboard.load.error.title";
        public const string ToolsClipboardLoadFailedText = "tools.clipboard.load.failed";
        public const string ToolsClipboardLoadFileNotFoundText = "tools.clipboard.load.file_not_found";
        public const string ToolsClipboardLoadSuccessTitle = "tools.clipboard.load.success.title";
        public const string ToolsClipboardLoadSuccessTitleTextFormat = "tools.clipboard.load.success.text_format";
        public const string ToolsClipboardMacroStepActionTypeKeyPress = "tools.clipboard.macro.step.key_press";
        public const string ToolsClipboardNewSlot = "tools.clipboard.slot.new";
        public const string ToolsClipboardSaveErrorText = "tools.clipboard.save.error.text";
        public const string ToolsClipboardSaveErrorTitle = "tools.clipboard.save.error.title";
        public const string ToolsClipboardSaveSuccessText = "tools.clipboard.save.success.text";
        public const string ToolsClipboardSaveSuccessTitle = "tools.clipboard.save.success.title";
    }
}
