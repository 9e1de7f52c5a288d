using System;
using System.Windows;

namespace CalvoLio.Utils
{
    public static class WindowUtils
    {
        /// <summary>
        /// Shrinks the window to the virtual screen and moves it back inside it.
        /// </summary>
        public static void EnsureWindowFitsScreen(Window window)
        {
            double left = SystemParameters.VirtualScreenLeft;
            double top = SystemParameters.VirtualScreenTop;
            double width = Math.Min(double.IsNaN(window.Width) ? window.ActualWidth : window.Width, SystemParameters.VirtualScreenWidth);
            double height = Math.Min(double.IsNaN(window.Height) ? window.ActualHeight : window.Height, SystemParameters.VirtualScreenHeight);
            window.Width = width;
            window.Height = height;
            window.Left = Math.Max(left, Math.Min(window.Left, left + SystemParameters.VirtualScreenWidth - width));
            window.Top = Math.Max(top, Math.Min(window.Top, top + SystemParameters.VirtualScreenHeight - height));
        }
    }
}
