/*
 * Builds the main window and wires the app together: a tray icon, a settings repository, clipboard
 * and hotkey services initialized with this window, a screenshot history service, the view model
 * and five tool modules. The tray menu offers show, a close-to-tray toggle synced with the view
 * model, and exit. The window is moved to the bottom-right of the work area whenever it loads or
 * is shown. On load, a desktop shortcut is offered once per assembly version and created through
 * PowerShell. The close button hides or exits based on CloseToTray, and losing focus hides the
 * window when AutoHide is on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using sidekick.UI.Main;
using sidekick.Infra;
using sidekick.Tools.Clipboard;
using System.Windows.Forms;
using System.Drawing;
using sidekick.Tools.Screenshot;
using sidekick.Tools.CrossSearch;
using sidekick.Tools.Toolbox;
using sidekick.Tools.Dashboard;
using System.IO;
using System.Reflection;

namespace sidekick
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in SetupSystemTray; the constructor later reads its context menu items by index.
        /// </summary>
        private NotifyIcon? _notifyIcon;
        private Infra.Win32ClipboardMonitor? _clipboardMonitor;
        private Win32HotkeyService? _hotkeyService;

        public MainWindow()
        {
            try
            {
                this.InitializeComponent();
                // Must run before the close-to-tray sync below, which needs the menu to exist.
                SetupSystemTray();

                var settingsRepo = new Infra.JsonSettingsRepository();

                _clipboardMonitor = new Infra.Win32ClipboardMonitor();
                _hotkeyService = new Infra.Win32HotkeyService();

                _clipboardMonitor.Initialize(this);
                _hotkeyService.Initialize(this);

                // One history instance is shared by the screenshot and cross-search modules.
                var historyService = new ScreenshotHistoryService(_clipboardMonitor);

                // The view model loads saved settings in its constructor, so CloseToTray already
                // holds the stored value when the tray item is synced below.
                var mainViewModel = new MainViewModel(settingsRepo);
                
                // Index 1 is the close-to-tray item because SetupSystemTray adds Show Me, then
                // that item, then Exit.
                if (_notifyIcon != null && _notifyIcon.ContextMenuStrip != null && _notifyIcon.ContextMenuStrip.Items.Count > 1)
                {
                    var closeToTrayItem = _notifyIcon.ContextMenuStrip.Items[1] as System.Windows.Forms.ToolStripMenuItem;
                    if (closeToTrayItem != null)
                    {
                        closeToTrayItem.Checked = mainViewModel.CloseToTray;
                        // With CheckOnClick the item flips Checked before Click fires, so the
                        // handler copies the new state; the view model setter then saves it.
                        closeToTrayItem.Click += (s, e) =>
                        {
                            mainViewModel.CloseToTray = closeToTrayItem.Checked;
                        };
                    }
                }

                // The same dialog service instance fills two constructor parameters of the
                // clipboard and screenshot modules.
                var dialogService = new sidekick.UI.Common.WpfDialogService();

                var dashboardModule = new DashboardModule(mainViewModel, _hotkeyService);
                var clipboardModule = new ClipboardModule(_clipboardMonitor, _hotkeyService, settingsRepo, dialogService, dialogService);
                var screenshotModule = new ScreenshotModule(_clipboardMonitor, _hotkeyService, dialogService, dialogService, historyService);
                var crossSearchModule = new CrossSearchModule(_clipboardMonitor, _hotkeyService, historyService);
                var toolboxModule = new ToolboxModule();

                // AddTool makes the first added tool current, so the dashboard is the initial view
                // and its hotkeys are registered first.
                mainViewModel.AddTool(dashboardModule);
                mainViewModel.AddTool(clipboardModule);
                mainViewModel.AddTool(screenshotModule);
                mainViewModel.AddTool(crossSearchModule);
                mainViewModel.AddTool(toolboxModule);

                // Assigned last so bindings see the fully populated tool list.
                this.DataContext = mainViewModel;
            }
            catch (Exception ex)
            {
                try
                {
                    // A relative path, resolved against the current working directory rather than
                    // the app data folder used by App.
                    string filePath = "error.txt";
                    System.IO.File.WriteAllText(filePath, ex.ToString());
                }
                catch { }
                // Rethrows with the original stack so the App-level handlers also see the failure.
                throw;
            }
        }

        private void SetupSystemTray()
        {
            _notifyIcon = new NotifyIcon();
            
            try
            {
                // Attempt to grab the generated .exe icon from the running assembly or default
                string? exeName = Assembly.GetExecutingAssembly().Location;
                // When the assembly location ends in .dll, the .exe beside it is used as the icon
                // source.
                if (!string.IsNullOrEmpty(exeName) && exeName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    exeName = Path.ChangeExtension(exeName, ".exe");
                }
                // An empty or missing path throws, and the catch falls back to the generic
                // information icon.
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(exeName!);
            }
            catch
            {
                _notifyIcon.Icon = System.Drawing.SystemIcons.Information;
            }
            
            _notifyIcon.Text = "sideKick";
            _notifyIcon.Visible = true;
            _notifyIcon.DoubleClick += (s, e) => ShowWindow();

            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            // Add order sets the indexes the constructor relies on.
            contextMenu.Items.Add("Show Me", null, (s, e) => ShowWindow());
            
            var closeToTrayItem = new System.Windows.Forms.ToolStripMenuItem("🔽 Close To Tray");
            closeToTrayItem.CheckOnClick = true;
            contextMenu.Items.Add(closeToTrayItem);
            
            contextMenu.Items.Add("❌ Exit", null, (s, e) => CloseApplication());
            _notifyIcon.ContextMenuStrip = contextMenu;
        }

        public void ShowWindow()
        {
            // Show, then Normal state, then Activate restores a hidden or minimized window and
            // brings it forward before repositioning.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();

            SetWindowBottomRight();
        }

        private void CloseApplication()
        {
            _notifyIcon?.Dispose();
            _clipboardMonitor?.Dispose();
            _hotkeyService?.Dispose();
            System.Windows.Application.Current.Shutdown();
        }

        private void SetWindowBottomRight()
        {
            // WorkArea excludes the taskbar; with a right edge of 1920 and width 400, Left becomes
            // 1920 - 400 - 15 = 1505.
            var workArea = SystemParameters.WorkArea;
            this.Left = workArea.Right - this.Width - 15;
            this.Top = workArea.Bottom - this.Height - 15;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            SetWindowBottomRight();
            CheckVersionAndPrompt();
        }

        private void CheckVersionAndPrompt()
        {
            try
            {
                var repo = new Infra.JsonSettingsRepository();
                var config = repo.LoadConfig();
                // Falls back to "1.0.0" when the assembly has no version.
                var currentVersion = typeof(MainWindow).Assembly.GetName().Version?.ToString() ?? "1.0.0";
                // An unset stored version differs from the current one, so the prompt shows on
                // first run and again after each version change.
                if (config.LastPromptedVersion != currentVersion)
                {
                    // English text only when the language code starts with "en"; any other
                    // language gets the Chinese text.
                    bool isEn = Core.LocalizationManager.Instance.CurrentLanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase);
                    var dialogService = new sidekick.UI.Common.WpfDialogService();
                    bool result = dialogService.ShowConfirmDialog(
                        isEn ? "Would you like to create SideKick strings shortcut on your desktop so you are able to right click and start the program from desktop?" : "那么要在桌面上创建SideKick的快捷方式吗，这样你就可以右键程序然后右击从桌面启动这个程序了。",
                        isEn ? "Right-Click Shortcut" : "开启快捷创建");
                    if (result)
                    {
                        CreateRightClickShortcut();
                    }

                    // Saved whatever the answer, so declining also suppresses the prompt; if
                    // anything above throws, nothing is saved and the prompt returns next launch.
                    config.LastPromptedVersion = currentVersion;
                    repo.SaveConfig(config);
                }
            }
            catch (Exception) { }
        }

        private void CreateRightClickShortcut()
        {
            try
            {
                string shortcutPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "sideKick.lnk");
                
                string? exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(exePath) && exePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    exePath = System.IO.Path.ChangeExtension(exePath, ".exe");
                }
                string? exeDir = System.IO.Path.GetDirectoryName(exePath);

                // Single quotes are doubled because each path sits inside a PowerShell
                // single-quoted literal; the script uses WScript.Shell to write the .lnk with
                // target and working directory.
                string psCommand = $"$WshShell = New-Object -comObject WScript.Shell; " +
                                   $"$Shortcut = $WshShell.CreateShortcut('{shortcutPath.Replace("'", "''")}'); " +
                                   $"$Shortcut.TargetPath = '{exePath?.Replace("'", "''")}'; " +
                                   $"$Shortcut.WorkingDirectory = '{exeDir?.Replace("'", "''")}'; " +
                                   $"$Shortcut.Save()";

                // The script is passed as one double-quoted -Command argument with no window; the
                // process is not awaited, so failures inside PowerShell never reach the catch.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-Command \"" + psCommand + "\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception) { }
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which this handler guarantees.
            DragMove();
        }

        private void OnMinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a MainViewModel the click exits the application.
            if (this.DataContext is MainViewModel vm && vm.CloseToTray)
            {
                this.Hide();
            }
            else
            {
                CloseApplication();
            }
        }

        private void OnWindowDeactivated(object sender, EventArgs e)
        {
            if (this.DataContext is MainViewModel vm && vm.AutoHide)
            {
                // Hidden only when AutoHide is on; the tray icon or a second launch shows it
                // again.
                this.Hide();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposes the same objects CloseApplication disposes, since this also runs on the
            // shutdown path.
            _notifyIcon?.Dispose();
            _clipboardMonitor?.Dispose();
            _hotkeyService?.Dispose();
            base.OnClosed(e);
        }
    }
}
