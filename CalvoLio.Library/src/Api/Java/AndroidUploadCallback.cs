/*
 * Adapts the library's upload stream observer to an UploadCallback, passing on the first write,
 * each progress report and completion with their byte counts and expected length unchanged.
 */
using com.calvolio.api.callbacks;
using java.io;

namespace CalvoLio.Library.Api.Java
{
	class AndroidUploadCallback : com.calvolio.api.callbacks.UploadStreamObserver
	{
		UploadCallback _callback;
		public AndroidUploadCallback(UploadCallback callback)
		{
			_callback = callback;
		}

		public override void streamFirstWrite(long expectedLength)
		{
			_callback.UploadStarted(expectedLength);
		}

		public override void streamBytesWritten(long count, long expectedLength)
		{
			_callback.UploadBytesWritten(count, expectedLength);
		}

		public override void allBytesWritten(long finalCount)
		{
			_callback.UploadCompleted(finalCount);
		}
	}
}
