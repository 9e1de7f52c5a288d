/*
 * Keeps counts and byte totals for a set of uploads. TrackUpload adds one upload to TotalUploads
 * and TotalBytes, and UntrackUpload removes what that upload contributed. The Reset methods either
 * untrack every upload with a given status or clear everything. Per-upload and per-album figures
 * are held in nested UploadProgress objects in JobProgress and AlbumProgress, which within this
 * class only Reset clears.
 */
using System.Collections.Generic;
using CalvoLio.Library.Data;

namespace CalvoLio.Queue
{
    public class UploadProgress
    {
        /// <summary>
        /// Keyed by upload ID, so an ID can be tracked only once at a time.
        /// </summary>
        public Dictionary<int,SmugUpload> TrackedUploads = new Dictionary<int, SmugUpload>();
        public Dictionary<string, UploadProgress> AlbumProgress = new Dictionary<string, UploadProgress>();
        /// <summary>
        /// Per-upload totals keyed by ID. When an entry exists, UntrackUpload subtracts its figures
        /// instead of using the upload's own size and status.
        /// </summary>
        public Dictionary<int, UploadProgress> JobProgress = new Dictionary<int, UploadProgress>();

        public int TotalUploads { get; set; }
        public int CompletedUploads { get; set; }
        public int FailedUploads { get; set; }
        public int DuplicateUploads { get; set; }

        public long TotalBytes { get; set; }
        public long CompletedBytes { get; set; }

        /// <summary>
        /// Zeroes every counter and empties all three dictionaries, including the nested progress
        /// objects.
        /// </summary>
        public void Reset()
        {
            TotalUploads = 0;
            CompletedUploads = 0;
            FailedUploads = 0;
            DuplicateUploads = 0;
            TotalBytes = 0;
            CompletedBytes = 0;
            AlbumProgress.Clear();
            JobProgress.Clear();
            TrackedUploads.Clear();
        }

        /// <summary>
        /// Matches are collected first because UntrackUpload removes entries from TrackedUploads,
        /// and changing a Dictionary while enumerating it throws.
        /// </summary>
        public void ResetFailed()
        {
            var items = new List<SmugUpload>();
            foreach (var upload in TrackedUploads.Values)
            {
                if (upload.Status == SmugUpload.STATUS.FAILED)
                {
                    items.Add(upload);
                }
            }
            foreach (var item in items)
            {
                UntrackUpload(item);
            }
        }

        /// <summary>
        /// Same two-pass pattern as ResetFailed, applied to DUPLICATE uploads.
        /// </summary>
        public void ResetDuplicates()
        {
            var items = new List<SmugUpload>();
            foreach (var upload in TrackedUploads.Values)
            {
                if (upload.Status == SmugUpload.STATUS.DUPLICATE)
                {
                    items.Add(upload);
                }
            }
            foreach (var item in items)
            {
                UntrackUpload(item);
            }
        }

        /// <summary>
        /// Same two-pass pattern, applied to SUCCESSFUL uploads.
        /// </summary>
        public void ResetCompleted()
        {
            var items = new List<SmugUpload>();
            foreach (var upload in TrackedUploads.Values)
            {
                if (upload.Status == SmugUpload.STATUS.SUCCESSFUL)
                {
                    items.Add(upload);
                }
            }
            foreach (var item in items)
            {
                UntrackUpload(item);
            }
        }

        /// <summary>
        /// Only the two totals change here; the completed, failed and duplicate counters are left
        /// untouched.
        /// </summary>
        public void TrackUpload(SmugUpload upload)
        {
            TotalUploads++;
            TotalBytes += upload.Size;
            TrackedUploads.Add(upload.ID, upload);
        }

        public void UntrackUpload(SmugUpload upload)
        {
            // The other totals come from the ID's JobProgress entry, which is never removed here;
            // without one, the upload's own size and status say what it added.
            TotalUploads--;
            UploadProgress jobProgress;
            JobProgress.TryGetValue(upload.ID, out jobProgress);
            if (jobProgress != null)
            {
                CompletedUploads -= jobProgress.CompletedUploads;
                CompletedBytes -= jobProgress.CompletedBytes;
                FailedUploads -= jobProgress.FailedUploads;
                DuplicateUploads -= jobProgress.DuplicateUploads;
                TotalBytes -= jobProgress.TotalBytes;
            }
            else
            {
                // A duplicate's size already left TotalBytes when it was found.
                if (upload.Status != SmugUpload.STATUS.DUPLICATE)
                    TotalBytes -= upload.Size;
                // For example, untracking a SUCCESSFUL 2000-byte upload with no JobProgress entry
                // lowers TotalBytes and CompletedBytes by 2000 and CompletedUploads by 1.
                if (upload.Status == SmugUpload.STATUS.SUCCESSFUL)
                {
                    CompletedUploads--;
                    CompletedBytes -= upload.Size;
                }
                else if (upload.Status == SmugUpload.STATUS.FAILED)
                    FailedUploads--;
                else if (upload.Status == SmugUpload.STATUS.DUPLICATE)
                    DuplicateUploads--;
            }
            // Removed last, after every counter has been adjusted using the upload object passed
            // in.
            TrackedUploads.Remove(upload.ID);
        }
    }
}
