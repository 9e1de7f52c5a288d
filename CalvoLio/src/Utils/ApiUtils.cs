/*
 * Turns an exception from an API call into a user-facing resource message, unwrapping an
 * AggregateException and logging it first. For an HTTP 402 response it also returns a callback
 * that opens the account's subscription settings in the browser, and the caller decides whether to
 * run it.
 */
namespace CalvoLio.Utils
{
    public class ApiUtils
    {
        #region Members

        //http error codes
        const int ERROR_UNAUTHORIZED = 401;
        const int ERROR_PAYMENT_REQUIRED = 402;
        const int ERROR_NOT_FOUND = 404;

        #endregion Members

        #region Delegates

        public delegate void Action();

        #endregion Delegates

        #region Methods

        /// <summary>
        /// The action output stays null except for HTTP 402, so callers must check it before
        /// invoking.
        /// </summary>
        public static string GetErrorMessageForException(System.Exception e, out Action action)
        {
            action = null;

            // Only the first inner exception is kept, so a task that failed with several errors
            // reports just one.
            if (e is System.AggregateException)
            {
                e = (e as System.AggregateException).InnerException;
            }

            App.Logger.LogError(e);

            if (e is CalvoLio.Library.Api.ApiException)
            {
                switch ((e as CalvoLio.Library.Api.ApiException).HTTP_CODE)
                {
                    case ERROR_UNAUTHORIZED:
                        return Properties.Resources.error_auth_expired;
                    case ERROR_PAYMENT_REQUIRED:
                        // The body runs only when the caller invokes the action, so the
                        // authorization is read then.
                        action = delegate()
                        {
                            string strURL = "";
                            try
                            {
                                Data.Authorization auth = Data.Authorization.GetAuthorization();

                                // Without a stored authorization nothing opens and no message is
                                // shown.
                                if (auth != null)
                                {
                                    strURL = "https://secure.calvolio.com/settings/?nick=" + auth.Nickname + "#section=subscription";
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(strURL) { UseShellExecute = true });
                                }
                            }
                            catch (System.Exception ex)
                            {
                                CalvoLio.Library.Utils.SmugLog.GetLogger().LogError(ex);

                                // If the failure came before the address was built, strURL is
                                // still empty in this message.
                                CenteredMessageBox.Show(System.Windows.Application.Current.MainWindow,
                                    string.Format(Properties.Resources.error_no_browser, strURL),
                                    Properties.Resources.app_name,
                                    System.Windows.MessageBoxButton.OK);
                            }
                        };

                        return Properties.Resources.error_account_expired;
                    case ERROR_NOT_FOUND:
                        return Properties.Resources.error_not_found;
                    default: return Properties.Resources.error_api;
                }
            }

            // Any exception that is not an ApiException after unwrapping gets the generic data
            // error.
            return Properties.Resources.error_data;
        }

        #endregion Methods
    }
}
