/*
 * Drives the sign-in form. It checks the input on the UI thread, then sends email, password and an
 * optional one-time code to the service on a pool thread. On success it stores the returned user
 * with the token and secret, then tells the enclosing MainControl. On failure it picks a message,
 * reports an analytics error and, when a code is needed, shows the code field so the next press
 * sends it. All control updates return to the UI thread through Dispatcher.Invoke.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CalvoLio.Data;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using CalvoLio.Utils;

namespace CalvoLio.UserControls
{
    using Snowplow = CalvoLio.Utils.Snowplow;
    using STATUS = AuthorizationResult.STATUS;

    public partial class LoginControl : UserControl
    {
        public LoginControl()
        {
            InitializeComponent();
            // Set as its own DataContext so the XAML binding to LoginCommand resolves on this
            // control.
            DataContext = this;
        }

        /// <summary>
        /// Counts as signed in whenever an authorization is stored, whichever control saved it.
        /// </summary>
        public bool IsLoggedIn()
        {
            return Authorization.GetAuthorization() != null;
        }

        /// <summary>
        /// Returns the form to its first step: empty fields, code field hidden, button labelled for
        /// login and no message.
        /// </summary>
        public void Reset()
        {
            EmailTextBox.Text = "";
            PasswordBox.Clear();
            OtpTextBox.Text = "";
            OtpPanel.Visibility = Visibility.Collapsed;
            LoginButton.Content = Properties.Resources.login_login;
            ShowMessage(null);
        }

        /// <summary>
        /// A null message hides the text; any other value, an empty string included, is shown.
        /// </summary>
        private void ShowMessage(string message)
        {
            MessageText.Text = message ?? "";
            MessageText.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Walks up the logical parent chain and returns the first MainControl, or null when this
        /// control is not hosted in one, in which case callers do nothing.
        /// </summary>
        private MainControl GetMainControl()
        {
            for (var parent = Parent as FrameworkElement; parent != null; parent = parent.Parent as FrameworkElement)
            {
                if (parent is MainControl)
                {
                    return (MainControl)parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Each read of the property builds a new command that is always enabled; the button's
        /// IsEnabled is what blocks a second press.
        /// </summary>
        public ICommand LoginCommand => new DelegateCommand
        {
            CanExecuteFunc = () => true,
            CommandAction = () =>
            {
                // The email is trimmed and the password is not, so leading or trailing spaces in a
                // password are sent as typed.
                string email = EmailTextBox.Text.Trim();
                string password = PasswordBox.Password;
                // The code is sent only once the server has asked for it.
                string otp = OtpPanel.Visibility == Visibility.Visible && OtpTextBox.Text.Trim().Length > 0 ? OtpTextBox.Text.Trim() : null;
                // The email is checked before the password, so when both are empty only the email
                // message appears.
                if (email.Length == 0)
                {
                    ShowMessage(Properties.Resources.error_email_required);
                    return;
                }
                if (password.Length == 0)
                {
                    ShowMessage(Properties.Resources.error_password_required);
                    return;
                }

                ShowMessage(null);
                // Disabled until the UI callback runs, so a second press cannot start a parallel
                // request.
                LoginButton.IsEnabled = false;
                WaitCursor cursor = new WaitCursor(this);
                // The login call is awaited with .Result on this pool thread, which keeps the UI
                // thread free.
                ThreadPool.QueueUserWorkItem(b =>
                {
                    // The defaults cover the exception path: with BAD_RESPONSE and no message, the
                    // later branch picks the network or unknown-error text.
                    STATUS status = STATUS.BAD_RESPONSE;
                    string message = null, error = null;
                    try
                    {
                        // A fresh Authorization has no token yet: only key, secret and user agent.
                        AuthorizationResult result = new Authenticator(new Authorization().GetApiAuthentication()).Login(email, password, otp).Result;
                        status = result.ResponseStatus;
                        // A SUCCESS that carries no user is demoted to BAD_RESPONSE, so nothing is
                        // saved and the generic message shows.
                        if (status == STATUS.SUCCESS && result.Access?.User != null)
                        {
                            SmugUser user = result.Access.User;
                            using (var db = new DatabaseContext())
                            {
                                // Looked up by nickname. A returning user's existing row is
                                // updated and reused, so the authorization is saved against the
                                // row already stored.
                                SmugUser existing = db.GetUser(user.Nickname);
                                if (existing == null)
                                {
                                    db.AddUser(user);
                                }
                                else
                                {
                                    existing.UpdateFrom(user);
                                    user = existing;
                                }
                                // Saved in the same context that added or updated the user, before
                                // that context is disposed.
                                Authorization.SaveAuthorization(db, user, result.Access.Token, result.Access.Secret);
                            }
                            Snowplow.Login(user.Nickname, AppUtils.GetInstallType());
                        }
                        else if (status == STATUS.SUCCESS)
                        {
                            status = STATUS.BAD_RESPONSE;
                        }
                        else if (status == STATUS.PROBLEM_INVALID)
                        {
                            // Any invalid reason other than a wrong password is reported as a bad
                            // email.
                            bool badPassword = result.Invalid == AuthorizationResult.INVALID.INVALID_PASSWORD;
                            message = badPassword ? Properties.Resources.error_invalid_password : Properties.Resources.error_invalid_email;
                            error = badPassword ? Snowplow.LoginErrors.INVALID_PASSWORD : Snowplow.LoginErrors.INVALID_EMAIL;
                        }
                    }
                    catch (Exception e)
                    {
                        App.Logger.LogError("Login failed", e);
                        status = STATUS.BAD_RESPONSE;
                    }

                    // Second pass: it fills in messages for statuses the first pass left open.
                    // PROBLEM_COMPROMISED_PASSWORD gets no message, because the account-health
                    // view replaces the form.
                    if (status == STATUS.PROBLEM_NEED_OTP)
                    {
                        message = Properties.Resources.error_otp_required;
                    }
                    else if (status == STATUS.PROBLEM_INVALID_OTP)
                    {
                        message = Properties.Resources.error_otp_incorrect;
                        error = Snowplow.LoginErrors.INVALID_OTP;
                    }
                    else if (status == STATUS.NO_RESPONSE || status == STATUS.BAD_RESPONSE)
                    {
                        // Tells an offline machine apart from a failed request, so a dropped
                        // connection gets the no-network text.
                        message = NetworkUtils.HasInternetConnection() ? Properties.Resources.error_login_unknown : Properties.Resources.error_nonetwork;
                    }
                    else if (message == null && status != STATUS.SUCCESS && status != STATUS.PROBLEM_COMPROMISED_PASSWORD)
                    {
                        message = Properties.Resources.error_auth_problem_unknown;
                    }
                    if (status != STATUS.SUCCESS)
                    {
                        // Every non-success is reported, including a first request for a code.
                        // Without a specific error the status name itself is sent, for example
                        // "PROBLEM_NEED_OTP".
                        Snowplow.LoginError(error ?? status.ToString());
                    }

                    // Invoke blocks this worker until the UI update finishes; controls may be
                    // touched only on the UI thread.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        cursor.Dispose();
                        LoginButton.IsEnabled = true;
                        if (status == STATUS.SUCCESS)
                        {
                            // Reset runs before OnLogin, so the password field is already empty
                            // when the form is hidden.
                            Reset();
                            GetMainControl()?.OnLogin();
                        }
                        else if (status == STATUS.PROBLEM_COMPROMISED_PASSWORD)
                        {
                            GetMainControl()?.ShowAccountHealth();
                        }
                        else
                        {
                            // On a missing or wrong code the code field stays visible, so the next
                            // press sends the trimmed code with the same email and password.
                            if (status == STATUS.PROBLEM_NEED_OTP || status == STATUS.PROBLEM_INVALID_OTP)
                            {
                                OtpPanel.Visibility = Visibility.Visible;
                                LoginButton.Content = Properties.Resources.login_verify;
                                OtpTextBox.Focus();
                            }
                            ShowMessage(message);
                        }
                    }));
                });
            }
        };
    }
}
