using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using sidekick.Core;
using sidekick.Core.Models;

namespace sidekick.Infra
{
    /// <summary>
    /// Watches the clipboard through user32 AddClipboardFormatListener on the main window and keeps
    /// the text history in memory, newest first. Updates arrive as WM_CLIPBOARDUPDATE on the UI
    /// thread, so both events are raised there.
    /// </summary>
    public class Win32ClipboardMonitor : IClipboardService, IDisposable
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        /// <summary>
        /// Another process may hold the clipboard for a moment, so each access gets this many tries
        /// with ClipboardRetryDelayMs between them.
        /// </summary>
        private const int ClipboardRetryCount = 3;
        private const int ClipboardRetryDelayMs = 10;

        private IntPtr _hwnd = IntPtr.Zero;
        private HwndSource? _source;

        /// <summary>
        /// Index 0 is the newest entry. Guarded by _historyLock.
        /// </summary>
        private readonly List<ClipboardItem> _history = new List<ClipboardItem>();
        private readonly object _historyLock = new object();

        /// <summary>
        /// Volatile because pausing and resuming may happen on a pool thread while updates are read
        /// on the UI thread.
        /// </summary>
        private volatile bool _isPaused;

        public event Action<ClipboardItem>? ClipboardChanged;
        public event Action<BitmapSource>? ClipboardImageChanged;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        /// <summary>
        /// Creates the window's handle if it does not exist yet, so this works before the window
        /// is shown, then starts listening. Content already on the clipboard is not read.
        /// </summary>
        public void Initialize(Window window)
        {
            _hwnd = new WindowInteropHelper(window).EnsureHandle();
            _source = HwndSource.FromHwnd(_hwnd);
            _source?.AddHook(WndProc);
            AddClipboardFormatListener(_hwnd);
        }

        /// <summary>
        /// The message is not marked handled, so other hooks on the same window still see it.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                OnClipboardUpdate();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Text takes precedence over an image. Empty text, text equal to the newest entry, and
        /// content that could not be read after all tries are ignored.
        /// </summary>
        private void OnClipboardUpdate()
        {
            if (_isPaused) return;

            string? text = null;
            BitmapSource? image = null;
            for (int i = 0; i < ClipboardRetryCount; i++)
            {
                text = null;
                image = null;
                try
                {
                    if (System.Windows.Clipboard.ContainsText())
                    {
                        text = System.Windows.Clipboard.GetText();
                    }
                    else if (System.Windows.Clipboard.ContainsImage())
                    {
                        image = System.Windows.Clipboard.GetImage();
                    }
                    break;
                }
                catch
                {
                    Thread.Sleep(ClipboardRetryDelayMs);
                }
            }

            if (text != null)
            {
                if (text.Length == 0) return;

                var item = new ClipboardItem { Content = text };
                lock (_historyLock)
                {
                    if (_history.Count > 0 && _history[0].Content == text) return;
                    _history.Insert(0, item);
                }
                ClipboardChanged?.Invoke(item);
            }
            else if (image != null)
            {
                // Frozen so that handlers may pass it to other threads.
                if (image.CanFreeze) image.Freeze();
                ClipboardImageChanged?.Invoke(image);
            }
        }

        /// <summary>
        /// Returns a snapshot, newest first; later changes do not affect it.
        /// </summary>
        public IReadOnlyList<ClipboardItem> GetHistory()
        {
            lock (_historyLock)
            {
                return new List<ClipboardItem>(_history).AsReadOnly();
            }
        }

        /// <summary>
        /// Must be called on the UI thread. Unless monitoring is paused, the resulting update adds
        /// the text to the history like any other copy.
        /// </summary>
        public void CopyToClipboard(string text)
        {
            for (int i = 0; i < ClipboardRetryCount; i++)
            {
                try
                {
                    System.Windows.Clipboard.SetText(text);
                    break;
                }
                catch
                {
                    Thread.Sleep(ClipboardRetryDelayMs);
                }
            }
        }

        public void ClearHistory()
        {
            lock (_historyLock)
            {
                _history.Clear();
            }
        }

        /// <summary>
        /// Removes that exact instance; another entry with the same text stays.
        /// </summary>
        public void RemoveHistoryItem(ClipboardItem item)
        {
            lock (_historyLock)
            {
                _history.Remove(item);
            }
        }

        /// <summary>
        /// Puts the item at the top without touching the clipboard or raising ClipboardChanged.
        /// Recorded macros arrive this way.
        /// </summary>
        public void AddHistoryItem(ClipboardItem item)
        {
            lock (_historyLock)
            {
                _history.Insert(0, item);
            }
        }

        /// <summary>
        /// While paused, clipboard updates are dropped, not queued.
        /// </summary>
        public void PauseMonitoring()
        {
            _isPaused = true;
        }

        public void ResumeMonitoring()
        {
            _isPaused = false;
        }

        /// <summary>
        /// Can be called more than once; the window may close after the tray exit has already
        /// disposed the monitor.
        /// </summary>
        public void Dispose()
        {
            if (_hwnd != IntPtr.Zero)
            {
                RemoveClipboardFormatListener(_hwnd);
                _hwnd = IntPtr.Zero;
            }

            if (_source != null)
            {
                if (!_source.IsDisposed)
                {
                    _source.RemoveHook(WndProc);
                }
                _source = null;
            }
        }
    }
}
