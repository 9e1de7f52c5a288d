using System;
using System.Windows;
using System.Windows.Input;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Shows the wait cursor on an element until disposed (on the element's thread). Dispose
    /// clears the cursor rather than restoring the one it replaced, so overlapping waits on one
    /// element (loads of several picker nodes) never leave the wait cursor behind.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly FrameworkElement _element;

        public WaitCursor(FrameworkElement element)
        {
            _element = element;
            element.Cursor = Cursors.Wait;
        }

        public void Dispose()
        {
            _element.ClearValue(FrameworkElement.CursorProperty);
        }
    }
}
