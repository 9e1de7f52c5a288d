/*
 * Keeps one cached set of user credentials, read from the first user in the database, whose token
 * and secret are stored encrypted with Windows data protection for the current user account.
 * GetAuthorization loads it lazily and then returns the cached instance. SaveAuthorization
 * encrypts and stores new values, and both it and Clear drop the cache so the next
 * GetAuthorization reads the database again. When there is no user, no token, or decryption fails,
 * nothing is cached, so every call tries the load again. GetApiAuthentication joins the loaded
 * values with fixed key data for API use.
 */
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace CalvoLio.Data
{
    public class Authorization
    {
        private static Authorization _authorization = null;

        public String RefTag { get; private set; }
        public String Nickname { get; private set; }
        public String Token { get; private set; }
        public String Secret { get; private set; }

        public static Authorization GetAuthorization()
        {
            if (_authorization == null)
            {
                _authorization = LoadAuthorization();
            }
            return _authorization;
        }

        public static void Clear()
        {
            _authorization = null;
        }

        public static void SaveAuthorization(DatabaseContext db, SmugUser user, String token, String secret)
        {
            // This entropy must be the same bytes LoadAuthorization uses, or Unprotect fails for
            // the stored values.
            byte[] entropy = Encoding.UTF8.GetBytes("YOUR_API_SECRET");
            byte[] tokenBytes = Encoding.UTF8.GetBytes(token);
            byte[] secretBytes = Encoding.UTF8.GetBytes(secret);
            // Base64 lets the encrypted bytes be stored as text, and CurrentUser scope means only
            // the same Windows account can decrypt them.
            user.Token = Convert.ToBase64String(ProtectedData.Protect(tokenBytes, entropy, DataProtectionScope.CurrentUser));
            user.Secret = Convert.ToBase64String(ProtectedData.Protect(secretBytes, entropy, DataProtectionScope.CurrentUser));
            db.UpdateUser(user);
            // Dropping the cache makes the next GetAuthorization read the values just saved.
            _authorization = null;
        }

        private static Authorization LoadAuthorization()
        {
            String refTag, nickname, tokenB64, secretB64;
            using (DatabaseContext db = new DatabaseContext())
            {
                List<SmugUser> users = db.GetUsers();
                if (users == null || users.Count == 0) { return null; }
                // With several users stored, only the first one in the returned list is used.
                SmugUser user = users[0];
                refTag = user.RefTag;
                nickname = user.Nickname;
                tokenB64 = user.Token;
                secretB64 = user.Secret;
                if (tokenB64 == null) { return null; }
            }

            byte[] entropy = Encoding.UTF8.GetBytes("YOUR_API_SECRET");
            byte[] tokenBytes = Convert.FromBase64String(tokenB64);
            byte[] secretBytes = Convert.FromBase64String(secretB64);

            try
            {
                // Unprotect fails if the data was written under another account or with other
                // entropy, which leads to the log entry and a null result.
                String token = Encoding.UTF8.GetString(ProtectedData.Unprotect(tokenBytes, entropy, DataProtectionScope.CurrentUser));
                String secret = Encoding.UTF8.GetString(ProtectedData.Unprotect(secretBytes, entropy, DataProtectionScope.CurrentUser));

                return new Authorization()
                {
                    RefTag = refTag,
                    Nickname = nickname,
                    Token = token,
                    Secret = secret
                };
            }
            catch (Exception e)
            {
                App.Logger.LogError("Unable to load authentication tokens", e);
                return null;
            }
        }

        public ApiAuthentication GetApiAuthentication()
        {
            return new ApiAuthentication()
            {
                APIKey = "YOUR_API_KEY",
                APISecret = "YOUR_API_SECRET",
                RefTag = RefTag,
                Nickname = Nickname,
                Token = Token,
                Secret = Secret,
                UserAgent = AppConstants.GetUserAgent(),
                TestNickname = null,
            };
        }
    }
}
