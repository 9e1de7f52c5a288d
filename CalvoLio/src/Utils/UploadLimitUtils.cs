/*
 * Fetches the signed-in user's upload limits from the API and saves them into app settings, either
 * on the caller's thread or queued onto a thread-pool worker.
 */
using System;
using System.Threading;
using CalvoLio.Data;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Utils;

namespace CalvoLio.Utils
{
	public class UploadLimitUtils
	{
		public static void CheckUploadLimitsOnThread()
		{
			ThreadPool.QueueUserWorkItem(x =>
			{
				CheckUploadLimits();
			});
		}
		public static void CheckUploadLimits()
		{
			SmugLog log = App.Logger;
			
			AppSettings settings = AppSettings.GetInstance();

			try
			{
				Authorization authorization = Authorization.GetAuthorization();
				// Without authorization no request is made and the stored limits stay unchanged.
				if (authorization == null)
				{
					return;
				}

				var limits = UserApi.GetUploadLimits(authorization.GetApiAuthentication());
				// A null reply also keeps the previously saved limits.
				if (limits != null)
				{
					settings.UploadLimits = limits;
					settings.Save();
				}
			}
			catch (Exception e)
			{
				log.LogError(e);
			}
		}
	}
}
