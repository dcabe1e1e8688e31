/*
 * Pairs a workbook identifier with the projects linked to it.
 */
namespace Stratosphere
{
    using System.Collections.Generic;
    using Api;

    public class Workbook
    {
        public string Id { get; set; }
        public List<Project> Projects { get; set; }
    }
}
