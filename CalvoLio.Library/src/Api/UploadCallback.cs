/*
 * Callback for reporting an upload's start, byte progress and completion.
 */
namespace CalvoLio.Library.Api
{
    public interface UploadCallback
    {
        void UploadStarted(long length);

        void UploadBytesWritten(long count, long length);

        void UploadCompleted (long length);
    }
}
