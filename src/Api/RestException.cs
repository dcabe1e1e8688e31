/*
 * Error details read from a failed response body, with status, code, message and extra info.
 */
namespace Stratosphere.Api
{
    public class RestException
    {
        public string Status { get; set; }

        public string MoreInfo { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }
    }
}
