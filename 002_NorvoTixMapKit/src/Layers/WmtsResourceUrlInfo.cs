/*
 * Pairs a resource URL template with its format and resource type.
 */
namespace NorvoTix.MapKit.Layers
{
    public class WmtsResourceUrlInfo
    {
        public string Format { get; set; }
        public string ResourceType { get; set; }
        public string Template { get; set; }
    }
}
