using com.calvolio.api;
using org.scribe.builder.api;
using org.scribe.model;

namespace CalvoLio.Library.Api.Java
{
    //
    // Summary:
    //     An implementation of a certain CalvoLio API version.
    public class CalvoLioApiInternal : CalvoLioApi
    {
        //
        // Summary:
        //     Initializes a new instance of the class.
        public CalvoLioApiInternal()
            : this(CalvoLioApi.DEFAULT_VERSION)
        {
        }
        //
        // Summary:
        //     Initializes a new instance of the class.
        //
        // Parameters:
        //   version:
        //     The API version.
        public CalvoLioApiInternal(APIVersion version)
            : this(version, null, null)
        {
        }
        //
        // Summary:
        //     Initializes a new instance of the class.
        //
        // Parameters:
        //   version:
        //     The API version.
        //
        //   accessLevel:
        //     The access level allowed to your application.
        //
        //   permissions:
        //     The permissions asked to the user.
        public CalvoLioApiInternal(APIVersion version, CalvoLioApi.AccessLevel accessLevel, CalvoLioApi.Permissions permissions) : base(version, accessLevel, permissions)
        {

        }

        private static readonly string REQUEST_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getRequestToken";
        /// <summary>
        /// The three %s markers are format placeholders filled in by the caller of this template.
        /// </summary>
        private static readonly string AUTHORIZATION_RELATIVE_URL = "/services/oauth/1.0a/authorizeWithPassword?oauth_token=%s%s%s";
        private static readonly string ACCESS_TOKEN_RELATIVE_URL = "/services/oauth/1.0a/getAccessToken";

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
