/*
 * Points the OAuth 1.0a token flow at a base URI that the sandbox parent lets callers override.
 * The request and access token endpoints append fixed relative paths to getSecureBaseUri, so an
 * override set through the parent's five-argument constructor also redirects these calls. Both
 * token requests use POST.
 */
using com.calvolio.api;
using org.scribe.builder.api;
using org.scribe.model;
using SSystem = global::System;

namespace CalvoLio.Library.Api.Java
{
    public class CalvoLioDevServerApiInternal : CalvoLioSandboxApiInternal
    {
        private static readonly string REQUEST_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getRequestToken";
        /// <summary>
        /// Format pattern with three %s placeholders: the first follows oauth_token= and the other
        /// two are appended right after it, so callers must supply three arguments.
        /// </summary>
        private static readonly string AUTHORIZATION_RELATIVE_URL = "/services/oauth/1.0a/authorizeWithPassword?oauth_token=%s%s%s";
        private static readonly string ACCESS_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getAccessToken";
      
        public CalvoLioDevServerApiInternal() : this(CalvoLioApi.DEFAULT_VERSION)
        {
        }
        public CalvoLioDevServerApiInternal(APIVersion version) : this(version, null, null)
        {
        }
        /// <summary>
        /// Chains to the sandbox constructor that stores no base URI overrides, so getBaseUri and
        /// getSecureBaseUri fall back to the inherited values.
        /// </summary>
        public CalvoLioDevServerApiInternal(APIVersion version, CalvoLioApi.AccessLevel accessLevel, CalvoLioApi.Permissions permissions) : base(version, accessLevel, permissions)
        {
        }

        public override string getRequestTokenEndpoint()
        {
            return getSecureBaseUri() + REQUEST_TOKEN_RELATIVE_URL;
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
    }
}
