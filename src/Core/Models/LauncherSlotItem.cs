/*
 * Describes one launcher slot: its zero-based position, a file path and a display name, with
 * HasFile true only for a non-empty path.
 */
namespace sidekick.Core.Models
{
    public class LauncherSlotItem
    {
        private int _slotIndex;
        public int SlotIndex
        {
            get => _slotIndex;
            set => _slotIndex = value;
        }

        private string _filePath = string.Empty;
        public string FilePath
        {
            get => _filePath;
            set => _filePath = value;
        }

        private string _displayName = string.Empty;
        public string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        public bool HasFile => !string.IsNullOrEmpty(FilePath);

        /// <summary>
        /// Shows the one-based slot number after the fa.gk.dg() prefix; SlotIndex 2 gives the
        /// prefix followed by 3.
        /// </summary>
        public string HotkeyText => $"{fa.gk.dg()}{(SlotIndex + 1)}";
    }
}
