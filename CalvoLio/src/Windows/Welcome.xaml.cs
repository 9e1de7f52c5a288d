/*
 * Shows a welcome window that binds to itself, records a screen view when created, and closes with
 * a false result when its OK command runs.
 */
using CalvoLio.Utils;
using System.Windows; // used
using System.Windows.Input; // used

namespace CalvoLio.Windows
{
  using Snowplow = CalvoLio.Utils.Snowplow;

  /// <summary>
  /// Interaction logic for Welcome.xaml
  /// </summary>
  public partial class Welcome : Window
  {
    public Welcome() {
        InitializeComponent();

        // Binding to itself lets the XAML reach OKCommand.
        DataContext = this;
        Snowplow.ScreenView(Snowplow.Screens.WELCOME, null);
    }
    public ICommand OKCommand => new DelegateCommand()
      {
        CanExecuteFunc = () => true,
        CommandAction = delegate ()
          {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // false.
            DialogResult = false;
          }
      };
  }
}
