/*
 * Dashboard tile pointing at a tool module, whose title and description are looked up from
 * localization keys on every read. Changing a key raises a change notice for the derived text, not
 * for the key itself. RefreshTranslations re-raises both so bindings re-read them after a language
 * switch.
 */
using sidekick.Core;
using sidekick.UI.Common;

namespace sidekick.Tools.Dashboard
{
    public class DashboardTileItem : ViewModelBase
    {
        private string titleKey = string.Empty;
        public string TitleKey { get => titleKey; set { if (titleKey != value) { titleKey = value; OnPropertyChanged(nameof(Title)); } } }
        
        private string descriptionKey = string.Empty;
        public string DescriptionKey { get => descriptionKey; set { if (descriptionKey != value) { descriptionKey = value; OnPropertyChanged(nameof(Description)); } } }

        public string Title => LocalizationManager.Instance.GetString(TitleKey);
        
        private string icon = string.Empty;
        /// <summary>
        /// Icon, IsActive and TargetModule raise no notification, so later changes do not reach the
        /// view.
        /// </summary>
        public string Icon { get => icon; set => icon = value; }

        public string Description => LocalizationManager.Instance.GetString(DescriptionKey);

        private bool isActive = true;
        public bool IsActive { get => isActive; set => isActive = value; }

        private IToolModule? targetModule;
        public IToolModule? TargetModule { get => targetModule; set => targetModule = value; }

        public void RefreshTranslations()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Description));
        }
    }
}
