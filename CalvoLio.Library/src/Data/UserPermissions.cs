/*
 * Holds only an identity ID, exposed as a settable string property.
 */
namespace CalvoLio.Library.Data
{
    public class UserPermissions
    {
        public string IdentityId { get; set; }
    }
}
