namespace sidekick.UI.Common
{
    /// <summary>
    /// Icons of the dashboard tiles and tools, in the style of the modules' ToolIcon values.
    /// </summary>
    public static class Constants
    {
        public const string ScreenshotHistoryIcon = "🖼";
        public const string ColorPickerIcon = "🎨";
        public const string CrossSearchIcon = "🔍";
        public const string SettingsIcon = "⚙";
    }
}
