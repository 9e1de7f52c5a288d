using System;
using System.Windows;
using System.Windows.Controls;

namespace CalvoLio.UserControls
{
    /// <summary>
    /// Shown instead of the login when the service reports a compromised password.
    /// </summary>
    public partial class AccountHealthControl : UserControl
    {
        public event EventHandler OnClose;

        public AccountHealthControl()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
