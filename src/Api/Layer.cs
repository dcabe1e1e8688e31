/*
 * Data model for one project layer, with its measured area, length, item count and fill and stroke
 * colours.
 */
namespace Stratosphere.Api
{
    public class Layer : ModelBase
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string ProjectId { get; set; }

        public decimal Area { get; set; }

        public decimal Length { get; set; }

        public int Count { get; set; }

        public string StyleFillColor { get; set; }

        public string StyleStrokeColor { get; set; }
    }
}
