/*
 * Converts the library's styling objects (fonts, pens, brushes, colors, gradient stops and wrap,
 * cap and join modes) into new System.Drawing GDI+ objects for drawing. Convert(GeoBrush) picks
 * the specific brush overload from the runtime type, and Convert(GeoPen) builds its fill through
 * that same dispatch. Both gradient brushes turn their stops into a ColorBlend through one shared
 * builder, which pads the stops with transparent ends. The methods are static and share no state,
 * so they can be called in any order, and each call creates fresh GDI+ objects for the caller.
 */
using NorvoTix.MapKit.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Symbologies
{
    internal static class GdiPlusConvertHelper
    {
        /// <summary>
        /// Each style flag is mapped on its own, so Bold|Underline becomes
        /// FontStyle.Bold|FontStyle.Underline. When external font files are given, they are loaded
        /// into a private collection and searched for a family whose name matches exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Font Convert(GeoFont geoFont)
        {
            var isBold = geoFont.FontStyles.HasFlag(GeoFontStyles.Bold);
            var isItalic = geoFont.FontStyles.HasFlag(GeoFontStyles.Italic);
            var isStrikethrough = geoFont.FontStyles.HasFlag(GeoFontStyles.Strikethrough);
            var isUnderline = geoFont.FontStyles.HasFlag(GeoFontStyles.Underline);
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (isBold) fontStyle |= System.Drawing.FontStyle.Bold;
            if (isItalic) fontStyle |= System.Drawing.FontStyle.Italic;
            if (isStrikethrough) fontStyle |= System.Drawing.FontStyle.Strikeout;
            if (isUnderline) fontStyle |= System.Drawing.FontStyle.Underline;
            Font font = null;
            if (geoFont.ExternalFontFamilyFiles.Count > 0)
            {
                var pri = new PrivateFontCollection();
                foreach (var fff in geoFont.ExternalFontFamilyFiles)
                {
                    pri.AddFontFile(fff);
                }
                var ff = pri.Families.FirstOrDefault(f => f.Name.Equals(geoFont.FontFamily));
                if (ff != null)
                {
                    font = new Font(ff, (float)geoFont.FontSize, fontStyle);
                }
            }
            // The name-based constructor covers two cases: no external files were given, or none
            // of the loaded families matched geoFont.FontFamily.
            if (font == null)
            {
                font = new Font(geoFont.FontFamily, (float)geoFont.FontSize, fontStyle);
            }
            return font;
        }
        /// <summary>
        /// The pen's fill comes from Convert(GeoBrush), so any supported brush kind can stroke a
        /// line. GeoLineCapMode is used twice: once for the dash caps and once for the start and
        /// end caps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Pen Convert(GeoPen geoPen)
        {
            Pen p = new Pen(Convert(geoPen.Brush));
            p.Width = (float)geoPen.Thickness;
            p.DashCap = ConvertToDashCap(geoPen.DashCap);
            p.LineJoin = Convert(geoPen.LineJoin);
            p.MiterLimit = (float)geoPen.MiterLimit;
            p.StartCap = ConvertToLineCap(geoPen.StartCap);
            p.EndCap = ConvertToLineCap(geoPen.EndCap);
            // DashPattern is only assigned when one is given, because assigning it switches GDI+
            // to a custom dash style.
            if (geoPen.DashPattern != null) p.DashPattern = geoPen.DashPattern;
            return p;
        }
        /// <summary>
        /// The type checks run in order and the first match wins. A brush of any other type falls
        /// through and the method returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Brush Convert(GeoBrush geoBrush)
        {
            Brush result = null;
            if (geoBrush is GeoSolidBrush) result = Convert((GeoSolidBrush)geoBrush);
            else if (geoBrush is GeoTextureBrush) result = Convert((GeoTextureBrush)geoBrush);
            else if (geoBrush is GeoLinearGradientBrush) result = Convert((GeoLinearGradientBrush)geoBrush);
            else if (geoBrush is GeoRadialGradientBrush) result = Convert((GeoRadialGradientBrush)geoBrush);
            else if (geoBrush is GeoHatchBrush) result = Convert((GeoHatchBrush)geoBrush);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static HatchBrush Convert(GeoHatchBrush tBrush)
        {
            // The hatch style is cast by its numeric value, so the GeoHatchBrush style values must
            // line up with GDI+ HatchStyle numbering.
            HatchBrush result = new HatchBrush((HatchStyle)tBrush.HatchStyle, Convert(tBrush.ForeColor), Convert(tBrush.BackColor));
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static SolidBrush Convert(GeoSolidBrush tBrush)
        {
            SolidBrush solid = new SolidBrush(Convert(tBrush.Color));
            return solid;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TextureBrush Convert(GeoTextureBrush tBrush)
        {
            // The texture's native image must be a GDI+ Image. Any other object makes the 'as'
            // cast yield null, which throws the same ArgumentNullException as a missing bound.
            Image overlayImg = tBrush.Texture.NativeImage as Image;
            if (overlayImg == null || tBrush.TextureBound == null) throw new ArgumentNullException();
            RectangleF boundl = Convert(tBrush.TextureBound);
            TextureBrush texture = new TextureBrush(overlayImg, Convert(tBrush.WrapMode), boundl);
            return texture;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static RectangleF Convert(ScreenBoundF rect)
        {
            // The upper-left corner gives the rectangle's x and y, and the width and height carry
            // over unchanged.
            return new RectangleF(rect.UpperLeft.X, rect.UpperLeft.Y, rect.Width, rect.Height);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LinearGradientBrush Convert(GeoLinearGradientBrush gBrush)
        {
            if (gBrush.StartPoint == gBrush.EndPoint)
            {
                //There are some problem in GDI+ when start and end are same.
                ScreenCoordinateF s = gBrush.EndPoint.Clone();
                // The end point is moved by one pixel on each axis, so a start and end of (10,10)
                // yields an end of (11,11). This brush is fully transparent and ignores the
                // gradient stops and wrap mode.
                s.X += 1;
                s.Y += 1;
                return new LinearGradientBrush(Convert(gBrush.StartPoint), Convert(s), Convert(GeoColors.Transparent), Convert(GeoColors.Transparent));
            }
            else
            {
                // The two transparent colors only satisfy the constructor. InterpolationColors
                // replaces them with the real stops on the next lines.
                LinearGradientBrush newBrush = new LinearGradientBrush(Convert(gBrush.StartPoint), Convert(gBrush.EndPoint), Convert(GeoColors.Transparent), Convert(GeoColors.Transparent));
                ColorBlend newColorBlend = Convert(gBrush.GradientStops);
                newBrush.InterpolationColors = newColorBlend;
                newBrush.WrapMode = Convert(gBrush.WrapMode);
                return newBrush;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static PathGradientBrush Convert(GeoRadialGradientBrush gBrush)
        {
            // The gradient fills the ellipse inscribed in GradientBound. If there are no stops,
            // the brush keeps its default center and surround colors.
            System.Drawing.Drawing2D.GraphicsPath gPath = new System.Drawing.Drawing2D.GraphicsPath();
            gPath.AddEllipse(Convert(gBrush.GradientBound));
            PathGradientBrush newBrush = new PathGradientBrush(gPath);
            if (gBrush.GradientStops != null && gBrush.GradientStops.Count > 0)
            {
                // PathGradientBrush puts blend position 0 on the path boundary and 1 at the center
                // point, so the stops are reversed and mirrored. For example, (red 0, blue 1)
                // becomes (blue 0, red 1), which leaves red at the center and blue at the edge.
                GeoGradientStop[] arr = gBrush.GradientStops.AsEnumerable().Reverse().Select(g => new GeoGradientStop(g.Color, 1 - g.Offset)).ToArray();
                ColorBlend newColorBlend = Convert(arr);
                newBrush.InterpolationColors = newColorBlend;
            }
            newBrush.WrapMode = Convert(gBrush.WrapMode);
            // Center is a fraction of the bound. With MinX 100, Width 200 and Center.X 0.5, the
            // center point's x is 0.5*200+100 = 200.
            newBrush.CenterPoint = new PointF((float)(gBrush.Center.X * gBrush.GradientBound.Width + gBrush.GradientBound.MinX), (float)(gBrush.Center.Y * gBrush.GradientBound.Height + gBrush.GradientBound.MinY));
            return newBrush;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PointF Convert(ScreenCoordinateF c) => new PointF(c.X, c.Y);
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Color Convert(GeoColor c) => Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ColorBlend Convert(IEnumerable<GeoGradientStop> gradientStops)
        {
            ColorBlend result = null;
            if (gradientStops.Count() == 0)
            {
                //No ColorBlend equivalent. Two transparent color at 0 and 1.
                result = new ColorBlend();
                result.Colors = new Color[]
                {
                        Color.Transparent,Color.Transparent
                };
                result.Positions = new float[]
                {
                        0.0f,1.0f
                };
            }
            else if (gradientStops.Count() == 1)
            {
                //One stop. Its color at both 0 and 1.
                Color onlyColor = Convert(gradientStops.First().Color);
                result = new ColorBlend();
                result.Colors = new Color[]
                {
                        onlyColor,onlyColor
                };
                result.Positions = new float[]
                {
                        0.0f,1.0f
                };
            }
            else
            {
                // The stops are copied into a list so that the padding below never modifies the
                // caller's collection.
                IEnumerable<GeoGradientStop> gradientStopsClone = new List<GeoGradientStop>();
                ((List<GeoGradientStop>)gradientStopsClone).AddRange(gradientStops);

                // Stops of (red 0.2, blue 1.0) become (transparent 0, transparent 0.2, red 0.2,
                // blue 1.0). This gives a hard edge from transparent to red at 0.2 instead of
                // stretching red back to 0.
                if (gradientStopsClone.First().Offset != 0)
                {
                    //If the first offset is not 0.0, insert transparent stops from 0.0 up to the first offset.
                    float minOffset = gradientStops.First().Offset;
                    gradientStopsClone = new GeoGradientStop[]
                    {
                            new GeoGradientStop(GeoColors.Transparent,0.0f),
                            new GeoGradientStop(GeoColors.Transparent,minOffset)
                    }.Concat(gradientStopsClone);
                }
                // Stops of (red 0, blue 0.7) gain (transparent 0.7, transparent 1.0) at the end,
                // so the area past 0.7 is transparent.
                if (gradientStopsClone.Last().Offset != 1)
                {
                    //If the last offset is not 1.0, insert transparent stops from the last offset up to 1.0.
                    float maxOffset = gradientStops.Last().Offset;
                    gradientStopsClone = gradientStopsClone.Concat(new GeoGradientStop[]
                    {
                            new GeoGradientStop(GeoColors.Transparent,maxOffset),
                            new GeoGradientStop(GeoColors.Transparent,1.0f),
                    });
                }

                result = new ColorBlend();
                // The colors and positions keep the given stop order. Nothing here sorts them, so
                // the stops must already be in ascending offset order.
                result.Colors = gradientStopsClone.Select(g => Convert(g.Color)).ToArray();
                result.Positions = gradientStopsClone.Select(g => g.Offset).ToArray();
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WrapMode Convert(GeoWrapMode wrapMode)
        {
            // Any value not listed in the switch falls back to Tile.
            WrapMode gMode = WrapMode.Tile;
            switch (wrapMode)
            {
                case GeoWrapMode.Tile: gMode = WrapMode.Tile; break;
                case GeoWrapMode.TileFlipX: gMode = WrapMode.TileFlipX; break;
                case GeoWrapMode.TileFlipY: gMode = WrapMode.TileFlipY; break;
                case GeoWrapMode.TileFlipXY: gMode = WrapMode.TileFlipXY; break;
                case GeoWrapMode.Clamp: gMode = WrapMode.Clamp; break;
            }
            return gMode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DashCap ConvertToDashCap(GeoLineCapMode type)
        {
            // Any cap value not listed maps to a flat dash cap.
            DashCap capMode = DashCap.Flat;
            switch (type)
            {
                case GeoLineCapMode.Flat: capMode = DashCap.Flat; break;
                case GeoLineCapMode.Round: capMode = DashCap.Round; break;
                case GeoLineCapMode.Triangle: capMode = DashCap.Triangle; break;
            }
            return capMode;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LineJoin Convert(GeoLineJoinMode type)
        {
            // Any value not listed maps to Bevel, so LineJoin.MiterClipped is never produced.
            LineJoin lineJoin = LineJoin.Bevel;
            switch (type)
            {
                case GeoLineJoinMode.Miter: lineJoin = LineJoin.Miter; break;
                case GeoLineJoinMode.Bevel: lineJoin = LineJoin.Bevel; break;
                case GeoLineJoinMode.Round: lineJoin = LineJoin.Round; break;
            }
            return lineJoin;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LineCap ConvertToLineCap(GeoLineCapMode type)
        {
            // Any value not listed maps to a flat line cap. The same GeoLineCapMode also drives
            // ConvertToDashCap, so the start, end and dash caps stay consistent.
            LineCap capMode = LineCap.Flat;
            switch (type)
            {
                case GeoLineCapMode.Flat: capMode = LineCap.Flat; break;
                case GeoLineCapMode.Round: capMode = LineCap.Round; break;
                case GeoLineCapMode.Triangle: capMode = LineCap.Triangle; break;
            }
            return capMode;
        }
    }
}
