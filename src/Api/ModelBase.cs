/*
 * Base for API models, carrying an optional error payload and a URI.
 */
namespace Stratosphere.Api
{
    using System;

    public abstract class ModelBase
    {
        /// <summary>
        /// Filled only when an error response is rewritten before deserialization; otherwise it
        /// stays null.
        /// </summary>
        public RestException RestException { get; set; }

        public Uri Uri { get; set; }
    }
}
