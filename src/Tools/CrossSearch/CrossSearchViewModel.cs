using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using sidekick.Core;
using sidekick.Core.Models;
using sidekick.Tools.Screenshot;
using sidekick.UI.Common;

namespace sidekick.Tools.CrossSearch;

/// <summary>
/// ViewModel for Cross Search view.
/// Manages screenshot history from shared service and provides copy/search functionality.
/// </summary>
public class CrossSearchViewModel : ViewModelBase
{
    #region Fields

    private readonly IScreenshotHistoryService _historyService;
    private BitmapSource? _selectedImage;
    private string _toastText = string.Empty;
    private bool _isToastVisible;
    private DispatcherTimer? _toastTimer;
    private readonly ICommand _copyImageCommand;
    private readonly ICommand _openPortalCommand;

    #endregion

    #region Properties - History

    /// <summary>
    /// Screenshot history collection shared across tabs.
    /// </summary>
    public ObservableCollection<ScreenshotHistoryItem> History => _historyService.History;

    /// <summary>
    /// Currently selected screenshot history item.
    /// </summary>
    public ScreenshotHistoryItem? SelectedItem
    {
        get => _historyService.SelectedItem;
        set
        {
            // The setter raises no change of its own. SelectedItem, HasSelection and SelectedImage
            // are refreshed only when the service's PropertyChanged reports a new selection.
            if (_historyService.SelectedItem != value)
            {
                _historyService.SelectedItem = value;
            }
        }
    }

    /// <summary>
    /// Indicates whether an item is selected.
    /// </summary>
    public bool HasSelection => SelectedItem != null;

    #endregion

    #region Properties - Image Display

    /// <summary>
    /// Currently selected screenshot image to display.
    /// </summary>
    public BitmapSource? SelectedImage
    {
        get => _selectedImage;
        set
        {
            // HasImage is derived from SelectedImage, so its change is raised by hand, and only
            // when the image actually changed.
            if (SetProperty(ref _selectedImage, value))
            {
                OnPropertyChanged(nameof(HasImage));
            }
        }
    }

    /// <summary>
    /// Indicates whether an image is available to display.
    /// </summary>
    public bool HasImage => SelectedImage != null;

    #endregion

    #region Properties - Toast Notification

    /// <summary>
    /// Indicates whether the toast notification is visible.
    /// </summary>
    public bool IsToastVisible
    {
        get => _isToastVisible;
        set => SetProperty(ref _isToastVisible, value);
    }

