/*
 * Code-behind for the About window, which is its own data context so the XAML can bind to the
 * version text and the two commands. Opening the window logs a screen view.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;

namespace CalvoLio.Windows
{
	using Snowplow = CalvoLio.Utils.Snowplow;
	public partial class AboutBox : Window
	{
		public string CurrentVersion
		{
			get
			{
				AssemblyName name = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
				// A null version yields just "v".
				return "v" + name.Version?.ToString();
			}
		}
		public ICommand OKCommand
		{
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => true,
					CommandAction = () =>
					{
						// Setting DialogResult closes the window; this requires it to have been
						// shown with ShowDialog.
						DialogResult = false;
					}
				};
			}
		}

		public ICommand EmailCommand
		{
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => true,
					CommandAction = () =>
					{
						// The email event is recorded only if starting the mail handler did not
						// throw; otherwise the error is logged and a message box is shown.
						try
						{
							Process.Start(new ProcessStartInfo("mailto:help@photoapp.example") { UseShellExecute = true });
							Snowplow.EmailUs();
						}
						catch (Exception ex)
						{
							SmugLog.GetLogger().LogError(ex);
							CenteredMessageBox.Show(Application.Current.MainWindow,
								Properties.Resources.error_no_email_client,
								Properties.Resources.app_name,
								MessageBoxButton.OK);
						}
					}
				};
			}
		}

		public AboutBox()
		{
			this.InitializeComponent();

			this.DataContext = this;

			Snowplow.ScreenView(Snowplow.Screens.ABOUT);
		}
	}
}
