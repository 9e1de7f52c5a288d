using System;
using System.Windows;
using System.Windows.Input;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Shows the wait cursor on an element until disposed; disposing twice is harmless.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly FrameworkElement _element;
        private readonly Cursor _previous;
        private bool _disposed;

        public WaitCursor(FrameworkElement element)
        {
            _element = element;
            _previous = element.Cursor;
            element.Cursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _element.Dispatcher.Invoke(() => _element.Cursor = _previous);
        }
    }
}
