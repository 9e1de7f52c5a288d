/*
 * Lets the user name, describe and tag a new folder under a chosen parent node, and creates it
 * without blocking the UI. The control binds to itself and hands the parent node to its
 * VisibilityAndAccess section. Create queues a worker that calls DataController.CreateFolder with
 * the typed fields and that section's visibility, access, password and grant values, then reports
 * the outcome to Snowplow. The worker marshals back to the dispatcher to clear the wait cursor and
 * then either shows an error or selects the new folder in Picker and disposes Overlay. The host
 * must set Overlay, Picker and ParentNode before either command runs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CalvoLio.Data;
using CalvoLio.Library.Api;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Properties;
using CalvoLio.Utils;
using CalvoLio.Windows;

namespace CalvoLio.UserControls
{
    using Snowplow = CalvoLio.Utils.Snowplow;
    public partial class NewFolder : UserControl, INotifyPropertyChanged
    {
        private SmugNode _parentNode;

        public event PropertyChangedEventHandler PropertyChanged;

        public NewFolder()
        {
            InitializeComponent();

            // Data bindings that name no explicit source resolve against this control's own
            // properties and commands.
            DataContext = this;
            IsTabStop = false;

            IsVisibleChanged += NewFolder_IsVisibleChanged;
        }

        private void NewFolder_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is deferred to Input priority so it is applied after the visibility change has
            // been processed; the handler then detaches itself, so this happens only once, on the
            // first visibility change.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate
            {
                FolderTextBox.Focus();
                IsVisibleChanged -= NewFolder_IsVisibleChanged;
            }));
        }

        public IDisposable Overlay { get; set; }
        public GalleryPicker Picker { get; set; }

        public SmugNode ParentNode
        {
            get => _parentNode;
            set
            {
                // The value must not be null, because its Privacy is read at once; under a parent
                // whose Privacy is "Private" the visibility and access section is collapsed and
                // its options are not shown.
                _parentNode = value;
                VisibilityAndAccess.ParentNode = _parentNode;
                if (_parentNode.Privacy == "Private")
                {
                    VisibilityAndAccess.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string FolderName { get; set; }

        public string Description { get; set; }

        public string Keywords { get; set; }

        /// <summary>
        /// Reads the text box directly rather than FolderName, so it follows the box's current
        /// content; FolderTextBox_TextChanged raises the change notification.
        /// </summary>
        public bool CreateEnabled => FolderTextBox.Text.Length > 0;

        #region ICommand Support

        /// <summary>
        /// A new command object is built on every read of this property, and CanExecute is always
        /// true, so the command itself never blocks an empty name.
        /// </summary>
        public ICommand CreateCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () => true,
                CommandAction = () =>
                {
                    // The cursor is created here on the UI thread and disposed only inside
                    // dispatcher callbacks, because the creation work runs on a thread-pool
                    // thread.
                    WaitCursor cursor = new WaitCursor(this);
                    ThreadPool.QueueUserWorkItem(b =>
                    {
                        string message = null;
                        SmugFolder folder = null;
                        try
                        {
                            folder = DataController.CreateFolder(ParentNode, FolderName, Description, Keywords,
                                                                 VisibilityAndAccess.VisibilityValue, VisibilityAndAccess.AccessValue,
                                                                 VisibilityAndAccess.AccessPassword, VisibilityAndAccess.AccessPasswordHint,
                                                                 VisibilityAndAccess.AccessGrants, null, null);
                            // A null result means creation failed without an exception; the
                            // message then separates a missing connection (error_nonetwork) from
                            // any other API failure (error_api).
                            if (folder == null)
                            {
                                if (!NetworkUtils.HasInternetConnection())
                                {
                                    message = Properties.Resources.error_nonetwork;
                                }
                                else
                                {
                                    message = Properties.Resources.error_api;
                                }

                                Snowplow.NewFolderError(message);
                            }
                            else
                            {
                                // The analytics location is FOLDER when the parent is itself a
                                // SmugFolder, and HOME for any other parent node.
                                string parent = Snowplow.CreateNewLocation.HOME;
                                if (ParentNode is SmugFolder)
                                {
                                    parent = Snowplow.CreateNewLocation.FOLDER;
                                }

                                Snowplow.NewFolderCreated(folder, Snowplow.CreateNewSource.USER, parent);
                            }
                        }
                        catch (AddGrantException e)
                        {
                            // The exception's node becomes the result if it is a SmugFolder,
                            // otherwise folder stays null; no NewFolderCreated event is sent on
                            // this path.
                            folder = e.GetNode() as SmugFolder;

                            Snowplow.NewFolderError(e.Message, folder);
                            // Invoke is synchronous, so the worker waits here until the modal
                            // message box is closed, and the final dispatcher call below runs only
                            // after that.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                cursor.Dispose();
                                CenteredMessageBox.Show(Picker, string.Format(Properties.Resources.error_grant_invites, e.Message), Properties.Resources.app_name, MessageBoxButton.OK);
                            }));
                        }

                        // Reached on both the normal and the grant-exception paths; on success
                        // Picker selects the new folder and disposing Overlay dismisses the
                        // control, on failure the message is shown and the control stays open.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            cursor.Dispose();
                            if (folder == null)
                            {
                                CenteredMessageBox.Show(Picker, message, Properties.Resources.app_name, MessageBoxButton.OK);
                            }
                            else
                            {
                                Picker.RefreshAndSelectNewFolder(folder);
                                Overlay.Dispose();
                            }
                        }));
                    });
                }
            };

        /// <summary>
        /// Cancelling only disposes Overlay; nothing is created and no analytics event is sent.
        /// </summary>
        public ICommand CancelCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () => true,
                CommandAction = () => { Overlay.Dispose(); }
            };

        #endregion

        private void FolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Notifying CreateEnabled on every text change lets bound elements re-read it, e.g.
            // clearing the box makes it false.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(AppUtils.GetPropertyName(() => CreateEnabled)));
        }
    }
}
