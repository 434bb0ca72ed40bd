/*
 * Internal comparison codes with explicit values zero, one and two.
 */
namespace NorvoTix.MapKit.Layers
{
    enum CSVCompareCriteria
    {
        ExactString=0,
        ApproxString=1,
        Integer=2
    }
}
