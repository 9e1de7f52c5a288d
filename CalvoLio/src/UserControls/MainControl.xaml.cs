/*
 * Switches this control between a login panel, an upload queue and an account health panel, and
 * holds files asked for before login until a login happens. The constructor picks the first panel
 * from LoginControl.IsLoggedIn and wires logout and close events back to the login panel.
 * UploadFiles sends files straight to the queue when an authorization exists and otherwise parks
 * them in _uploadAfterLogin. OnLogin then shows the queue and replays the parked files once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalvoLio.Data;

namespace CalvoLio.UserControls {
	public partial class MainControl : UserControl {
		/// <summary>
		/// Only the latest pending array is kept, so a second UploadFiles call before login
		/// replaces the first.
		/// </summary>
		string[] _uploadAfterLogin = null;
		public MainControl() {
			InitializeComponent();
			if(LoginControl.IsLoggedIn()) {
                this.LoginControl.Visibility = Visibility.Collapsed;
                this.UploadQueue.Visibility = Visibility.Visible;
            } else {
                // 1st time user experience ONLY time Login is seen. show analytics if login
                Utils.Snowplow.ScreenView(Utils.Snowplow.Screens.LOGIN);
            }
            this.UploadQueue.OnLogout += (object sender, EventArgs e) => {
                this.LoginControl.Visibility = Visibility.Visible;
                this.UploadQueue.Visibility = Visibility.Collapsed;
                this.LoginControl.Reset();
                Utils.Snowplow.ScreenView(Utils.Snowplow.Screens.LOGIN);
            };
            // Closing account health goes back to the login panel, not the queue, with the login
            // form reset.
            this.AccountHealthControl.OnClose += (object sender, EventArgs e) => {
                this.AccountHealthControl.Visibility = Visibility.Collapsed;
                this.LoginControl.Visibility = Visibility.Visible;
                this.LoginControl.Reset();
            };

            // Bindings in this control's XAML resolve against its own members.
            this.DataContext = this;
		}

		private void UploadQueue_Unloaded(object sender, RoutedEventArgs e) {
            this.UploadQueue.OnUnload();
        }
        public void UploadFiles(string[] files) {
            // The check uses the stored authorization rather than which panel is visible.
            if(Authorization.GetAuthorization() != null) {
                this.UploadQueue.UploadFiles(files, Utils.Snowplow.UploadType.SEND_TO);
            } else {
                _uploadAfterLogin = files;
            }
        }
        public void OnLogin() {
			this.LoginControl.Visibility = Visibility.Collapsed;
            this.UploadQueue.IsLogin = true;
			this.UploadQueue.Visibility = Visibility.Visible;

            if(_uploadAfterLogin != null) {
                UploadFiles(_uploadAfterLogin);
                // Cleared after the replay so a later OnLogin does not send the same files again.
                _uploadAfterLogin = null;
            }
        }
        public void ShowAccountHealth() {
            this.LoginControl.Visibility = Visibility.Collapsed;
            this.UploadQueue.Visibility = Visibility.Collapsed;
            this.AccountHealthControl.Visibility = Visibility.Visible;
        }
	}
}
