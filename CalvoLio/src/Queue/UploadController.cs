/*
 * Queues uploads as jobs on a SmartThreadPool and keeps progress counters at three levels:
 * overall, per album URI and per upload ID. Upload jobs report back through the On* callbacks, and
 * those counters are shown to listeners through ProgressEvent. Add records progress before it
 * queues a job, because the callbacks index AlbumProgress and JobProgress directly and need those
 * entries to exist. The in-memory maps keyed by upload ID and album URI are kept in step with the
 * database when uploads are requeued, cancelled or cleared. A network-availability handler clears
 * a cached connectivity flag and requeues temporary failures when the network comes back.
 */
using CalvoLio.Data;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;

using Amib.Threading;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace CalvoLio.Queue
{
    using Snowplow = CalvoLio.Utils.Snowplow;
    public sealed class UploadController : IUploadProgressChanged
    {
        /// <summary>
        /// Passed as the idle timeout, in milliseconds, to both SmartThreadPool constructors, so
        /// idle worker threads end after 60 seconds.
        /// </summary>
        private const int IDLE_TIMEOUT = 60000;
        private const int UPLOADS_PER_DUPLICATE_CHECK_TASK = 5;
        private const long DUPLICATE_CHECK_EXPIRATION = 900000;  // 15 minutes

        private SmugLog Logger = App.Logger;

        /// <summary>
        /// Overall progress, which also holds AlbumProgress keyed by album URI and JobProgress
        /// keyed by upload ID; each job entry is one object shared by the overall map and its
        /// album's map.
        /// </summary>
        private UploadProgress _progress = new UploadProgress();
        /// <summary>
        /// Guards only adding and removing handlers; code that raises ProgressEvent reads it
        /// without this lock.
        /// </summary>
        private readonly Object _progressListenerLock = new object();
        private event EventHandler ProgressEvent;
        /// <summary>
        /// Listeners subscribe through the interface, while this class raises the private
        /// ProgressEvent directly.
        /// </summary>
        event EventHandler IUploadProgressChanged.OnProgressChanged
        {
            add
            {
                lock (_progressListenerLock)
                {
                    ProgressEvent += value;
                }
            }
            remove
            {
                lock (_progressListenerLock)
                {
                    ProgressEvent -= value;
                }
            }
        }

        /// <summary>
        /// Upload ID to its queued work item; while an ID is here Add will not queue a second job
        /// for it, and OnJobFinished resets progress once this map is empty.
        /// </summary>
        private readonly Dictionary<int, IWorkItemResult> UploadToWorkItemDictionary = new Dictionary<int, IWorkItemResult>();
        /// <summary>
        /// Filled by Add and cleared by RemoveWorkItem together with the work-item map, because
        /// CheckAutoUploadSchedule looks up each work-item key here.
        /// </summary>
        private readonly Dictionary<int, SmugUpload> UploadDictionary = new Dictionary<int, SmugUpload>();
        /// <summary>
        /// Album URI to the uploads that have work items, used to cancel one album; RemoveWorkItem
        /// drops a list once it is empty.
        /// </summary>
        private readonly Dictionary<string, List<SmugUpload>> AlbumToUploadsDictionary = new Dictionary<string, List<SmugUpload>>();
        /// <summary>
        /// Entries are removed in OnDuplicateChecksFinished, under a lock on the duplicate-check
        /// pool rather than on this.
        /// </summary>
        private readonly Dictionary<int, IWorkItemResult> UploadToDuplicateCheckDictionary = new Dictionary<int, IWorkItemResult>();

        /// <summary>
        /// Both pools use the same sizing; Pause sets the concurrency of both to zero and Resume
        /// restores it.
        /// </summary>
        private Amib.Threading.SmartThreadPool _uploadThreadPool;
        private Amib.Threading.SmartThreadPool _duplicateCheckThreadPool;

        /// <summary>
        /// Set by Pause and Resume; CancelAll calls Resume when this is true.
        /// </summary>
        public bool Paused { get; set; }
        public UploadProgress Progress { get { return _progress; } }

        private static UploadController _instance;
        /// <summary>
        /// Creates the shared instance on the first call and returns it after that; the constructor
        /// is public, so separate instances can still be made.
        /// </summary>
        public static UploadController GetInstance()
        {
            if (_instance == null)
            {
                _instance = new UploadController();
            }
            return _instance;
        }

        public UploadController()
        {
            // MaxUploadThreads is read once here; Resume reads the setting again, so a changed
            // value takes effect on resume.
            _uploadThreadPool = new Amib.Threading.SmartThreadPool(IDLE_TIMEOUT, AppSettings.GetInstance().MaxUploadThreads);
            _duplicateCheckThreadPool = new Amib.Threading.SmartThreadPool(IDLE_TIMEOUT, AppSettings.GetInstance().MaxUploadThreads);

            // Network Availability / Connectivity
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        private static object _connectionLock = new object();
        /// <summary>
        /// Shared by all instances; null means the answer is unknown and must be probed again.
        /// </summary>
        private static bool? _hasInternetConnection = null;
        /// <summary>
        /// Probes NetworkUtils only when the cache is empty, so callers get the stored answer until
        /// the availability handler clears it; the lock lets only one probe run at a time while
        /// other callers wait.
        /// </summary>
        public static bool HasInternetConnection()
        {
            lock (_connectionLock)
            {
                if (_hasInternetConnection == null)
                {
                    _hasInternetConnection = NetworkUtils.HasInternetConnection();
                }
                return (bool)_hasInternetConnection;
            }
        }
        /// <summary>
        /// Always clears the cache; when the network is reported available, the probe and requeue
        /// run on a thread-pool thread, away from the event's thread, and the requeue happens only
        /// if the probe succeeds.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (_connectionLock)
            {
                // reset cached availability so it is checked again
                _hasInternetConnection = null;
            }
            // requeue uploads
            if (e.IsAvailable)
            {
                // make a background request
                System.Threading.ThreadPool.QueueUserWorkItem(b =>
                {
                    if (HasInternetConnection())
                    {
                        ResetTempFailed();
                    }
                });
            }
        }

        /// <summary>
        /// Counts only upload-pool threads that are running work, so items waiting in the queue and
        /// the duplicate-check pool do not make this true.
        /// </summary>
        public bool IsUploading()
        {
            return _uploadThreadPool.InUseThreads != 0;
        }

        /// <summary>
        /// If the upload already has a work item, Add only refreshes its UploadDictionary entry. If
        /// it is tracked but has no job, AddToProgress sees the old status before it is set to
        /// QUEUED here: a DUPLICATE gets its duplicate count and bytes restored, and any other
        /// status has one failure taken off.
        /// </summary>
        public void ForceUpload(SmugUpload upload)
        {
            lock (this)
            {
                upload.ForceUpload = true;
                Add(upload);

                // reset status
                upload.Status = SmugUpload.STATUS.QUEUED;

                using (DatabaseContext db = new DatabaseContext())
                {
                    db.UpdateUpload(upload);
                }

                // The upload is both the sender and the event's Upload.
                ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.PROGRESS });
            }
        }

        /// <summary>
        /// Loads temporary failures from the database, marks them requeued there, then queues them
        /// in memory. Their status becomes QUEUED before Add, so RequeueOnProgress undoes a
        /// failure count rather than a duplicate.
        /// </summary>
        public void ResetTempFailed()
        {
            lock (this)
            {
                // process into a list to satisfy progress feedback queue
                List<SmugUpload> uploads;
                using (DatabaseContext db = new DatabaseContext())
                {
                    // The database is marked as requeued only when it returns at least one
                    // temporary failure.
                    uploads = db.GetTempFailed();
                    if (uploads.Count > 0)
                    {
                        // mark as requeued in database
                        db.RequeueTempFailedUploads();

                        // set as pending in memory
                        foreach (SmugUpload upload in uploads)
                        {
                            upload.Status = SmugUpload.STATUS.QUEUED;
                            // Clears the old error so the requeued upload no longer shows it.
                            upload.FailureMessage = null;
                        }
                    }
                }

                if (uploads?.Count > 0)
                {
                    // queue on memory
                    Add(uploads);

                    // requeue all tracked albums
                    foreach (SmugUpload upload in uploads)
                    {
                        // One event per upload, each flagged with BatchRebuilds.
                        ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.PROGRESS, BatchRebuilds = true });
                    }
                }
            }
        }

        /// <summary>
        /// Each upload goes through the single-upload Add, which skips IDs that already have a work
        /// item, so the logged count is the list size and may include skipped uploads.
        /// </summary>
        public void Add(List<SmugUpload> uploads)
        {
            foreach (SmugUpload upload in uploads)
            {
                Add(upload);
            }
            Logger.Log("New uploads added to the queue: " + uploads.Count);
        }

        /// <summary>
        /// Thread safe - New uploads added to the UI
        /// </summary>
        /// <param name="upload"></param>
        private void Add(SmugUpload upload)
        {
            // The check for an existing work item and the queueing run under one lock, so two
            // callers cannot queue the same ID twice.
            lock (this)
            {
                // Replaced even when a job already exists, so later lookups by ID get the newest
                // object.
                UploadDictionary[upload.ID] = upload;
                IWorkItemResult workItem = null;
                UploadToWorkItemDictionary.TryGetValue(upload.ID, out workItem);

                // make sure the work item doesn't already exist
                if (workItem == null)
                {
                    // add to progress
                    AddToProgress(upload);

                    // start job
                    UploadJob job = new UploadJob()
                    {
                        Upload = upload
                    };
                    // Progress was recorded above before the job is queued, so a job that starts
                    // at once finds its album and job entries.
                    workItem = _uploadThreadPool.QueueWorkItem(job.DoWork);
                    if (workItem != null)
                    {
                        AddWorkItem(upload, workItem);
                    }
                    else
                    {
                        // No mapping is stored here, so a later Add for the same ID will try to
                        // queue it again.
                        Logger.LogFatal(new Exception("Work Item was null for " + upload.ID));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing inside the allowed auto-upload time. Outside it, auto-upload jobs are
        /// cancelled and their uploads are marked in memory as failed but not permanently, and the
        /// database is told to temp-fail auto uploads with the same message.
        /// </summary>
        public void CheckAutoUploadSchedule()
        {
            if (!UploadUtils.IsValidAutoUploadTime())
            {
                IWorkItemResult workItem = null;
                lock (this)
                {
                    List<SmugUpload> uploadNotifications = new List<SmugUpload>();

                    string message = string.Intern(CalvoLio.Properties.Resources.upload_error_schedule);

                    // The keys are copied first because RemoveWorkItem changes the dictionary
                    // inside the loop, and enumerating it directly would throw
                    // InvalidOperationException.
                    List<int> keys = new List<int>(UploadToWorkItemDictionary.Keys);
                    foreach (int key in keys)
                    {
                        SmugUpload upload = UploadDictionary[key];
                        if (upload != null && upload.AutoUpload)
                        {
                            // TryGetValue sets workItem to null when the key is missing, so a
                            // value from the previous pass is never reused.
                            UploadToWorkItemDictionary.TryGetValue(key, out workItem);

                            if (workItem != null)
                            {
                                workItem.Cancel();
                                RemoveWorkItem(upload);
                            }

                            // Uploads that are already FAILED are neither changed nor notified
                            // again, so each gets at most one failure event here.
                            if (upload.Status != SmugUpload.STATUS.FAILED)
                            {
                                upload.FailureMessage = message;
                                upload.Status = SmugUpload.STATUS.FAILED;
                                upload.PermFailed = false;
                                uploadNotifications.Add(upload);
                            }
                        }
                    }

                    // mark as failed in database
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        // Runs even when no in-memory upload matched, so database rows are updated
                        // regardless.
                        db.TempFailAutoUploads(message);
                    }

                    // notify about all failed uploads
                    foreach (SmugUpload upload in uploadNotifications)
                    {
                        ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.FAILED, BatchRebuilds = true });
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a work item exists and its Cancel call returns true. It then drops the
        /// mappings, deletes the database row and untracks progress through OnJobCancelled.
        /// Otherwise nothing changes.
        /// </summary>
        public void Cancel(SmugUpload upload)
        {
            IWorkItemResult workItem = null;
            lock (this)
            {
                UploadToWorkItemDictionary.TryGetValue(upload.ID, out workItem);
                if (workItem != null)
                {
                    if (workItem.Cancel())
                    {
                        RemoveWorkItem(upload);
                        using (DatabaseContext db = new DatabaseContext())
                        {
                            db.RemoveUpload(upload);
                        }
                        OnJobCancelled(upload);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the album's in-memory jobs, then deletes its pending database uploads; the
        /// single event afterwards has the controller as sender and no Upload.
        /// </summary>
        public void CancelAlbum(SmugAlbum album)
        {
            lock (this)
            {
                CancelWorkItems(album);

                using (DatabaseContext db = new DatabaseContext())
                {
                    db.RemoveUploads(db.GetPendingUploads(album));
                }
            }

            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Cancels both pools before clearing the maps, since CancelWorkItems with no album only
        /// clears lookups. It resets progress and clears database uploads, then resumes if paused
        /// so new uploads can run.
        /// </summary>
        public void CancelAll()
        {
            lock (this)
            {
                _uploadThreadPool.Cancel();
                _duplicateCheckThreadPool.Cancel();

                CancelWorkItems();
                _progress.Reset();

                using (DatabaseContext db = new DatabaseContext())
                {
                    db.ClearUploads();
                }

                if (Paused)
                {
                    Resume();
                }
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Zeroes the completed tallies in UploadProgress, then notifies with a COMPLETED event.
        /// </summary>
        public void ResetCompleted()
        {
            lock (this)
            {
                Progress.ResetCompleted();
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.COMPLETED });
        }

        /// <summary>
        /// An unknown URI changes nothing but still raises the event. The album's completed count
        /// is read before the album reset and taken off the overall counts; the bytes are taken off
        /// by how far the album's totals dropped, measured before and after.
        /// </summary>
        public void ResetCompleted(string uri)
        {
            lock (this)
            {
                // try to reset by album uri
                UploadProgress albumProgress;
                Progress.AlbumProgress.TryGetValue(uri, out albumProgress);
                if (albumProgress != null)
                {
                    // reset album tally in the list view
                    Progress.TotalUploads -= albumProgress.CompletedUploads;
                    Progress.CompletedUploads -= albumProgress.CompletedUploads;

                    // reset album tally in the queue view
                    long totalBytes = albumProgress.TotalBytes;
                    long completedBytes = albumProgress.CompletedBytes;
                    albumProgress.ResetCompleted();
                    // Worked case: if the album's TotalBytes goes from 500 to 200 during its
                    // reset, the overall TotalBytes falls by 300.
                    Progress.TotalBytes -= (totalBytes - albumProgress.TotalBytes);
                    Progress.CompletedBytes -= (completedBytes - albumProgress.CompletedBytes);
                }
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.COMPLETED });
        }

        /// <summary>
        /// The event type is CANCELLED even though duplicates are being cleared.
        /// </summary>
        public void ResetDuplicates()
        {
            lock (this)
            {
                Progress.ResetDuplicates();
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Same approach as the album ResetCompleted, but uses the duplicate count; the byte
        /// changes again come from the album's before and after totals.
        /// </summary>
        public void ResetDuplicates(string uri)
        {
            lock (this)
            {
                // try to reset by album uri
                UploadProgress albumProgress;
                Progress.AlbumProgress.TryGetValue(uri, out albumProgress);
                if (albumProgress != null)
                {
                    // reset album tally in the list view
                    Progress.TotalUploads -= albumProgress.DuplicateUploads;
                    Progress.DuplicateUploads -= albumProgress.DuplicateUploads;

                    // reset album tally in the queue view
                    long totalBytes = albumProgress.TotalBytes;
                    long completedBytes = albumProgress.CompletedBytes;
                    albumProgress.ResetDuplicates();
                    Progress.TotalBytes -= (totalBytes - albumProgress.TotalBytes);
                    Progress.CompletedBytes -= (completedBytes - albumProgress.CompletedBytes);
                }
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Clears failed tallies in UploadProgress and raises a CANCELLED event.
        /// </summary>
        public void ResetFailed()
        {
            lock (this)
            {
                Progress.ResetFailed();
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Same before-and-after byte approach as the other album resets, applied to the album's
        /// failed count.
        /// </summary>
        public void ResetFailed(string uri)
        {
            lock (this)
            {
                // try to reset by album uri
                UploadProgress albumProgress;
                Progress.AlbumProgress.TryGetValue(uri, out albumProgress);
                if (albumProgress != null)
                {
                    // reset album tally in the list view
                    Progress.TotalUploads -= albumProgress.FailedUploads;
                    Progress.FailedUploads -= albumProgress.FailedUploads;

                    // reset album tally in the queue view
                    long totalBytes = albumProgress.TotalBytes;
                    long completedBytes = albumProgress.CompletedBytes;
                    albumProgress.ResetFailed();
                    Progress.TotalBytes -= (totalBytes - albumProgress.TotalBytes);
                    Progress.CompletedBytes -= (completedBytes - albumProgress.CompletedBytes);
                }
            }
            ProgressEvent?.Invoke(this, new ProgressEventArgs { Type = ProgressEventArgs.TYPE.CANCELLED });
        }

        /// <summary>
        /// Setting concurrency to zero stops queued items from starting; nothing is cancelled.
        /// </summary>
        public void Pause()
        {
            Paused = true;
            _uploadThreadPool.Concurrency = _duplicateCheckThreadPool.Concurrency = 0;
        }

        /// <summary>
        /// Reads MaxUploadThreads again rather than restoring the constructor's value.
        /// </summary>
        public void Resume()
        {
            Paused = false;
            _uploadThreadPool.Concurrency = _duplicateCheckThreadPool.Concurrency = AppSettings.GetInstance().MaxUploadThreads;
        }

        /// <summary>
        /// A new ID is tracked in the overall totals and in its album, which is created on first
        /// use. It also gets a job entry with TotalUploads 1 and TotalBytes set to its size,
        /// registered in both JobProgress maps. An ID that is already tracked goes to
        /// RequeueOnProgress instead.
        /// </summary>
        private void AddToProgress(SmugUpload upload)
        {
            lock (this)
            {
                SmugUpload existing = null;
                _progress.TrackedUploads.TryGetValue(upload.ID, out existing);
                if (existing == null)
                {
                    // add to total progress
                    _progress.TrackUpload(upload);

                    // add to album progress
                    UploadProgress albumProgress = null;
                    _progress.AlbumProgress.TryGetValue(upload.AlbumUri, out albumProgress);
                    if (albumProgress == null)
                    {
                        albumProgress = new UploadProgress();
                        _progress.AlbumProgress[upload.AlbumUri] = albumProgress;
                    }
                    albumProgress.TrackUpload(upload);

                    // add to job progress
                    UploadProgress jobProgress = null;
                    _progress.JobProgress.TryGetValue(upload.ID, out jobProgress);
                    if (jobProgress == null)
                    {
                        jobProgress = new UploadProgress();
                        _progress.JobProgress[upload.ID] = jobProgress;
                        albumProgress.JobProgress[upload.ID] = jobProgress; // add to album lookup
                    }
                    jobProgress.TotalUploads = 1;
                    jobProgress.TotalBytes = upload.Size;
                }
                else
                {
                    RequeueOnProgress(upload);
                }
            }
        }

        /// <summary>
        /// Undoes the outcome counted by a previous run, based on the current status: DUPLICATE
        /// reverses OnJobDuplicate and any other status is treated as a failure. For example, a 2
        /// MB upload that was a duplicate gets DuplicateUploads reduced by one and TotalBytes
        /// raised by 2 MB at each existing level.
        /// </summary>
        private void RequeueOnProgress(SmugUpload upload)
        {
            lock (this)
            {
                // reset total count and size (status should not be completed here)
                if (upload.Status == SmugUpload.STATUS.DUPLICATE)
                {
                    _progress.DuplicateUploads--;
                    _progress.TotalBytes += upload.Size;
                }
                else
                {
                    _progress.FailedUploads--;
                }

                // reset album count and size
                UploadProgress albumProgress = null;
                _progress.AlbumProgress.TryGetValue(upload.AlbumUri, out albumProgress);
                if (albumProgress == null)
                {
                    // A freshly created album entry has nothing to undo, so only existing entries
                    // are adjusted.
                    albumProgress = new UploadProgress();
                    _progress.AlbumProgress[upload.AlbumUri] = albumProgress;
                }
                else
                {
                    if (upload.Status == SmugUpload.STATUS.DUPLICATE)
                    {
                        albumProgress.DuplicateUploads--;
                        albumProgress.TotalBytes += upload.Size;
                    }
                    else
                    {
                        albumProgress.FailedUploads--;
                    }
                }

                // reset upload size and counts for display
                UploadProgress jobProgress = null;
                _progress.JobProgress.TryGetValue(upload.ID, out jobProgress);
                if (jobProgress == null)
                {
                    // As with the album, a newly created job entry starts empty and is shared with
                    // the album's lookup.
                    jobProgress = new UploadProgress();
                    _progress.JobProgress[upload.ID] = jobProgress;
                    albumProgress.JobProgress[upload.ID] = jobProgress; // add to album lookup
                }
                else
                {
                    if (upload.Status == SmugUpload.STATUS.DUPLICATE)
                    {
                        jobProgress.DuplicateUploads--;
                        jobProgress.TotalBytes += upload.Size;
                    }
                    else
                    {
                        jobProgress.FailedUploads--;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the same byte count at all three levels; the indexers throw KeyNotFoundException if
        /// the upload was never passed through AddToProgress.
        /// </summary>
        public void OnBytesUploaded(SmugUpload upload, long bytes)
        {
            lock (this)
            {
                _progress.CompletedBytes += bytes;
                _progress.AlbumProgress[upload.AlbumUri].CompletedBytes += bytes;
                _progress.JobProgress[upload.ID].CompletedBytes += bytes;
            }
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.PROGRESS });
        }

        public void OnJobCompleted(SmugUpload upload)
        {
            lock (this)
            {
                _progress.CompletedUploads++;
                _progress.AlbumProgress[upload.AlbumUri].CompletedUploads++;
                // Set to 1 rather than incremented, while the overall and album counts increment.
                _progress.JobProgress[upload.ID].CompletedUploads = 1;
            }
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.COMPLETED });
        }

        /// <summary>
        /// Sent bytes are rolled back while TotalBytes is kept, so a retry counts the full size
        /// again. For example, 3 MB sent of 10 lowers the overall and album CompletedBytes by 3 and
        /// sets the job's to 0.
        /// </summary>
        public void OnJobFailed(SmugUpload upload)
        {
            lock (this)
            {
                _progress.FailedUploads++;
                UploadProgress albumProgress = _progress.AlbumProgress[upload.AlbumUri];
                albumProgress.FailedUploads++;
                UploadProgress jobProgress = _progress.JobProgress[upload.ID];
                jobProgress.FailedUploads = 1;
                _progress.CompletedBytes -= jobProgress.CompletedBytes;
                albumProgress.CompletedBytes -= jobProgress.CompletedBytes;
                jobProgress.CompletedBytes = 0;
            }
            // BatchRebuilds is set only for failures that are not permanent.
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.FAILED, BatchRebuilds = !upload.PermFailed });

            // Only permanent failures that carry a message are passed to UploadError.
            if (upload.PermFailed && upload.FailureMessage != null)
            {
                Snowplow.UploadError(upload.FailureMessage);
            }
        }

        /// <summary>
        /// Also removes the job's TotalBytes, so the duplicate drops out of the byte totals;
        /// RequeueOnProgress adds the size back. For example, with 4 MB total and 1 MB sent,
        /// overall CompletedBytes falls by 1 and TotalBytes by 4.
        /// </summary>
        public void OnJobDuplicate(SmugUpload upload)
        {
            lock (this)
            {
                // status refresh
                _progress.DuplicateUploads++;
                UploadProgress albumProgress = _progress.AlbumProgress[upload.AlbumUri];
                albumProgress.DuplicateUploads++;
                UploadProgress jobProgress = _progress.JobProgress[upload.ID];
                jobProgress.DuplicateUploads = 1;

                // remove sent bytes
                _progress.CompletedBytes -= jobProgress.CompletedBytes;
                albumProgress.CompletedBytes -= jobProgress.CompletedBytes;
                jobProgress.CompletedBytes = 0;

                // don't account for the data upload
                _progress.TotalBytes -= jobProgress.TotalBytes;
                albumProgress.TotalBytes -= jobProgress.TotalBytes;
                jobProgress.TotalBytes = 0;
            }
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.DUPLICATE });
        }

        /// <summary>
        /// Successful uploads stay counted. Others are untracked overall and in their album, and
        /// their job entry is removed from the overall JobProgress map.
        /// </summary>
        public void OnJobCancelled(SmugUpload upload)
        {
            if (upload.Status != SmugUpload.STATUS.SUCCESSFUL)
            {
                lock (this)
                {
                    _progress.UntrackUpload(upload);
                    _progress.AlbumProgress[upload.AlbumUri].UntrackUpload(upload);
                    _progress.JobProgress.Remove(upload.ID);
                }
                ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.CANCELLED });
            }
        }

        /// <summary>
        /// Discards bytes sent so far without changing any counts, so the next attempt starts its
        /// byte progress from zero.
        /// </summary>
        public void OnJobTimeout(SmugUpload upload)
        {
            lock (this)
            {
                UploadProgress albumProgress = _progress.AlbumProgress[upload.AlbumUri];
                UploadProgress jobProgress = _progress.JobProgress[upload.ID];

                _progress.CompletedBytes -= jobProgress.CompletedBytes;
                albumProgress.CompletedBytes -= jobProgress.CompletedBytes;
                jobProgress.CompletedBytes = 0;
            }
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.PROGRESS });
        }

        /// <summary>
        /// Once the last work item is removed, the whole progress is reset so the next batch starts
        /// from zero.
        /// </summary>
        public void OnJobFinished(SmugUpload upload)
        {
            lock (this)
            {
                RemoveWorkItem(upload);

                if (UploadToWorkItemDictionary.Count == 0)
                {
                    _progress.Reset();
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the ID is already present; Add only calls this after it finds
        /// no existing work item.
        /// </summary>
        private void AddWorkItem(SmugUpload upload, IWorkItemResult workItem)
        {
            lock (this)
            {
                // add upload to work item collection
                UploadToWorkItemDictionary.Add(upload.ID, workItem);

                // add work item to album work item collection
                List<SmugUpload> existing = null;
                AlbumToUploadsDictionary.TryGetValue(upload.AlbumUri, out existing);
                if (existing != null)
                {
                    existing.Add(upload);
                }
                else
                {
                    existing = new List<SmugUpload>();
                    existing.Add(upload);
                    AlbumToUploadsDictionary.Add(upload.AlbumUri, existing);
                }
            }
        }

        /// <summary>
        /// Removes the upload from all three maps; List.Remove finds it by Equals, and an album
        /// whose list becomes empty is dropped.
        /// </summary>
        private void RemoveWorkItem(SmugUpload upload)
        {
            lock (this)
            {
                UploadToWorkItemDictionary.Remove(upload.ID);
                UploadDictionary.Remove(upload.ID);

                List<SmugUpload> existing = null;
                AlbumToUploadsDictionary.TryGetValue(upload.AlbumUri, out existing);
                if (existing != null)
                {
                    existing.Remove(upload);
                    if (existing.Count == 0)
                    {
                        AlbumToUploadsDictionary.Remove(upload.AlbumUri);
                    }
                }
            }
        }

        /// <summary>
        /// With an album, each of its work items is cancelled and unmapped and its upload untracked
        /// from overall progress; an album with no mapped uploads only loses its progress entry.
        /// Without an album, the three lookup maps are cleared and nothing is cancelled here.
        /// </summary>
        private void CancelWorkItems(SmugAlbum album = null)
        {
            lock (this)
            {
                string uri = album?.Uri;
                if (album != null)
                {
                    // only cancel for the album
                    List<SmugUpload> uploads;
                    AlbumToUploadsDictionary.TryGetValue(uri, out uploads);
                    if (uploads?.Count > 0)
                    {
                        foreach (SmugUpload upload in uploads)
                        {
                            IWorkItemResult workItem = null;
                            UploadToWorkItemDictionary.TryGetValue(upload.ID, out workItem);
                            if (workItem != null)
                            {
                                workItem.Cancel();
                                UploadToWorkItemDictionary.Remove(upload.ID);
                            }
                            _progress.UntrackUpload(upload);
                        }

                        // remove all album lookups
                        AlbumToUploadsDictionary.Remove(uri);
                    }
                    else
                    {
                        // remove empty albums from progress
                        _progress.AlbumProgress.Remove(uri);
                    }
                }
                else
                {
                    // clear all remaining job lookup data
                    UploadToWorkItemDictionary.Clear();
                    UploadDictionary.Clear();
                    AlbumToUploadsDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// IDs that are not in the map are skipped, because Dictionary.Remove returns false for
        /// them.
        /// </summary>
        public void OnDuplicateChecksFinished(List<SmugUpload> uploads)
        {
            lock (_duplicateCheckThreadPool)
            {
                foreach (SmugUpload upload in uploads)
                {
                    UploadToDuplicateCheckDictionary.Remove(upload.ID);
                }
            }
        }

        /// <summary>
        /// Only notifies listeners; the duplicate counters change in OnJobDuplicate.
        /// </summary>
        public void OnDuplicateDetected(SmugUpload upload)
        {
            ProgressEvent?.Invoke(upload, new ProgressEventArgs { Upload = upload, Type = ProgressEventArgs.TYPE.DUPLICATE });
        }
    }
}
