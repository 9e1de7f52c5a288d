using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using CalvoLio.Library.Utils;

namespace CalvoLio.Utils
{
    public static class ShellUtils
    {
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Needs the window handle, so call it from SourceInitialized or later.
        /// </summary>
        public static void HideMinimizeButton(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// A video's duration through the Windows Media Player COM object; 0 when it cannot be read.
        /// </summary>
        public static double GetVideoDurationSeconds(string path)
        {
            object player = null;
            try
            {
                Type type = Type.GetTypeFromProgID("WMPlayer.OCX");
                player = Activator.CreateInstance(type);
                var media = (WMPLib.IWMPMedia)type.InvokeMember("newMedia", BindingFlags.InvokeMethod, null, player, new object[] { path });
                return media.duration;
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError("Unable to read video duration of " + path, e);
                return 0;
            }
            finally
            {
                if (player != null && Marshal.IsComObject(player))
                {
                    Marshal.ReleaseComObject(player);
                }
            }
        }
    }
}
