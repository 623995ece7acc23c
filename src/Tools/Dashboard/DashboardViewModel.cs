/*
 * Backs the dashboard page, which holds navigation tiles, language choice, tile visibility and
 * four launcher slots. The constructor builds these in order: language list, tile list, visibility
 * toggles, visible tiles, then slots. Later steps read the tile list built before them. The
 * settings repository is the shared store: every change reloads the config, overwrites the
 * dashboard fields and saves it, and the visible tiles are re-read from it. Each slot with a path
 * gets an Alt+digit hotkey whose id is 200 plus the slot index, and firing it opens the slot's
 * path through explorer.exe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using sidekick.Core;
using sidekick.Core.Models;
using sidekick.UI.Common;
using sidekick.UI.Main;

namespace sidekick.Tools.Dashboard
{
    public class DashboardViewModel : ViewModelBase
    {
        /// <summary>
        /// Slot hotkey ids run from 200 to 203. Registering and unregistering both derive the id
        /// from this base, so they always refer to the same hotkey.
        /// </summary>
        private const int QuickSlotHotkeyBaseId = 200;
        private const int ModifierAlt = 1;

        private readonly MainViewModel _mainViewModel;
        private readonly IHotkeyService _hotkeyService;
        
        /// <summary>
        /// Only the tiles not hidden by the user; LoadTiles rebuilds it from _allTiles.
        /// </summary>
        public ObservableCollection<DashboardTileItem> Tiles { get; } = new();
        public ObservableCollection<LanguageItem> Languages { get; } = new();
        public ObservableCollection<ToolVisibilityItem> VisibilityItems { get; } = new();
        public ObservableCollection<LauncherSlotItem> LauncherSlots { get; } = new();

        private bool _isSettingsMode;
        public bool IsSettingsMode
        {
            get => _isSettingsMode;
            set => SetProperty(ref _isSettingsMode, value);
        }

        private LanguageItem? _selectedLanguageItem;
        public LanguageItem? SelectedLanguageItem
        {
            get => _selectedLanguageItem;
            set 
            {
                // Runs only when SetProperty returns true and the new value is non-null. It then
                // switches the app language, persists the choice and re-translates the tile and
                // toggle texts.
                if (SetProperty(ref _selectedLanguageItem, value) && value != null)
                {
                    LocalizationManager.Instance.CurrentLanguage = value.Code;
                    SaveSettingsToConfig();
                    RefreshTranslations();
                }
            }
        }

        /// <summary>
        /// Master list of all four tiles in fixed order. Tiles and VisibilityItems are both derived
        /// from it.
        /// </summary>
        private readonly List<DashboardTileItem> _allTiles = new();

        private bool _isQuickSlotHotkeyActive = true;
        public bool IsQuickSlotHotkeyActive
        {
            get => _isQuickSlotHotkeyActive;
            set 
            {
                // Turning the switch on re-registers hotkeys for filled slots. Turning it off
                // removes all four, and the new state is saved first either way.
                if (SetProperty(ref _isQuickSlotHotkeyActive, value))
                {
                    SaveSettingsToConfig();
                    if (value)
                    {
                        RegisterQuickSlotHotkeys();
                    }
                    else
                    {
                        UnregisterQuickSlotHotkeys();
                    }
                }
            }
        }

        public ICommand NavigateCommand { get; }
        public ICommand ToggleSettingsModeCommand { get; }
        public ICommand ClearSlotCommand { get; }

        public DashboardViewModel(MainViewModel mainViewModel, IHotkeyService hotkeyService)
        {
            _mainViewModel = mainViewModel;
            _hotkeyService = hotkeyService;
            NavigateCommand = new RelayCommand(ExecuteNavigate);
            ToggleSettingsModeCommand = new RelayCommand(_ => IsSettingsMode = !IsSettingsMode);
            ClearSlotCommand = new RelayCommand(ExecuteClearSlot);
            
            // Any property change on the localization manager re-translates, not only a language
            // change made from this page.
            LocalizationManager.Instance.PropertyChanged += OnLanguageChanged;
            
            // The order matters here. Visibility items and tiles iterate _allTiles, so
            // InitializeTargets must run before them.
            PopulateLanguageOptions();
            InitializeTargets();
            InitializeVisibilityItems();
            LoadTiles();
            LoadLauncherSlots();
        }

        private void PopulateLanguageOptions()
        {
            Languages.Add(new LanguageItem { Code = "en-US", DisplayName = "English (US)" });
            Languages.Add(new LanguageItem { Code = "ko-KR", DisplayName = "한국어 (대한민국)" });

            var config = _mainViewModel.SettingsRepository.LoadConfig() ?? new AppConfig();
            var currentCode = config.Language ?? "en-US";
            // The field is set directly so that the setter's side effects (saving config,
            // switching language) do not run during construction. An unknown saved code falls back
            // to the first entry, English.
            _selectedLanguageItem = Languages.FirstOrDefault(l => l.Code == currentCode) ?? Languages.FirstOrDefault();
        }

        private void InitializeTargets()
        {
            // Each lookup may find nothing. A tile whose TargetModule is null stays listed but
            // ExecuteNavigate will not switch to it.
            var historyTool = _mainViewModel.Tools.FirstOrDefault(t => t.ToolName == "ScreenshotHistory");
            var colorPickerTool = _mainViewModel.Tools.FirstOrDefault(t => t.ToolName == "ColorPicker");
            var crossSearchTool = _mainViewModel.Tools.FirstOrDefault(t => t.ToolName == "Reverse Image Search" || t.ToolName == "CrossSearch");
            var settingsTool = _mainViewModel.Tools.FirstOrDefault(t => t.ToolName == "Settings" || t.ToolName == "Preferences");
            
            _allTiles.Add(new DashboardTileItem
            {
                TitleKey = "Dashboard_ToolScreenshotHistory",
                Icon = Constants.ScreenshotHistoryIcon,
                DescriptionKey = "Dashboard_ToolScreenshotHistoryDesc",
                IsActive = true,
                TargetModule = historyTool
            });

            _allTiles.Add(new DashboardTileItem
            {
                TitleKey = "Dashboard_ToolColorPicker",
                Icon = Constants.ColorPickerIcon,
                DescriptionKey = "Dashboard_ToolColorPickerDesc",
                IsActive = true,
                TargetModule = colorPickerTool
            });

            _allTiles.Add(new DashboardTileItem
            {
                TitleKey = "Dashboard_ToolCrossSearch",
                Icon = Constants.CrossSearchIcon,
                DescriptionKey = "Dashboard_ToolCrossSearchDesc",
                IsActive = true,
                TargetModule = crossSearchTool
            });

            _allTiles.Add(new DashboardTileItem
            {
                TitleKey = "Dashboard_ToolSettings",
                Icon = Constants.SettingsIcon,
                DescriptionKey = "Dashboard_ToolSettingsDesc",
                IsActive = true,
                TargetModule = settingsTool
            });
        }

        private void InitializeVisibilityItems()
        {
            var config = _mainViewModel.SettingsRepository.LoadConfig() ?? new AppConfig();
            var hidden = config.HiddenTools ?? new List<string>();

            foreach (var tile in _allTiles)
            {
                
                // Hidden tools are stored by TitleKey rather than the translated title, so the
                // setting survives a language change.
                bool isVisible = !hidden.Contains(tile.TitleKey);
                var item = new ToolVisibilityItem 
                { 
                    ToolName = tile.Title, 
                    Icon = tile.Icon,
                    TitleKey = tile.TitleKey,
                    IsVisible = isVisible 
                };
                // Every toggle of a checkbox saves the config and rebuilds the visible tiles
                // through OnVisibilityChanged.
                item.VisibilityChanged += OnVisibilityChanged;
                VisibilityItems.Add(item);
            }
        }

        private void LoadTiles()
        {
            var config = _mainViewModel.SettingsRepository.LoadConfig() ?? new AppConfig();
            var hidden = config.HiddenTools ?? new List<string>();
            
            // The same tile objects from _allTiles are reused, so their translation state is
            // shared with the master list.
            Tiles.Clear();
            foreach (var tile in _allTiles)
            {
                
                if (!hidden.Contains(tile.TitleKey))
                {
                    Tiles.Add(tile);
                }
            }
        }

        private void SaveSettingsToConfig()
        {
            // The config is reloaded first so fields this page does not own are kept. Only
            // language, hidden tools, hotkey switch and slots are overwritten.
            var config = _mainViewModel.SettingsRepository.LoadConfig() ?? new AppConfig();
            config.Language = SelectedLanguageItem?.Code ?? "en-US";
            // Visible tools are not stored; only the keys of unchecked items are saved.
            config.HiddenTools = VisibilityItems.Where(i => !i.IsVisible).Select(i => i.TitleKey).ToList();
            config.IsQuickSlotHotkeyActive = IsQuickSlotHotkeyActive;
            config.LauncherSlots = LauncherSlots.ToList();
            
            _mainViewModel.SettingsRepository.SaveConfig(config);
            
        }

        private void RefreshTranslations()
        {
            foreach (var tile in _allTiles)
            {
                tile.RefreshTranslations();
            }
            foreach (var vItem in VisibilityItems)
            {
                vItem.RefreshTranslations();
            }
        }

        private string CopyFileToSlotFolder(int index, string sourcePath)
        {
            try 
            {
                // Files are copied into a fixed folder under the user's roaming application data.
                // Example: index 2 with "C:\pics\a.png" gives "...\SideKick\Slots\slot_2.png".
                var slotDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SideKick", "Slots");
                if (!Directory.Exists(slotDir)) Directory.CreateDirectory(slotDir);
                
                var ext = Path.GetExtension(sourcePath);
                if (string.IsNullOrEmpty(ext)) ext = ".lnk"; 

                var destPath = Path.Combine(slotDir, $"slot_{index}{ext}");

                
                // Any earlier copy for this index is deleted under each of the three extensions,
                // so a slot keeps a single file even when the new extension differs.
                string[] extensions = { ".lnk", ".png", ".bmp" };
                foreach (var e in extensions)
                {
                    var oldFile = Path.Combine(slotDir, $"slot_{index}{e}");
                    if (File.Exists(oldFile)) File.Delete(oldFile);
                }

                File.Copy(sourcePath, destPath, true);
                return destPath;
            }
            catch (Exception)
            {
                // On any I/O failure the slot points at the original file instead of a copy.
                return sourcePath; 
            }
        }

        /// <summary>
        /// Uses the same folder and the same three extensions as CopyFileToSlotFolder, so every
        /// file it can create for the index is removed. Errors are ignored.
        /// </summary>
        private void CleanupSlotFiles(int index)
        {
            try
            {
                var slotDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SideKick", "Slots");
                string[] extensions = { ".lnk", ".png", ".bmp" };
                foreach (var e in extensions)
                {
                    var path = Path.Combine(slotDir, $"slot_{index}{e}");
                    if (File.Exists(path)) File.Delete(path);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Takes the text before "_Files" (or, failing that, before the first underscore), then
        /// keeps what follows its last dot. Example: "a.b.Name_Files\x" gives "Name", and
        /// "org.Tool_v2" gives "Tool". A leading underscore, or no underscore at all, returns the
        /// input unchanged.
        /// </summary>
        private string SuggestNameFromPath(string path)
        {
            try 
            {
                int idx = path.IndexOf("_Files", StringComparison.OrdinalIgnoreCase);
                if (idx > 0)
                {
                    string part = path.Substring(0, idx);
                    int lastDot = part.LastIndexOf('.');
                    // A trailing dot would leave an empty name, so the whole prefix is returned
                    // instead.
                    if (lastDot >= 0 && lastDot < part.Length - 1)
                    {
                        return part.Substring(lastDot + 1);
                    }
                    else
                    {
                        return part;
                    }
                }

                int underscoreIdx = path.IndexOf('_');
                if (underscoreIdx > 0)
                {
                    string part = path.Substring(0, underscoreIdx);
                    int lastDot = part.LastIndexOf('.');
                    if (lastDot >= 0 && lastDot < part.Length - 1)
                    {
                        return part.Substring(lastDot + 1);
                    }
                    else
                    {
                        return part;
                    }
                }
            }
            catch {}
            return path;
        }

        private void LoadLauncherSlots()
        {
            var config = _mainViewModel.SettingsRepository.LoadConfig() ?? new AppConfig();
            // The field is set directly so that loading does not save config or register hotkeys
            // through the setter.
            _isQuickSlotHotkeyActive = config.IsQuickSlotHotkeyActive;
            // The slot list is normalized to exactly four entries, keeping saved slots by
            // SlotIndex. Example: saved slots with indices 0 and 3 give four slots, where 1 and 2
            // are empty. The fix-up is saved right away.
            if (config.LauncherSlots == null || config.LauncherSlots.Count != 4)
            {
                 var defaults = new List<LauncherSlotItem>();
                 for (int i = 0; i < 4; i++)
                 {
                     defaults.Add(config.LauncherSlots?.FirstOrDefault(r => r.SlotIndex == i) ?? new LauncherSlotItem { SlotIndex = i });
                 }
                 config.LauncherSlots = defaults;
                 _mainViewModel.SettingsRepository.SaveConfig(config);
            }
            
            LauncherSlots.Clear();
            foreach (var slot in config.LauncherSlots)
            {
                LauncherSlots.Add(slot);
            }
        }

        public void RegisterFileToSlot(int index, string path)
        {
            // Out-of-range indexes and empty paths are ignored with no change and no save.
            if (index < 0 || index >= LauncherSlots.Count) return;
            if (string.IsNullOrEmpty(path)) return;

            string finalPath = path;
            string suggestedName = string.Empty;

            if (path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
            {
                string resolved = ShortcutResolver.Resolve(path);
                if (!string.IsNullOrEmpty(resolved) && !File.Exists(resolved) && !Directory.Exists(resolved))
                {
                    finalPath = resolved;
                    suggestedName = Path.GetFileNameWithoutExtension(path);
                    if (string.IsNullOrEmpty(suggestedName))
                        suggestedName = SuggestNameFromPath(resolved);
                }
                else
                {
                    finalPath = CopyFileToSlotFolder(index, path);
                    suggestedName = Path.GetFileNameWithoutExtension(path);
                }
            }
            else if (path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                     path.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
            {
                // Images are copied so the slot no longer depends on the source file staying in
                // place. Any other path is stored as given.
                finalPath = CopyFileToSlotFolder(index, path);
                suggestedName = Path.GetFileNameWithoutExtension(path);
            }
            else
            {
                suggestedName = Path.GetFileNameWithoutExtension(path);
            }

            // If no name could be derived, the stored path itself is shown.
            if (string.IsNullOrEmpty(suggestedName))
            {
                suggestedName = finalPath;
            }

            // The item is replaced rather than edited so the observable collection raises a change
            // and the bound UI updates.
            LauncherSlots[index] = new LauncherSlotItem 
            { 
                SlotIndex = index, 
                FilePath = finalPath,
                DisplayName = suggestedName
            };
            SaveSettingsToConfig();
            // Re-registering clears all four ids first, so the new slot gets its hotkey without
            // duplicating the others.
            if (IsQuickSlotHotkeyActive) RegisterQuickSlotHotkeys();
        }

        public void ClearSlot(int index)
        {
            if (index < 0 || index >= LauncherSlots.Count) return;
            LauncherSlots[index] = new LauncherSlotItem { SlotIndex = index, FilePath = string.Empty, DisplayName = string.Empty };
            CleanupSlotFiles(index);
            SaveSettingsToConfig();
            // Only this slot's hotkey is removed; the other slots keep theirs.
            _hotkeyService.UnregisterHotkey(QuickSlotHotkeyBaseId + index);
        }

        public void ExecuteSlot(int index)
        {
            if (index < 0 || index >= LauncherSlots.Count) return;
            var slot = LauncherSlots[index];
            if (string.IsNullOrEmpty(slot.FilePath)) return;
            try
            {
                var path = slot.FilePath;
                
                if (!File.Exists(path) && !Directory.Exists(path) && !path.StartsWith("http", StringComparison.OrdinalIgnoreCase) && path.Contains("."))
                {
                    path = "https://" + path;
                }

                // Double quotes are escaped so the path cannot break out of the quoted argument
                // built on the next line.
                path = path.Replace("\"", "%22");
                System.Diagnostics.Process.Start("explorer.exe", $"\"{path}\"")?.Dispose();
            }
            catch (Exception)
            {
                
            }
        }

        public void RegisterQuickSlotHotkeys()
        {
            UnregisterQuickSlotHotkeys();
            if (!IsQuickSlotHotkeyActive) return;

            for (int i = 0; i < LauncherSlots.Count; i++)
            {
                // The lambda captures a per-iteration copy. Capturing the loop variable would make
                // every hotkey see its final value, 4.
                int idx = i;
                if (!string.IsNullOrEmpty(LauncherSlots[i].FilePath))
                {
                    int hotkeyId = QuickSlotHotkeyBaseId + idx;
                    // Alt plus the digit character for slot number index+1: slot 0 uses '1' (49),
                    // slot 3 uses '4' (52). Hotkey ids are 200 to 203.
                    _hotkeyService.RegisterHotkey(hotkeyId, ModifierAlt, '1' + idx, () => ExecuteSlot(idx));
                }
            }
        }

        public void UnregisterQuickSlotHotkeys()
        {
            // Loops over a fixed count of four, matching the four slots LoadLauncherSlots
            // guarantees, so every possible id is released even for empty slots.
            for (int i = 0; i < 4; i++)
            {
                _hotkeyService.UnregisterHotkey(QuickSlotHotkeyBaseId + i);
            }
        }

        private void ExecuteNavigate(object? parameter)
        {
            // Tiles only switch the current tool when active and bound to a module. Slot items
            // reuse the same command and run their slot instead.
            if (parameter is DashboardTileItem tileItem && tileItem.IsActive && tileItem.TargetModule != null)
            {
                _mainViewModel.CurrentTool = tileItem.TargetModule;
            }
            else if (parameter is LauncherSlotItem slotItem)
            {
                ExecuteSlot(slotItem.SlotIndex);
            }
        }

        private void ExecuteClearSlot(object? parameter)
        {
            if (parameter is LauncherSlotItem slotItem)
            {
                ClearSlot(slotItem.SlotIndex);
            }
        }

        private void OnLanguageChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshTranslations();
        }

        private void OnVisibilityChanged(object? sender, EventArgs e)
        {
            // The config is saved before LoadTiles because LoadTiles reads the hidden list back
            // from the stored config, not from VisibilityItems.
            SaveSettingsToConfig();
            LoadTiles();
        }
    }
}
