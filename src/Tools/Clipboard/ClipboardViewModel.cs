/*
 * Backs a clipboard tool screen by mirroring the clipboard service's history into a searchable
 * view and keeping up to nine quick slots. The slots are saved in the app config and bound to
 * global hotkeys that paste a slot's text or replay its recorded macro. Pasting swaps the system
 * clipboard for a moment, simulates a paste, then restores the earlier text while the service's
 * monitoring is paused. When recording ends, the macro service raises RecordingStopped and the
 * captured actions become a new history item. A macro editor works on copies of a slot's or
 * history item's actions and writes them back only on save. Slot lists can also be exported to and
 * imported from JSON profile files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Newtonsoft.Json;
using sidekick.Core;
using sidekick.Core.Models;
using sidekick.Infra;
using sidekick.UI.Common;

namespace sidekick.Tools.Clipboard
{
    /// <summary>
    /// View model for the clipboard tool. Slot edits, hotkey registration and persistence are kept
    /// in step by calling SaveSlots and RegisterGlobalHotkeys after each change to the slot list.
    /// </summary>
    public class ClipboardViewModel : ViewModelBase
    {
        private readonly IClipboardService _clipboardService;
        private readonly IHotkeyService _hotkeyService;
        private readonly ISettingsRepository _settingsRepository;
        private readonly sidekick.Core.IFileDialogService _fileDialogService;
        private readonly sidekick.Core.IMessageDialogService _messageDialogService;
        /// <summary>
        /// Built in the constructor rather than injected. It records input, replays macros and
        /// simulates the paste keystroke.
        /// </summary>
        private readonly Win32MacroService _macroService;
        private bool _isRecording;
        /// <summary>
        /// Re-entry guard for ApplyTextToClipboardAsync. A second paste request that arrives while
        /// one is still running returns at once instead of stacking clipboard swaps.
        /// </summary>
        private bool _isPasting;
        private bool _isMacroEditorOpen;
        /// <summary>
        /// Holds either a QuickSlotItem or a ClipboardItem for the open editor session, and
        /// SaveMacro branches on that type. Null means no session is open.
        /// </summary>
        private object? _editingMacroTarget;

        public bool IsMacroEditorOpen
        {
            get => _isMacroEditorOpen;
            set => SetProperty(ref _isMacroEditorOpen, value);
        }

        /// <summary>
        /// Holds copies of the target's actions, made in EditMacro. Edits here leave the original
        /// list untouched until SaveMacro assigns the new list.
        /// </summary>
        public ObservableCollection<MacroAction> EditingMacroActions { get; } = new ObservableCollection<MacroAction>();

        private string _currentProfileName = string.Empty;

        private string _searchText = string.Empty;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    // Refreshing re-runs FilterHistory over History, so the visible list follows
                    // each keystroke in the search box.
                    HistoryView.Refresh();
                }
            }
        }

        public ObservableCollection<QuickSlotItem> QuickSlots { get; } = new ObservableCollection<QuickSlotItem>();
        public ObservableCollection<ClipboardItem> History { get; } = new ObservableCollection<ClipboardItem>();

        public ICommand CopySlotCommand { get; }
        public ICommand ClearHistoryCommand { get; }
        public ICommand CopyHistoryItemCommand { get; }
        public ICommand RemoveHistoryItemCommand { get; }
        public ICommand ClearSearchCommand { get; }
        public ICollectionView HistoryView { get; }
        public ICommand AddSlotCommand { get; }
        public ICommand RemoveSlotCommand { get; }
        public ICommand StartRecordingCommand { get; }
        public ICommand StopRecordingCommand { get; }
        public ICommand EditMacroCommand { get; }
        public ICommand SaveMacroCommand { get; }
        public ICommand CancelMacroCommand { get; }
        public ICommand AddStepCommand { get; }
        public ICommand DeleteStepCommand { get; }
        public ICommand MoveStepUpCommand { get; }
        public ICommand MoveStepDownCommand { get; }
        public ICommand SaveSlotsCommand { get; }
        public ICommand LoadSlotsCommand { get; }

        /// <summary>
        /// Nine is the cap because only the number keys 1–9 are mapped to slots.
        /// OnSlotsCollectionChanged raises the change notification for this property.
        /// </summary>
        public bool CanAddSlot => QuickSlots.Count < 9;

        public bool IsRecording
        {
            get => _isRecording;
            set
            {
                if (SetProperty(ref _isRecording, value))
                {
                    // RecordingStatusText is computed from IsRecording, so its change must be
                    // raised by hand for bindings to update.
                    OnPropertyChanged(nameof(RecordingStatusText));
                }
            }
        }

        public string RecordingStatusText => IsRecording
            ? LocalizationManager.Instance.GetString("tools.clipboard.status.recording")
            : LocalizationManager.Instance.GetString("tools.clipboard.status.ready");

        public string CurrentProfileName
        {
            get => _currentProfileName;
            set => SetProperty(ref _currentProfileName, value);
        }

        public ClipboardViewModel(
            IClipboardService clipboardService, 
            IHotkeyService hotkeyService, 
            ISettingsRepository settingsRepository,
            sidekick.Core.IFileDialogService fileDialogService,
            sidekick.Core.IMessageDialogService messageDialogService)
        {
            _clipboardService = clipboardService;
            _hotkeyService = hotkeyService;
            _settingsRepository = settingsRepository;
            _fileDialogService = fileDialogService;
            _messageDialogService = messageDialogService;
            _macroService = new Win32MacroService();

            // Load slots
            var config = _settingsRepository.LoadConfig() ?? new AppConfig();
            // Take(9) drops any extra saved slots, so a config holding twelve slots loads only the
            // first nine.
            foreach (var slot in config.QuickSlots.Take(9))
            {
                // Subscribing before the add is needed because OnSlotsCollectionChanged only
                // unsubscribes removed items and never subscribes new ones.
                SubscribeToSlotChanges(slot);
                QuickSlots.Add(slot);
            }
            // Needed here because the CollectionChanged handler is attached further down, so these
            // initial adds do not reindex on their own.
            UpdateSlotIndices();

            // Load history
            LoadHistoryView();

            // Created after the first LoadHistoryView. The default view is shared with any other
            // binding to History, so the filter applies there as well.
            HistoryView = CollectionViewSource.GetDefaultView(History);
            HistoryView.Filter = FilterHistory;

            ClearSearchCommand = new RelayCommand(_ => SearchText = string.Empty);

            _clipboardService.ClipboardChanged += OnClipboardChanged;
            // Attached only after the initial slot load, so later adds and removals reindex the
            // slots and update CanAddSlot automatically.
            QuickSlots.CollectionChanged += OnSlotsCollectionChanged;
            _macroService.RecordingStopped += OnRecordingStopped;

            // Init commands
            CopySlotCommand = new RelayCommand(CopySlot);
            ClearHistoryCommand = new RelayCommand(_ => ClearHistory());
            CopyHistoryItemCommand = new RelayCommand(CopyHistoryItem);
            RemoveHistoryItemCommand = new RelayCommand(RemoveHistoryItem);
            AddSlotCommand = new RelayCommand(_ => AddSlot());
            RemoveSlotCommand = new RelayCommand(RemoveSlot);
            StartRecordingCommand = new RelayCommand(_ => StartRecording());
            StopRecordingCommand = new RelayCommand(_ => StopRecording());
            EditMacroCommand = new RelayCommand(EditMacro);
            SaveMacroCommand = new RelayCommand(_ => SaveMacro());
            CancelMacroCommand = new RelayCommand(_ => CancelMacro());
            AddStepCommand = new RelayCommand(_ => AddMacroStep());
            DeleteStepCommand = new RelayCommand(DeleteMacroStep);
            MoveStepUpCommand = new RelayCommand(MoveMacroStepUp);
            MoveStepDownCommand = new RelayCommand(MoveMacroStepDown);
            SaveSlotsCommand = new RelayCommand(_ => SaveProfileToFile());
            LoadSlotsCommand = new RelayCommand(_ => LoadProfileFromFile());

            // Subscribe to global language change to update status text and macro names
            LocalizationManager.Instance.PropertyChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(RecordingStatusText));
                UpdateMacroNames();
                // Rebuilding the history list re-applies the macro name format in the new language
                // to every macro entry.
                LoadHistoryView();
            };
        }

        /// <summary>
        /// Only removed items are unsubscribed here. New items are subscribed by
        /// SubscribeToSlotChanges before they are added.
        /// </summary>
        private void OnSlotsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // OldItems is null for a Reset, which Clear raises. That is why LoadProfileFromFile
            // unsubscribes each slot by hand before clearing.
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((QuickSlotItem)oldItem).PropertyChanged -= OnSlotItemPropertyChanged;
                }
            }
            // Removal shifts the positions of later slots. With three slots, removing index 1
            // moves the old third slot to index 1.
            UpdateSlotIndices();
            OnPropertyChanged(nameof(CanAddSlot));
        }

        private void UpdateSlotIndices()
        {
            for (int i = 0; i < QuickSlots.Count; i++)
            {
                QuickSlots[i].Index = i;
            }
        }

        private void OnRecordingStopped(List<MacroAction> actions)
        {
            // Only OnRecordingStopped sets this back to false. StopRecording just asks the service
            // to stop and waits for this event.
            IsRecording = false;
            
            // A recording with no captured actions is discarded and adds nothing to history.
            if (actions.Count > 0)
            {
                // Save as a new history item
                string name = string.Format(
                    LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardListMacroFormat),
                    actions.Count);
                // The label is the localized macro format filled with the action count, so 12
                // captured actions put 12 into the template.
                var newItem = new ClipboardItem
                {
                    Content = name,
                    IsMacro = true,
                    MacroActions = actions
                };
                // The history add and list rebuild run through the UI dispatcher because History
                // is a bound collection.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    _clipboardService.AddHistoryItem(newItem);
                    LoadHistoryView();
                });
            }
        }

        private async Task PlayMacroAsync(List<MacroAction> actions)
        {
            // While a macro is already playing, a new request is dropped rather than queued.
            if (!_macroService.IsPlaying)
                await _macroService.PlaybackAsync(actions);
        }

        public void UnregisterGlobalHotkeys()
        {
            // Id 100 is the recording toggle and ids 101–109 are the slots. All ten are
            // unregistered whatever the current slot count.
            _hotkeyService.UnregisterHotkey(100);
            for (int i = 0; i < 9; i++) _hotkeyService.UnregisterHotkey(101 + i);
        }

        public void RegisterGlobalHotkeys()
        {
            // First unregister all existing clipboard hotkeys to prevent ghost hotkeys
            UnregisterGlobalHotkeys();

            // 1-9 for slots
            for (int i = 0; i < QuickSlots.Count && i < 9; i++)
            {
                // The for-loop variable is shared across iterations, so the callback needs this
                // per-iteration copy. Without it every hotkey would see the final value of i.
                int capturedIndex = i;
                int id = 101 + capturedIndex;
                // For i = 2 this gives id 103 and key 0x33, the '3' key, which pastes
                // QuickSlots[2].
                int key = 0x31 + capturedIndex; // Virtual key '1' is 0x31
                _hotkeyService.RegisterHotkey(id, 1, key, () => CopyToClipboard(capturedIndex));
            }

            // 0 for toggle recording
            _hotkeyService.RegisterHotkey(100, 1, 0x30, () => ToggleRecordingFromHotkey());
        }

        private void ToggleRecordingFromHotkey()
        {
            // Routing the hotkey through the commands applies the same CanExecute checks the
            // buttons use.
            if (IsRecording)
            {
                if (StopRecordingCommand.CanExecute(null))
                    StopRecordingCommand.Execute(null);
            }
            else
            {
                if (StartRecordingCommand.CanExecute(null))
                    StartRecordingCommand.Execute(null);
            }
        }

        private void CopyToClipboard(int slotIndex)
        {
            // Guards against a hotkey index that no longer matches a slot, such as one beyond the
            // current count.
            if (slotIndex < 0 || slotIndex >= QuickSlots.Count) return;
            
            var slot = QuickSlots[slotIndex];
            // Macro slots replay their actions instead of pasting. The returned task is discarded,
            // so playback runs in the background.
            if (slot.IsMacro && slot.MacroActions != null)
            {
                _ = PlayMacroAsync(slot.MacroActions);
                return;
            }

            // A slot with empty text does nothing, and the clipboard is left as it was.
            if (string.IsNullOrEmpty(slot.Content)) return;
            _ = ApplyTextToClipboardAsync(slot.Content);
        }

        /// <summary>
        /// Runs a fixed sequence: save the current clipboard text, pause monitoring, set the slot
        /// text, simulate a paste, wait, restore the old text, then resume monitoring.
        /// </summary>
        private async Task ApplyTextToClipboardAsync(string text)
        {
            if (_isPasting) return;
            _isPasting = true;

            try
            {
                string? previousText = null;
                bool hadText = false;

                // Remember the current clipboard text so it can be restored after pasting
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The clipboard can be briefly held open by another process. Each access is
                    // tried up to three times with 10 ms sleeps, which blocks the UI thread for at
                    // most about 30 ms.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            if (System.Windows.Clipboard.ContainsText())
                            {
                                previousText = System.Windows.Clipboard.GetText();
                                hadText = true;
                            }
                        }
                        catch { System.Threading.Thread.Sleep(10); continue; }
                        break;
                    }
                });

                // Pausing monitoring keeps the temporary slot text from being recorded as a new
                // history entry. The inner finally below or the outer catch resumes it.
                _clipboardService.PauseMonitoring();

                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        try { System.Windows.Clipboard.SetText(text); } catch { System.Threading.Thread.Sleep(10); continue; }
                        break;
                    }
                });

                // The simulated keystrokes run on a pool thread so the dispatcher stays free to
                // serve the target window.
                await Task.Run(() => _macroService.SimulateClipboardPaste());

                // The inner task is awaited too, so the paste flag clears only after the restore.
                await await System.Windows.Application.Current.Dispatcher.InvokeAsync<Task>(async () =>
                {
                    try
                    {
                        // The 30 ms delay gives the target application time to read the pasted
                        // text before the clipboard is restored.
                        await Task.Delay(30);
                        for (int i = 0; i < 3; i++)
                        {
                            try
                            {
                                // If no text was there before, the clipboard is cleared. Anything
                                // else that was on it is not brought back.
                                if (hadText && previousText != null)
                                    System.Windows.Clipboard.SetText(previousText);
                                else
                                    System.Windows.Clipboard.Clear();
                                break;
                            }
                            catch { System.Threading.Thread.Sleep(10); }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Resuming in the inner finally runs whether or not the restore succeeded.
                        _clipboardService.ResumeMonitoring();
                    }
                });
            }
            catch (Exception)
            {
                // Handles failures in the earlier steps, which never reach the inner finally.
                _clipboardService.ResumeMonitoring();
            }
            finally
            {
                // Cleared only after the restore task has finished, so a new paste cannot start
                // mid-restore.
                _isPasting = false;
            }
        }

        private void OnClipboardChanged(ClipboardItem item)
        {
            // Invoke blocks until the reload finishes on the UI thread. The whole list is
            // re-fetched from the service rather than inserting the single item.
            System.Windows.Application.Current.Dispatcher.Invoke(LoadHistoryView);
        }

        private bool FilterHistory(object item)
        {
            if (item is ClipboardItem clip)
            {
                if (string.IsNullOrWhiteSpace(_searchText)) return true;
                // The search is split on spaces, and every term must appear in Content, ignoring
                // case. "foo bar" matches "Bar of foo" but not "foobaz".
                var terms = _searchText.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return terms.All(term => clip.Content.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // Any object that is not a ClipboardItem is hidden from the view.
            return false;
        }

        private void CopySlot(object? param)
        {
            // The parameter is parsed from its ToString result, so both an int and a string such
            // as "3" select a slot.
            if (param != null && int.TryParse(param.ToString(), out int slotIndex))
            {
                CopyToClipboard(slotIndex);
            }
        }

        private void ClearHistory()
        {
            _clipboardService.ClearHistory();
            LoadHistoryView();
        }

        private void LoadHistoryView()
        {
            // Rebuilds the whole list from the service each time instead of merging changes, so
            // the service's order is kept.
            History.Clear();
            var items = _clipboardService.GetHistory();
            foreach (var item in items)
            {
                if (item.IsMacro && item.MacroActions != null)
                {
                    string nameFormat = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardListMacroFormat);
                    // Overwrites the item's Content with the label in the current language, so
                    // searches on a macro entry match this label.
                    item.Content = string.Format(nameFormat, item.MacroActions.Count);
                }
                History.Add(item);
            }
        }

        private void UpdateMacroNames()
        {
            foreach (var slot in QuickSlots)
            {
                if (slot.IsMacro && slot.MacroActions != null)
                {
                    var nameFormat = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardListMacroFormat);
                    slot.Content = string.Format(nameFormat, slot.MacroActions.Count);
                }
            }
        }

        public void SaveSlots()
        {
            // Read-modify-write keeps every other config setting and replaces only the slot list.
            var config = _settingsRepository.LoadConfig() ?? new AppConfig();
            config.QuickSlots = QuickSlots.Take(9).ToList();
            _settingsRepository.SaveConfig(config);
        }

        private void SaveProfileToFile()
        {
            try
            {
                string defaultName = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardFileDefaultName);
                string? path = _fileDialogService.ShowSaveFileDialog(
                    LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardFileFilter),
                    ".json",
                    defaultName);

                if (string.IsNullOrEmpty(path)) return;

                // Only content, the macro flag and the actions are written. Index is left out and
                // recomputed on load from each entry's order.
                var json = JsonConvert.SerializeObject(QuickSlots.Select(s => new SlotProfileData { Content = s.Content, IsMacro = s.IsMacro, MacroActions = s.MacroActions }).ToList(), Formatting.Indented);
                File.WriteAllText(path, json);

                // Update current profile name from the filename for immediate UI feedback
                string fileName = Path.GetFileNameWithoutExtension(path);
                // The shown profile name is built as prefix + file name without extension +
                // suffix, all taken from localized strings.
                CurrentProfileName = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardCurrentProfilePrefix) + fileName + LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardCurrentProfileSuffix);

                string successTitle = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardSaveSuccessTitle);
                string successText = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardSaveSuccessText);
                _messageDialogService.ShowMessage(successText, successTitle);
            }
            catch (Exception ex)
            {
                string errorTitle = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardSaveErrorTitle);
                string errorText = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardSaveErrorText) + ": " + ex.Message;
                _messageDialogService.ShowMessage(errorText, errorTitle);
            }
        }

        private void LoadProfileFromFile()
        {
            try
            {
                string? path = _fileDialogService.ShowOpenFileDialog(
                    LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardFileFilter));

                if (string.IsNullOrEmpty(path)) return;

                if (!File.Exists(path))
                {
                    _messageDialogService.ShowMessage(
                        LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadFileNotFoundText), 
                        LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadErrorTitle));
                    return;
                }

                var json = File.ReadAllText(path);
                // A file holding JSON null or an empty array is rejected below. Malformed JSON
                // throws and is reported by the catch block.
                var profiles = JsonConvert.DeserializeObject<List<SlotProfileData>>(json);

                if (profiles == null || profiles.Count == 0)
                {
                    _messageDialogService.ShowMessage(
                        LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardInvalidFileText), 
                        LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadErrorTitle));
                    return;
                }

                // Unregister old hotkeys before changing slots
                UnregisterGlobalHotkeys();

                // Clear raises a Reset without OldItems, so handlers must be detached here or the
                // cleared slots would keep triggering SaveSlots.
                foreach (var slot in QuickSlots) slot.PropertyChanged -= OnSlotItemPropertyChanged;
                QuickSlots.Clear();
                // Entries past the ninth are dropped without notice.
                foreach (var p in profiles.Take(9))
                {
                    // Content is set in the initializer before subscribing, so building the slot
                    // does not trigger a save through OnSlotItemPropertyChanged.
                    var slot = new QuickSlotItem
                    {
                        Content = p.Content,
                        IsMacro = p.IsMacro,
                        MacroActions = p.MacroActions
                    };
                    SubscribeToSlotChanges(slot);
                    QuickSlots.Add(slot);
                }
                UpdateSlotIndices();

                // Persisting the loaded profile makes it the slot list that the next start reads
                // from config.
                SaveSlots();

                // Re-register new hotkeys
                RegisterGlobalHotkeys();

                // Update current profile name from the filename for immediate UI feedback
                string fileName = Path.GetFileNameWithoutExtension(path);
                CurrentProfileName = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardCurrentProfilePrefix) + fileName + LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardCurrentProfileSuffix);

                string successMsg = string.Format(
                    LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadSuccessTitleTextFormat),
                    fileName);
                string successTitle = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadSuccessTitle);
                _messageDialogService.ShowMessage(successMsg, successTitle);
            }
            catch (Exception ex)
            {
                string errorText = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadFailedText) + ": " + ex.Message;
                string errorTitle = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardLoadErrorTitle);
                _messageDialogService.ShowMessage(errorText, errorTitle);
            }
        }

        /// <summary>
        /// Shape of each entry in a saved profile file, shared by save and load.
        /// </summary>
        private class SlotProfileData
        {
            public string Content { get; set; } = string.Empty;
            public bool IsMacro { get; set; }
            public List<MacroAction>? MacroActions { get; set; }
        }

        private void CopyHistoryItem(object? param)
        {
            if (param is ClipboardItem item)
            {
                if (item.IsMacro && item.MacroActions != null)
                {
                    _ = PlayMacroAsync(item.MacroActions);
                    return;
                }
                // Text history items go through the service's copy rather than the paste
                // simulation used for slots.
                _clipboardService.CopyToClipboard(item.Content);
            }
        }

        private void RemoveHistoryItem(object? param)
        {
            if (param is ClipboardItem item)
            {
                _clipboardService.RemoveHistoryItem(item);
                LoadHistoryView();
            }
        }

        private void AddSlot()
        {
            if (QuickSlots.Count < 9)
            {
                // The default localized label is set before subscribing, so creating the slot
                // triggers no save until the explicit SaveSlots call.
                var newSlot = new QuickSlotItem { Content = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardNewSlot) };
                SubscribeToSlotChanges(newSlot);
                QuickSlots.Add(newSlot);
                
                // Save immediately
                SaveSlots();

                // Refresh hotkeys
                RegisterGlobalHotkeys();
            }
        }

        private void RemoveSlot(object? param)
        {
            // The last remaining slot cannot be removed, so a request on a single slot is ignored.
            if (QuickSlots.Count > 1) // Keep at least 1
            {
                if (param is QuickSlotItem slot)
                {
                    // Removing the slot triggers the CollectionChanged handler, which detaches it
                    // and reindexes. Re-registering then maps keys to the new positions, so
                    // removing the first of three slots makes the old third slot answer to key 2.
                    QuickSlots.Remove(slot);
                    SaveSlots();
                    RegisterGlobalHotkeys();
                }
            }
        }

        private void StartRecording()
        {
            if (!IsRecording)
            {
                // Set before the service starts, so the status text changes at once. It goes back
                // to false only in OnRecordingStopped.
                IsRecording = true;
                _macroService.StartRecording();
            }
        }

        private void StopRecording()
        {
            if (IsRecording)
            {
                // Recording ends only when RecordingStopped fires, which also saves the captured
                // actions.
                _macroService.StopRecording();
            }
        }

        private void EditMacro(object? param)
        {
            if (param is QuickSlotItem slot && slot.IsMacro && slot.MacroActions != null)
            {
                _editingMacroTarget = slot;
                EditingMacroActions.Clear();
                foreach (var action in slot.MacroActions)
                {
                    // Copies five properties field by field, so editing the copy leaves the slot's
                    // original actions unchanged until SaveMacro.
                    EditingMacroActions.Add(new MacroAction
                    {
                        ActionType = action.ActionType,
                        X = action.X,
                        Y = action.Y,
                        VirtualKeyCode = action.VirtualKeyCode,
                        DelayMs = action.DelayMs
                    });
                }
                IsMacroEditorOpen = true;
            }
            else if (param is ClipboardItem item && item.IsMacro && item.MacroActions != null)
            {
                // Same copy step as for slots, done for a macro history entry.
                _editingMacroTarget = item;
                EditingMacroActions.Clear();
                foreach (var action in item.MacroActions)
                {
                    EditingMacroActions.Add(new MacroAction
                    {
                        ActionType = action.ActionType,
                        X = action.X,
                        Y = action.Y,
                        VirtualKeyCode = action.VirtualKeyCode,
                        DelayMs = action.DelayMs
                    });
                }
                IsMacroEditorOpen = true;
            }
        }

        private void SaveMacro()
        {
            if (_editingMacroTarget == null) return;

            // The snapshot becomes the target's new list, and the edited MacroAction objects are
            // what the target holds from then on.
            var edited = EditingMacroActions.ToList();
            var newName = string.Format(
                LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardListMacroFormat),
                edited.Count);
            if (_editingMacroTarget is QuickSlotItem slot)
            {
                slot.MacroActions = edited;
                slot.Content = newName;
                // Writes the edited macro to config so it survives a restart.
                SaveSlots();
            }
            else if (_editingMacroTarget is ClipboardItem item)
            {
                item.MacroActions = edited;
                item.Content = newName;
                // Rebuilds the visible list from the service, which also re-applies the macro
                // label format.
                LoadHistoryView();
            }

            // EditingMacroActions is not cleared on save. The next EditMacro or CancelMacro clears
            // it.
            IsMacroEditorOpen = false;
            _editingMacroTarget = null;
        }

        private void CancelMacro()
        {
            IsMacroEditorOpen = false;
            _editingMacroTarget = null;
            EditingMacroActions.Clear();
        }

        private void AddMacroStep()
        {
            // New steps get the localized key-press action type and a 100 ms delay as defaults.
            EditingMacroActions.Add(new MacroAction
            {
                ActionType = LocalizationManager.Instance.GetString(LocalizationKeys.ToolsClipboardMacroStepActionTypeKeyPress),
                DelayMs = 100
            });
        }

        private void DeleteMacroStep(object? param)
        {
            if (param is MacroAction action)
            {
                EditingMacroActions.Remove(action);
            }
        }

        private void MoveMacroStepUp(object? param)
        {
            if (param is MacroAction action)
            {
                int index = EditingMacroActions.IndexOf(action);
                // Index 0 (already first) and -1 (not found) both leave the list unchanged.
                if (index > 0)
                {
                    EditingMacroActions.RemoveAt(index);
                    EditingMacroActions.Insert(index - 1, action);
                }
            }
        }

        private void MoveMacroStepDown(object? param)
        {
            if (param is MacroAction action)
            {
                int index = EditingMacroActions.IndexOf(action);
                // With four steps, index 3 is already last and stays put, and a step not in the
                // list gives -1 and is skipped.
                if (index >= 0 && index < EditingMacroActions.Count - 1)
                {
                    EditingMacroActions.RemoveAt(index);
                    EditingMacroActions.Insert(index + 1, action);
                }
            }
        }

        private void OnSlotItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only Content changes are saved. Index updates from UpdateSlotIndices, for example,
            // do not cause a write.
            if (e.PropertyName == nameof(QuickSlotItem.Content))
            {
                SaveSlots();
            }
        }

        private void SubscribeToSlotChanges(QuickSlotItem slot)
        {
            // New slots need this handler so a later Content edit is persisted through SaveSlots.
            slot.PropertyChanged += OnSlotItemPropertyChanged;
        }
    }
}
