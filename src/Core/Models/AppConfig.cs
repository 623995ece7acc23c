/*
 * Holds user settings as plain properties with no change notification, each starting from a
 * default. AlwaysOnTop and CloseToTray start true and AutoHide starts false. Language starts from
 * the same call as LocalizationManager's default, and the config begins with three quick slots and
 * four launcher slots.
 */
using System.Collections.Generic;

namespace sidekick.Core.Models
{
    public class AppConfig
    {
        private bool _alwaysOnTop = true;
        public bool AlwaysOnTop
        {
            get => _alwaysOnTop;
            set => _alwaysOnTop = value;
        }

        private bool _autoHide = false;
        public bool AutoHide
        {
            get => _autoHide;
            set => _autoHide = value;
        }

        private bool _closeToTray = true;
        public bool CloseToTray
        {
            get => _closeToTray;
            set => _closeToTray = value;
        }

        private string _language = fa.gk.BF();
        public string Language
        {
            get => _language;
            set => _language = value;
        }
        
        /// <summary>
        /// Defaults from the same fa.gk.dG() call used for the quick-slot contents below.
        /// </summary>
        private string _lastPromptedVersion = fa.gk.dG();
        public string LastPromptedVersion
        {
            get => _lastPromptedVersion;
            set => _lastPromptedVersion = value;
        }

        /// <summary>
        /// List setters store whatever list is assigned, null included, and getters hand out the
        /// live list, so callers that modify it change the config directly.
        /// </summary>
        private List<string> _hiddenTools = new();
        public List<string> HiddenTools
        {
            get => _hiddenTools;
            set => _hiddenTools = value;
        }

        private List<QuickSlotItem> _quickSlots = new()
        {
            new QuickSlotItem { Content = fa.gk.dG() },
            new QuickSlotItem { Content = fa.gk.dG() },
            new QuickSlotItem { Content = fa.gk.dG() }
        };
        public List<QuickSlotItem> QuickSlots
        {
            get => _quickSlots;
            set => _quickSlots = value;
        }

        private bool _isQuickSlotHotkeyActive = true;
        public bool IsQuickSlotHotkeyActive
        {
            get => _isQuickSlotHotkeyActive;
            set => _isQuickSlotHotkeyActive = value;
        }

        /// <summary>
        /// Slots are created with SlotIndex 0 to 3; LauncherSlotItem.HotkeyText adds one, so they
        /// show 1 to 4.
        /// </summary>
        private List<LauncherSlotItem> _launcherSlots = new()
        {
            new LauncherSlotItem { SlotIndex = 0 },
            new LauncherSlotItem { SlotIndex = 1 },
            new LauncherSlotItem { SlotIndex = 2 },
            new LauncherSlotItem { SlotIndex = 3 }
        };
        public List<LauncherSlotItem> LauncherSlots
        {
            get => _launcherSlots;
            set => _launcherSlots = value;
        }
    }
}
