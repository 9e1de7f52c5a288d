/*
 * Lets the user name, describe and tag a new gallery (album) under a chosen parent node and
 * creates it on a worker thread. Defaults and ParentNode are passed on to the VisibilityAndAccess
 * section, which supplies the visibility, access, password and grant values sent to
 * DataController.CreateAlbum. After creation the worker reports the outcome to Snowplow, then
 * returns to the dispatcher to clear the wait cursor and either show an error or have Picker
 * refresh and select the new gallery under its parent before disposing Overlay. Unlike the folder
 * form, the outcome is reported after the try block, so a grant failure that still returns an
 * album is also logged as created.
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
    /// <summary>
    ///     Interaction logic for NewGallery.xaml
    /// </summary>
    public partial class NewGallery : UserControl, INotifyPropertyChanged
    {
        private SmugAlbum _defaultAlbum;
        private SmugNode _parentNode;

        public event PropertyChangedEventHandler PropertyChanged;

        public NewGallery()
        {
            InitializeComponent();

            // Data bindings that name no explicit source resolve against this control's own
            // properties and commands.
            DataContext = this;
            IsTabStop = false;

            IsVisibleChanged += NewGallery_IsVisibleChanged;
        }

        private void NewGallery_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus waits for Input priority so it lands after the visibility change has been
            // processed; the handler removes itself, so this runs only for the first visibility
            // change.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(delegate
            {
                GalleryTextBox.Focus();
                IsVisibleChanged -= NewGallery_IsVisibleChanged;
            }));
        }

        public IDisposable Overlay { get; set; }
        public GalleryPicker Picker { get; set; }

        public SmugAlbum Defaults
        {
            get => _defaultAlbum;
            set
            {
                // Forwarded so the visibility and access section can take its initial values from
                // this album.
                _defaultAlbum = value;
                VisibilityAndAccess.Defaults = _defaultAlbum;
            }
        }

        public SmugNode ParentNode
        {
            get => _parentNode;
            set
            {
                // The value must not be null, because Privacy is read straight away; a "Private"
                // parent collapses the visibility and access section.
                _parentNode = value;
                VisibilityAndAccess.ParentNode = _parentNode;
                if (_parentNode.Privacy == "Private")
                {
                    VisibilityAndAccess.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string AlbumName { get; set; }

        public string Description { get; set; }

        public string Keywords { get; set; }

        /// <summary>
        /// Reads GalleryTextBox directly; GalleryTextBox_TextChanged raises the notification so
        /// bound elements re-evaluate it.
        /// </summary>
        public bool CreateEnabled => GalleryTextBox.Text.Length > 0;

        #region ICommand Support

        /// <summary>
        /// Each read of this property builds a fresh command whose CanExecute is always true, so an
        /// empty name is not blocked by the command itself.
        /// </summary>
        public ICommand CreateCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () => true,
                CommandAction = () =>
                {
                    WaitCursor cursor = new WaitCursor(this);
                    // The cursor is made on the UI thread, and the API call runs on a thread-pool
                    // thread so the UI stays responsive.
                    ThreadPool.QueueUserWorkItem(b =>
                    {
                        SmugAlbum album = null;
                        try
                        {
                            album = DataController.CreateAlbum(ParentNode, AlbumName, Description, Keywords,
                                                               VisibilityAndAccess.VisibilityValue, VisibilityAndAccess.AccessValue,
                                                               VisibilityAndAccess.AccessPassword, VisibilityAndAccess.AccessPasswordHint,
                                                               VisibilityAndAccess.AccessGrants);
                        }
                        catch (AddGrantException e)
                        {
                            // The exception's node becomes the result if it is a SmugAlbum, so a
                            // gallery that exists despite the grant failure is still reported and
                            // selected below.
                            album = e.GetNode() as SmugAlbum;
                            // Invoke blocks the worker until the modal box is closed, so the
                            // analytics and final dispatcher steps below run only afterwards; the
                            // error event is sent from the UI thread here.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                cursor.Dispose();

                                Snowplow.NewGalleryError(e.Message, album);
                                CenteredMessageBox.Show(Picker, string.Format(Properties.Resources.error_grant_invites, e.Message), Properties.Resources.app_name, MessageBoxButton.OK);
                            }));
                        }

                        // Runs for both the normal and grant-exception paths; a null album picks
                        // error_nonetwork when offline and error_api otherwise.
                        string message = null;
                        if (album == null)
                        {
                            if (!NetworkUtils.HasInternetConnection())
                            {
                                message = Properties.Resources.error_nonetwork;
                            }
                            else
                            {
                                message = Properties.Resources.error_api;
                            }

                            Snowplow.NewGalleryError(message);
                        }
                        else
                        {
                            // The location is FOLDER when the parent is a SmugFolder and HOME for
                            // any other node type.
                            string parent = Snowplow.CreateNewLocation.HOME;
                            if (ParentNode is SmugFolder)
                            {
                                parent = Snowplow.CreateNewLocation.FOLDER;
                            }

                            Snowplow.NewGalleryCreated(album, Snowplow.CreateNewSource.USER, parent);
                        }

                        // On success Picker refreshes the parent node and selects the new album,
                        // and disposing Overlay dismisses this control; on failure the message is
                        // shown and the form stays open.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            cursor.Dispose();
                            if (album == null)
                            {
                                CenteredMessageBox.Show(Picker, message, Properties.Resources.app_name, MessageBoxButton.OK);
                            }
                            else
                            {
                                Picker.RefreshAndSelectNewGallery(ParentNode, album);
                                Overlay.Dispose();
                            }
                        }));
                    });
                }
            };

        /// <summary>
        /// Cancelling only disposes Overlay, creating nothing and sending no analytics event.
        /// </summary>
        public ICommand CancelCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () => true,
                CommandAction = () => { Overlay.Dispose(); }
            };

        #endregion

        private void GalleryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Notifying CreateEnabled on every text change keeps bound elements in step with the
            // box, e.g. deleting the last character turns it false.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(AppUtils.GetPropertyName(() => CreateEnabled)));
        }
    }
}
