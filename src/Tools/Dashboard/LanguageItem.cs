/*
 * Plain pair of a language code and display name, without change notification.
 */
namespace sidekick.Tools.Dashboard
{
    public class LanguageItem
    {
        private string code = string.Empty;
        public string Code { get => code; set => code = value; }
        
        private string displayName = string.Empty;
        public string DisplayName { get => displayName; set => displayName = value; }
    }
}
