/*
 * Row model for a tool's visibility toggle. IsVisible raises VisibilityChanged only when
 * SetProperty reports a real change, so listeners see each toggle once. The title is read from
 * localization on every get, and RefreshTranslations notifies it after a language switch.
 */
using System;
using System.Text;
using sidekick.Core;
using sidekick.UI.Common;

namespace sidekick.Tools.Dashboard
{
    public class ToolVisibilityItem : ViewModelBase
    {
        private string toolName = string.Empty;
        /// <summary>
        /// ToolName, Icon and TitleKey raise no change notification.
        /// </summary>
        public string ToolName { get => toolName; set => toolName = value; }
        
        private string icon = string.Empty;
        public string Icon { get => icon; set => icon = value; }
        
        private string titleKey = string.Empty;
        public string TitleKey { get => titleKey; set => titleKey = value; }
        
        public string DisplayTitle => LocalizationManager.Instance.GetString(TitleKey);
        
        private bool isVisible;
        public bool IsVisible { get => isVisible; set { if (this.SetProperty(ref isVisible, value)) VisibilityChanged?.Invoke(this, EventArgs.Empty); } }
        
        public event EventHandler? VisibilityChanged;

        public void RefreshTranslations()
        {
            OnPropertyChanged(nameof(DisplayTitle));
        }
    }
}
