/*
 * Shows and controls the upload queue. Files come in by browse, drop or an outside call and go
 * through a gallery picker; they are then stored and handed to the shared UploadController on a
 * pool thread. The controller's progress events, raised from any thread, are merged into one
 * queued RefreshQueue on the UI thread. That refresh rebuilds the per-gallery rows from the
 * controller's tallies plus successful uploads still stored, and reloads the failed and duplicate
 * counts only when something other than byte progress happened. The command handlers act on the
 * controller and the database together, and Logout clears both along with the saved authorization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CalvoLio.Data;
using CalvoLio.Library;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using CalvoLio.Queue;
using CalvoLio.Utils;
using CalvoLio.Windows;

namespace CalvoLio.UserControls
{
    using Snowplow = CalvoLio.Utils.Snowplow;

    /// <summary>
    /// The upload queue: totals and one row per gallery from UploadController.Progress and the
    /// successful uploads stored until Clear, failed and duplicate uploads from the database, and
    /// the commands that act on them.
    /// </summary>
    public partial class UploadQueue : UserControl, ILogout
    {
        /// <summary>
        /// Raised at the end of Logout, after the database and the authorization have been cleared.
        /// </summary>
        public event EventHandler OnLogout;

        /// <summary>
        /// Bound to GalleryList. RefreshQueue edits these rows in place and removes only the ones
        /// that are gone.
        /// </summary>
        private readonly ObservableCollection<GalleryRow> _galleries = new ObservableCollection<GalleryRow>();
        /// <summary>
        /// Album lookups by Uri, filled by GetAlbum. A cached null is looked up again on the next
        /// refresh. Cleared on logout.
        /// </summary>
        private readonly Dictionary<string, SmugAlbum> _albums = new Dictionary<string, SmugAlbum>();
        /// <summary>
        /// Set while a RefreshQueue is queued on the dispatcher, so a burst of events produces one
        /// refresh.
        /// </summary>
        private volatile bool _refreshPending;
        /// <summary>
        /// Starts true so the first refresh reads the stored successes and the failed and duplicate
        /// counts.
        /// </summary>
        private volatile bool _countsStale = true;
        /// <summary>
        /// Album Uri mapped to the IDs of the SUCCESSFUL upload rows in the database. Rebuilt only
        /// when counts are stale.
        /// </summary>
        private Dictionary<string, List<int>> _stored = new Dictionary<string, List<int>>();

        /// <summary>
        /// Subscribes to the shared controller first, then starts a session at once if an
        /// authorization is already stored, as on a start after a saved login.
        /// </summary>
        public UploadQueue()
        {
            InitializeComponent();
            GalleryList.ItemsSource = _galleries;
            ((IUploadProgressChanged)UploadController.GetInstance()).OnProgressChanged += OnProgressChanged;
            if (Authorization.GetAuthorization() != null)
            {
                StartSession();
            }
        }

        /// <summary>
        /// Write-only. Setting it to true starts a session; false does nothing.
        /// </summary>
        public bool IsLogin
        {
            set
            {
                if (value)
                {
                    StartSession();
                }
            }
        }

        /// <summary>
        /// Restores the previous run's queue, requeues temporary failures, loads permissions and
        /// starts auto-upload monitoring, in that order, all on a pool thread.
        /// </summary>
        private void StartSession()
        {
            UploadLimitUtils.CheckUploadLimitsOnThread();
            ThreadPool.QueueUserWorkItem(b =>
            {
                try
                {
                    // Uploads left queued by the last run go back to the controller; temporary
                    // failures are requeued by ResetTempFailed.
                    List<SmugUpload> queued;
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        queued = db.GetUploads().Where(u => u.Status == SmugUpload.STATUS.QUEUED).ToList();
                    }
                    UploadController.GetInstance().Add(queued);
                    // Runs after Add, so the requeued temporary failures join a controller that
                    // already holds the stored queue.
                    UploadController.GetInstance().ResetTempFailed();

                    AppSettings.GetInstance().UserPermissions = PermissionsApi.GetPermissions(Authorization.GetAuthorization().GetApiAuthentication());
                    UploadUtils.StartAutoUploadMonitoring();
                }
                catch (Exception e)
                {
                    App.Logger.LogError(e);
                }
                // Outside the try, so the queue refreshes even when a step above threw.
                OnProgressChanged(this, EventArgs.Empty);
            });
            Snowplow.ScreenView(Snowplow.Screens.UPLOAD_QUEUE);
        }

        /// <summary>
        /// Detaches from the long-lived controller so it stops calling into this control.
        /// </summary>
        public void OnUnload()
        {
            UploadUtils.StopAutoUploadMonitoring();
            ((IUploadProgressChanged)UploadController.GetInstance()).OnProgressChanged -= OnProgressChanged;
        }

        public bool IsUploading()
        {
            return UploadController.GetInstance().IsUploading();
        }

        /// <summary>
        /// Files go to the gallery chosen in the picker; folders are mirrored under the picker's
        /// folder.
        /// </summary>
        public void UploadFiles(string[] files, string source)
        {
            // Paths with unsupported types are dropped silently. If none remain, no picker opens.
            string[] valid = files.Where(f => UploadUtils.IsValidFileType(f)).ToArray();
            if (valid.Length == 0)
            {
                return;
            }
            // A gallery is required only when some path is not an existing directory; a drop of
            // folders alone needs just a node.
            GalleryPicker picker = new GalleryPicker { Owner = Window.GetWindow(this), NeedsGallery = valid.Any(f => !Directory.Exists(f)) };
            if (picker.ShowDialog() != true)
            {
                return;
            }
            SmugNode node = picker.SelectedNode;
            SmugAlbum album = picker.SelectedAlbum;
            // Analytics only. For example, 0 galleries in progress sends NO_GALLERIES, 1 sends
            // SINGLE and 3 sends MULTIPLE.
            if (album != null)
            {
                int inProgress;
                // Progress is read under the controller lock, as everywhere else in this class.
                lock (UploadController.GetInstance())
                {
                    inProgress = UploadController.GetInstance().Progress.AlbumProgress.Count;
                }
                Snowplow.SelectGallery(inProgress == 0 ? Snowplow.SelectGalleryType.NO_GALLERIES_IN_PROGRESS
                    : inProgress == 1 ? Snowplow.SelectGalleryType.SINGLE_GALLERY_IN_PROGRESS
                    : Snowplow.SelectGalleryType.MULTIPLE_GALLERIES_IN_PROGRESS, album);
            }

            // Disposed in the UI callback below, on both the success and the error path.
            WaitCursor cursor = new WaitCursor(this);
            ThreadPool.QueueUserWorkItem(b =>
            {
                string error = null;
                ApiUtils.Action action = null;
                try
                {
                    List<SmugUpload> uploads = new List<SmugUpload>();
                    foreach (string path in valid)
                    {
                        // Directories are expanded by AddDirectory into the same list, mirroring
                        // their structure under the chosen node.
                        if (Directory.Exists(path))
                        {
                            try
                            {
                                int skippedRaws;
                                UploadUtils.AddDirectory(node, path, uploads, out skippedRaws);
                            }
                            catch (FolderDepthLimitException)
                            {
                                // A folder that is too deep sets the message, and the loop goes on
                                // with the remaining paths. A later folder error replaces this
                                // text.
                                error = Properties.Resources.error_drop_folderdepth;
                            }
                        }
                        else
                        {
                            FileInfo file = new FileInfo(path);
                            // DateQueued is in UTC ticks, while DateModified is in UTC
                            // milliseconds: with 10,000 ticks per millisecond, 20,000 ticks become
                            // 2.
                            uploads.Add(new SmugUpload
                            {
                                Path = file.FullName,
                                AlbumUri = album.Uri,
                                DateQueued = DateTime.Now.ToUniversalTime().Ticks,
                                Size = file.Length,
                                DateModified = file.LastWriteTime.ToUniversalTime().Ticks / TimeSpan.TicksPerMillisecond
                            });
                        }
                    }
                    // Nothing is stored or reported when every path produced no upload.
                    if (uploads.Count > 0)
                    {
                        using (DatabaseContext db = new DatabaseContext())
                        {
                            // Written before the controller gets them, so an upload the controller
                            // holds is already in the database.
                            db.AddUploads(uploads);
                        }
                        UploadController.GetInstance().Add(uploads);
                        // Add raises no event, and a paused queue starts no job that would.
                        OnProgressChanged(this, EventArgs.Empty);

                        string videos = Constants.GetSupportedVideos(AppSettings.GetInstance().UploadLimits);
                        // An upload counts as a video when its lowercased extension occurs in the
                        // supported-video string; the photo count is the rest.
                        int videoCount = uploads.Count(u => videos.Contains(Path.GetExtension(u.Path).ToLowerInvariant()));
                        Snowplow.QueueUpload(source, uploads.Count - videoCount, videoCount);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception stops the remaining paths. ApiUtils turns it into a
                    // message and an optional follow-up action.
                    error = ApiUtils.GetErrorMessageForException(e, out action);
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    cursor.Dispose();
                    if (error != null)
                    {
                        CenteredMessageBox.Show(Window.GetWindow(this), error, Properties.Resources.app_name, MessageBoxButton.OK);
                    }
                    // The message box is modal, so the action runs only after the user closes it.
                    action?.Invoke();
                }));
            });
        }

        /// <summary>
        /// The database rows were renamed by the caller; the uploads held in memory follow.
        /// </summary>
        public void RenameUpload(string oldPath, string newPath)
        {
            UploadController controller = UploadController.GetInstance();
            // TrackedUploads is shared with the upload threads, so the paths are changed under the
            // controller lock.
            lock (controller)
            {
                foreach (SmugUpload upload in controller.Progress.TrackedUploads.Values.Where(u => u.Path == oldPath))
                {
                    upload.Path = newPath;
                }
            }
        }

        /// <summary>
        /// Cancels the queued uploads of the path; the controller removes their rows.
        /// </summary>
        public void RemoveUpload(string path)
        {
            UploadController controller = UploadController.GetInstance();
            List<SmugUpload> uploads;
            lock (controller)
            {
                // Copied to a list under the lock, so Cancel runs with this lock released.
                uploads = controller.Progress.TrackedUploads.Values.Where(u => u.Path == path).ToList();
            }
            foreach (SmugUpload upload in uploads)
            {
                controller.Cancel(upload);
            }
        }

        /// <summary>
        /// UploadUtils has already stored and queued these uploads; the queue only shows them.
        /// </summary>
        public void AddAutoUploads(List<SmugUpload> uploads)
        {
            // EventArgs.Empty is not a PROGRESS event, so this refresh also reloads the stored and
            // failed counts.
            OnProgressChanged(this, EventArgs.Empty);
        }

        public void CancelAlbum(SmugAlbum album)
        {
            UploadController.GetInstance().CancelAlbum(album);
        }

        public void OnAutoUploadLocationsChanged()
        {
            // Restarted on a pool thread so the UI is not held while monitoring stops and starts.
            ThreadPool.QueueUserWorkItem(b => UploadUtils.RestartAutoUploadMonitoring());
        }

        public void OnSettings()
        {
            new SettingsDialog { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        #region Queue view

        /// <summary>
        /// Can be called from any thread. Only the two volatile flags are touched here; the work
        /// happens in RefreshQueue on the UI thread.
        /// </summary>
        private void OnProgressChanged(object sender, EventArgs e)
        {
            // Byte progress is frequent and leaves the failed and duplicate rows as they are.
            if ((e as ProgressEventArgs)?.Type != ProgressEventArgs.TYPE.PROGRESS)
            {
                // Any event that is not a ProgressEventArgs of type PROGRESS, EventArgs.Empty
                // included, gives a null or other Type and marks the counts stale.
                _countsStale = true;
            }
            // The test and the set are separate steps, so two threads may each queue a refresh;
            // RefreshQueue tolerates running twice.
            if (!_refreshPending)
            {
                _refreshPending = true;
                Dispatcher.BeginInvoke(new Action(RefreshQueue));
            }
        }

        private void RefreshQueue()
        {
            // Cleared before the work, so an event that arrives during this refresh queues another
            // one.
            _refreshPending = false;
            bool countsStale = _countsStale;
            _countsStale = false;
            if (countsStale)
            {
                // The controller's tally resets when the queue drains; finished uploads stay
                // SUCCESSFUL in the database until Clear archives them.
                using (DatabaseContext db = new DatabaseContext())
                {
                    // Rebuilt only when counts are stale. Pure byte progress reuses the last map.
                    _stored = db.GetSuccessfulUploads().GroupBy(u => u.AlbumUri).ToDictionary(g => g.Key, g => g.Select(u => u.ID).ToList());
                }
            }
            UploadController controller = UploadController.GetInstance();
            UploadProgress progress = controller.Progress;
            int total, done;
            long totalBytes, doneBytes;
            List<GalleryRow> rows = new List<GalleryRow>();
            // The totals and the rows are taken in one lock, so they describe the same moment.
            lock (controller)
            {
                total = progress.TotalUploads;
                done = progress.CompletedUploads;
                totalBytes = progress.TotalBytes;
                doneBytes = progress.CompletedBytes;
                // Galleries shown are those with queued work in the controller plus those with
                // stored successes. A controller entry with zero total and no stored rows is
                // dropped.
                foreach (string uri in progress.AlbumProgress.Where(a => a.Value.TotalUploads > 0).Select(a => a.Key).Union(_stored.Keys))
                {
                    progress.AlbumProgress.TryGetValue(uri, out UploadProgress album);
                    // Stored uploads the controller no longer tracks count as uploaded.
                    int stored = _stored.TryGetValue(uri, out List<int> ids) ? ids.Count(id => album == null || !album.TrackedUploads.ContainsKey(id)) : 0;
                    int albumDone = (album?.CompletedUploads ?? 0) + stored, albumTotal = (album?.TotalUploads ?? 0) + stored;
                    rows.Add(new GalleryRow
                    {
                        Uri = uri,
                        Status = string.Format(Properties.Resources.queue_album_uploaded, albumDone, albumTotal),
                        Value = album?.TotalBytes > 0 ? (double)album.CompletedBytes / album.TotalBytes : albumDone == albumTotal ? 1 : 0
                    });
                }
            }

            if (total == 0 && rows.Count == 0)
            {
                StatusText.Text = "";
            }
            else if (done < total)
            {
                // For example, 3 of 5 finished shows the uploading label followed by the formatted
                // "3 of 5".
                StatusText.Text = Properties.Resources.queue_uploading + " " + string.Format(Properties.Resources.queue_xofy, done, total);
            }
            else
            {
                StatusText.Text = Properties.Resources.queue_completed;
            }
            // With no bytes tracked, the bar is full when finished rows remain and empty when
            // there are none.
            TotalProgress.Value = totalBytes > 0 ? (double)doneBytes / totalBytes : rows.Count > 0 ? 1 : 0;
            PauseButton.Content = controller.Paused ? Properties.Resources.queue_resume_albums : Properties.Resources.queue_pause_albums;

            // Rows are updated in place, so their buttons stay usable while bytes move.
            foreach (GalleryRow row in rows)
            {
                // Matched by Uri so the existing row object, and the buttons bound to it, survive
                // the refresh.
                GalleryRow shown = _galleries.FirstOrDefault(g => g.Uri == row.Uri);
                if (shown == null)
                {
                    shown = row;
                    _galleries.Add(shown);
                }
                // A Uri not yet cached, or cached as null, costs one database read per refresh.
                shown.Album = GetAlbum(row.Uri);
                shown.Name = shown.Album?.Name;
                shown.Status = row.Status;
                shown.Value = row.Value;
                // The empty property name tells WPF that every property of the row changed.
                shown.Changed();
            }
            // Copied with ToList before removing, because the collection cannot change while it is
            // being enumerated.
            foreach (GalleryRow gone in _galleries.Where(g => !rows.Any(r => r.Uri == g.Uri)).ToList())
            {
                _galleries.Remove(gone);
            }
            DragDropText.Visibility = _galleries.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // The failed and duplicate counts come from the database and are reloaded only on
            // non-byte events.
            if (countsStale)
            {
                int failed, duplicates;
                using (DatabaseContext db = new DatabaseContext())
                {
                    failed = db.GetFailedUploads().Count;
                    duplicates = db.GetDuplicateUploads().Count;
                }
                ErrorsText.Text = Properties.Resources.queue_errors_detected + ": " + string.Format(Properties.Resources.queue_error_files, failed);
                ErrorsPanel.Visibility = failed > 0 ? Visibility.Visible : Visibility.Collapsed;
                DuplicatesText.Text = Properties.Resources.queue_duplicates_detected + ": " + string.Format(Properties.Resources.queue_duplicate_files, duplicates);
                DuplicatesPanel.Visibility = duplicates > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private SmugAlbum GetAlbum(string uri)
        {
            SmugAlbum album;
            // A missing entry and a cached null are both read again; a found album stays cached
            // until logout.
            if (!_albums.TryGetValue(uri, out album) || album == null)
            {
                using (DatabaseContext db = new DatabaseContext())
                {
                    album = db.GetAlbum(uri);
                }
                _albums[uri] = album;
            }
            return album;
        }

        private int GetPendingCount()
        {
            UploadController controller = UploadController.GetInstance();
            lock (controller)
            {
                UploadProgress p = controller.Progress;
                // Uploads not yet in a final state. Example: 10 total, 4 completed, 1 failed and 2
                // duplicates leave 3 pending.
                return p.TotalUploads - p.CompletedUploads - p.FailedUploads - p.DuplicateUploads;
            }
        }

        /// <summary>
        /// Row view-model. Its setters raise nothing; RefreshQueue calls Changed once after setting
        /// all the fields.
        /// </summary>
        public class GalleryRow : INotifyPropertyChanged
        {
            public string Uri { get; set; }
            public SmugAlbum Album { get; set; }
            public string Name { get; set; }
            public string Status { get; set; }
            public double Value { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public void Changed()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        #endregion

        #region Commands

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // The photo and video pattern lists are joined, stripped of spaces and of a trailing
            // ';', and used as the first filter's patterns.
            string types = (Constants.SUPPORTED_PHOTOS + Constants.SUPPORTED_VIDEOS).Replace(" ", "").TrimEnd(';');
            // A WPF filter alternates label and pattern entries: pictures and videos first, then
            // all files.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = Properties.Resources.open_imageandvideo + "|" + types + "|" + Properties.Resources.open_all + "|*.*"
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                UploadFiles(dialog.FileNames, Snowplow.UploadType.BROWSE_FILES);
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Null when the dropped data is not a list of files, and then nothing happens.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                // The picker is modal; it is opened after the drop returns, so the drag source is
                // not held.
                Dispatcher.BeginInvoke(new Action(() => UploadFiles(files, Snowplow.UploadType.DRAG_DROP)));
            }
        }

        /// <summary>
        /// Toggles by the controller's current state, so the label and the analytics event always
        /// match the new state.
        /// </summary>
        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            UploadController controller = UploadController.GetInstance();
            if (controller.Paused)
            {
                controller.Resume();
                Snowplow.ResumeAll();
            }
            else
            {
                controller.Pause();
                Snowplow.PauseAll();
            }
            // Refreshed directly so the button label changes at once.
            RefreshQueue();
        }

        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            if (CenteredMessageBox.Show(Window.GetWindow(this), Properties.Resources.prompt_cancel, Properties.Resources.app_name, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            // Counted before CancelAll, which changes the tallies this count is read from.
            int count = GetPendingCount();
            UploadController.GetInstance().CancelAll();
            Snowplow.CancelUploads(Snowplow.CancelType.CANCEL_ALL, count, null);
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The controller's completed tally is reset before the stored successes are archived.
            UploadController.GetInstance().ResetCompleted();
            // Finished uploads move to the completed table, which auto-upload still reads.
            using (DatabaseContext db = new DatabaseContext())
            {
                db.ArchiveSuccessful();
            }
            Snowplow.UploadsCleared(Snowplow.Screens.UPLOAD_QUEUE);
        }

        private void RetryFailed_Click(object sender, RoutedEventArgs e)
        {
            // Every stored failed upload is forced back into the controller.
            ForceUploads(db => db.GetFailedUploads());
        }

        private void DismissFailed_Click(object sender, RoutedEventArgs e)
        {
            // ResetFailed only drops them from the progress; the stored rows go as well.
            UploadController.GetInstance().ResetFailed();
            RemoveUploads(db => db.GetFailedUploads());
        }

        private void UploadDuplicates_Click(object sender, RoutedEventArgs e)
        {
            // The number of duplicates forced is what the analytics event records.
            Snowplow.UploadAllDuplicates(ForceUploads(db => db.GetDuplicateUploads()));
        }

        private void DismissDuplicates_Click(object sender, RoutedEventArgs e)
        {
            UploadController.GetInstance().ResetDuplicates();
            RemoveUploads(db => db.GetDuplicateUploads());
        }

        /// <summary>
        /// Reads the rows in a short-lived context that is disposed before the controller is
        /// called, and returns the number of uploads forced.
        /// </summary>
        private int ForceUploads(Func<DatabaseContext, List<SmugUpload>> select)
        {
            List<SmugUpload> uploads;
            using (DatabaseContext db = new DatabaseContext())
            {
                uploads = select(db);
            }
            foreach (SmugUpload upload in uploads)
            {
                UploadController.GetInstance().ForceUpload(upload);
            }
            // ForceUpload reports byte progress only; the failed and duplicate panels change now.
            OnProgressChanged(this, EventArgs.Empty);
            return uploads.Count;
        }

        private void RemoveUploads(Func<DatabaseContext, List<SmugUpload>> select)
        {
            using (DatabaseContext db = new DatabaseContext())
            {
                // Selected and removed in the same context, so the rows deleted are exactly the
                // ones just read.
                db.RemoveUploads(select(db));
            }
            OnProgressChanged(this, EventArgs.Empty);
        }

        private void ViewGallery_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds its GalleryRow. A row whose album could not be loaded does
            // nothing.
            SmugAlbum album = ((sender as FrameworkElement)?.Tag as GalleryRow)?.Album;
            if (album == null)
            {
                return;
            }
            Snowplow.ViewGalleryHtml(album);
            // On a pool thread, because fetching the redirect token is a network call.
            ThreadPool.QueueUserWorkItem(b =>
            {
                string url = album.WebUri;
                try
                {
                    // A password-protected gallery opens through a link that unlocks it for the session.
                    if (album.SecurityType == "Password")
                    {
                        // Without a token, the gallery's plain web address is opened instead.
                        url = AlbumApi.GetRedirectToken(Authorization.GetAuthorization().GetApiAuthentication(), album) ?? url;
                    }
                    // UseShellExecute lets the shell open the URL in the default browser.
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    App.Logger.LogError(ex);
                    // The message box is shown on the UI thread and includes the URL, so the user
                    // can open it by hand.
                    Dispatcher.BeginInvoke(new Action(() =>
                        CenteredMessageBox.Show(Window.GetWindow(this), string.Format(Properties.Resources.error_no_browser, url), Properties.Resources.app_name, MessageBoxButton.OK)));
                }
            });
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // MainWindow's command opens the dialog through OnSettings and refreshes its folder-depth bar.
            (Window.GetWindow(this) as MainWindow)?.SettingsCommand.Execute(null);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutBox { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            // When uploads are still pending, the prompt warns that they will be lost.
            string prompt = GetPendingCount() > 0 ? Properties.Resources.prompt_logout_pending : Properties.Resources.prompt_logout;
            if (CenteredMessageBox.Show(Window.GetWindow(this), prompt, Properties.Resources.app_name, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            // Sent while the user is still signed in, so the event carries the user's context.
            Snowplow.Logout();
            // Monitoring stops before CancelAll, so no auto upload is queued after the queue has
            // been emptied.
            UploadUtils.StopAutoUploadMonitoring();
            UploadController.GetInstance().CancelAll();
            using (DatabaseContext db = new DatabaseContext())
            {
                // Runs after CancelAll, so no remaining upload job is left writing into the tables
                // being cleared.
                db.ClearDatabase();
            }
            Authorization.Clear();
            // Cleared so the next account never sees this account's cached albums.
            _albums.Clear();
            OnLogout?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
