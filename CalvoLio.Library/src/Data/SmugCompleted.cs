/*
 * Records a finished upload as a row for the completed table, built by copying the matching fields
 * from a SmugUpload.
 */
namespace CalvoLio.Library.Data
{
	public class SmugCompleted
	{
		// primary key in completed table, also good for debugging as its like a timestamp
		// but smaller because this is an INT
		public int ID { get; set; }
		public string AlbumUri { get; set; }
		public string Path { get; set; }
		public long Size { get; set; }
		public string Title { get; set; }
		public string Caption { get; set; }
		public string Keywords { get; set; }

		public bool AutoUpload { get; set; }
		public long DateQueued { get; set; }
		public long DateCompleted { get; set; }

		public long DateModified { get; set; }
		public string MD5 { get; set; }

        public string ReplacedImageUri { get; set; }
        public string ImageUri { get; set; }


        /// <summary>
        /// Copies the path, size, metadata, queue and completion times, modification time, hash and
        /// image URIs. ID stays at 0, and the upload's retry, status, failure and duplicate-check
        /// fields are not carried over. The upload's ReplaceImageUri is stored in ReplacedImageUri.
        /// </summary>
        public static SmugCompleted FromUpload(SmugUpload upload)
		{
			SmugCompleted completed = new SmugCompleted ();
			completed.AlbumUri = upload.AlbumUri;
			completed.Path = upload.Path;
			completed.Size = upload.Size;
			completed.Title = upload.Title;
			completed.Caption = upload.Caption;
			completed.Keywords = upload.Keywords;
			completed.AutoUpload = upload.AutoUpload;
			completed.DateQueued = upload.DateQueued;
			completed.DateCompleted = upload.DateCompleted;
			completed.DateModified = upload.DateModified;
			completed.MD5 = upload.MD5;
			completed.ReplacedImageUri = upload.ReplaceImageUri;
            completed.ImageUri = upload.ImageUri;

            return completed;
		}
	}
}
