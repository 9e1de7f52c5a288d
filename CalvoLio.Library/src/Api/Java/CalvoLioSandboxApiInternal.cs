using System;
using com.calvolio.api;
using org.scribe.builder.api;
using org.scribe.model;
using SSystem = global::System;

namespace CalvoLio.Library.Api.Java
{
    /// <summary>
    /// Test-server OAuth API whose base URIs can be overridden; a null override falls back to the
    /// inherited URI.
    /// </summary>
    public class CalvoLioSandboxApiInternal : CalvoLioDevServerApi
    {
        private static readonly string REQUEST_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getRequestToken";
        private static readonly string AUTHORIZATION_RELATIVE_URL = "/services/oauth/1.0a/authorizeWithPassword?oauth_token=%s%s%s";
        private static readonly string ACCESS_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getAccessToken";

        public CalvoLioSandboxApiInternal() : this(CalvoLioApi.DEFAULT_VERSION)
        {
        }
        public CalvoLioSandboxApiInternal(APIVersion version) : this(version, null, null)
        {
        }
        public CalvoLioSandboxApiInternal(APIVersion version, CalvoLioApi.AccessLevel accessLevel, CalvoLioApi.Permissions permissions) : this(version,accessLevel,permissions,null,null)
        {
        }
        /**
         * @param apiBaseUri The base API URI to use for all OAuth API operations (for use primarily in testing).
         */
        public CalvoLioSandboxApiInternal(APIVersion version, CalvoLioApi.AccessLevel accessLevel, CalvoLioApi.Permissions permissions, string apiBaseUri) : this(version, accessLevel, permissions, apiBaseUri, apiBaseUri)
        {
        }
        /**
         * @param apiBaseUri The base API URI to use for all OAuth API operations (for use primarily in testing).
         * @param apiSecureBaseUri The secure base API URI to use for OAuth service requests (for use primarily in testing).
         */
        public CalvoLioSandboxApiInternal(APIVersion version, CalvoLioApi.AccessLevel accessLevel, CalvoLioApi.Permissions permissions, string apiBaseUri, string apiSecureBaseUri) : base(version, accessLevel, permissions)
        {
            mOAuthBaseUri = apiBaseUri;
            mOAuthSecureBaseUri = apiSecureBaseUri;
        }

        public override string getRequestTokenEndpoint()
        {
            return getSecureBaseUri() + REQUEST_TOKEN_RELATIVE_URL;
        }

        /// <summary>
        /// Plain and secure bases are overridden independently, so a null in either keeps that
        /// one's inherited value.
        /// </summary>
        public override string getBaseUri()
        {
            if(mOAuthBaseUri!=null)
            {
                return mOAuthBaseUri;
            }
            return base.getBaseUri();
        }

        public override string getSecureBaseUri()
        {
            if(mOAuthSecureBaseUri != null)
            {
                return mOAuthSecureBaseUri;
            }
            return base.getSecureBaseUri();
        }

        public override string getAccessTokenEndpoint()
        {
            return getSecureBaseUri() + ACCESS_TOKEN_RELATIVE_URL;
        }

        /**
         * {@inheritDoc}
         */
        public override string getAuthorizationRelativeUrl()
        {
            return AUTHORIZATION_RELATIVE_URL;
        }
        /**
        * {@inheritDoc}
        */
        public override string getRequestTokenRelativeUrl()
        {
            return REQUEST_TOKEN_RELATIVE_URL;
        }

        /**
        * {@inheritDoc}
        */
        public override string getAccessTokenRelativeUrl()
        {
            return ACCESS_TOKEN_RELATIVE_URL;
        }
       
        /**
         * {@inheritDoc}
         */
        public override Verb getAccessTokenVerb()
        {
            return Verb.POST;
        }

        /**
         * Provides the verb we need to use to get the request token.
         *
         * @return POST by default
         */
        public override Verb getRequestTokenVerb()
        {
            return Verb.POST;
        }

        String mOAuthBaseUri;
        String mOAuthSecureBaseUri;
    }
}
