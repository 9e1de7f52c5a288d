/*
 * Tests of DatabaseContext against a SQLite file that AppStorage.NewDatabase deletes and rebuilds
 * through the migrations. Each test writes through one context and then reads through a fresh one,
 * so the assertions see what reached the file rather than entities the writing context still
 * tracks. The "App" collection keeps these tests from running in parallel with the other tests
 * that share that database file and the app settings.
 */
using System.Collections.Generic;
using System.Linq;
using CalvoLio.Data;
using CalvoLio.Library.Data;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CalvoLio.Tests.App
{
    [Collection("App")]
    public class DatabaseTests
    {
        /// <summary>
        /// Builds an upload of 10 bytes for album /album/a; auto sets AutoUpload, and status and
        /// permFailed let a test start from a failed or finished row.
        /// </summary>
        static SmugUpload Upload(string path, bool auto, SmugUpload.STATUS status = SmugUpload.STATUS.QUEUED, bool permFailed = false)
        {
            return new SmugUpload { AlbumUri = "/album/a", Path = path, Size = 10, AutoUpload = auto, Status = status, PermFailed = permFailed };
        }

        /// <summary>
        /// A new context per call makes the read come from the file; Single fails the test when the
        /// path is missing or stored more than once.
        /// </summary>
        static SmugUpload Reload(string path)
        {
            using (var db = new DatabaseContext())
            {
                return db.GetUpload(path).Single();
            }
        }

        [Fact]
        public void MigrateBuildsADatabaseHoldingAllFiveEntitySets()
        {
            // The new database starts empty, so the round trips below show that the migrations
            // created tables for users, folders, albums, uploads and completed uploads.
            using (var db = AppStorage.NewDatabase())
            {
                db.AddUser(new SmugUser { Uri = "/user/u", Nickname = "u", Token = "t", Secret = "s" });
                db.AddFolders(new List<SmugFolder> { new SmugFolder { Uri = "/folder/f", ParentUri = "/user/u", Name = "F", UrlPath = "/F" } });
                db.AddAlbums(new List<SmugAlbum> { new SmugAlbum { Uri = "/album/a", ParentUri = "/folder/f", Name = "A", ImageCount = 3 } });
                var queued = Upload("/p/queued.jpg", true);
                queued.MD5 = "abc";
                queued.ForceUpload = true;
                queued.ImageUri = "/image/1";
                db.AddUpload(queued);
                var done = Upload("/p/done.jpg", true, SmugUpload.STATUS.SUCCESSFUL);
                done.ReplaceImageUri = "/image/old";
                db.AddUpload(done);
                // Archiving moves done out of the uploads, which is why GetUploads later holds
                // only the queued row; its ReplaceImageUri is expected back as ReplacedImageUri on
                // the completed record.
                db.ArchiveSuccessful(done);
            }

            using (var db = new DatabaseContext())
            {
                Assert.Equal("t", db.GetUser("u").Token);
                Assert.Equal("/F", db.GetFolder("/folder/f").UrlPath);
                Assert.Equal(3, db.GetAlbum("/album/a").ImageCount);
                var upload = db.GetUploads().Single();
                Assert.Equal(("/p/queued.jpg", "abc", true, "/image/1"), (upload.Path, upload.MD5, upload.ForceUpload, upload.ImageUri));
                Assert.Equal("/image/old", db.GetCompletedAutoUpload("/p/done.jpg").Single().ReplacedImageUri);
            }
        }

        [Fact]
        public void TempFailAndRequeueTouchOnlyQueuedAutoUploads()
        {
            using (var db = AppStorage.NewDatabase())
            {
                db.AddUploads(new List<SmugUpload>
                {
                    Upload("/p/auto.jpg", true),
                    Upload("/p/manual.jpg", false),
                    Upload("/p/perm.jpg", true, SmugUpload.STATUS.FAILED, true),
                });
                // Only the queued auto upload is expected to change: the manual one stays queued
                // and the permanently failed one is left as it was.
                db.TempFailAutoUploads("offline");
            }
            // Reload is called twice because each call opens its own context and returns a
            // separate entity.
            Assert.Equal((SmugUpload.STATUS.FAILED, "offline"), (Reload("/p/auto.jpg").Status, Reload("/p/auto.jpg").FailureMessage));
            Assert.Equal(SmugUpload.STATUS.QUEUED, Reload("/p/manual.jpg").Status);
            using (var db = new DatabaseContext())
            {
                // The permanently failed auto upload is FAILED as well, yet it must not be listed,
                // so GetTempFailed has to exclude rows with PermFailed set.
                Assert.Equal("/p/auto.jpg", db.GetTempFailed().Single().Path);
                db.RequeueTempFailedUploads();
            }
            // Requeueing returns the temp-failed upload to QUEUED and clears its message, and
            // leaves the permanent failure FAILED.
            Assert.Equal((SmugUpload.STATUS.QUEUED, null), (Reload("/p/auto.jpg").Status, Reload("/p/auto.jpg").FailureMessage));
            Assert.Equal(SmugUpload.STATUS.QUEUED, Reload("/p/manual.jpg").Status);
            Assert.Equal(SmugUpload.STATUS.FAILED, Reload("/p/perm.jpg").Status);
        }

        [Fact]
        public void ArchiveSuccessfulMovesOnlySuccessfulUploads()
        {
            using (var db = AppStorage.NewDatabase())
            {
                db.AddUploads(new List<SmugUpload>
                {
                    Upload("/p/ok.jpg", true, SmugUpload.STATUS.SUCCESSFUL),
                    Upload("/p/failed.jpg", true, SmugUpload.STATUS.FAILED),
                    Upload("/p/dupe.jpg", true, SmugUpload.STATUS.DUPLICATE),
                    Upload("/p/queued.jpg", true),
                });
                // With no argument every SUCCESSFUL row is archived; FAILED, DUPLICATE and QUEUED
                // rows must stay in the upload table.
                db.ArchiveSuccessful();
            }
            using (var db = new DatabaseContext())
            {
                // Sorting the paths keeps the assertion independent of the order GetUploads
                // returns.
                Assert.Equal(new[] { "/p/dupe.jpg", "/p/failed.jpg", "/p/queued.jpg" }, db.GetUploads().Select(u => u.Path).OrderBy(p => p));
                Assert.Single(db.GetCompletedAutoUpload("/p/ok.jpg"));
                Assert.Empty(db.GetCompletedAutoUpload("/p/failed.jpg"));
            }
        }

        [Fact]
        public void AddingFoldersOrAlbumsFailsForErrorsOtherThanADuplicate()
        {
            using (var db = AppStorage.NewDatabase())
            {
                // With the tables gone, the inserts fail for a reason other than a duplicate key,
                // and the test expects that error to reach the caller as a DbUpdateException.
                db.Database.ExecuteSqlRaw("DROP TABLE Folders");
                db.Database.ExecuteSqlRaw("DROP TABLE Albums");
                Assert.Throws<DbUpdateException>(() => db.AddFolders(new List<SmugFolder> { new SmugFolder { Uri = "/folder/f", Name = "F" } }));
                Assert.Throws<DbUpdateException>(() => db.AddAlbums(new List<SmugAlbum> { new SmugAlbum { Uri = "/album/a", Name = "A" } }));
            }
        }

        [Fact]
        public void UpdateUploadPathFollowsARenamedFile()
        {
            using (var db = AppStorage.NewDatabase())
            {
                db.AddUpload(Upload("/p/old.jpg", false));
                // The first call finds the row at the old path and renames it; the second returns
                // false because no row holds /p/old.jpg any more.
                Assert.True(db.UpdateUploadPath("/p/old.jpg", "/p/new.jpg"));
                Assert.False(db.UpdateUploadPath("/p/old.jpg", "/p/other.jpg"));
            }
            using (var db = new DatabaseContext())
            {
                Assert.Empty(db.GetUpload("/p/old.jpg"));
                Assert.Single(db.GetUpload("/p/new.jpg"));
            }
        }
    }
}
