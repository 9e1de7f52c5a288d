/*
 * Uploads files of chosen sizes, filled with random bytes, into galleries in the fixture's server
 * state and checks the result, the callback reports, the stored image and later lookups. The
 * Upload helper wraps ImageApi.Upload's out parameters into one tuple. Callback records the
 * lengths ImageApi reports and can throw to cancel. Tests that change the shared server upload
 * limits put them back in finally, so later tests see the original values.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CalvoLio.ApiServer;
using CalvoLio.Library;
using CalvoLio.Library.Api;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using Xunit;

namespace CalvoLio.Tests.Library
{
	/// <summary>Uploads, duplicate and file name checks and upload limits against the stand-in.</summary>
	[Collection("Api")]
	public class UploadTests : IDisposable
	{
		private readonly ApiFixture fx;
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own directory, and
		/// Dispose deletes it recursively.
		/// </summary>
		private readonly string dir = Directory.CreateTempSubdirectory("calvolio-upload").FullName;
		public UploadTests(ApiFixture fx) { this.fx = fx; }
		public void Dispose() => Directory.Delete(dir, true);

		private class Callback : UploadCallback
		{
			/// <summary>
			/// A value of -1 means that report never arrived. Written keeps only the last count.
			/// </summary>
			public long Started = -1, Written, Completed = -1;
			public string ThrowOnWrite;
			public void UploadStarted(long length) => Started = length;
			/// <summary>
			/// Throwing from this callback cancels the upload, and the message chooses how ImageApi
			/// treats it.
			/// </summary>
			public void UploadBytesWritten(long count, long length) { Written = count; if (ThrowOnWrite != null) throw new Exception(ThrowOnWrite); }
			public void UploadCompleted(long length) => Completed = length;
		}

		/// <summary>
		/// A null limits argument means no local size or type limits are applied before the
		/// request.
		/// </summary>
		private (bool ok, string key, string uri, string error, bool retryable) Upload(SmugUpload upload, Callback cb = null, SmugUploadLimits limits = null)
		{
			bool ok = ImageApi.Upload(fx.Auth, limits, upload, cb ?? new Callback(), false, out var key, out var uri, out var error, out var retryable);
			return (ok, key, uri, error, retryable);
		}

		private SmugUpload NewUpload(Node album, string name, int size)
		{
			string path = Path.Combine(dir, name);
			// Random content keeps each file's MD5 distinct, so no upload matches an earlier one
			// by accident.
			File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(size));
			return new SmugUpload { AlbumUri = fx.State.UriOf(album), Path = path, Title = "T", Caption = "C", Keywords = "k1; k2" };
		}

		[Fact]
		public void Uploaded_file_is_listed_and_reported()
		{
			var album = fx.Album("Uploads");
			var upload = NewUpload(album, "photo.jpg", 300_000);
			var cb = new Callback();

			var r = Upload(upload, cb);

			Assert.True(r.ok);
			var image = album.Images.Single();
			Assert.Equal((image.Key, ServerState.ImageUri(image), null), (r.key, r.uri, r.error));
			// For a 300,000-byte file, start, last written count and completion all report
			// 300,000.
			Assert.Equal((300_000L, 300_000L, 300_000L), (cb.Started, cb.Written, cb.Completed));
			Assert.Equal(("T", "C", "k1; k2", "CalvoLio.Tests"), (image.Title, image.Caption, image.Keywords, image.Uploader));
			var listed = ImageApi.GetImages(fx.Auth, upload.AlbumUri).Single();
			Assert.Equal(("photo.jpg", ServerState.ImageUri(image)), (listed.FileName, listed.Uri));
			// The downloaded bytes must equal the local file, which makes this a full round trip.
			Assert.Equal(File.ReadAllBytes(upload.Path), ImageApi.Download(fx.Auth, fx.State.DownloadUrl(image), null).ToArray());
		}

		[Fact]
		public void Cancelling_from_the_callback_stops_the_upload_without_an_error()
		{
			var album = fx.Album("Cancelled");
			// The throw happens on the first write report, so the upload never finishes.
			var cb = new Callback { ThrowOnWrite = ImageApi.CANCEL_UPLOAD };

			var r = Upload(NewUpload(album, "big.jpg", 1_000_000), cb);

			// A cancel gives false with a null error and no retry, unlike a failure.
			Assert.Equal((false, null, false), (r.ok, r.error, r.retryable));
			Assert.Equal(-1, cb.Completed);
			Assert.Empty(album.Images);
		}

		[Fact]
		public void Upload_into_a_removed_gallery_is_gallery_not_found()
		{
			var album = fx.Album("Gone");
			var upload = NewUpload(album, "a.jpg", 1000);
			// The gallery is removed after the upload is built, so AlbumUri points to a node that
			// no longer exists.
			fx.Remove(album);

			var r = Upload(upload);
			Assert.Equal((false, ImageApi.GALLERY_NOT_FOUND, false), (r.ok, r.error, r.retryable));
		}

		[Fact]
		public void File_over_the_servers_limit_is_file_too_large_and_not_retryable()
		{
			var album = fx.Album("Limited");
			var limit = fx.State.UploadLimits.Single(l => l.Type == "Image");
			long? saved = limit.MaxSize;
			// The server limit for images drops to 1000 bytes, so the 2000-byte file exceeds it.
			limit.MaxSize = 1000;
			try
			{
				var r = Upload(NewUpload(album, "b.jpg", 2000));
				Assert.Equal((false, ImageApi.FILE_TOO_LARGE, false), (r.ok, r.error, r.retryable));
				Assert.Empty(album.Images);
			}
			finally { limit.MaxSize = saved; }
		}

		[Fact]
		public void Local_checks_refuse_before_any_request()
		{
			var album = fx.Album("Local Checks");
			// Only .cr2 counts as RAW here, and each kind has its own size limit.
			var limits = new SmugUploadLimits { ImageMaxSize = 100, RawMaxSize = 200, VideoMaxSize = 300, AcceptedRawFileTypes = "*.cr2;" };
			// Refusal returns just the error string, and null means the upload went on.
			string Refusal(string name, int size) => Upload(NewUpload(album, name, size), limits: limits).error;

			// A missing path is reported before any size checks.
			Assert.Equal(ImageApi.MISSING_FILE, Upload(new SmugUpload { AlbumUri = fx.State.UriOf(album), Path = Path.Combine(dir, "missing.jpg") }).error);
			// A video over its limit gives FILE_TOO_LARGE, while photos and RAWs over theirs give
			// PHOTO_TOO_LARGE.
			Assert.Equal(ImageApi.FILE_TOO_LARGE, Refusal("clip.mp4", 301));
			Assert.Equal(ImageApi.PHOTO_TOO_LARGE, Refusal("photo.jpg", 101));
			Assert.Equal(ImageApi.PHOTO_TOO_LARGE, Refusal("raw.cr2", 201));
			Assert.Empty(album.Images);
			Assert.Null(Refusal("raw.cr2", 150)); // a RAW over the photo limit but within its own goes on
			Assert.Single(album.Images);
		}

		[Fact]
		public void Md5_of_an_uploaded_file_is_a_duplicate_within_its_gallery_not_elsewhere()
		{
			var folder = fx.Folder("Dups");
			var album = fx.Album("Dup Gallery", folder);
			var other = fx.Album("Other Gallery", folder);
			var upload = NewUpload(album, "dup.jpg", 5000);
			Assert.True(Upload(upload).ok);
			// The MD5 is written as lower-case hex, the form passed to CheckForDuplicate.
			string md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(upload.Path))).ToLowerInvariant();

			// The gallery scope is given as a node URI built from NodeId.
			Assert.True(ImageApi.CheckForDuplicate(fx.Auth, "/api/v2/node/" + album.NodeId, md5, "dup.jpg", 5000, null, out var imageUri));
			Assert.Equal(ServerState.ImageUri(album.Images.Single()), imageUri);
			// The same hash in a sibling gallery is not a match, and the out URI is null.
			Assert.False(ImageApi.CheckForDuplicate(fx.Auth, "/api/v2/node/" + other.NodeId, md5, "dup.jpg", 5000, null, out imageUri));
			Assert.Null(imageUri);

			// Account-wide, a match counts only while its gallery exists.
			Assert.True(ImageApi.CheckForDuplicate(fx.Auth, null, md5, "dup.jpg", 5000, null, out _));
			// Once the gallery is removed, the account-wide check no longer finds the hash.
			fx.Remove(album);
			Assert.False(ImageApi.CheckForDuplicate(fx.Auth, null, md5, "dup.jpg", 5000, null, out _));
		}

		[Fact]
		public void CheckForFileName_gives_a_replacement_only_for_a_newer_local_file()
		{
			var photos = new[] { new SmugImage { FileName = "a.jpg", Uri = "/api/v2/image/X-0", LastUpdated = "2024-05-01T10:00:00+00:00" } };
			// This gives milliseconds counted from DateTime's year-one start rather than the Unix
			// epoch. The test relies on CheckForFileName using the same scale, since one second
			// before the stored time must read as older.
			long Ms(int day) => new DateTime(2024, 5, day, 10, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;

			// A local file a day newer than the stored one yields true and the image URI to
			// replace.
			Assert.True(ImageApi.CheckForFileName(photos, "a.jpg", Ms(2), out var newer));
			Assert.Equal("/api/v2/image/X-0", newer);
			// A local file one second older still matches by name (true) but gets no replacement
			// URI.
			Assert.True(ImageApi.CheckForFileName(photos, "a.jpg", Ms(1) - 1000, out var older));
			Assert.Null(older);
			// A name with no match returns false.
			Assert.False(ImageApi.CheckForFileName(photos, "b.jpg", Ms(2), out _));
		}

		[Fact]
		public void GetUploadLimits_fills_the_limits()
		{
			var l = UserApi.GetUploadLimits(fx.Auth);

			// The expected sizes are 50 MiB, 100 MiB and 2 GiB, built with shifts.
			Assert.Equal((50L << 20, 100L << 20, 2L << 30, 1200L), (l.ImageMaxSize, l.RawMaxSize, l.VideoMaxSize, l.VideoMaxDuration));
			// File types come back as semicolon-terminated wildcard patterns.
			Assert.Equal("*.jpg; *.jpeg; *.png; *.gif; *.heic;", l.ImageFileTypes);
			Assert.Equal(("*.cr2; *.nef; *.arw; *.dng;", "*.orf; *.rw2;"), (l.AcceptedRawFileTypes, l.AdditionalRawFileTypes));
			Assert.Equal(("*.xmp;", "*.thm;"), (l.AcceptedSidecarFileTypes, l.AdditionalSidecarFileTypes));
			Assert.Equal("*.mp4; *.mov; *.avi; *.m4v;", l.VideoFileTypes);
		}

		[Fact]
		public void Constants_fall_back_when_a_limit_is_missing()
		{
			var saved = fx.State.UploadLimits.ToList();
			// The server then reports only the image limit, so every other value must come from
			// Constants.
			fx.State.UploadLimits.RemoveAll(x => x.Type != "Image");
			try
			{
				var l = UserApi.GetUploadLimits(fx.Auth);
				// The fallbacks are 3 GiB for video, 150 MiB for RAW, a duration of 1320, the
				// built-in video list and an empty RAW list.
				Assert.Equal(3L << 30, Constants.GetMaxVideoSize(l));
				Assert.Equal(150L << 20, Constants.GetMaxRAWSize(l));
				Assert.Equal(1320, Constants.GetMaxVideoDuration(l));
				Assert.Equal(Constants.SUPPORTED_VIDEOS, Constants.GetSupportedVideos(l));
				Assert.Equal("", Constants.GetSupportedRAWs(l));
			}
			finally { fx.State.UploadLimits.Clear(); fx.State.UploadLimits.AddRange(saved); }
		}
	}
}
