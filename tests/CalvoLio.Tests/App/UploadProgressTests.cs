/*
 * Unit tests of UploadProgress totals as uploads are tracked and then taken off by ResetFailed,
 * ResetDuplicates and ResetCompleted. The first test gives each upload a JobProgress entry keyed
 * by its ID and expects the resets to remove those per-job figures. The second has no entries and
 * expects each upload's own Size and Status to be used instead.
 */
using CalvoLio.Library.Data;
using CalvoLio.Queue;
using Xunit;

namespace CalvoLio.Tests.App
{
    public class UploadProgressTests
    {
        [Fact]
        public void TotalsStayRightThroughTrackFailDuplicateAndUntrack()
        {
            var progress = new UploadProgress();
            var ok = new SmugUpload { ID = 1, Size = 100 };
            var failed = new SmugUpload { ID = 2, Size = 200 };
            var dupe = new SmugUpload { ID = 3, Size = 300 };
            foreach (var upload in new[] { ok, failed, dupe })
            {
                progress.TrackUpload(upload);
                // Each job entry records one upload and its size, so a reset can take exactly that
                // job's share off the totals.
                progress.JobProgress[upload.ID] = new UploadProgress { TotalUploads = 1, TotalBytes = upload.Size };
            }
            // Three uploads of 100 + 200 + 300 bytes give totals of 3 and 600.
            Assert.Equal((3, 600L), (progress.TotalUploads, progress.TotalBytes));

            // As the controller leaves them: ok sent all its bytes, failed lost what it sent, and
            // dupe's bytes left the totals.
            progress.CompletedUploads = 1;
            progress.CompletedBytes = 100;
            progress.JobProgress[1].CompletedUploads = 1;
            progress.JobProgress[1].CompletedBytes = 100;
            ok.Status = SmugUpload.STATUS.SUCCESSFUL;
            progress.FailedUploads = 1;
            progress.JobProgress[2].FailedUploads = 1;
            failed.Status = SmugUpload.STATUS.FAILED;
            progress.DuplicateUploads = 1;
            progress.TotalBytes -= 300;
            progress.JobProgress[3].DuplicateUploads = 1;
            progress.JobProgress[3].TotalBytes = 0;
            dupe.Status = SmugUpload.STATUS.DUPLICATE;

            // TotalBytes is 600 - 300 = 300 here; untracking the failed job takes off its 200
            // bytes, which leaves 100, and TotalUploads drops from 3 to 2.
            progress.ResetFailed();
            Assert.Equal((2, 0, 100L), (progress.TotalUploads, progress.FailedUploads, progress.TotalBytes));
            // The duplicate's job TotalBytes was set to 0 above, so TotalBytes stays at 100 while
            // TotalUploads drops to 1.
            progress.ResetDuplicates();
            Assert.Equal((1, 0, 100L), (progress.TotalUploads, progress.DuplicateUploads, progress.TotalBytes));
            // The completed job takes off 1 upload and 100 bytes from both CompletedBytes and
            // TotalBytes, which leaves every total at zero.
            progress.ResetCompleted();
            Assert.Equal((0, 0, 0L, 0L), (progress.TotalUploads, progress.CompletedUploads, progress.CompletedBytes, progress.TotalBytes));
            Assert.Empty(progress.TrackedUploads);
        }

        [Fact]
        public void UntrackWithoutAJobEntryTakesOffTheUploadsOwnSizeAndStatus()
        {
            var progress = new UploadProgress();
            var ok = new SmugUpload { ID = 1, Size = 100, Status = SmugUpload.STATUS.SUCCESSFUL };
            var failed = new SmugUpload { ID = 2, Size = 200, Status = SmugUpload.STATUS.FAILED };
            progress.TrackUpload(ok);
            progress.TrackUpload(failed);
            progress.CompletedUploads = 1;
            progress.CompletedBytes = 100;
            progress.FailedUploads = 1;

            // Without job entries: ok removes 1 completed upload and 100 bytes (TotalBytes 300 to
            // 200), then failed removes 1 failed upload and 200 bytes (to 0).
            progress.ResetCompleted();
            progress.ResetFailed();
            Assert.Equal((0, 0, 0, 0L, 0L), (progress.TotalUploads, progress.CompletedUploads, progress.FailedUploads, progress.CompletedBytes, progress.TotalBytes));
        }
    }
}
