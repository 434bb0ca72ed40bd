/*
 * The codes start at one, so default(InkSet), which is zero, matches no member.
 */
namespace NorvoTix.MapKit.Layers
{
    enum InkSet
    {
        CMYK = 1,	/* !MULTIINK */
        MULTIINK = 2,	/* MULTIINK */
    }
}
