namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Named colour catalogue. Every property builds a new GeoColor on each read rather than
    /// handing out a shared instance. Changing a returned colour therefore never alters what later
    /// reads of the same name return. Comparing two reads by reference will not find them to be the
    /// same object.
    /// </summary>
    public class GeoColors
    {
        /// <summary>Gets a fully transparent GeoColor.</summary>
        ///
        /// <returns>A GeoColor whose alpha value is zero.</returns>
        ///
        public static GeoColor Transparent
        {
            get
            {
                // The colour channels are set to 255 rather than 0, so anything that reads only
                // the red, green and blue values of this colour sees white. Only the fourth
                // argument of zero makes it invisible.
                return new GeoColor(255, 255, 255, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF0F8FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF0F8FF.</returns>
        ///
        public static GeoColor AliceBlue
        {
            get
            {
                // Arguments are given in red, green, blue order, matching the hex in the summary.
                // For example, 240, 248, 255 is F0, F8, FF, which gives #FFF0F8FF. When adding or
                // editing an entry, convert each pair of hex digits after the leading FF in the
                // same order.
                return new GeoColor(240, 248, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFAEBD7.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFAEBD7.</returns>
        ///
        public static GeoColor AntiqueWhite
        {
            get
            {
                return new GeoColor(250, 235, 215);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00FFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00FFFF.</returns>
        ///
        public static GeoColor Aqua
        {
            get
            {
                // Aqua and Cyan are built from the same three values, 0, 255, 255. Editing one
                // does not change the other, so keep them in step if they are meant to stay equal.
                return new GeoColor(0, 255, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF7FFFD4.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF7FFFD4.</returns>
        ///
        public static GeoColor Aquamarine
        {
            get
            {
                return new GeoColor(127, 255, 212);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF0FFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF0FFFF.</returns>
        ///
        public static GeoColor Azure
        {
            get
            {
                return new GeoColor(240, 255, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF5F5DC.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF5F5DC.</returns>
        ///
        public static GeoColor Beige
        {
            get
            {
                return new GeoColor(245, 245, 220);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFE4C4.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFE4C4.</returns>
        ///
        public static GeoColor Bisque
        {
            get
            {
                return new GeoColor(255, 228, 196);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF000000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF000000.</returns>
        ///
        public static GeoColor Black
        {
            get
            {
                return new GeoColor(0, 0, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFEBCD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFEBCD.</returns>
        ///
        public static GeoColor BlanchedAlmond
        {
            get
            {
                return new GeoColor(255, 235, 205);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF0000FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF0000FF.</returns>
        ///
        public static GeoColor Blue
        {
            get
            {
                return new GeoColor(0, 0, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF8A2BE2.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF8A2BE2.</returns>
        ///
        public static GeoColor BlueViolet
        {
            get
            {
                return new GeoColor(138, 43, 226);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFA52A2A.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFA52A2A.</returns>
        ///
        public static GeoColor Brown
        {
            get
            {
                return new GeoColor(165, 42, 42);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDEB887.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDEB887.</returns>
        ///
        public static GeoColor BurlyWood
        {
            get
            {
                return new GeoColor(222, 184, 135);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF5F9EA0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF5F9EA0.</returns>
        ///
        public static GeoColor CadetBlue
        {
            get
            {
                return new GeoColor(95, 158, 160);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF7FFF00.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF7FFF00.</returns>
        ///
        public static GeoColor Chartreuse
        {
            get
            {
                return new GeoColor(127, 255, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFD2691E.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFD2691E.</returns>
        ///
        public static GeoColor Chocolate
        {
            get
            {
                return new GeoColor(210, 105, 30);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF7F50.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF7F50.</returns>
        ///
        public static GeoColor Coral
        {
            get
            {
                return new GeoColor(255, 127, 80);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF6495ED.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF6495ED.</returns>
        ///
        public static GeoColor CornflowerBlue
        {
            get
            {
                return new GeoColor(100, 149, 237);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFF8DC.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFF8DC.</returns>
        ///
        public static GeoColor Cornsilk
        {
            get
            {
                return new GeoColor(255, 248, 220);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDC143C.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDC143C.</returns>
        ///
        public static GeoColor Crimson
        {
            get
            {
                return new GeoColor(220, 20, 60);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00FFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00FFFF.</returns>
        ///
        public static GeoColor Cyan
        {
            get
            {
                // Same values as Aqua. The two names are separate entries that only happen to
                // match.
                return new GeoColor(0, 255, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00008B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00008B.</returns>
        ///
        public static GeoColor DarkBlue
        {
            get
            {
                return new GeoColor(0, 0, 139);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF008B8B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF008B8B.</returns>
        ///
        public static GeoColor DarkCyan
        {
            get
            {
                return new GeoColor(0, 139, 139);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFB8860B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFB8860B.</returns>
        ///
        public static GeoColor DarkGoldenrod
        {
            get
            {
                return new GeoColor(184, 134, 11);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFA9A9A9.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFA9A9A9.</returns>
        ///
        public static GeoColor DarkGray
        {
            get
            {
                // DarkGray uses 169 per channel, which is lighter than Gray's 128. The names do
                // not order the greys by brightness, so choose a grey by its value.
                return new GeoColor(169, 169, 169);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF006400.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF006400.</returns>
        ///
        public static GeoColor DarkGreen
        {
            get
            {
                return new GeoColor(0, 100, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFBDB76B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFBDB76B.</returns>
        ///
        public static GeoColor DarkKhaki
        {
            get
            {
                return new GeoColor(189, 183, 107);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF8B008B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF8B008B.</returns>
        ///
        public static GeoColor DarkMagenta
        {
            get
            {
                return new GeoColor(139, 0, 139);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF556B2F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF556B2F.</returns>
        ///
        public static GeoColor DarkOliveGreen
        {
            get
            {
                return new GeoColor(85, 107, 47);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF8C00.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF8C00.</returns>
        ///
        public static GeoColor DarkOrange
        {
            get
            {
                return new GeoColor(255, 140, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF9932CC.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF9932CC.</returns>
        ///
        public static GeoColor DarkOrchid
        {
            get
            {
                return new GeoColor(153, 50, 204);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF8B0000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF8B0000.</returns>
        ///
        public static GeoColor DarkRed
        {
            get
            {
                return new GeoColor(139, 0, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFE9967A.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFE9967A.</returns>
        ///
        public static GeoColor DarkSalmon
        {
            get
            {
                return new GeoColor(233, 150, 122);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF8FBC8B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF8FBC8B.</returns>
        ///
        public static GeoColor DarkSeaGreen
        {
            get
            {
                return new GeoColor(143, 188, 139);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF483D8B.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF483D8B.</returns>
        ///
        public static GeoColor DarkSlateBlue
        {
            get
            {
                return new GeoColor(72, 61, 139);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF2F4F4F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF2F4F4F.</returns>
        ///
        public static GeoColor DarkSlateGray
        {
            get
            {
                return new GeoColor(47, 79, 79);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00CED1.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00CED1.</returns>
        ///
        public static GeoColor DarkTurquoise
        {
            get
            {
                return new GeoColor(0, 206, 209);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF9400D3.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF9400D3.</returns>
        ///
        public static GeoColor DarkViolet
        {
            get
            {
                return new GeoColor(148, 0, 211);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF1493.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF1493.</returns>
        ///
        public static GeoColor DeepPink
        {
            get
            {
                return new GeoColor(255, 20, 147);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00BFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00BFFF.</returns>
        ///
        public static GeoColor DeepSkyBlue
        {
            get
            {
                return new GeoColor(0, 191, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF696969.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF696969.</returns>
        ///
        public static GeoColor DimGray
        {
            get
            {
                return new GeoColor(105, 105, 105);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF1E90FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF1E90FF.</returns>
        ///
        public static GeoColor DodgerBlue
        {
            get
            {
                return new GeoColor(30, 144, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFB22222.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFB22222.</returns>
        ///
        public static GeoColor Firebrick
        {
            get
            {
                return new GeoColor(178, 34, 34);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFAF0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFAF0.</returns>
        ///
        public static GeoColor FloralWhite
        {
            get
            {
                return new GeoColor(255, 250, 240);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF228B22.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF228B22.</returns>
        ///
        public static GeoColor ForestGreen
        {
            get
            {
                return new GeoColor(34, 139, 34);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF00FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF00FF.</returns>
        ///
        public static GeoColor Fuchsia
        {
            get
            {
                // Fuchsia and Magenta are built from the same three values, 255, 0, 255. Each has
                // its own entry, so an edit to one leaves the other unchanged.
                return new GeoColor(255, 0, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDCDCDC.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDCDCDC.</returns>
        ///
        public static GeoColor Gainsboro
        {
            get
            {
                return new GeoColor(220, 220, 220);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF8F8FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF8F8FF.</returns>
        ///
        public static GeoColor GhostWhite
        {
            get
            {
                return new GeoColor(248, 248, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFD700.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFD700.</returns>
        ///
        public static GeoColor Gold
        {
            get
            {
                return new GeoColor(255, 215, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDAA520.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDAA520.</returns>
        ///
        public static GeoColor Goldenrod
        {
            get
            {
                return new GeoColor(218, 165, 32);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF808080.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF808080.</returns>
        ///
        public static GeoColor Gray
        {
            get
            {
                // Gray is 128 per channel, which is darker than DarkGray's 169.
                return new GeoColor(128, 128, 128);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF008000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF008000.</returns>
        ///
        public static GeoColor Green
        {
            get
            {
                // Green is 0, 128, 0, or half intensity. The full-intensity green, 0, 255, 0, is
                // the entry named Lime.
                return new GeoColor(0, 128, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFADFF2F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFADFF2F.</returns>
        ///
        public static GeoColor GreenYellow
        {
            get
            {
                return new GeoColor(173, 255, 47);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF0FFF0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF0FFF0.</returns>
        ///
        public static GeoColor Honeydew
        {
            get
            {
                return new GeoColor(240, 255, 240);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF69B4.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF69B4.</returns>
        ///
        public static GeoColor HotPink
        {
            get
            {
                return new GeoColor(255, 105, 180);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFCD5C5C.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFCD5C5C.</returns>
        ///
        public static GeoColor IndianRed
        {
            get
            {
                return new GeoColor(205, 92, 92);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF4B0082.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF4B0082.</returns>
        ///
        public static GeoColor Indigo
        {
            get
            {
                return new GeoColor(75, 0, 130);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFFF0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFFF0.</returns>
        ///
        public static GeoColor Ivory
        {
            get
            {
                return new GeoColor(255, 255, 240);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF0E68C.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF0E68C.</returns>
        ///
        public static GeoColor Khaki
        {
            get
            {
                return new GeoColor(240, 230, 140);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFE6E6FA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFE6E6FA.</returns>
        ///
        public static GeoColor Lavender
        {
            get
            {
                return new GeoColor(230, 230, 250);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFF0F5.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFF0F5.</returns>
        ///
        public static GeoColor LavenderBlush
        {
            get
            {
                return new GeoColor(255, 240, 245);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF7CFC00.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF7CFC00.</returns>
        ///
        public static GeoColor LawnGreen
        {
            get
            {
                return new GeoColor(124, 252, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFACD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFACD.</returns>
        ///
        public static GeoColor LemonChiffon
        {
            get
            {
                return new GeoColor(255, 250, 205);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFADD8E6.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFADD8E6.</returns>
        ///
        public static GeoColor LightBlue
        {
            get
            {
                return new GeoColor(173, 216, 230);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF08080.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF08080.</returns>
        ///
        public static GeoColor LightCoral
        {
            get
            {
                return new GeoColor(240, 128, 128);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFE0FFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFE0FFFF.</returns>
        ///
        public static GeoColor LightCyan
        {
            get
            {
                return new GeoColor(224, 255, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFAFAD2.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFAFAD2.</returns>
        ///
        public static GeoColor LightGoldenrodYellow
        {
            get
            {
                return new GeoColor(250, 250, 210);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF90EE90.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF90EE90.</returns>
        ///
        public static GeoColor LightGreen
        {
            get
            {
                return new GeoColor(144, 238, 144);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFD3D3D3.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFD3D3D3.</returns>
        ///
        public static GeoColor LightGray
        {
            get
            {
                return new GeoColor(211, 211, 211);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFB6C1.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFB6C1.</returns>
        ///
        public static GeoColor LightPink
        {
            get
            {
                return new GeoColor(255, 182, 193);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFA07A.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFA07A.</returns>
        ///
        public static GeoColor LightSalmon
        {
            get
            {
                return new GeoColor(255, 160, 122);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF20B2AA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF20B2AA.</returns>
        ///
        public static GeoColor LightSeaGreen
        {
            get
            {
                return new GeoColor(32, 178, 170);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF87CEFA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF87CEFA.</returns>
        ///
        public static GeoColor LightSkyBlue
        {
            get
            {
                return new GeoColor(135, 206, 250);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF778899.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF778899.</returns>
        ///
        public static GeoColor LightSlateGray
        {
            get
            {
                return new GeoColor(119, 136, 153);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFB0C4DE.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFB0C4DE.</returns>
        ///
        public static GeoColor LightSteelBlue
        {
            get
            {
                return new GeoColor(176, 196, 222);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFFE0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFFE0.</returns>
        ///
        public static GeoColor LightYellow
        {
            get
            {
                return new GeoColor(255, 255, 224);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00FF00.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00FF00.</returns>
        ///
        public static GeoColor Lime
        {
            get
            {
                // Lime is the full-intensity green channel, 255. The entry named Green is only
                // 128.
                return new GeoColor(0, 255, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF32CD32.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF32CD32.</returns>
        ///
        public static GeoColor LimeGreen
        {
            get
            {
                return new GeoColor(50, 205, 50);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFAF0E6.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFAF0E6.</returns>
        ///
        public static GeoColor Linen
        {
            get
            {
                return new GeoColor(250, 240, 230);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF00FF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF00FF.</returns>
        ///
        public static GeoColor Magenta
        {
            get
            {
                // Same values as Fuchsia.
                return new GeoColor(255, 0, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF800000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF800000.</returns>
        ///
        public static GeoColor Maroon
        {
            get
            {
                return new GeoColor(128, 0, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF66CDAA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF66CDAA.</returns>
        ///
        public static GeoColor MediumAquamarine
        {
            get
            {
                return new GeoColor(102, 205, 170);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF0000CD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF0000CD.</returns>
        ///
        public static GeoColor MediumBlue
        {
            get
            {
                return new GeoColor(0, 0, 205);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFBA55D3.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFBA55D3.</returns>
        ///
        public static GeoColor MediumOrchid
        {
            get
            {
                return new GeoColor(186, 85, 211);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF9370DB.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF9370DB.</returns>
        ///
        public static GeoColor MediumPurple
        {
            get
            {
                return new GeoColor(147, 112, 219);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF3CB371.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF3CB371.</returns>
        ///
        public static GeoColor MediumSeaGreen
        {
            get
            {
                return new GeoColor(60, 179, 113);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF7B68EE.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF7B68EE.</returns>
        ///
        public static GeoColor MediumSlateBlue
        {
            get
            {
                return new GeoColor(123, 104, 238);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00FA9A.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00FA9A.</returns>
        ///
        public static GeoColor MediumSpringGreen
        {
            get
            {
                return new GeoColor(0, 250, 154);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF48D1CC.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF48D1CC.</returns>
        ///
        public static GeoColor MediumTurquoise
        {
            get
            {
                return new GeoColor(72, 209, 204);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFC71585.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFC71585.</returns>
        ///
        public static GeoColor MediumVioletRed
        {
            get
            {
                return new GeoColor(199, 21, 133);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF191970.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF191970.</returns>
        ///
        public static GeoColor MidnightBlue
        {
            get
            {
                return new GeoColor(25, 25, 112);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF5FFFA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF5FFFA.</returns>
        ///
        public static GeoColor MintCream
        {
            get
            {
                return new GeoColor(245, 255, 250);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFE4E1.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFE4E1.</returns>
        ///
        public static GeoColor MistyRose
        {
            get
            {
                return new GeoColor(255, 228, 225);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFE4B5.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFE4B5.</returns>
        ///
        public static GeoColor Moccasin
        {
            get
            {
                return new GeoColor(255, 228, 181);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFDEAD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFDEAD.</returns>
        ///
        public static GeoColor NavajoWhite
        {
            get
            {
                return new GeoColor(255, 222, 173);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF000080.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF000080.</returns>
        ///
        public static GeoColor Navy
        {
            get
            {
                return new GeoColor(0, 0, 128);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFDF5E6.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFDF5E6.</returns>
        ///
        public static GeoColor OldLace
        {
            get
            {
                return new GeoColor(253, 245, 230);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF808000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF808000.</returns>
        ///
        public static GeoColor Olive
        {
            get
            {
                return new GeoColor(128, 128, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF6B8E23.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF6B8E23.</returns>
        ///
        public static GeoColor OliveDrab
        {
            get
            {
                return new GeoColor(107, 142, 35);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFA500.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFA500.</returns>
        ///
        public static GeoColor Orange
        {
            get
            {
                return new GeoColor(255, 165, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF4500.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF4500.</returns>
        ///
        public static GeoColor OrangeRed
        {
            get
            {
                return new GeoColor(255, 69, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDA70D6.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDA70D6.</returns>
        ///
        public static GeoColor Orchid
        {
            get
            {
                return new GeoColor(218, 112, 214);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFEEE8AA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFEEE8AA.</returns>
        ///
        public static GeoColor PaleGoldenrod
        {
            get
            {
                return new GeoColor(238, 232, 170);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF98FB98.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF98FB98.</returns>
        ///
        public static GeoColor PaleGreen
        {
            get
            {
                return new GeoColor(152, 251, 152);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFAFEEEE.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFAFEEEE.</returns>
        ///
        public static GeoColor PaleTurquoise
        {
            get
            {
                return new GeoColor(175, 238, 238);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDB7093.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDB7093.</returns>
        ///
        public static GeoColor PaleVioletRed
        {
            get
            {
                return new GeoColor(219, 112, 147);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFEFD5.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFEFD5.</returns>
        ///
        public static GeoColor PapayaWhip
        {
            get
            {
                return new GeoColor(255, 239, 213);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFDAB9.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFDAB9.</returns>
        ///
        public static GeoColor PeachPuff
        {
            get
            {
                return new GeoColor(255, 218, 185);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFCD853F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFCD853F.</returns>
        ///
        public static GeoColor Peru
        {
            get
            {
                return new GeoColor(205, 133, 63);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFC0CB.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFC0CB.</returns>
        ///
        public static GeoColor Pink
        {
            get
            {
                return new GeoColor(255, 192, 203);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFDDA0DD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFDDA0DD.</returns>
        ///
        public static GeoColor Plum
        {
            get
            {
                return new GeoColor(221, 160, 221);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFB0E0E6.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFB0E0E6.</returns>
        ///
        public static GeoColor PowderBlue
        {
            get
            {
                return new GeoColor(176, 224, 230);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF800080.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF800080.</returns>
        ///
        public static GeoColor Purple
        {
            get
            {
                return new GeoColor(128, 0, 128);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF0000.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF0000.</returns>
        ///
        public static GeoColor Red
        {
            get
            {
                return new GeoColor(255, 0, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFBC8F8F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFBC8F8F.</returns>
        ///
        public static GeoColor RosyBrown
        {
            get
            {
                return new GeoColor(188, 143, 143);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF4169E1.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF4169E1.</returns>
        ///
        public static GeoColor RoyalBlue
        {
            get
            {
                return new GeoColor(65, 105, 225);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF8B4513.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF8B4513.</returns>
        ///
        public static GeoColor SaddleBrown
        {
            get
            {
                return new GeoColor(139, 69, 19);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFA8072.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFA8072.</returns>
        ///
        public static GeoColor Salmon
        {
            get
            {
                return new GeoColor(250, 128, 114);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF4A460.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF4A460.</returns>
        ///
        public static GeoColor SandyBrown
        {
            get
            {
                return new GeoColor(244, 164, 96);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF2E8B57.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF2E8B57.</returns>
        ///
        public static GeoColor SeaGreen
        {
            get
            {
                return new GeoColor(46, 139, 87);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFF5EE.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFF5EE.</returns>
        ///
        public static GeoColor SeaShell
        {
            get
            {
                return new GeoColor(255, 245, 238);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFA0522D.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFA0522D.</returns>
        ///
        public static GeoColor Sienna
        {
            get
            {
                return new GeoColor(160, 82, 45);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFC0C0C0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFC0C0C0.</returns>
        ///
        public static GeoColor Silver
        {
            get
            {
                return new GeoColor(192, 192, 192);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF87CEEB.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF87CEEB.</returns>
        ///
        public static GeoColor SkyBlue
        {
            get
            {
                return new GeoColor(135, 206, 235);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF6A5ACD.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF6A5ACD.</returns>
        ///
        public static GeoColor SlateBlue
        {
            get
            {
                return new GeoColor(106, 90, 205);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF708090.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF708090.</returns>
        ///
        public static GeoColor SlateGray
        {
            get
            {
                return new GeoColor(112, 128, 144);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFAFA.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFAFA.</returns>
        ///
        public static GeoColor Snow
        {
            get
            {
                return new GeoColor(255, 250, 250);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF00FF7F.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF00FF7F.</returns>
        ///
        public static GeoColor SpringGreen
        {
            get
            {
                return new GeoColor(0, 255, 127);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF4682B4.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF4682B4.</returns>
        ///
        public static GeoColor SteelBlue
        {
            get
            {
                return new GeoColor(70, 130, 180);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFD2B48C.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFD2B48C.</returns>
        ///
        public static GeoColor Tan
        {
            get
            {
                return new GeoColor(210, 180, 140);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF008080.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF008080.</returns>
        ///
        public static GeoColor Teal
        {
            get
            {
                return new GeoColor(0, 128, 128);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFD8BFD8.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFD8BFD8.</returns>
        ///
        public static GeoColor Thistle
        {
            get
            {
                return new GeoColor(216, 191, 216);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFF6347.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFF6347.</returns>
        ///
        public static GeoColor Tomato
        {
            get
            {
                return new GeoColor(255, 99, 71);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF40E0D0.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF40E0D0.</returns>
        ///
        public static GeoColor Turquoise
        {
            get
            {
                return new GeoColor(64, 224, 208);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFEE82EE.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFEE82EE.</returns>
        ///
        public static GeoColor Violet
        {
            get
            {
                return new GeoColor(238, 130, 238);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF5DEB3.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF5DEB3.</returns>
        ///
        public static GeoColor Wheat
        {
            get
            {
                return new GeoColor(245, 222, 179);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFFFF.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFFFF.</returns>
        ///
        public static GeoColor White
        {
            get
            {
                // White is 255 on all three channels. Transparent shares these channel values and
                // differs only by its zero alpha.
                return new GeoColor(255, 255, 255);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFF5F5F5.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFF5F5F5.</returns>
        ///
        public static GeoColor WhiteSmoke
        {
            get
            {
                return new GeoColor(245, 245, 245);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FFFFFF00.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FFFFFF00.</returns>
        ///
        public static GeoColor Yellow
        {
            get
            {
                return new GeoColor(255, 255, 0);
            }
        }

        /// <summary>Gets a GeoColor that has an ARGB value of #FF9ACD32.</summary>
        ///
        /// <returns>A GeoColor that has an ARGB value of #FF9ACD32.</returns>
        ///
        public static GeoColor YellowGreen
        {
            get
            {
                return new GeoColor(154, 205, 50);
            }
        }
    }
}
