/*
 * Plain data model for the signed-in user, returned by the API's current-user call.
 */
namespace Stratosphere.Api
{
    public class Account : ModelBase
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
