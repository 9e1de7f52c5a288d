namespace CalvoLio.Library.Data
{
	/// <summary>
	/// A queued upload together with its retry, failure and duplicate-check state.
	/// </summary>
	public class SmugUpload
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
		public int Retries { get; set; }
		public bool AutoUpload { get; set; }
		public long DateQueued { get; set; }
		public long DateCompleted { get; set; }
		public STATUS Status { get; set; }
		public bool PermFailed { get; set; }
		public string FailureMessage { get; set; }
		public long DateModified { get; set; }
		public string MD5 { get; set; }
		public long DateCheckedDuplicate { get; set; }
		/// <summary>
		/// When true, the upload proceeds even if it looks like a duplicate.
		/// </summary>
		public bool ForceUpload { get; set; }
		/// <summary>
		/// When not null, we will first delete the replaced image before attempting to upload
		/// so its equivalent to a full upload
		/// NOTE: this works as an unfulfilled upload because we don't update the FILE table
		/// so the next time, the image looks new, and gets uploaded queued to the API
		///
		/// NOTE: we don't update the complete table with this UUID, just clear the old one
		/// </summary>
		public string ReplaceImageUri { get; set; }
		public string ImageUri { get; set; }

		/// <summary>
		/// QUEUED is the first value, so a new or default upload starts out queued.
		/// </summary>
		public enum STATUS { QUEUED, FAILED, SUCCESSFUL, DUPLICATE }
    }
}
