/*
 * Whitespace term in a CSS term sequence; it renders as one space.
 */
namespace NorvoTix.MapKit.Symbologies
{
    internal class CssWhitespace : CssTerm
    {
        public override string ToString()
        {
            return " ";
        }
    }
}
