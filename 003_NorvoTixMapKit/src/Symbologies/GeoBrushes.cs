/*
 * Supplies ready-made solid brushes as read-only static properties of one static class. Every
 * getter takes no input and does the same two steps: it builds a GeoColor from literal component
 * values, wraps that color in a new GeoSolidBrush, and returns it. No field holds a brush, so
 * nothing is cached or shared between reads, and no property needs setup or a call order before it
 * is read. Each getter carries the NoInlining attribute from the System.Runtime.CompilerServices
 * namespace imported here, which stops the JIT from folding the getter's body into its callers.
 */
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Because the class holds no fields, there is no static state to initialize and nothing to
    /// lock, so readers on different threads each get their own freshly built brush. As a static
    /// class it cannot be instantiated or derived from, so callers can only write GeoBrushes.Name.
    /// A new color is added as another getter in the same two-step shape.
    /// </summary>
    public static class GeoBrushes
    {
        /// <summary>
        /// Transparent brush
        /// </summary>
        public static GeoSolidBrush Transparent
        {
            // This is the only getter that passes four values to GeoColor. Its first three values,
            // 255, 255 and 255, are the same as White's, so the two differ only in the fourth
            // value, which is 0 here. Every other getter uses the three-value constructor and
            // leaves the fourth component to that constructor. NoInlining keeps each getter a real
            // call frame, even though the body is just two constructor calls.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 255, 0)); }
        }

        /// <summary>
        /// AliceBlue brush
        /// </summary>
        public static GeoSolidBrush AliceBlue
        {
            // Differs from Azure (240, 255, 255) only in the second value: 248 here, 255 there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 248, 255)); }
        }

        /// <summary>
        /// AntiqueWhite brush
        /// </summary>
        public static GeoSolidBrush AntiqueWhite
        {
            // Shares its first value, 250, with Linen, but its next two values, 235 and 215, are
            // below Linen's 240 and 230.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 235, 215)); }
        }

        /// <summary>
        /// Aqua brush
        /// </summary>
        public static GeoSolidBrush Aqua
        {
            // Uses the same values as Cyan, 0, 255 and 255. The two getters are separate, so
            // changing one literal leaves the other brush unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 255)); }
        }

        /// <summary>
        /// Aquamarine brush
        /// </summary>
        public static GeoSolidBrush Aquamarine
        {
            // Starts with the same 127 and 255 as Chartreuse. Only the third value differs: 212
            // here, 0 there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(127, 255, 212)); }
        }

        /// <summary>
        /// Azure brush
        /// </summary>
        public static GeoSolidBrush Azure
        {
            // Reversing 240, 255, 255 gives Ivory's 255, 255, 240, so keep both in mind when
            // editing either one.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 255, 255)); }
        }

        /// <summary>
        /// Beige brush
        /// </summary>
        public static GeoSolidBrush Beige
        {
            // Matches WhiteSmoke in its first two values, 245 and 245. The third value is 220,
            // against WhiteSmoke's 245.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 245, 220)); }
        }

        /// <summary>
        /// Bisque brush
        /// </summary>
        public static GeoSolidBrush Bisque
        {
            // One of three getters that start with 255 and 228. The third value tells them apart:
            // Moccasin 181, Bisque 196, MistyRose 225.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 196)); }
        }

        /// <summary>
        /// Black brush
        /// </summary>
        public static GeoSolidBrush Black
        {
            // All three values are 0, the low end of the range these getters use. White holds the
            // high end at 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 0)); }
        }

        /// <summary>
        /// Blanched almond brush
        /// </summary>
        public static GeoSolidBrush BlanchedAlmond
        {
            // Its second value, 235, equals AntiqueWhite's second value, but its first value is
            // 255 rather than 250.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 235, 205)); }
        }

        /// <summary>
        /// Blue brush
        /// </summary>
        public static GeoSolidBrush Blue
        {
            // Puts 255 only in the third position. Red and Lime do the same in the first and
            // second positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 255)); }
        }

        /// <summary>
        /// BlueViolet brush
        /// </summary>
        public static GeoSolidBrush BlueViolet
        {
            // The third value, 226, is well above the first (138) and the second (43).
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(138, 43, 226)); }
        }

        /// <summary>
        /// Brown brush
        /// </summary>
        public static GeoSolidBrush Brown
        {
            // Repeats 42 in the last two positions. Firebrick follows the same pattern with 34,
            // after a higher first value of 178 against 165 here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(165, 42, 42)); }
        }

        /// <summary>
        /// BurlyWood brush
        /// </summary>
        public static GeoSolidBrush BurlyWood
        {
            // Close to Tan's 210, 180, 140. The values differ by 12, 4 and 5 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(222, 184, 135)); }
        }

        /// <summary>
        /// CadetBlue brush
        /// </summary>
        public static GeoSolidBrush CadetBlue
        {
            // The second and third values, 158 and 160, are only 2 apart. The first value is
            // lower, at 95.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(95, 158, 160)); }
        }

        /// <summary>
        /// Chartreuse brush
        /// </summary>
        public static GeoSolidBrush Chartreuse
        {
            // Each of the first two values is 3 above LawnGreen's 124 and 252. Both brushes end in
            // 0.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(127, 255, 0)); }
        }

        /// <summary>
        /// Chocolate brush
        /// </summary>
        public static GeoSolidBrush Chocolate
        {
            // Shares its first value, 210, with Tan. The lower 105 and 30 after it set the two
            // apart.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(210, 105, 30)); }
        }

        /// <summary>
        /// Coral brush
        /// </summary>
        public static GeoSolidBrush Coral
        {
            // Against Tomato's 255, 99, 71, the second and third values here are higher by 28 and
            // 9.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 127, 80)); }
        }

        /// <summary>
        /// CornflowerBlue brush
        /// </summary>
        public static GeoSolidBrush CornflowerBlue
        {
            // The second value, 149, is 5 above DodgerBlue's 144. The first and third values
            // differ more.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(100, 149, 237)); }
        }

        /// <summary>
        /// Cornsilk brush
        /// </summary>
        public static GeoSolidBrush Cornsilk
        {
            // The third value, 220, matches Beige's third value. The first two, 255 and 248, are
            // above Beige's 245 and 245.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 248, 220)); }
        }

        /// <summary>
        /// Crimson brush
        /// </summary>
        public static GeoSolidBrush Crimson
        {
            // Shares the second value, 20, with DeepPink. The first value (220 against 255) and
            // the third (60 against 147) differ.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(220, 20, 60)); }
        }

        /// <summary>
        /// Cyan brush
        /// </summary>
        public static GeoSolidBrush Cyan
        {
            // Same values as Aqua. Every read of either name builds its own brush, so the two
            // match only in color values.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 255)); }
        }

        /// <summary>
        /// DarkBlue brush
        /// </summary>
        public static GeoSolidBrush DarkBlue
        {
            // Uses 139 where Blue uses 255. DarkRed, DarkCyan and DarkMagenta put the same 139 in
            // their own positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 139)); }
        }

        /// <summary>
        /// DarkCyan brush
        /// </summary>
        public static GeoSolidBrush DarkCyan
        {
            // Has 139 in the last two positions, the same pattern Aqua and Cyan use with 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 139, 139)); }
        }

        /// <summary>
        /// DarkGoldenrod brush
        /// </summary>
        public static GeoSolidBrush DarkGoldenrod
        {
            // Each value is below Goldenrod's 218, 165, 32, by 34, 31 and 21 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(184, 134, 11)); }
        }

        /// <summary>
        /// DarkGray brush
        /// </summary>
        public static GeoSolidBrush DarkGray
        {
            // All three values are 169, above Gray's 128, so sorting the grays by name does not
            // sort them by value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(169, 169, 169)); }
        }

        /// <summary>
        /// DarkGreen brush
        /// </summary>
        public static GeoSolidBrush DarkGreen
        {
            // Has 100 in the middle, below Green's 128 there. Both brushes have 0 elsewhere.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 100, 0)); }
        }

        /// <summary>
        /// DarkKhaki brush
        /// </summary>
        public static GeoSolidBrush DarkKhaki
        {
            // Each value is below Khaki's 240, 230, 140, by 51, 47 and 33 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(189, 183, 107)); }
        }

        /// <summary>
        /// DarkMagenta brush
        /// </summary>
        public static GeoSolidBrush DarkMagenta
        {
            // The first and third values match at 139, the same shape Fuchsia and Magenta have at
            // 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 0, 139)); }
        }

        /// <summary>
        /// DarkOliveGreen brush
        /// </summary>
        public static GeoSolidBrush DarkOliveGreen
        {
            // The middle value, 107, is the largest, between 85 and 47. The same 107 is
            // OliveDrab's first value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(85, 107, 47)); }
        }

        /// <summary>
        /// DarkOrange brush
        /// </summary>
        public static GeoSolidBrush DarkOrange
        {
            // Differs from Orange only in the middle value, 140 against 165. Gold sits above both
            // at 215, with the same 255 and 0 around it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 140, 0)); }
        }

        /// <summary>
        /// DarkOrchid brush
        /// </summary>
        public static GeoSolidBrush DarkOrchid
        {
            // The third value, 204, is 7 below MediumOrchid's 211. The first two, 153 and 50, are
            // below MediumOrchid's 186 and 85.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(153, 50, 204)); }
        }

        /// <summary>
        /// DarkRed brush
        /// </summary>
        public static GeoSolidBrush DarkRed
        {
            // Differs from Red's 255, 0, 0 only in the first value, 139, which is 11 above
            // Maroon's 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 0, 0)); }
        }

        /// <summary>
        /// DarkSalmon brush
        /// </summary>
        public static GeoSolidBrush DarkSalmon
        {
            // Shares its third value, 122, with LightSalmon. The first two, 233 and 150, are below
            // LightSalmon's 255 and 160.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(233, 150, 122)); }
        }

        /// <summary>
        /// DarkSeaGreen brush
        /// </summary>
        public static GeoSolidBrush DarkSeaGreen
        {
            // Its first two values, 143 and 188, appear swapped at the start of RosyBrown's 188,
            // 143, 143.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(143, 188, 139)); }
        }

        /// <summary>
        /// DarkSlateBlue brush
        /// </summary>
        public static GeoSolidBrush DarkSlateBlue
        {
            // Each value is below SlateBlue's 106, 90, 205, by 34, 29 and 66 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(72, 61, 139)); }
        }

        /// <summary>
        /// DarkSlateGray brush
        /// </summary>
        public static GeoSolidBrush DarkSlateGray
        {
            // Repeats 79 in the last two positions after 47. These are the lowest values of the
            // three slate-gray getters.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(47, 79, 79)); }
        }

        /// <summary>
        /// DarkTurquoise brush
        /// </summary>
        public static GeoSolidBrush DarkTurquoise
        {
            // Starts at 0 like DeepSkyBlue. Its last two values, 206 and 209, are only 3 apart.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 206, 209)); }
        }

        /// <summary>
        /// DarkViolet brush
        /// </summary>
        public static GeoSolidBrush DarkViolet
        {
            // Shares its third value, 211, with MediumOrchid, and its middle 0 with Indigo.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(148, 0, 211)); }
        }

        /// <summary>
        /// DeepPink brush
        /// </summary>
        public static GeoSolidBrush DeepPink
        {
            // Starts with 255 like HotPink, but its second value, 20, is far below HotPink's 105.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 20, 147)); }
        }

        /// <summary>
        /// DeepSkyBlue brush
        /// </summary>
        public static GeoSolidBrush DeepSkyBlue
        {
            // Ends at 255 like DodgerBlue. Its first two values are 0 and 191 here, against 30 and
            // 144 there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 191, 255)); }
        }

        /// <summary>
        /// DimGray brush
        /// </summary>
        public static GeoSolidBrush DimGray
        {
            // 105 in every position, the lowest equal-valued gray after Black and 23 below Gray's
            // 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(105, 105, 105)); }
        }

        /// <summary>
        /// DodgerBlue brush
        /// </summary>
        public static GeoSolidBrush DodgerBlue
        {
            // Keeps 255 in the third position as Blue does, with 30 and 144 in the first two.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(30, 144, 255)); }
        }

        /// <summary>
        /// Firebrick brush
        /// </summary>
        public static GeoSolidBrush Firebrick
        {
            // Repeats 34 in the last two positions. ForestGreen puts the same 34 in its first and
            // last positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(178, 34, 34)); }
        }

        /// <summary>
        /// FloralWhite brush
        /// </summary>
        public static GeoSolidBrush FloralWhite
        {
            // Starts with 255 and 250 like Snow and LemonChiffon. Its third value, 240, falls
            // between their 250 and 205.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 240)); }
        }

        /// <summary>
        /// ForestGreen brush
        /// </summary>
        public static GeoSolidBrush ForestGreen
        {
            // The middle value, 139, is the same number the Dark-named primary colors use.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(34, 139, 34)); }
        }

        /// <summary>
        /// Fuchsia brush
        /// </summary>
        public static GeoSolidBrush Fuchsia
        {
            // Same values as Magenta. Changing one literal here leaves the Magenta getter
            // unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 255)); }
        }

        /// <summary>
        /// Gainsboro brush
        /// </summary>
        public static GeoSolidBrush Gainsboro
        {
            // 220 in every position, between LightGray at 211 and WhiteSmoke at 245.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(220, 220, 220)); }
        }

        /// <summary>
        /// GhostWhite brush
        /// </summary>
        public static GeoSolidBrush GhostWhite
        {
            // Two equal values of 248 before a full 255. Lavender has the same shape at 230 and
            // 250.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(248, 248, 255)); }
        }

        /// <summary>
        /// Gold brush
        /// </summary>
        public static GeoSolidBrush Gold
        {
            // Starts with 255 and ends with 0. Only the middle value, 215, separates it from
            // Orange's 165 and DarkOrange's 140.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 215, 0)); }
        }

        /// <summary>
        /// Goldenrod brush
        /// </summary>
        public static GeoSolidBrush Goldenrod
        {
            // Shares its middle value, 165, with Orange. The first and third values, 218 and 32,
            // set it apart.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(218, 165, 32)); }
        }

        /// <summary>
        /// Gray brush
        /// </summary>
        public static GeoSolidBrush Gray
        {
            // 128 in all three positions. Green, Maroon, Navy, Olive, Purple and Teal each put the
            // same 128 in one or two positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 128, 128)); }
        }

        /// <summary>
        /// Green brush
        /// </summary>
        public static GeoSolidBrush Green
        {
            // Has 128 in the middle where Lime has 255, so these two names give very different
            // brushes.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 128, 0)); }
        }

        /// <summary>
        /// GreenYellow brush
        /// </summary>
        public static GeoSolidBrush GreenYellow
        {
            // Keeps 255 in the middle like Chartreuse, but has 173 first and 47 last, where
            // Chartreuse has 127 and 0.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(173, 255, 47)); }
        }

        /// <summary>
        /// Honeydew brush
        /// </summary>
        public static GeoSolidBrush Honeydew
        {
            // The first and third values match at 240, around a full 255. Azure differs only in
            // its third value, 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 255, 240)); }
        }

        /// <summary>
        /// HotPink brush
        /// </summary>
        public static GeoSolidBrush HotPink
        {
            // The third value, 180, is 13 below LightPink's 193.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 105, 180)); }
        }

        /// <summary>
        /// IndianRed brush
        /// </summary>
        public static GeoSolidBrush IndianRed
        {
            // Repeats 92 in the last two positions after 205, the same first value as Peru.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(205, 92, 92)); }
        }

        /// <summary>
        /// Indigo brush
        /// </summary>
        public static GeoSolidBrush Indigo
        {
            // Has 0 in the middle, with the third value, 130, above the first, 75.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(75, 0, 130)); }
        }

        /// <summary>
        /// Ivory brush
        /// </summary>
        public static GeoSolidBrush Ivory
        {
            // Azure's values in reverse order. LightYellow and LightCyan are reverses of each
            // other in the same way.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 240)); }
        }

        /// <summary>
        /// Khaki brush
        /// </summary>
        public static GeoSolidBrush Khaki
        {
            // Its first value, 240, is also Azure's and Honeydew's first value. Its third, 140, is
            // its lowest.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 230, 140)); }
        }

        /// <summary>
        /// Lavender brush
        /// </summary>
        public static GeoSolidBrush Lavender
        {
            // Two equal values of 230 before 250. GhostWhite has the same shape at higher values.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(230, 230, 250)); }
        }

        /// <summary>
        /// LavenderBlush brush
        /// </summary>
        public static GeoSolidBrush LavenderBlush
        {
            // Starts with 255, unlike Lavender's 230. Its middle value, 240, is its lowest.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 240, 245)); }
        }

        /// <summary>
        /// LawnGreen brush
        /// </summary>
        public static GeoSolidBrush LawnGreen
        {
            // Ends at 0 like Chartreuse and Lime. Its middle value, 252, is 3 below their 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(124, 252, 0)); }
        }

        /// <summary>
        /// LemonChiffon brush
        /// </summary>
        public static GeoSolidBrush LemonChiffon
        {
            // The third value, 205, is the lowest of the getters that start with 255 and 250.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 205)); }
        }

        /// <summary>
        /// LightBlue brush
        /// </summary>
        public static GeoSolidBrush LightBlue
        {
            // Shares its third value, 230, with PowderBlue. The first two values are 3 and 8 below
            // PowderBlue's.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(173, 216, 230)); }
        }

        /// <summary>
        /// LightCoral brush
        /// </summary>
        public static GeoSolidBrush LightCoral
        {
            // Repeats 128 in the last two positions. The first value, 240, is 10 below Salmon's
            // 250.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 128, 128)); }
        }

        /// <summary>
        /// LightCyan brush
        /// </summary>
        public static GeoSolidBrush LightCyan
        {
            // LightYellow's 255, 255, 224 in reverse order. Only the first value here is below
            // 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(224, 255, 255)); }
        }

        /// <summary>
        /// LightGoldenrodYellow brush
        /// </summary>
        public static GeoSolidBrush LightGoldenrodYellow
        {
            // Two equal values of 250 before 210. PaleGoldenrod is lower in every position.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 250, 210)); }
        }

        /// <summary>
        /// LightGreen brush
        /// </summary>
        public static GeoSolidBrush LightGreen
        {
            // The first and third values match at 144. PaleGreen keeps the same shape at 152
            // around 251.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(144, 238, 144)); }
        }

        /// <summary>
        /// LightGray brush
        /// </summary>
        public static GeoSolidBrush LightGray
        {
            // 211 in every position, between Silver at 192 and Gainsboro at 220.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(211, 211, 211)); }
        }

        /// <summary>
        /// LightPink brush
        /// </summary>
        public static GeoSolidBrush LightPink
        {
            // After the shared first 255, both values are 10 below Pink's, so the name alone does
            // not show which brush is lighter.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 182, 193)); }
        }

        /// <summary>
        /// LightSalmon brush
        /// </summary>
        public static GeoSolidBrush LightSalmon
        {
            // The first value is the full 255, above DarkSalmon's 233 and Salmon's 250.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 160, 122)); }
        }

        /// <summary>
        /// LightSeaGreen brush
        /// </summary>
        public static GeoSolidBrush LightSeaGreen
        {
            // The third value, 170, matches MediumAquamarine's third value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(32, 178, 170)); }
        }

        /// <summary>
        /// LightSkyBlue brush
        /// </summary>
        public static GeoSolidBrush LightSkyBlue
        {
            // Matches SkyBlue in the first two values, 135 and 206, and is 15 higher in the third.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(135, 206, 250)); }
        }

        /// <summary>
        /// LightSlateGray brush
        /// </summary>
        public static GeoSolidBrush LightSlateGray
        {
            // Each value is above SlateGray's 112, 128, 144, by 7, 8 and 9 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(119, 136, 153)); }
        }

        /// <summary>
        /// LightSteelBlue brush
        /// </summary>
        public static GeoSolidBrush LightSteelBlue
        {
            // Each value is above SteelBlue's 70, 130, 180.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(176, 196, 222)); }
        }

        /// <summary>
        /// LightYellow brush
        /// </summary>
        public static GeoSolidBrush LightYellow
        {
            // Keeps 255 in the first two positions and lowers the third to 224. Ivory lowers it
            // only to 240.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 224)); }
        }

        /// <summary>
        /// Lime brush
        /// </summary>
        public static GeoSolidBrush Lime
        {
            // Of Red, Lime and Blue, this is the one with 255 in the middle. Green is the name
            // that puts 128 there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 0)); }
        }

        /// <summary>
        /// LimeGreen brush
        /// </summary>
        public static GeoSolidBrush LimeGreen
        {
            // The first and third values match at 50, around 205. YellowGreen has the same 205 in
            // the middle.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(50, 205, 50)); }
        }

        /// <summary>
        /// Linen brush
        /// </summary>
        public static GeoSolidBrush Linen
        {
            // The first value, 250, matches AntiqueWhite's, and the third, 230, matches OldLace's.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 240, 230)); }
        }

        /// <summary>
        /// Magenta brush
        /// </summary>
        public static GeoSolidBrush Magenta
        {
            // Duplicates Fuchsia's values. Every read builds its own brush, so the two names never
            // hand out one object.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 255)); }
        }

        /// <summary>
        /// Maroon brush
        /// </summary>
        public static GeoSolidBrush Maroon
        {
            // Has 128 in the first position only. DarkRed puts 139 in the same place.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 0, 0)); }
        }

        /// <summary>
        /// MediumAquamarine brush
        /// </summary>
        public static GeoSolidBrush MediumAquamarine
        {
            // Shares its middle value, 205, with LimeGreen and YellowGreen, and its last value,
            // 170, with LightSeaGreen.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(102, 205, 170)); }
        }

        /// <summary>
        /// MediumBlue brush
        /// </summary>
        public static GeoSolidBrush MediumBlue
        {
            // Has 205 in the third position only, between DarkBlue's 139 and Blue's 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 205)); }
        }

        /// <summary>
        /// MediumOrchid brush
        /// </summary>
        public static GeoSolidBrush MediumOrchid
        {
            // The third value, 211, matches DarkViolet's. DarkOrchid's third value is 7 lower.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(186, 85, 211)); }
        }

        /// <summary>
        /// MediumPurple brush
        /// </summary>
        public static GeoSolidBrush MediumPurple
        {
            // PaleVioletRed's values in reverse: 147, 112, 219 against 219, 112, 147. The shared
            // middle 112 is also Orchid's.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(147, 112, 219)); }
        }

        /// <summary>
        /// MediumSeaGreen brush
        /// </summary>
        public static GeoSolidBrush MediumSeaGreen
        {
            // Each value is above SeaGreen's 46, 139, 87, by 14, 40 and 26 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(60, 179, 113)); }
        }

        /// <summary>
        /// MediumSlateBlue brush
        /// </summary>
        public static GeoSolidBrush MediumSlateBlue
        {
            // Each value is above SlateBlue's 106, 90, 205, by 17, 14 and 33 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(123, 104, 238)); }
        }

        /// <summary>
        /// MediumSpringGreen brush
        /// </summary>
        public static GeoSolidBrush MediumSpringGreen
        {
            // Differs from SpringGreen's 0, 255, 127 by 5 in the middle and 27 at the end.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 250, 154)); }
        }

        /// <summary>
        /// MediumTurquoise brush
        /// </summary>
        public static GeoSolidBrush MediumTurquoise
        {
            // The last two values, 209 and 204, are 5 apart. Turquoise has 224 and 208 in those
            // positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(72, 209, 204)); }
        }

        /// <summary>
        /// MediumVioletRed brush
        /// </summary>
        public static GeoSolidBrush MediumVioletRed
        {
            // The middle value, 21, is 1 above the 20 that Crimson and DeepPink use.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(199, 21, 133)); }
        }

        /// <summary>
        /// MidnightBlue brush
        /// </summary>
        public static GeoSolidBrush MidnightBlue
        {
            // Repeats 25 in the first two positions. Its third value, 112, is still below Navy's
            // 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(25, 25, 112)); }
        }

        /// <summary>
        /// MintCream brush
        /// </summary>
        public static GeoSolidBrush MintCream
        {
            // Its first value, 245, is also the first value of Beige, Wheat and WhiteSmoke.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 255, 250)); }
        }

        /// <summary>
        /// MistyRose brush
        /// </summary>
        public static GeoSolidBrush MistyRose
        {
            // Has the highest third value, 225, of the three getters that start with 255 and 228.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 225)); }
        }

        /// <summary>
        /// Moccasin brush
        /// </summary>
        public static GeoSolidBrush Moccasin
        {
            // Has the lowest third value, 181, of the three getters that start with 255 and 228.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 181)); }
        }

        /// <summary>
        /// NavajoWhite brush
        /// </summary>
        public static GeoSolidBrush NavajoWhite
        {
            // The middle value, 222, matches Wheat's. The first values differ: 255 here, 245
            // there.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 222, 173)); }
        }

        /// <summary>
        /// Navy brush
        /// </summary>
        public static GeoSolidBrush Navy
        {
            // Has 128 in the third position only, 11 below DarkBlue's 139.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 128)); }
        }

        /// <summary>
        /// OldLace brush
        /// </summary>
        public static GeoSolidBrush OldLace
        {
            // The first value, 253, is 3 above Linen's 250, and both brushes end in 230.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(253, 245, 230)); }
        }

        /// <summary>
        /// Olive brush
        /// </summary>
        public static GeoSolidBrush Olive
        {
            // 128 in the first two positions and 0 last, the same pattern Yellow uses with 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 128, 0)); }
        }

        /// <summary>
        /// OliveDrab brush
        /// </summary>
        public static GeoSolidBrush OliveDrab
        {
            // The first value, 107, equals DarkOliveGreen's middle value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(107, 142, 35)); }
        }

        /// <summary>
        /// Orange brush
        /// </summary>
        public static GeoSolidBrush Orange
        {
            // Starts with 255 and ends with 0 like Gold and DarkOrange. Its middle value, 165,
            // falls between theirs.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 165, 0)); }
        }

        /// <summary>
        /// OrangeRed brush
        /// </summary>
        public static GeoSolidBrush OrangeRed
        {
            // The middle value, 69, is the same as SaddleBrown's, with 255 and 0 around it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 69, 0)); }
        }

        /// <summary>
        /// Orchid brush
        /// </summary>
        public static GeoSolidBrush Orchid
        {
            // The first and third values, 218 and 214, are 4 apart, around a middle value of 112.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(218, 112, 214)); }
        }

        /// <summary>
        /// PaleGoldenrod brush
        /// </summary>
        public static GeoSolidBrush PaleGoldenrod
        {
            // Each value is below LightGoldenrodYellow's, by 12, 18 and 40 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(238, 232, 170)); }
        }

        /// <summary>
        /// PaleGreen brush
        /// </summary>
        public static GeoSolidBrush PaleGreen
        {
            // Each value is above LightGreen's 144, 238, 144, by 8, 13 and 8 in turn.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(152, 251, 152)); }
        }

        /// <summary>
        /// PaleTurquoise brush
        /// </summary>
        public static GeoSolidBrush PaleTurquoise
        {
            // Repeats 238 in the last two positions. Its first value, 175, is 1 below PowderBlue's
            // 176.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(175, 238, 238)); }
        }

        /// <summary>
        /// PaleVioletRed brush
        /// </summary>
        public static GeoSolidBrush PaleVioletRed
        {
            // Swapping the first and third values here gives MediumPurple's values.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(219, 112, 147)); }
        }

        /// <summary>
        /// PapayaWhip brush
        /// </summary>
        public static GeoSolidBrush PapayaWhip
        {
            // The middle value is 4 above BlanchedAlmond's 235, and the third value is 8 above
            // BlanchedAlmond's 205.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 239, 213)); }
        }

        /// <summary>
        /// PeachPuff brush
        /// </summary>
        public static GeoSolidBrush PeachPuff
        {
            // The first two values, 255 and 218, are close to NavajoWhite's, but the third is
            // higher: 185 against 173.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 218, 185)); }
        }

        /// <summary>
        /// Peru brush
        /// </summary>
        public static GeoSolidBrush Peru
        {
            // The first value, 205, matches IndianRed's. The third, 63, is its lowest.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(205, 133, 63)); }
        }

        /// <summary>
        /// Pink brush
        /// </summary>
        public static GeoSolidBrush Pink
        {
            // After the shared first 255, both values are 10 above LightPink's.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 192, 203)); }
        }

        /// <summary>
        /// Plum brush
        /// </summary>
        public static GeoSolidBrush Plum
        {
            // The first and third values match at 221, the same shape Thistle and Violet have.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(221, 160, 221)); }
        }

        /// <summary>
        /// PowderBlue brush
        /// </summary>
        public static GeoSolidBrush PowderBlue
        {
            // Shares its third value, 230, with LightBlue, and has a higher first and second
            // value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(176, 224, 230)); }
        }

        /// <summary>
        /// Purple brush
        /// </summary>
        public static GeoSolidBrush Purple
        {
            // Has 128 in the first and third positions, where DarkMagenta has 139.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 0, 128)); }
        }

        /// <summary>
        /// Red brush
        /// </summary>
        public static GeoSolidBrush Red
        {
            // Has 255 in the first position only. DarkRed and Maroon lower that value to 139 and
            // 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 0)); }
        }

        /// <summary>
        /// RosyBrown brush
        /// </summary>
        public static GeoSolidBrush RosyBrown
        {
            // Repeats 143 in the last two positions after 188.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(188, 143, 143)); }
        }

        /// <summary>
        /// RoyalBlue brush
        /// </summary>
        public static GeoSolidBrush RoyalBlue
        {
            // The middle value, 105, matches Chocolate's and HotPink's middle value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(65, 105, 225)); }
        }

        /// <summary>
        /// SaddleBrown brush
        /// </summary>
        public static GeoSolidBrush SaddleBrown
        {
            // The first value, 139, is the same number DarkRed starts with.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 69, 19)); }
        }

        /// <summary>
        /// Salmon brush
        /// </summary>
        public static GeoSolidBrush Salmon
        {
            // The middle value, 128, matches LightCoral's. The first value is 10 higher.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 128, 114)); }
        }

        /// <summary>
        /// SandyBrown brush
        /// </summary>
        public static GeoSolidBrush SandyBrown
        {
            // The values fall from 244 to 164 to 96, by 80 and then by 68.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(244, 164, 96)); }
        }

        /// <summary>
        /// SeaGreen brush
        /// </summary>
        public static GeoSolidBrush SeaGreen
        {
            // The middle value, 139, is the same number the Dark-named primary colors use.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(46, 139, 87)); }
        }

        /// <summary>
        /// SeaShell brush
        /// </summary>
        public static GeoSolidBrush SeaShell
        {
            // The middle value, 245, matches OldLace's, after a full 255 first value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 245, 238)); }
        }

        /// <summary>
        /// Sienna brush
        /// </summary>
        public static GeoSolidBrush Sienna
        {
            // The first value, 160, is 5 below Brown's 165.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(160, 82, 45)); }
        }

        /// <summary>
        /// Silver brush
        /// </summary>
        public static GeoSolidBrush Silver
        {
            // 192 in every position, 64 above Gray's 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(192, 192, 192)); }
        }

        /// <summary>
        /// SkyBlue brush
        /// </summary>
        public static GeoSolidBrush SkyBlue
        {
            // Matches LightSkyBlue's first two values. The third value, 235, is 15 lower.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(135, 206, 235)); }
        }

        /// <summary>
        /// SlateBlue brush
        /// </summary>
        public static GeoSolidBrush SlateBlue
        {
            // DarkSlateBlue is lower and MediumSlateBlue higher than this brush in every position.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(106, 90, 205)); }
        }

        /// <summary>
        /// SlateGray brush
        /// </summary>
        public static GeoSolidBrush SlateGray
        {
            // The values rise by 16 from 112 to 128, then by 16 again to 144.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(112, 128, 144)); }
        }

        /// <summary>
        /// Snow brush
        /// </summary>
        public static GeoSolidBrush Snow
        {
            // Repeats 250 in the last two positions after a full 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 250)); }
        }

        /// <summary>
        /// SpringGreen brush
        /// </summary>
        public static GeoSolidBrush SpringGreen
        {
            // Has 0 first and 255 in the middle like Aqua and Cyan, but lowers the third value to
            // 127.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 127)); }
        }

        /// <summary>
        /// SteelBlue brush
        /// </summary>
        public static GeoSolidBrush SteelBlue
        {
            // The values climb from 70 to 130 to 180.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(70, 130, 180)); }
        }

        /// <summary>
        /// Tan brush
        /// </summary>
        public static GeoSolidBrush Tan
        {
            // Shares its first value, 210, with Chocolate and stays within 12 of BurlyWood in
            // every position.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(210, 180, 140)); }
        }

        /// <summary>
        /// Teal brush
        /// </summary>
        public static GeoSolidBrush Teal
        {
            // Has 128 in the last two positions, where DarkCyan has 139 and Aqua has 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 128, 128)); }
        }

        /// <summary>
        /// Thistle brush
        /// </summary>
        public static GeoSolidBrush Thistle
        {
            // The first and third values match at 216, around 191.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(216, 191, 216)); }
        }

        /// <summary>
        /// Tomato brush
        /// </summary>
        public static GeoSolidBrush Tomato
        {
            // Below Coral by 28 and 9 in the last two positions. Both start with 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 99, 71)); }
        }

        /// <summary>
        /// Turquoise brush
        /// </summary>
        public static GeoSolidBrush Turquoise
        {
            // The first value, 64, is 8 below MediumTurquoise's 72.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(64, 224, 208)); }
        }

        /// <summary>
        /// Violet brush
        /// </summary>
        public static GeoSolidBrush Violet
        {
            // The first and third values match at 238, the value PaleTurquoise repeats in its last
            // two positions.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(238, 130, 238)); }
        }

        /// <summary>
        /// Wheat brush
        /// </summary>
        public static GeoSolidBrush Wheat
        {
            // Starts with 245 like Beige and WhiteSmoke. Its middle value, 222, is shared with
            // NavajoWhite.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 222, 179)); }
        }

        /// <summary>
        /// White brush
        /// </summary>
        public static GeoSolidBrush White
        {
            // 255 in every position, with the fourth component left to the three-value GeoColor
            // constructor. Transparent passes the same three values plus a 0.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 255)); }
        }

        /// <summary>
        /// WhiteSmoke brush
        /// </summary>
        public static GeoSolidBrush WhiteSmoke
        {
            // 245 in every position, the highest equal-valued gray below White.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 245, 245)); }
        }

        /// <summary>
        /// Yellow brush
        /// </summary>
        public static GeoSolidBrush Yellow
        {
            // 255 in the first two positions and 0 last. Olive has the same shape at 128.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 0)); }
        }

        /// <summary>
        /// YellowGreen brush
        /// </summary>
        public static GeoSolidBrush YellowGreen
        {
            // The middle 205 and last 50 match LimeGreen's, so only the first value, 154 against
            // 50, separates them.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(154, 205, 50)); }
        }
    }
}
