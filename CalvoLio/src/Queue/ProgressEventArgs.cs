using System;
using CalvoLio.Library.Data;

namespace CalvoLio.Queue
{
    /// <summary>
    /// What happened to an upload; Upload is null for events about the queue as a whole.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public enum TYPE { PROGRESS, COMPLETED, FAILED, DUPLICATE, CANCELLED }

        public SmugUpload Upload { get; set; }

        public TYPE Type { get; set; }

        /// <summary>
        /// True when the event is one of a batch (requeue, temporary failure), so a listener may
        /// rebuild its list once instead of row by row.
        /// </summary>
        public bool BatchRebuilds { get; set; }
    }
}
