/*
 * Data model for one project: its identity, parent, title, type, sharing flag and layers.
 */
namespace Stratosphere.Api
{
    using System.Collections.Generic;

    public class Project : ModelBase
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Title { get; set; }

        public ProjectType Type { get; set; }

        public bool Shared { get; set; }

        /// <summary>
        /// Only set after a separate layers request; a project read from a project list may have no
        /// layers here.
        /// </summary>
        public List<Layer> Layers { get; set; }
    }
}
