/*
 * Lists the kinds of project; Project is the only one.
 */
namespace Stratosphere.Api
{
    public enum ProjectType
    {
        Project
    }
}
