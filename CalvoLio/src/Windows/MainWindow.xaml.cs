/*
 * Keeps a window that lives in the notification tray. It builds the tray icon and its Open/Exit
 * menu, and it hides the window instead of closing it unless the user exits through that menu.
 * Upload progress from the UploadController singleton is relayed to the taskbar progress bar. The
 * bound properties for the update banner, the folder-depth error and the RAW upsell are worked out
 * from AppSettings on every read, so each method or command that changes their inputs raises
 * PropertyChanged to make the bindings read them again. The constructor starts a background update
 * check; its callback clears stale pending-update settings and then either forces the update or
 * shows the banner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Shell;
using Microsoft.Win32;
using CalvoLio.Library.Utils;
using CalvoLio.Library.Data;
using CalvoLio.Properties;
using CalvoLio.Queue;
using CalvoLio.UserControls;
using CalvoLio.Utils;
using Application = System.Windows.Application;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using Icon = System.Drawing.Icon;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;

namespace CalvoLio.Windows
{
    using Snowplow = CalvoLio.Utils.Snowplow;

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        //The visibility of the update message can be temporarily hidden through the "Update Later" button
        private bool _hideUpdateMessage;
        /// <summary>
        /// Set by UpdateNowCommand just before it calls Menu_Exit, so that exit skips the "uploads
        /// in progress" prompt.
        /// </summary>
        private bool _closingToUpdate;
        /// <summary>
        /// Only Menu_Exit sets this. While it is false, OnWindowClosing cancels every close and
        /// hides the window to the tray instead.
        /// </summary>
        private bool _closingForUser;
        /// <summary>
        /// Gates the RAW upsell banner for this session only. Both upsell commands clear it, and
        /// CheckForSkippedRaws sets it again.
        /// </summary>
        private bool _showUpsell = true;
        
        /// <summary>
        /// Created in the constructor and disposed in Menu_Exit; the tray balloons and the icon
        /// swaps all go through it.
        /// </summary>
        private NotifyIcon _notifyIcon;

        public MainWindow()
        {
            this.InitializeComponent();
            // Using the window itself as DataContext lets the XAML bind straight to the properties
            // and commands below.
            this.DataContext = this;
            
            _notifyIcon = new NotifyIcon();
            _notifyIcon.MouseClick += NotifyIcon_MouseClick;
            AssignNotifyIcon();
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Items.Add(Properties.Resources.notification_menu_open, null, Menu_Open);
            _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            _notifyIcon.ContextMenuStrip.Items.Add(Properties.Resources.notification_menu_exit, null, Menu_Exit);
            // Bolds the first item (Open) to mark it as the default action, the same one a left
            // click on the icon performs.
            _notifyIcon.ContextMenuStrip.Items[0].Font = new System.Drawing.Font(_notifyIcon.ContextMenuStrip.Items[0].Font, System.Drawing.FontStyle.Bold);
            _notifyIcon.Visible = true;

            ((IUploadProgressChanged)UploadController.GetInstance()).OnProgressChanged += OnProgressChanged;
            
            // A clock change can move the current time into or out of the auto-upload window, so
            // auto-upload monitoring is restarted.
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            UpdateUtils.CheckForUpdateOnThread(this.Dispatcher, UpdateCallback);
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // The work is queued on the thread pool so the system event returns at once.
            // Exceptions are logged rather than left to escape the worker thread.
            ThreadPool.QueueUserWorkItem(b => {
                try {
                    // Temporarily failed uploads are reset only when the new time is a valid
                    // auto-upload time, and before monitoring restarts.
                    if (UploadUtils.IsValidAutoUploadTime()) {
                        UploadController.GetInstance().ResetTempFailed();
                    }
                    UploadUtils.RestartAutoUploadMonitoring();
                } catch (Exception e1) {
                    SmugLog.GetLogger().LogError(e1);
                }
            });
        }

        public void AssignNotifyIcon()
        {
            // Shows the error icon while any folder-depth error location is recorded; a null list
            // and an empty list both give the normal icon. This runs at construction and again
            // whenever those errors may have changed.
            if (AppSettings.GetInstance().FolderDepthErrorLocations != null && AppSettings.GetInstance().FolderDepthErrorLocations.Count > 0)
            {
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("Resources/Icons/calvolio_icon_error.ico", UriKind.Relative)).Stream);
            }
            else
            {
                _notifyIcon.Icon = new Icon(Application.GetResourceStream(new Uri("Resources/Icons/calvolio_icon.ico", UriKind.Relative)).Stream);
            }
        }

        /// <summary>
        /// Used by both a left click on the tray icon and the Open menu item. It restores the
        /// window from minimized and puts it back in the taskbar before showing it.
        /// </summary>
        public void OpenWindowInTaskbar()
        {
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = true;
            this.Show();   
            Snowplow.AppOpen();
        }

        /// <summary>
        /// The balloon that explains the tray appears only once. Its flag is saved to settings, so
        /// it stays shown-once across runs.
        /// </summary>
        public void CloseWindowToNotificationTray()
        {
            this.ShowInTaskbar = false;
            var settings = AppSettings.GetInstance();
            if (!settings.NotificationTrayTooltipShown)
            {
                _notifyIcon.BalloonTipTitle = Properties.Resources.notification_tray_tooltip_title;
                _notifyIcon.BalloonTipText = Properties.Resources.notification_tray_tooltip_text;
                _notifyIcon.ShowBalloonTip(0);
                settings.NotificationTrayTooltipShown = true;
                settings.Save();
            }
            this.Hide();
            Snowplow.AppMinimized();
        }

        /// <summary>
        /// Only left clicks open the window; right clicks are left to the context menu.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                OpenWindowInTaskbar();
            }
        }

        private void Menu_Open(object sender, EventArgs e)
        {
            OpenWindowInTaskbar();
        }

        /// <summary>
        /// Public so UpdateNowCommand can call it directly. If the queue is still uploading and
        /// this is not an update exit, the user is asked first, and answering No leaves the app
        /// running with the tray icon intact.
        /// </summary>
        public void Menu_Exit(object sender, EventArgs e)
        {
            //Check for uploading
            if (!_closingToUpdate && MainControl.UploadQueue.IsUploading())
            {
                if (CenteredMessageBox.Show(this, Properties.Resources.prompt_close, Properties.Resources.app_name, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Must be set before Shutdown, so that OnWindowClosing, raised while the app closes
            // its windows, lets the close proceed instead of hiding to the tray.
            _closingForUser = true;
            _notifyIcon.Visible = false;
            // Hiding the icon before disposing it removes it from the notification area.
            _notifyIcon.Dispose();
            Snowplow.AppClosed();
            Application.Current.Shutdown();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// This and the methods below forward straight to the upload queue hosted by MainControl,
        /// so other parts of the app reach the queue through this window.
        /// </summary>
        public void UploadFiles(string[] files)
        {
            MainControl.UploadFiles(files);
        }

        public void RenameUpload(string oldPath, string newPath)
        {
            MainControl.UploadQueue.RenameUpload(oldPath, newPath);
        }

        public void CancelUpload(string path)
        {
            MainControl.UploadQueue.RemoveUpload(path);
        }

        public void AddAutoUploads(List<SmugUpload> newUploads)
        {
            MainControl.UploadQueue.AddAutoUploads(newUploads);
        }

        public void CancelUploads(SmugAlbum album)
        {
            MainControl.UploadQueue.CancelAlbum(album);
        }

        public void OnAutoUploadLocationsChanged()
        {
            MainControl.UploadQueue.OnAutoUploadLocationsChanged();
        }

        /// <summary>
        /// Makes the bindings read the folder-depth label and visibility from settings again, then
        /// swaps the tray icon to match.
        /// </summary>
        public void OnFolderDepthLimitErrorsChanged()
        {
            //Refresh folder depth labels
            OnPropertyChanged(AppUtils.GetPropertyName(() => FolderDepthLabel));
            OnPropertyChanged(AppUtils.GetPropertyName(() => FolderDepthVisibility));

            AssignNotifyIcon();
        }

        /// <summary>
        /// Unlike the tray-intro balloon, this one has no shown-once flag and appears on every
        /// call.
        /// </summary>
        public void ShowFolderDepthLimitErrorNotification()
        {
            _notifyIcon.BalloonTipTitle = Properties.Resources.app_name;
            _notifyIcon.BalloonTipText = Properties.Resources.error_autoupload_folderdepth;
            _notifyIcon.ShowBalloonTip(0);
        }

        /// <summary>
        /// Re-enables the upsell even after it was dismissed for the session. It still stays hidden
        /// if ShowSkippedRAWsFromAutoUpload was saved as false, because UpsellRawVisibility checks
        /// that setting too.
        /// </summary>
        public void CheckForSkippedRaws()
        {
            //Refresh upsell labels
            _showUpsell = true;
            OnPropertyChanged(AppUtils.GetPropertyName(() => UpsellRawLabel));
            OnPropertyChanged(AppUtils.GetPropertyName(() => UpsellRawVisibility));

            AssignNotifyIcon();
        }

        /// <summary>
        /// Shows the balloon only while the setting allows it and the count is positive. For
        /// example, a count of 12 fills the placeholder in auto_raw_upsell with 12.
        /// </summary>
        public void ShowRawUpsellNotification()
        {
            var settings = AppSettings.GetInstance();
            if (settings.ShowSkippedRAWsFromAutoUpload && settings.SkippedRAWsFromAutoUpload > 0)
            {
                _notifyIcon.BalloonTipTitle = Properties.Resources.app_name;
                _notifyIcon.BalloonTipText = string.Format(Properties.Resources.auto_raw_upsell, settings.SkippedRAWsFromAutoUpload);
                _notifyIcon.ShowBalloonTip(0);
            }
        }
        
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var settings = AppSettings.GetInstance();
            // A MainWindowX of -1 means no saved bounds, so the XAML defaults are kept. Saved
            // bounds are passed through EnsureWindowFitsScreen, which keeps the window fitting the
            // screen when the saved values no longer do.
            if (settings.MainWindowX != -1)
            {
                this.Left = settings.MainWindowX;
                this.Top = settings.MainWindowY;
                this.Width = settings.MainWindowWidth;
                this.Height = settings.MainWindowHeight;
                WindowUtils.EnsureWindowFitsScreen(this);
            }

            // The wizard is modal and owned by this window. Its flag is cleared after ShowDialog
            // returns, so closing the wizard in any way counts as having seen it.
            if (settings.WelcomeWizard)
            {
                this.Activate();
                var welcome = new Welcome();
                welcome.Owner = this;
                welcome.ShowDialog();
                settings.WelcomeWizard = false;
                settings.Save();
            }
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Save window size and position, unless already minimized to tray
            if (this.WindowState != WindowState.Minimized)
            {
                var settings = AppSettings.GetInstance();
                settings.MainWindowX = this.Left;
                settings.MainWindowY = this.Top;
                settings.MainWindowWidth = this.Width;
                settings.MainWindowHeight = this.Height;
                settings.Save();
            }
            
            // Ordinary closes, such as the title-bar button, end up here; they are cancelled and
            // the window is hidden to the tray.
            if (!_closingForUser)
            {
                CloseWindowToNotificationTray();
                e.Cancel = true;
                return;
            }
            Snowplow.AppClosed();
        }
        
        /// <summary>
        /// Only ProgressEventArgs are acted on; any other EventArgs is ignored. The work is posted
        /// to the window's Dispatcher so TaskbarItemInfo is always changed on the UI thread,
        /// whatever thread raised the event.
        /// </summary>
        private void OnProgressChanged(object sender, EventArgs e)
        {
            var progressArgs = e as ProgressEventArgs;
            if (progressArgs != null)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart) delegate
                    {
                        // The totals are read from the controller when the queued delegate runs,
                        // not captured from the event, so they reflect the latest state.
                        var progress = UploadController.GetInstance().Progress;
                            
                        if(progressArgs.Type == ProgressEventArgs.TYPE.PROGRESS)
                        {
                            // This is the fraction of bytes done, in the 0 to 1 range the taskbar
                            // expects. For example, 30 of 120 bytes completed gives 0.25.
                            var newValue = (double)progress.CompletedBytes / progress.TotalBytes;
                            //only change it if there's a change, otherwise we may change state without a value change
                            if (newValue != TaskbarItemInfo.ProgressValue)
                            {
                                TaskbarItemInfo.ProgressValue = newValue;
                                // Any failed upload shows the bar as paused, even while bytes keep
                                // advancing.
                                if (progress.FailedUploads > 0)
                                {
                                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                                }
                                else
                                {
                                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                                }  
                            }
                        }else if (progress.FailedUploads > 0)
                        {
                            //If uploads failed, but more pending, show paused state
                            //(so that failed uploads don't falsely make it look like the upload is done).
                            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                        }else if (progress.CompletedUploads == progress.TotalUploads)
                        {
                            //If everything is done, hide the progress bar
                            TaskbarItemInfo.ProgressValue = 0;
                            // The value is reset to 0 along with hiding the bar, so the next batch
                            // starts from an empty bar.
                            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                        }
                        else
                        {
                            //If upload is still going and there hasn't been any updates, then it must still be processing
                            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                        }
                    });

            }
        }

        /// <summary>
        /// Passed to CheckForUpdateOnThread together with this window's Dispatcher.
        /// </summary>
        private void UpdateCallback()
        {
            //Remove old update files
            var settings = AppSettings.GetInstance();
            // The pending update is discarded if the path or version is missing, the version is
            // not newer, or the file is gone. All four pending fields are cleared in that case, so
            // a leftover required flag cannot force an install.
            if (settings.PendingUpdatePath == null || settings.PendingUpdateVersion == null || !UpdateUtils.IsVersionNewer(settings.PendingUpdateVersion) || !File.Exists(settings.PendingUpdatePath))
            {
                if (settings.PendingUpdatePath != null && File.Exists(settings.PendingUpdatePath))
                {
                    File.Delete(settings.PendingUpdatePath);
                }
                settings.PendingUpdatePath = null;
                settings.PendingUpdateVersion = null;
                settings.PendingUpdateMessage = null;
                settings.PendingUpdateRequired = false;
                settings.Save();
            }

            // A required update shows its message and then runs UpdateNowCommand at once;
            // otherwise only the banner bindings are refreshed.
            if (settings.PendingUpdateRequired)
            {
                CenteredMessageBox.Show(Application.Current.MainWindow, settings.PendingUpdateMessage, Properties.Resources.app_name, MessageBoxButton.OK);
                UpdateNowCommand.Execute(null);
            }
            else
            {
                OnPropertyChanged(AppUtils.GetPropertyName(() => UpdateMessageVisibility));
                OnPropertyChanged(AppUtils.GetPropertyName(() => UpdateMessageLabel));
            }
            // The update screen view is recorded only when the banner actually ends up visible.
            if (UpdateMessageVisibility == Visibility.Visible)
            {
                Snowplow.ScreenView(Snowplow.Screens.UPDATE);
            }
        }

        /// <summary>
        /// Visible only while the user has not chosen "later" this session and a newer pending
        /// version with a path exists. The file itself is checked by UpdateCallback and by
        /// UpdateNowCommand.
        /// </summary>
        public Visibility UpdateMessageVisibility
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if (!_hideUpdateMessage && settings.PendingUpdatePath != null && settings.PendingUpdateVersion != null && UpdateUtils.IsVersionNewer(settings.PendingUpdateVersion))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Falls back to the default description when the pending message is null, empty or
        /// whitespace.
        /// </summary>
        public string UpdateMessageLabel
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if (!string.IsNullOrWhiteSpace(settings.PendingUpdateMessage))
                {
                    return settings.PendingUpdateMessage;
                }
                return Properties.Resources.update_default_description;
            }
        }
        
        /// <summary>
        /// The expression body builds a new DelegateCommand on every read, and it can always
        /// execute. In practice it is reached from the update banner or from UpdateCallback for
        /// required updates.
        /// </summary>
        public System.Windows.Input.ICommand UpdateNowCommand => new DelegateCommand
        {
            CanExecuteFunc = () => true,
            CommandAction = () =>
            {
                Snowplow.UpdateNow();

                var settings = AppSettings.GetInstance();
                //Double check the pending update, just in case
                if (settings.PendingUpdatePath != null && File.Exists(settings.PendingUpdatePath))
                {
                    // Must be set before Menu_Exit so the exit skips the upload confirmation
                    // prompt.
                    _closingToUpdate = true;
                    // Menu_Exit shuts the program down, so the installer can replace its files;
                    // the Closing handler still saves the window bounds. The installer is
                    // started afterwards.
                    Menu_Exit(this, EventArgs.Empty);

                    try
                    {
                        // UseShellExecute lets the shell open the installer path. A failure to
                        // start is only logged, with nothing shown to the user.
                        Process.Start(new ProcessStartInfo(settings.PendingUpdatePath) { UseShellExecute = true });
                    }
                    catch (Exception e)
                    {
                        SmugLog.GetLogger().LogError(e);
                    }
                }
            }
        };

        /// <summary>
        /// Hides the banner in memory only; the pending-update settings are untouched, so the
        /// banner is shown again on a later launch.
        /// </summary>
        public System.Windows.Input.ICommand UpdateLaterCommand => new DelegateCommand
        {
            CanExecuteFunc = () =>
            {
                return true;
            },
            CommandAction = () =>
            {
                _hideUpdateMessage = true;
                OnPropertyChanged(AppUtils.GetPropertyName(() => UpdateMessageVisibility));
                Snowplow.UpdateLater();
            }
        };

        /// <summary>
        /// This property and FolderDepthLabel depend only on the error-location list, so
        /// OnFolderDepthLimitErrorsChanged refreshes both together.
        /// </summary>
        public Visibility FolderDepthVisibility
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if(settings.FolderDepthErrorLocations != null && settings.FolderDepthErrorLocations.Count > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public string FolderDepthLabel
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if (settings.FolderDepthErrorLocations != null && settings.FolderDepthErrorLocations.Count > 0)
                {
                    return Properties.Resources.error_autoupload_folderdepth;
                }
                return "";
            }
        }

        /// <summary>
        /// After the queue's settings handling returns, the folder-depth banner and tray icon are
        /// refreshed, since settings may have changed the watched locations.
        /// </summary>
        public System.Windows.Input.ICommand SettingsCommand => new DelegateCommand
        {
            CanExecuteFunc = () =>
            {
                return true;
            },
            CommandAction = () =>
            {
                MainControl.UploadQueue.OnSettings();
                OnFolderDepthLimitErrorsChanged();
            }
        };

        /// <summary>
        /// Hides the upsell for this session only, without touching the saved setting, so
        /// CheckForSkippedRaws can bring it back. If no browser can open the page, the error is
        /// logged and the address is shown in a message instead.
        /// </summary>
        public System.Windows.Input.ICommand UpsellDetailsCommand => new DelegateCommand
        {
            CanExecuteFunc = () =>
            {
                return true;
            },
            CommandAction = () =>
            {
                _showUpsell = false;
                OnPropertyChanged(AppUtils.GetPropertyName(() => UpsellRawVisibility));
                try
                {
                    Process.Start(new ProcessStartInfo("http://photos.example/app/source") { UseShellExecute = true });
                    Snowplow.ViewHomepage();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    CenteredMessageBox.Show(Application.Current.MainWindow, string.Format(Properties.Resources.error_no_browser, "http://photos.example/app/source"), Properties.Resources.app_name, MessageBoxButton.OK);
                }
            }
        };

        /// <summary>
        /// Saves ShowSkippedRAWsFromAutoUpload as false. That keeps both the banner and
        /// ShowRawUpsellNotification off until the setting is turned back on.
        /// </summary>
        public System.Windows.Input.ICommand UpsellDismissCommand => new DelegateCommand
        {
            CanExecuteFunc = () =>
            {
                return true;
            },
            CommandAction = () =>
            {
                _showUpsell = false;
                var settings = AppSettings.GetInstance();
                settings.ShowSkippedRAWsFromAutoUpload = false;
                settings.Save();
                OnPropertyChanged(AppUtils.GetPropertyName(() => UpsellRawVisibility));
            }
        };

        /// <summary>
        /// The folder-depth banner takes precedence: the upsell stays collapsed while a
        /// folder-depth error is visible, even if skipped RAWs exist.
        /// </summary>
        public Visibility UpsellRawVisibility
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if (_showUpsell && FolderDepthVisibility != Visibility.Visible && settings.ShowSkippedRAWsFromAutoUpload && settings.SkippedRAWsFromAutoUpload > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses the same conditions and format as ShowRawUpsellNotification, and returns an empty
        /// string when there is nothing to report.
        /// </summary>
        public string UpsellRawLabel
        {
            get
            {
                var settings = AppSettings.GetInstance();
                if(settings.ShowSkippedRAWsFromAutoUpload && settings.SkippedRAWsFromAutoUpload > 0)
                {
                    return string.Format(Properties.Resources.auto_raw_upsell, settings.SkippedRAWsFromAutoUpload);
                }
                return "";
            }
        }
        
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only when there are subscribers. Callers get the name through
        /// AppUtils.GetPropertyName lambdas, so renaming a property updates the notification too.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
