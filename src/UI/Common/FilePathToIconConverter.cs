/*
 * Turns a path string into a shell icon BitmapSource for WPF bindings. It first asks the shell to
 * parse the path, treating a name that is no file, folder, shell: path or "::" path as an app
 * under shell:AppsFolder, and falls back to SHGetFileInfo on the raw path. The parsed item ID is
 * freed and the icon handle destroyed after the icon is copied into a managed bitmap. Successful
 * results are cached per instance, keyed by path and last write time; failures return null and are
 * not cached.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace sidekick.UI.Common
{
    /// <summary>
    /// Resolves a file path to its shell icon as a BitmapSource. Extracted icons are cached by
    /// path and the file's last write time.
    /// </summary>
    public class FilePathToIconConverter : IValueConverter
    {
        /// <summary>
        /// Never evicted: a file rewrite yields a new key while the old entry stays.
        /// </summary>
        private readonly ConcurrentDictionary<string, BitmapSource> _iconCache = new ConcurrentDictionary<string, BitmapSource>();

        /// <summary>
        /// Layout must match the native struct, because its marshaled size is passed as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Overload taking an item ID list, used together with SHGFI_PIDL.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHParseDisplayName([MarshalAs(UnmanagedType.LPWStr)] string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private const uint SHGFI_ICON = 0x000000100;
        /// <summary>
        /// Zero, so OR-ing it in leaves the flags unchanged; a large icon is the default.
        /// </summary>
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_PIDL = 0x000000008;

        /// <summary>
        /// For C:\a.txt last written at ticks T the key is "C:\a.txt_T"; for a path that is no file
        /// or folder, or on error, the key is the bare path.
        /// </summary>
        private string GetCacheKey(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    var time = File.GetLastWriteTime(path).Ticks;
                    return $"{path}_{time}";
                }
                if (Directory.Exists(path))
                {
                    var time = Directory.GetLastWriteTime(path).Ticks;
                    return $"{path}_{time}";
                }
            }
            catch { }
            return path;
        }

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Non-string values become empty and return null.
            string? path = value as string ?? string.Empty;
            if (string.IsNullOrEmpty(path))
                return null;

            string cacheKey = GetCacheKey(path);
            if (_iconCache.TryGetValue(cacheKey, out var cachedIcon))
                return cachedIcon;

            string targetPathStr = path;
            // Example: "SomeApp!App" becomes "shell:AppsFolder\SomeApp!App"; existing paths,
            // shell: paths and "::" paths pass unchanged.
            if (!File.Exists(path) && !Directory.Exists(path) && !path.StartsWith("shell:", StringComparison.OrdinalIgnoreCase) && !path.Contains("::"))
            {
                targetPathStr = "shell:AppsFolder\\" + path;
            }

            IntPtr hIcon = IntPtr.Zero;
            IntPtr pidl = IntPtr.Zero;
            try
            {
                // 0 is S_OK; the returned pidl is freed in finally even if the icon call throws.
                if (SHParseDisplayName(targetPathStr, IntPtr.Zero, out pidl, 0, out _) == 0 && pidl != IntPtr.Zero)
                {
                    SHFILEINFO shFileInfo = new SHFILEINFO();
                    // The return value is ignored; success is judged only by a non-zero hIcon.
                    SHGetFileInfo(pidl, 0, ref shFileInfo, (uint)Marshal.SizeOf(shFileInfo), SHGFI_ICON | SHGFI_PIDL);
                    if (shFileInfo.hIcon != IntPtr.Zero)
                    {
                        hIcon = shFileInfo.hIcon;
                    }
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (pidl != IntPtr.Zero)
                {
                    CoTaskMemFree(pidl);
                }
            }

            // Fallback uses the original path, not the AppsFolder form.
            if (hIcon == IntPtr.Zero)
            {
                try
                {
                    SHFILEINFO shFileInfo = new SHFILEINFO();
                    SHGetFileInfo(path, 0, ref shFileInfo, (uint)Marshal.SizeOf(shFileInfo), SHGFI_ICON | SHGFI_LARGEICON);
                    if (shFileInfo.hIcon != IntPtr.Zero)
                    {
                        hIcon = shFileInfo.hIcon;
                    }
                }
                catch (System.Exception) { }
            }

            if (hIcon != IntPtr.Zero)
            {
                try
                {
                    // Convert HICON to BitmapSource
                    var result = Imaging.CreateBitmapSourceFromHIcon(
                        hIcon,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());

                    // Only successful conversions are stored, so failed paths are retried on every
                    // call.
                    _iconCache[cacheKey] = result;
                    return result;
                }
                catch (System.Exception) { }
                finally
                {
                    DestroyIcon(hIcon);
                }
            }

            return null;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
