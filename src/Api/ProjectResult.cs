/*
 * Wraps a list of projects in an object that can also carry an error.
 */
namespace Stratosphere.Api
{
    using System.Collections.Generic;

    public class ProjectResult : ModelBase
    {
        public List<Project> Projects { get; set; }
    }
}
