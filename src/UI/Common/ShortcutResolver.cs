using System;
using System.Runtime.InteropServices;

namespace sidekick.UI.Common
{
    public static class ShortcutResolver
    {
        /// <summary>
        /// Reads a .lnk file's target through the WScript.Shell COM object. A shortcut that cannot
        /// be read, or one with no target path, gives an empty string; it never throws.
        /// </summary>
        public static string Resolve(string shortcutPath)
        {
            object? shell = null;
            try
            {
                var shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null) return string.Empty;
                shell = Activator.CreateInstance(shellType);
                if (shell == null) return string.Empty;
                dynamic shortcut = ((dynamic)shell).CreateShortcut(shortcutPath);
                return (string?)shortcut.TargetPath ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (shell != null && Marshal.IsComObject(shell)) Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
