using System;
using CalvoLio.Library.Data;

namespace CalvoLio.Library.Api
{
    /**
     * Exception thrown when an API call fails.
     */
    public class ApiException : Exception
    {
        /// <summary>
        /// Marks exceptions with no HTTP status attached.
        /// </summary>
        public const int HTTP_NONE = -1;

        public int HTTP_CODE { get; } = HTTP_NONE;

        public ApiException() : this(HTTP_NONE)
        {
        }

        public ApiException(int httpCode)
        {
            this.HTTP_CODE = httpCode;
        }
    }

    /**
     * Exception thrown when an album is created, but grants cannot be added.
     * Th album will be set to the GrantAccess privacy setting, but without any access grants.
     * 
     * This can happen if the emails/groups are invalid or not existent.
     */
    public class AddGrantException : Exception
    {
        /// <summary>
        /// The album that was created even though granting failed, so callers can keep it.
        /// </summary>
        SmugNode _node;

        /// <summary>
        /// The message is the space-separated list of emails that failed.
        /// </summary>
        public AddGrantException(SmugNode node, string emails) : base(emails)
        {
            this._node = node;
        }

        public SmugNode GetNode()
        {
            return this._node;
        }
    }

}
