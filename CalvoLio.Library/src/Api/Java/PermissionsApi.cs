/*
 * Fetches permissions from the permissions endpoint for the given authentication and keeps only
 * the IdentityId of the Permission object. Any failure, whether in the request or in parsing, is
 * logged and becomes a null result, so callers cannot tell an error from a missing Permission
 * object.
 */
using com.calvolio.api.exceptions;
using com.calvolio.api.resource;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using org.json;
using SSystem = global::System;

namespace CalvoLio.Library.Api.Java
{
    public class PermissionsApi : Api
    {        
        private const string PERMISSIONS_ENDPOINT = "/api/v2/permissions";

        public static UserPermissions GetPermissions(ApiAuthentication requestData)
        {
            try
            {
                var parameters = new java.util.ArrayList();

                // No query parameters are added; the list is passed empty.
                var permissionsReq = BuildAPIRequest(requestData, PERMISSIONS_ENDPOINT, parameters);
                var jsonResponse = MakeJSONAPIRequest(permissionsReq);
                return FromJson(jsonResponse);
            }

            catch (SSystem.Exception exception)
            {
                SmugLog.GetLogger().LogError(exception);
            }
            return null;
        }

        private static UserPermissions FromJson(JSONObject json)
        {
            if (json != null)
            {
                try
                {
                    var permissionData = json.optJSONObject("Permission");
                    if (permissionData != null)
                    {
                        // IdentityId is null when the field is absent, because null is the default
                        // passed to optString.
                        return new UserPermissions
                        {
                            IdentityId = permissionData.optString("IdentityId", null)
                        };
                    }
                }

                catch (SSystem.Exception exception)
                {
                    SmugLog.GetLogger().LogError(exception);
                }
            }
            return null;
        }
    }
}
