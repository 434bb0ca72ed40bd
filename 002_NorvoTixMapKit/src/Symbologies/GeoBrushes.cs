/*
 * Supplies a palette of named solid brushes as read-only static properties, and builds each brush
 * from literal color values at the moment it is read. Every getter runs `new` for both the
 * GeoColor and the GeoSolidBrush, so nothing is cached and two reads of the same property never
 * return the same reference. The class keeps no state, so properties can be read in any order and
 * from any caller without setup. Each getter carries the NoInlining attribute, so the JIT keeps it
 * as a separate method call instead of copying its body into the caller.
 */
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// A static class has no instances and declares no fields here, so the getters below are the
    /// way in. Adding a color means adding another getter of the same shape.
    /// </summary>
    public static class GeoBrushes
    {
        /// <summary>
        /// This is the one getter that passes four values to GeoColor. Every other property uses
        /// the three-value constructor, so this brush relies on a different GeoColor overload from
        /// the rest.
        /// </summary>
        public static GeoSolidBrush Transparent
        {
            // NoInlining makes the JIT emit a real call for every read of this property. Taking it
            // away changes how calls compile but not the values returned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 255, 0)); }
        }

        /// <summary>
        /// From here on, each three-value triple matches the standard web named-color table read as
        /// red, green, blue. For example, 240, 248, 255 is that table's AliceBlue.
        /// </summary>
        public static GeoSolidBrush AliceBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 248, 255)); }
        }

        /// <summary>
        /// The triple 250, 235, 215 stays near white on every channel. The nearby pale tints Beige,
        /// Bisque and Cornsilk also keep each channel at 196 or above.
        /// </summary>
        public static GeoSolidBrush AntiqueWhite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 235, 215)); }
        }

        /// <summary>
        /// Produces the same 0, 255, 255 triple as Cyan. Changing the literals in one getter leaves
        /// the other untouched, because each builds its own color.
        /// </summary>
        public static GeoSolidBrush Aqua
        {
            // The attribute is set on each getter, not on the class. A new property added without
            // it could be inlined while the others are not.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 255)); }
        }

        public static GeoSolidBrush Aquamarine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(127, 255, 212)); }
        }

        public static GeoSolidBrush Azure
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 255, 255)); }
        }

        /// <summary>
        /// The triple 245, 245, 220 lowers only the third channel, which gives a faint tint against
        /// WhiteSmoke's even 245, 245, 245.
        /// </summary>
        public static GeoSolidBrush Beige
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 245, 220)); }
        }

        public static GeoSolidBrush Bisque
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 196)); }
        }

        /// <summary>
        /// All three values are zero, the bottom of the 0 to 255 range that every triple in this
        /// class stays within.
        /// </summary>
        public static GeoSolidBrush Black
        {
            // This constant color is still rebuilt on every read. The attribute affects only how
            // the call is compiled, not whether a new object is created.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 0)); }
        }

        public static GeoSolidBrush BlanchedAlmond
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 235, 205)); }
        }

        /// <summary>
        /// With 0, 0, 255, only the third channel is set, which fits the red, green, blue reading.
        /// Red further down is 255, 0, 0.
        /// </summary>
        public static GeoSolidBrush Blue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 255)); }
        }

        /// <summary>
        /// Among the three-value entries, only Black, White, Red, Lime, Blue, Yellow, Aqua, Cyan,
        /// Fuchsia and Magenta use nothing but 0 and 255. Mixed triples such as 138, 43, 226 make
        /// up the rest.
        /// </summary>
        public static GeoSolidBrush BlueViolet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(138, 43, 226)); }
        }

        public static GeoSolidBrush Brown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(165, 42, 42)); }
        }

        public static GeoSolidBrush BurlyWood
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(222, 184, 135)); }
        }

        public static GeoSolidBrush CadetBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(95, 158, 160)); }
        }

        /// <summary>
        /// The triple 127, 255, 0 differs from LawnGreen's 124, 252, 0 by just 3 on each of the
        /// first two channels, so the two brushes look almost the same.
        /// </summary>
        public static GeoSolidBrush Chartreuse
        {
            // Each read allocates again, so code that compares brushes by reference will find that
            // two reads of Chartreuse are not equal.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(127, 255, 0)); }
        }

        public static GeoSolidBrush Chocolate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(210, 105, 30)); }
        }

        /// <summary>
        /// The values 255, 127, 80 place Coral in the red-orange group with Tomato at 255, 99, 71
        /// and OrangeRed at 255, 69, 0. The group is ordered by a falling green channel.
        /// </summary>
        public static GeoSolidBrush Coral
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 127, 80)); }
        }

        public static GeoSolidBrush CornflowerBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(100, 149, 237)); }
        }

        public static GeoSolidBrush Cornsilk
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 248, 220)); }
        }

        public static GeoSolidBrush Crimson
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(220, 20, 60)); }
        }

        /// <summary>
        /// Same literals as Aqua, 0, 255, 255. Both names stay available, and each read of either
        /// still yields a separate brush.
        /// </summary>
        public static GeoSolidBrush Cyan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 255)); }
        }

        /// <summary>
        /// Takes Blue's 255 down to 139. DarkCyan, DarkMagenta and DarkRed apply the same change to
        /// Cyan, Magenta and Red, giving 0, 139, 139, then 139, 0, 139, then 139, 0, 0.
        /// </summary>
        public static GeoSolidBrush DarkBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 139)); }
        }

        public static GeoSolidBrush DarkCyan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 139, 139)); }
        }

        public static GeoSolidBrush DarkGoldenrod
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(184, 134, 11)); }
        }

        /// <summary>
        /// Each channel is 169, which is higher than Gray's 128, so this brush is lighter than
        /// Gray. The standard table defines it the same way.
        /// </summary>
        public static GeoSolidBrush DarkGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(169, 169, 169)); }
        }

        /// <summary>
        /// Uses 0, 100, 0, below Green's 128 on the middle channel, so unlike DarkGray this one
        /// really is darker than its base color.
        /// </summary>
        public static GeoSolidBrush DarkGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 100, 0)); }
        }

        public static GeoSolidBrush DarkKhaki
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(189, 183, 107)); }
        }

        public static GeoSolidBrush DarkMagenta
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 0, 139)); }
        }

        public static GeoSolidBrush DarkOliveGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(85, 107, 47)); }
        }

        /// <summary>
        /// Uses 255, 140, 0, which lowers the middle channel from Orange's 165 and keeps the first
        /// channel at its maximum.
        /// </summary>
        public static GeoSolidBrush DarkOrange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 140, 0)); }
        }

        public static GeoSolidBrush DarkOrchid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(153, 50, 204)); }
        }

        public static GeoSolidBrush DarkRed
        {
            // Returns a brush object that belongs to the caller. Later reads build fresh objects
            // from the same literals, so a caller's handling of this one does not carry over.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 0, 0)); }
        }

        public static GeoSolidBrush DarkSalmon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(233, 150, 122)); }
        }

        public static GeoSolidBrush DarkSeaGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(143, 188, 139)); }
        }

        public static GeoSolidBrush DarkSlateBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(72, 61, 139)); }
        }

        public static GeoSolidBrush DarkSlateGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(47, 79, 79)); }
        }

        public static GeoSolidBrush DarkTurquoise
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 206, 209)); }
        }

        public static GeoSolidBrush DarkViolet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(148, 0, 211)); }
        }

        public static GeoSolidBrush DeepPink
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 20, 147)); }
        }

        public static GeoSolidBrush DeepSkyBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 191, 255)); }
        }

        /// <summary>
        /// At 105 per channel, this is the darkest of the neutral grays here, below Gray's 128.
        /// </summary>
        public static GeoSolidBrush DimGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(105, 105, 105)); }
        }

        public static GeoSolidBrush DodgerBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(30, 144, 255)); }
        }

        public static GeoSolidBrush Firebrick
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(178, 34, 34)); }
        }

        public static GeoSolidBrush FloralWhite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 240)); }
        }

        public static GeoSolidBrush ForestGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(34, 139, 34)); }
        }

        /// <summary>
        /// Same 255, 0, 255 triple as Magenta. The two names are interchangeable in value but give
        /// distinct instances.
        /// </summary>
        public static GeoSolidBrush Fuchsia
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 255)); }
        }

        /// <summary>
        /// At 220 per channel, it sits between LightGray's 211 and WhiteSmoke's 245 in the gray
        /// ramp.
        /// </summary>
        public static GeoSolidBrush Gainsboro
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(220, 220, 220)); }
        }

        public static GeoSolidBrush GhostWhite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(248, 248, 255)); }
        }

        /// <summary>
        /// The triple 255, 215, 0 keeps the first channel at full and the last at zero, the same
        /// pattern as Orange and DarkOrange with a higher middle value.
        /// </summary>
        public static GeoSolidBrush Gold
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 215, 0)); }
        }

        public static GeoSolidBrush Goldenrod
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(218, 165, 32)); }
        }

        /// <summary>
        /// At 128 per channel, the gray ramp here runs DimGray 105, Gray 128, DarkGray 169, Silver
        /// 192, LightGray 211, Gainsboro 220, WhiteSmoke 245, White 255.
        /// </summary>
        public static GeoSolidBrush Gray
        {
            // Reading this property inside a drawing loop builds a new brush on each pass. Keep
            // the result in a local when the same brush is drawn many times.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 128, 128)); }
        }

        /// <summary>
        /// Uses 0, 128, 0, half intensity on the middle channel. The full 0, 255, 0 is Lime, so
        /// code that needs the pure green channel should use Lime.
        /// </summary>
        public static GeoSolidBrush Green
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 128, 0)); }
        }

        public static GeoSolidBrush GreenYellow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(173, 255, 47)); }
        }

        public static GeoSolidBrush Honeydew
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 255, 240)); }
        }

        public static GeoSolidBrush HotPink
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 105, 180)); }
        }

        public static GeoSolidBrush IndianRed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(205, 92, 92)); }
        }

        /// <summary>
        /// The triple 75, 0, 130 leaves the middle channel empty, like DarkMagenta and Purple, but
        /// with unequal first and third values.
        /// </summary>
        public static GeoSolidBrush Indigo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(75, 0, 130)); }
        }

        public static GeoSolidBrush Ivory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 240)); }
        }

        public static GeoSolidBrush Khaki
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 230, 140)); }
        }

        public static GeoSolidBrush Lavender
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(230, 230, 250)); }
        }

        public static GeoSolidBrush LavenderBlush
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 240, 245)); }
        }

        public static GeoSolidBrush LawnGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(124, 252, 0)); }
        }

        public static GeoSolidBrush LemonChiffon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 205)); }
        }

        public static GeoSolidBrush LightBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(173, 216, 230)); }
        }

        public static GeoSolidBrush LightCoral
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(240, 128, 128)); }
        }

        public static GeoSolidBrush LightCyan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(224, 255, 255)); }
        }

        public static GeoSolidBrush LightGoldenrodYellow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 250, 210)); }
        }

        /// <summary>
        /// Property order has no effect on behavior, because callers look properties up by name.
        /// LightGreen appearing before LightGray changes nothing.
        /// </summary>
        public static GeoSolidBrush LightGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(144, 238, 144)); }
        }

        /// <summary>
        /// At 211 per channel, it falls between Silver's 192 and Gainsboro's 220.
        /// </summary>
        public static GeoSolidBrush LightGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(211, 211, 211)); }
        }

        public static GeoSolidBrush LightPink
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 182, 193)); }
        }

        public static GeoSolidBrush LightSalmon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 160, 122)); }
        }

        public static GeoSolidBrush LightSeaGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(32, 178, 170)); }
        }

        public static GeoSolidBrush LightSkyBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(135, 206, 250)); }
        }

        public static GeoSolidBrush LightSlateGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(119, 136, 153)); }
        }

        public static GeoSolidBrush LightSteelBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(176, 196, 222)); }
        }

        public static GeoSolidBrush LightYellow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 224)); }
        }

        /// <summary>
        /// Uses 0, 255, 0, the full middle channel, which is twice Green's 128 in round terms.
        /// </summary>
        public static GeoSolidBrush Lime
        {
            // NoInlining keeps the getter as its own call target, so a breakpoint or profiler
            // sample lands on this property instead of inside the caller.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 0)); }
        }

        public static GeoSolidBrush LimeGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(50, 205, 50)); }
        }

        public static GeoSolidBrush Linen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 240, 230)); }
        }

        /// <summary>
        /// Duplicates Fuchsia's 255, 0, 255. Editing one getter's literals would make the two names
        /// differ.
        /// </summary>
        public static GeoSolidBrush Magenta
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 255)); }
        }

        /// <summary>
        /// Uses 128, 0, 0, half of Red's first channel. Navy, Purple, Teal and Olive follow the
        /// same 128-based pattern on their channels.
        /// </summary>
        public static GeoSolidBrush Maroon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 0, 0)); }
        }

        public static GeoSolidBrush MediumAquamarine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(102, 205, 170)); }
        }

        public static GeoSolidBrush MediumBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 205)); }
        }

        public static GeoSolidBrush MediumOrchid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(186, 85, 211)); }
        }

        public static GeoSolidBrush MediumPurple
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(147, 112, 219)); }
        }

        public static GeoSolidBrush MediumSeaGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(60, 179, 113)); }
        }

        public static GeoSolidBrush MediumSlateBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(123, 104, 238)); }
        }

        public static GeoSolidBrush MediumSpringGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 250, 154)); }
        }

        public static GeoSolidBrush MediumTurquoise
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(72, 209, 204)); }
        }

        public static GeoSolidBrush MediumVioletRed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(199, 21, 133)); }
        }

        public static GeoSolidBrush MidnightBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(25, 25, 112)); }
        }

        public static GeoSolidBrush MintCream
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 255, 250)); }
        }

        public static GeoSolidBrush MistyRose
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 225)); }
        }

        public static GeoSolidBrush Moccasin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 228, 181)); }
        }

        public static GeoSolidBrush NavajoWhite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 222, 173)); }
        }

        /// <summary>
        /// Uses 0, 0, 128, which relates to Blue as Maroon relates to Red and Green relates to
        /// Lime.
        /// </summary>
        public static GeoSolidBrush Navy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 0, 128)); }
        }

        public static GeoSolidBrush OldLace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(253, 245, 230)); }
        }

        /// <summary>
        /// Uses 128, 128, 0, the half-intensity version of Yellow's 255, 255, 0.
        /// </summary>
        public static GeoSolidBrush Olive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 128, 0)); }
        }

        public static GeoSolidBrush OliveDrab
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(107, 142, 35)); }
        }

        public static GeoSolidBrush Orange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 165, 0)); }
        }

        public static GeoSolidBrush OrangeRed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 69, 0)); }
        }

        public static GeoSolidBrush Orchid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(218, 112, 214)); }
        }

        public static GeoSolidBrush PaleGoldenrod
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(238, 232, 170)); }
        }

        public static GeoSolidBrush PaleGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(152, 251, 152)); }
        }

        public static GeoSolidBrush PaleTurquoise
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(175, 238, 238)); }
        }

        public static GeoSolidBrush PaleVioletRed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(219, 112, 147)); }
        }

        public static GeoSolidBrush PapayaWhip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 239, 213)); }
        }

        public static GeoSolidBrush PeachPuff
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 218, 185)); }
        }

        public static GeoSolidBrush Peru
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(205, 133, 63)); }
        }

        public static GeoSolidBrush Pink
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 192, 203)); }
        }

        public static GeoSolidBrush Plum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(221, 160, 221)); }
        }

        public static GeoSolidBrush PowderBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(176, 224, 230)); }
        }

        /// <summary>
        /// Uses 128, 0, 128, the half-intensity version of Magenta and Fuchsia.
        /// </summary>
        public static GeoSolidBrush Purple
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(128, 0, 128)); }
        }

        /// <summary>
        /// Uses 255, 0, 0, full first channel only. Maroon and DarkRed are the lower steps at 128
        /// and 139.
        /// </summary>
        public static GeoSolidBrush Red
        {
            // The attribute is on the get accessor, which is the only accessor. With no setter,
            // callers cannot replace this palette entry, only handle the object they were given.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 0, 0)); }
        }

        public static GeoSolidBrush RosyBrown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(188, 143, 143)); }
        }

        public static GeoSolidBrush RoyalBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(65, 105, 225)); }
        }

        public static GeoSolidBrush SaddleBrown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(139, 69, 19)); }
        }

        public static GeoSolidBrush Salmon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(250, 128, 114)); }
        }

        public static GeoSolidBrush SandyBrown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(244, 164, 96)); }
        }

        public static GeoSolidBrush SeaGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(46, 139, 87)); }
        }

        public static GeoSolidBrush SeaShell
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 245, 238)); }
        }

        public static GeoSolidBrush Sienna
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(160, 82, 45)); }
        }

        /// <summary>
        /// At 192 per channel, it sits between DarkGray's 169 and LightGray's 211.
        /// </summary>
        public static GeoSolidBrush Silver
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(192, 192, 192)); }
        }

        public static GeoSolidBrush SkyBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(135, 206, 235)); }
        }

        public static GeoSolidBrush SlateBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(106, 90, 205)); }
        }

        public static GeoSolidBrush SlateGray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(112, 128, 144)); }
        }

        public static GeoSolidBrush Snow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 250, 250)); }
        }

        public static GeoSolidBrush SpringGreen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 255, 127)); }
        }

        public static GeoSolidBrush SteelBlue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(70, 130, 180)); }
        }

        public static GeoSolidBrush Tan
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(210, 180, 140)); }
        }

        /// <summary>
        /// Uses 0, 128, 128, the half-intensity version of Aqua and Cyan.
        /// </summary>
        public static GeoSolidBrush Teal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(0, 128, 128)); }
        }

        public static GeoSolidBrush Thistle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(216, 191, 216)); }
        }

        public static GeoSolidBrush Tomato
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 99, 71)); }
        }

        public static GeoSolidBrush Turquoise
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(64, 224, 208)); }
        }

        public static GeoSolidBrush Violet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(238, 130, 238)); }
        }

        public static GeoSolidBrush Wheat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 222, 179)); }
        }

        /// <summary>
        /// All three channels are at the 255 maximum, the opposite end of the range from Black's
        /// zeros.
        /// </summary>
        public static GeoSolidBrush White
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 255)); }
        }

        /// <summary>
        /// At 245 per channel, it is the lightest gray below White and matches the first two
        /// channels of Beige.
        /// </summary>
        public static GeoSolidBrush WhiteSmoke
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(245, 245, 245)); }
        }

        /// <summary>
        /// Uses 255, 255, 0, both of the first two channels at full. Olive is the same pattern at
        /// 128.
        /// </summary>
        public static GeoSolidBrush Yellow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(255, 255, 0)); }
        }

        /// <summary>
        /// The triple 154, 205, 50 ends the palette. Like every getter here it takes no input and
        /// has no branching or checks, so any exception would come from the GeoColor or
        /// GeoSolidBrush constructors.
        /// </summary>
        public static GeoSolidBrush YellowGreen
        {
            // The last getter carries the same NoInlining attribute as the others, so the whole
            // palette compiles the same way.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new GeoSolidBrush(new GeoColor(154, 205, 50)); }
        }
    }
}