    /// <summary>
    /// Text displayed in the toast notification.
    /// </summary>
    public string ToastText
    {
        get => _toastText;
        set => SetProperty(ref _toastText, value);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Command to copy the selected image to clipboard.
    /// </summary>
    public ICommand CopyImageCommand => _copyImageCommand;

    /// <summary>
    /// Command to open Path of Exile trade portal.
    /// Accepts a region parameter: "NA", "EU", "Asia", "RU", "TH", "KR"
    /// </summary>
    public ICommand OpenPortalCommand => _openPortalCommand;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="CrossSearchViewModel"/> class.
    /// </summary>
    /// <param name="historyService">Screenshot history service for shared history management.</param>
    public CrossSearchViewModel(IScreenshotHistoryService historyService)
    {
        // History and SelectedItem read straight through to the service, so this view model holds
        // no selection state of its own beyond the displayed image.
        _historyService = historyService;

        _copyImageCommand = new RelayCommand(_ => ExecuteCopyImage());
        _openPortalCommand = new RelayCommand(param => ExecuteOpenPortal(param as string));

        // The view model is built on first display, so a selection made in another tab is shown
        // at once.
        _selectedImage = _historyService.SelectedItem?.OriginalImage;

        // Subscribe to history service changes
        _historyService.PropertyChanged += OnHistoryServicePropertyChanged;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Loads an image from a file path and adds it to history.
    /// Can be called from external components.
    /// </summary>
    public void LoadImageFromFile(string filePath)
    {
        try
        {
            // A failure from the service is shown as a toast and does not reach the caller.
            _historyService.LoadImageFromFile(filePath);
        }
        catch (Exception)
        {
            ToastText = LocalizationManager.Instance.CurrentLanguage == LocalizationLanguage.Portuguese ? "Falha ao carregar a imagem" : "Image load failed";
            ShowToast();
        }
    }

    #endregion

    #region Command Implementations

    /// <summary>
    /// Executes the copy image command.
    /// </summary>
    private void ExecuteCopyImage()
    {
        // With no image, nothing is copied and no toast appears.
        if (SelectedImage == null)
            return;

        try
        {
            _historyService.CopyImageToClipboard(SelectedImage);
            // The text is picked at copy time. Only Portuguese has its own wording, and every
            // other language gets English.
            ToastText = LocalizationManager.Instance.CurrentLanguage == LocalizationLanguage.Portuguese ? "Imagem copiada!" : "Image copied!";
            ShowToast();
        }
        catch (Exception)
        {
            // Any exception from the clipboard copy becomes a failure toast instead of reaching
            // the command caller.
            ToastText = LocalizationManager.Instance.CurrentLanguage == LocalizationLanguage.Portuguese ? "Falha ao copiar" : "Copy failed";
            ShowToast();
        }
    }

    /// <summary>
    /// Executes the open portal command.
    /// </summary>
    /// <param name="region">The region code (NA, EU, Asia, RU, TH, KR).</param>
    private void ExecuteOpenPortal(string? region)
    {
        // Null, empty and unlisted codes open nothing. The match is case-sensitive, so "na" is
        // ignored.
        if (string.IsNullOrEmpty(region))
            return;

        var url = region switch
        {
            "NA" => "https://www.pathofexile.com/trade",
            "EU" => "https://eu.pathofexile.com/trade",
            "Asia" => "https://as.pathofexile.com/trade",
            "RU" => "https://ru.pathofexile.com/trade",
            "TH" => "https://th.pathofexile.com/trade",
            "KR" => "https://poe.game.daum.net/trade",
            _ => string.Empty
        };

        if (string.IsNullOrEmpty(url))
            return;

        try
        {
            // UseShellExecute must be true so the shell hands the URL to the default browser.
            // Without it, .NET tries to run the URL as an executable. Launch errors are swallowed.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // Silently fail.
        }
    }

    #endregion

    #region Toast Management

    /// <summary>
    /// Shows the toast notification and starts auto-hide timer.
    /// </summary>
    private void ShowToast()
    {
        // Cancel existing toast timer
        if (_toastTimer != null)
        {
            // Dropping the old timer first means a second copy restarts the 3-second countdown, so
            // an earlier timer cannot hide the newer toast early.
            _toastTimer.Stop();
            _toastTimer = null;
        }

        IsToastVisible = true;

        // Create new timer to auto-hide after 3 seconds
        _toastTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(3)
        };

        // The tick handler stops the timer, making it fire only once.
        _toastTimer.Tick += OnToastTimerTick;
        _toastTimer.Start();
    }

    /// <summary>
    /// Handles toast timer tick event.
    /// </summary>
    private void OnToastTimerTick(object? sender, EventArgs e)
    {
        IsToastVisible = false;

        // Clearing the field lets the next ShowToast start with no leftover timer.
        if (_toastTimer != null)
        {
            _toastTimer.Stop();
            _toastTimer = null;
        }
    }

    #endregion

    #region History Service Event Handlers

    /// <summary>
    /// Handles property changes from the history service.
    /// </summary>
    private void OnHistoryServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only selection changes are relayed. When nothing is selected, SelectedImage becomes
        // null, which also clears HasImage.
        if (e.PropertyName == nameof(IScreenshotHistoryService.SelectedItem))
        {
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(HasSelection));
            
            // Update SelectedImage when the item changes
            SelectedImage = _historyService.SelectedItem?.OriginalImage;
        }
    }

    #endregion
}
