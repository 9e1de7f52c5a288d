/*
 * Runs one queued SmugUpload on a SmartThreadPool worker and also serves as its UploadCallback
 * during the transfer. DoWork loops through a set of checks: cancellation, the auto-upload
 * schedule, network, pause state and the file itself. It may then ask ImageApi whether the file
 * already exists at the target node, and calls ImageApi.Upload with this object as the callback.
 * It records success, duplicate or failure in the database and informs UploadController.
 * UploadBytesWritten reports progress, throws to abort on cancellation, a closed schedule window
 * or a pause longer than PAUSE_DELAY, and sleeps to throttle bandwidth. The loop repeats only
 * after a pause timeout or a retryable failure under the retry limit, and OnJobFinished runs on
 * every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Amib.Threading;
using CalvoLio.Data;
using CalvoLio.Library;
using CalvoLio.Library.Api;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;

namespace CalvoLio.Queue
{
    public class UploadJob : UploadCallback
    {
        /// <summary>
        /// Retries is compared with this before each increment. A job stored with Retries 0 can
        /// therefore be retried six times, and the next failure ends retrying.
        /// </summary>
        private const int RETRY_LIMIT = 6;
        /// <summary>
        /// Thirty seconds in milliseconds, slept on the worker thread between retries, so the
        /// thread stays occupied for the whole wait.
        /// </summary>
        private const int RETRY_DELAY = 30 * 1000;

        /// <summary>
        /// Sleep placed between the single full-size progress report and the SUCCESSFUL status
        /// update, used only when no percent change was ever reported.
        /// </summary>
        private const int COMPLETE_AFTER_PROGRESS_DELAY = 100;

        /// <summary>
        /// All in milliseconds. PAUSE_INTERVAL is how often a paused transfer rechecks,
        /// PAUSE_RETRY_DELAY is how often DoWork rechecks before it starts, and PAUSE_DELAY is how
        /// long a pause may hold a running transfer before it throws PAUSE_TIMEOUT.
        /// </summary>
        private const int PAUSE_INTERVAL = 500;
        private const int PAUSE_RETRY_DELAY = 2000;
        private const int PAUSE_DELAY = 60 * 1000;

        /// <summary>
        /// Throttle baseline: the time and byte count at the last throttle point. A time of 0 means
        /// there is no baseline, and the next callback sets one instead of throttling.
        /// </summary>
        private long _lastThrottleTime = 0;
        private long _lastThrottleBytes = 0;

        /// <summary>
        /// Progress is reported only when the integer percent changes, as the byte delta since
        /// _lastReportedBytes. _reportedProgress records whether any such report went out.
        /// </summary>
        private int _lastPercent = 0;
        private long _lastReportedBytes = 0;
        private bool _reportedProgress = false;

        /// <summary>
        /// Both values are read from AppSettings once, when this job object is created, and stay
        /// fixed for the life of the job.
        /// </summary>
        private double THROTTLE_PERCENTAGE = AppSettings.GetInstance().UploadThrottle;
        private int THROTTLE_INTERVAL = AppSettings.GetInstance().UploadThottleInterval;

        /// <summary>
        /// Static, so they are filled lazily from resources on first need and shared by every
        /// UploadJob.
        /// </summary>
        private static string ERROR_NO_NETWORK;
        private static string ERROR_MOBILE;
        private static string ERROR_SCHEDULE;


        private SmugLog Logger = App.Logger;

        /// <summary>
        /// Must be set before DoWork runs. Every method reads and changes this same object and
        /// saves it through a new DatabaseContext each time.
        /// </summary>
        public SmugUpload Upload { get; set; }

        /// <summary>
        /// Cheap state checks (cancel, schedule, network, pause) come before any file access. The
        /// status is reset to QUEUED only after the file is known to exist, so a failure message
        /// from an earlier pass is cleared only when an attempt really starts.
        /// </summary>
        public void DoWork()
        {
            var uploadController = UploadController.GetInstance();

            try
            {
                bool retry;
                do
                {
                    // Reset on each pass; only the PAUSE_TIMEOUT branch and the retry branch set
                    // it to true again.
                    retry = false;

                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        Logger.Log("Cancelling upload for " + Upload.Path);
                        return;
                    }

                    // An auto upload outside its allowed time fails with PermFailed false and ends
                    // this run.
                    if (Upload.AutoUpload && !UploadUtils.IsValidAutoUploadTime())
                    {
                        if (ERROR_SCHEDULE == null)
                        {
                            ERROR_SCHEDULE = string.Intern(Properties.Resources.upload_error_schedule);
                        }
                        FailJob(ERROR_SCHEDULE, false);
                        return;
                    }

                    if (!UploadController.HasInternetConnection())
                    {
                        if (ERROR_NO_NETWORK == null)
                        {
                            ERROR_NO_NETWORK = string.Intern(Properties.Resources.upload_error_nonetwork);
                        }
                        FailJob(ERROR_NO_NETWORK, false);
                        return;
                    }

                    if (Upload.AutoUpload && NetworkUtils.OnMobileConnection())
                    {
                        if (ERROR_MOBILE == null)
                        {
                            ERROR_MOBILE = string.Intern(Properties.Resources.upload_error_nonetwork);
                        }
                        FailJob(ERROR_MOBILE, false);
                        return;
                    }

                    Logger.Log("Running upload for " + Upload.Path);

                    // Holds the worker in two-second sleeps while uploads are paused. Cancellation
                    // ends the wait and is then checked just below.
                    while (uploadController.Paused && !SmartThreadPool.IsWorkItemCanceled)
                    {
                        Thread.Sleep(PAUSE_RETRY_DELAY);
                    }

                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        Logger.Log("Cancelling upload for " + Upload.Path);
                        return;
                    }

                    var file = new FileInfo(Upload.Path);
                    if (!file.Exists)
                    {
                        Logger.Log("UploadJob - file does not exist: " + file.FullName);
                        // If the root directory exists, or none is found, only the file is gone
                        // and the upload is cancelled. If the root itself is absent, the job fails
                        // non-permanently and the message names that folder.
                        var rootDir = StorageUtils.GetRootDirectory(file);
                        if (rootDir == null || rootDir.Exists)
                        {
                            uploadController.Cancel(Upload);
                        }
                        else
                        {
                            FailJob(string.Format(Properties.Resources.error_foldermissing, rootDir.FullName), false);
                        }
                        return;
                    }

                    // The QUEUED status and cleared message are saved before any transfer, and a
                    // zero-byte progress report is sent for this upload.
                    Upload.Status = SmugUpload.STATUS.QUEUED;
                    Upload.FailureMessage = null;
                    using (var db = new DatabaseContext())
                    {
                        db.UpdateUpload(Upload);
                    }
                    uploadController.OnBytesUploaded(Upload, 0L);

                    var extension = file.Extension.ToLowerInvariant();
                    var limits = AppSettings.GetInstance().UploadLimits;
                    
                    // Duration is measured in seconds, so the message shows maxDuration / 60; for
                    // example, a 1200-second limit appears as 20. A video over the limit fails
                    // permanently.
                    var maxDuration = Constants.GetMaxVideoDuration(limits);
                    var supportedVideos = Constants.GetSupportedVideos(limits);
                    if (supportedVideos.Contains(extension))
                    {
                        var duration = ShellUtils.GetVideoDurationSeconds(Upload.Path);
                        if (duration > maxDuration)
                        {
                            FailJob(string.Format(Properties.Resources.error_upload_videolength, maxDuration / 60), true);
                            return;
                        }
                    }

                    // The duplicate check runs only when the job is not forced and the Duplicates
                    // setting equals "Skip" exactly, using an ordinal, case-sensitive Equals.
                    if (!Upload.ForceUpload && "Skip".Equals(AppSettings.GetInstance().Duplicates))
                    {
                        // The hash is computed before the stream is opened, and both are passed to
                        // CheckForDuplicate together with the file name and length.
                        Upload.MD5 = StorageUtils.GetFileMD5(Upload.Path);

                        using (var stream = new FileStream(Upload.Path, FileMode.Open, FileAccess.Read))
                        {
                            SmugAlbum album = null;
                            using (var db = new DatabaseContext())
                            {
                                album = db.GetAlbum(Upload.AlbumUri);
                            }
                            // Stamped in milliseconds and saved before the remote check, so the
                            // attempt is recorded even if the check throws. DateCompleted below
                            // uses seconds instead.
                            Upload.DateCheckedDuplicate = AppUtils.GetTimeInMilliseconds();
                            using (var db = new DatabaseContext())
                            {
                                db.UpdateUpload(Upload);
                            }
                            
                            // The target is the album's node. For auto uploads it is replaced by
                            // the auto-upload folder's node when that setting is present and the
                            // folder is found in the database. If no album is found, NodeId is
                            // null and the path ends at "node/".
                            var uri = "/api/v2/node/" + album?.NodeId;
                            if (Upload.AutoUpload && AppSettings.GetInstance().AutoUploadFolderUri != null)
                            {
                                using (var db = new DatabaseContext())
                                {
                                    var folder = db.GetFolder(AppSettings.GetInstance().AutoUploadFolderUri);
                                    if (folder != null)
                                    {
                                        uri = "/api/v2/node/" + folder.NodeId;
                                    }
                                }
                            }
                            string imageUri = null;
                            // A true result means a duplicate exists. The job is marked DUPLICATE,
                            // an auto upload is archived as successful, and the method returns
                            // without uploading; the finally block still calls OnJobFinished.
                            if (ImageApi.CheckForDuplicate(Authorization.GetAuthorization().GetApiAuthentication(), uri,
                                Upload.MD5, file.Name, file.Length, stream, out imageUri))
                            {
                                if (imageUri != null) { Upload.ImageUri = imageUri; }
                                ReportDuplicateJob();
                                if (Upload.AutoUpload)
                                {
                                    using (var db = new DatabaseContext())
                                    {
                                        db.ArchiveSuccessful(Upload);
                                    }
                                }
                                return;
                            }
                        }
                    }

                    string failureReason = null;
                    var retryable = false;
                    string md5 = null;
                    string uploadedImageUri = null;
                    // Passes this object as the callback, so UploadBytesWritten runs inside this
                    // call. failureReason and retryable come back through the out parameters.
                    var success = ImageApi.Upload(Authorization.GetAuthorization().GetApiAuthentication(), AppSettings.GetInstance().UploadLimits, Upload, this, false, out md5, out uploadedImageUri, out failureReason, out retryable);
                    if (success)
                    {
                        Logger.Log("Upload succeeded for " + Upload.ID + " Path: " + Upload.Path);
                        // If no percent change was ever reported, the whole size is reported at
                        // once, so the job's full byte count is still sent before OnJobCompleted.
                        if (!_reportedProgress)
                        {
                            uploadController.OnBytesUploaded(Upload, Upload.Size);
                            Thread.Sleep(COMPLETE_AFTER_PROGRESS_DELAY);
                        }

                        Upload.Status = SmugUpload.STATUS.SUCCESSFUL;
                        Upload.DateCompleted = AppUtils.GetTimeInSeconds();
                        Upload.ImageUri = uploadedImageUri;
                        using (var db = new DatabaseContext())
                        {
                            db.UpdateUpload(Upload);
                        }
                        uploadController.OnJobCompleted(Upload);

                        // Retries above 0 means this success followed at least one retry, so the
                        // retry sequence is closed as "Succeed".
                        if (Upload.Retries > 0)
                        {
                            CalvoLio.Utils.Snowplow.UploadRetryEnd("Succeed");
                        }
                        // File-type classification and the completion event are wrapped so that an
                        // error there is only logged and cannot undo the success already saved.
                        try
                        {
                            var fileType = "Image";
                            // Path.GetExtension keeps the dot, so it is stripped before the list
                            // lookups. Video, RAW and sidecar lists are checked in that order, the
                            // first match wins, and anything else stays "Image".
                            var ext = Path.GetExtension(Upload.Path);
                            if (ext != null)
                            {
                                ext = ext.ToLowerInvariant();
                                if (ext.StartsWith("."))
                                {
                                    ext = ext.Substring(1);
                                }
                                if (supportedVideos.Contains(ext))
                                {
                                    fileType = "Video";
                                }
                                else
                                {
                                    var supportedRAWs = Constants.GetSupportedRAWs(limits);
                                    if (supportedRAWs.Contains(ext))
                                    {
                                        fileType = "RAW";
                                    }
                                    else
                                    {
                                        var supportedSidecars = Constants.GetSupportedSidecars(limits);
                                        if (supportedSidecars.Contains(ext))
                                        {
                                            fileType = "Sidecar";
                                        }
                                    }
                                }
                            }
                            CalvoLio.Utils.Snowplow.UploadComplete(md5, uploadedImageUri, fileType, ext);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("Upload complete event failed", ex);
                        }
                    }
                    else if (failureReason == "PAUSE_TIMEOUT")
                    {
                        // Matches the message UploadBytesWritten throws when a pause outlasts
                        // PAUSE_DELAY. The job is not failed: its message is cleared, the
                        // controller is told, and the loop starts over and waits at the pause
                        // check.
                        Logger.Log("Upload will reschedule since we hit PAUSE_TIMEOUT: " + Upload.Path);
                        Upload.FailureMessage = null;
                        using (var db = new DatabaseContext())
                        {
                            db.UpdateUpload(Upload);
                        }
                        uploadController.OnJobTimeout(Upload);
                        retry = true;
                    }
                    else
                    {
                        // For any other failure, cancellation returns quietly. An auto upload
                        // whose window has closed returns without another FailJob, because
                        // UploadBytesWritten fails the job with the schedule message before it
                        // throws.
                        if (SmartThreadPool.IsWorkItemCanceled)
                        {
                            Logger.Log("Cancelled upload for " + Upload.Path);
                            return;
                        }

                        if (Upload.AutoUpload && !UploadUtils.IsValidAutoUploadTime())
                        {
                            return;
                        }

                        // Lost network fails the job non-permanently and returns, so the retry
                        // code below does not run.
                        if (!NetworkUtils.HasInternetConnection())
                        {
                            Logger.Log("Upload failed due to no internet connection " + Upload.Path);
                            FailJob(Properties.Resources.upload_error_nonetwork);
                            return;
                        }

                        Logger.Log("Upload failed for " + Upload.ID + " Path: " + Upload.Path + " Reason: " + failureReason);

                        // Known reason codes map to permanent failures with resource messages. The
                        // size messages show the configured limit formatted by
                        // TextUtils.GetTextForSize.
                        if (failureReason == "MISSING_FILE")
                        {
                            FailJob(Properties.Resources.error_upload_missing, true);
                        }
                        else if (failureReason == "UNREADABLE_FILE")
                        {
                            FailJob(Properties.Resources.error_upload_unreadable, true);
                        }
                        else if (failureReason == "FILE_TOO_LARGE")
                        {
                            FailJob(string.Format(Properties.Resources.error_upload_filesize, TextUtils.GetTextForSize(Constants.GetMaxVideoSize(limits))), true);
                        }
                        else if (failureReason == "PHOTO_TOO_LARGE")
                        {
                            FailJob(string.Format(Properties.Resources.error_upload_photosize, TextUtils.GetTextForSize(Constants.GetMaxPhotoSize(limits))), true);
                        }
                        else if (failureReason == "GALLERY_NOT_FOUND")
                        {
                            FailJob(Properties.Resources.error_gallery_not_found, true);
                        }
                        else if (failureReason != null)
                        {
                            // Any other reason text is shown as it is. Text containing "a
                            // connection" is made retryable, and the permanent flag passed to
                            // FailJob is the opposite of retryable.
                            if (failureReason.Contains("a connection"))
                            {
                                retryable = true;
                            }
                            FailJob(failureReason, !retryable);
                        }
                        else
                        {
                            FailJob(Properties.Resources.error_upload_unknown, !retryable);
                        }

                        // FailJob has already marked the job FAILED. A retry saves the incremented
                        // count and sleeps RETRY_DELAY, and the next pass resets the status to
                        // QUEUED. At the limit, retrying stops and the sequence is reported as
                        // "Max Out".
                        if (Upload.Retries < RETRY_LIMIT)
                        {
                            retry = retryable;
                            if (retry)
                            {
                                Upload.Retries++;
                                using (var db = new DatabaseContext())
                                {
                                    db.UpdateUpload(Upload);
                                }
                                Thread.Sleep(RETRY_DELAY);
                            }
                        }
                        else
                        {
                            CalvoLio.Utils.Snowplow.UploadRetryEnd("Max Out");
                        }
                    }
                } while (retry);
            }
            catch (ThreadAbortException)
            {
                // Without ResetAbort, the runtime would raise ThreadAbortException again at the
                // end of the catch. With it, the abort is cancelled, finally runs and the worker
                // thread continues.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                // Unexpected exceptions fail the job non-permanently. An inner message containing
                // "PKIX" selects the SSL message; otherwise, network state decides between the
                // no-network and internal messages.
                Logger.LogError("Upload Failed", ex);
                Logger.LogError("Internal: ", ex.InnerException);
                if (ex.InnerException?.Message?.Contains("PKIX") ?? false)
                {
                    FailJob(Properties.Resources.error_ssl);
                }
                else if (!NetworkUtils.HasInternetConnection())
                {
                    Logger.Log("Upload failed due to no internet connection " + Upload.Path);
                    FailJob(Properties.Resources.upload_error_nonetwork);
                }
                else
                {
                    FailJob(Properties.Resources.upload_error_internal);
                }
            }
            finally
            {
                // Runs on every exit, including early returns and caught exceptions, so the
                // controller is told each time a job ends.
                uploadController.OnJobFinished(Upload);
            }
        }

        /// <summary>
        /// Only logs; progress and control during the transfer are handled in UploadBytesWritten.
        /// </summary>
        public void UploadStarted(long length)
        {
            Logger.Log("Upload byte transfer started for " + Upload.Path);
        }

        /// <summary>
        /// count is the number of bytes written so far and length is the total. Throwing from here
        /// is how the job stops a transfer that is under way.
        /// </summary>
        public void UploadBytesWritten(long count, long length)
        {
            if (SmartThreadPool.IsWorkItemCanceled)
            {
                throw new Exception("CANCEL_UPLOAD");
            }

            var uploadController = UploadController.GetInstance();
            
            // Integer percent: count 250 of length 1000 gives 25, and a zero length keeps 0, which
            // avoids dividing by zero. Each report sends count minus _lastReportedBytes, so the
            // deltas add up to count.
            var percent = 0;
            if (length > 0)
            {
                percent = (int)(count * 100 / length);
            }
            if (_lastPercent != percent)
            {
                _reportedProgress = true;
                uploadController.OnBytesUploaded(Upload, count - _lastReportedBytes);
                _lastReportedBytes = count;
                _lastPercent = percent;
            }

            // If the schedule window closes mid-transfer, the job fails with the schedule message
            // and then throws to stop the transfer.
            if (Upload.AutoUpload && !UploadUtils.IsValidAutoUploadTime())
            {
                if (ERROR_SCHEDULE == null)
                {
                    ERROR_SCHEDULE = string.Intern(Properties.Resources.upload_error_schedule);
                }
                FailJob(ERROR_SCHEDULE, false);
                throw new Exception("CANCEL_UPLOAD");
            }

            if (uploadController.Paused)
            {
                // Clearing the baseline keeps the paused time from counting as elapsed upload time
                // once throttling resumes.
                _lastThrottleTime = 0;

                var now = AppUtils.GetTimeInMilliseconds();
                var timeout = now + PAUSE_DELAY;
                // Polls every PAUSE_INTERVAL until uploads are unpaused or PAUSE_DELAY passes. A
                // pause that begins at time T gives up at T + 60000 ms and throws PAUSE_TIMEOUT,
                // which DoWork's loop turns into a fresh attempt.
                do
                {
                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        throw new Exception("CANCEL_UPLOAD");
                    }
                    Thread.Sleep(PAUSE_INTERVAL);
                    now = AppUtils.GetTimeInMilliseconds();
                } while (uploadController.Paused && now < timeout);
                Logger.Log("Exiting UploadBytesWritten pause logic, " +
                           "Paused: " + uploadController.Paused + 
                           " work item cancelled: " + SmartThreadPool.IsWorkItemCanceled);
                if (uploadController.Paused)
                {
                    throw new Exception("PAUSE_TIMEOUT");
                }
            }
            else
            {
                // The first callback after start, or after a pause, only records the baseline and
                // returns.
                if (_lastThrottleTime <= 0)
                {
                    _lastThrottleTime = AppUtils.GetTimeInMilliseconds();
                    _lastThrottleBytes = count;
                    return;
                }

                // With a bandwidth limit, the bytes sent since the baseline set how long they
                // should have taken. For example, 500000 bytes at a limit of 250000 gives 2000 ms;
                // if 1200 ms have passed, the thread sleeps 800 ms. A delay of zero or less means
                // no sleep.
                var bandwidth = AppSettings.GetInstance().UploadBandwidthLimit;
                if (bandwidth > 0)
                {
                    var chunk = count - _lastThrottleBytes;
                    var delay = _lastThrottleTime + (long) TimeSpan.FromSeconds((double) chunk/bandwidth).TotalMilliseconds -
                                AppUtils.GetTimeInMilliseconds();
                    if (delay > 0)
                    {
                        Thread.Sleep((int) delay);
                    }
                    _lastThrottleBytes = count;
                    _lastThrottleTime = AppUtils.GetTimeInMilliseconds();
                }
                else
                {
                    // Without a limit, once more than THROTTLE_INTERVAL ms have passed, the thread
                    // sleeps the elapsed time times THROTTLE_PERCENTAGE, capped at four intervals.
                    // For example, an interval of 1000 and a percentage of 0.5 after 3000 ms gives
                    // a 1500 ms sleep. The baseline moves only after such a sleep.
                    var throttleDelay = AppUtils.GetTimeInMilliseconds() - _lastThrottleTime;
                    if (throttleDelay > THROTTLE_INTERVAL)
                    {
                        Thread.Sleep(Math.Min(4*THROTTLE_INTERVAL, (int) (throttleDelay*THROTTLE_PERCENTAGE)));
                        _lastThrottleTime = AppUtils.GetTimeInMilliseconds();
                    }
                }
            }
        }

        /// <summary>
        /// Only logs that the byte transfer finished.
        /// </summary>
        public void UploadCompleted(long length)
        {
            Logger.Log("Upload byte transfer completed for " + Upload.Path);
        }

        /// <summary>
        /// Marks the job DUPLICATE and saves it, then notifies the controller and reports the
        /// detection through Snowplow.
        /// </summary>
        public void ReportDuplicateJob()
        {
            var uploadController = UploadController.GetInstance();

            Upload.Status = SmugUpload.STATUS.DUPLICATE;
            using (var db = new DatabaseContext())
            {
                db.UpdateUpload(Upload);
            }
            uploadController.OnJobDuplicate(Upload);
            CalvoLio.Utils.Snowplow.UploadDuplicateDetected();
        }

        public void FailJob(string message)
        {
            FailJob(message, false);
        }

        /// <summary>
        /// Skips the database write when status, message and permanence already match, so repeated
        /// identical failures cause no extra writes. The controller is still told on every call.
        /// </summary>
        public void FailJob(string message, bool permanent)
        {
            if (Upload.Status != SmugUpload.STATUS.FAILED || Upload.FailureMessage != message ||
                Upload.PermFailed != permanent)
            {
                Upload.Status = SmugUpload.STATUS.FAILED;
                Upload.FailureMessage = message;
                Upload.PermFailed = permanent;
                using (var db = new DatabaseContext())
                {
                    db.UpdateUpload(Upload);
                }
            }
            UploadController.GetInstance().OnJobFailed(Upload);
        }
    }
}
