/*
 * Builds point symbols in screen pixels around a feature's screen position: a circle, a cross of
 * two strokes, or a closed polygon. DrawAt projects a map point to the screen. DrawOneSymbol then
 * gets vertex arrays from GetDrawingCoordinates, passes them to Rotate with the symbol's centre as
 * anchor, and chooses area, ellipse or line drawing from the shape of the first array.
 * GetThumbnail takes the same path, using the thumbnail's centre. Size, FillBrush, OutlinePen and
 * SymbolType are the style's own state, and LoadFromXml and SaveAsXml save and load them under
 * matching element names.
 */
namespace NorvoTix.MapKit.Symbologies
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Linq;

    using NorvoTix.MapKit.Geometries;
    using NorvoTix.MapKit.Utilities;

    public class SymbolStyle : PointStyle
    {
        private GeoBrush fillBrush;
        private GeoPen outlinePen;
        private SymbolType symbolType;
        private float size;

        /// <summary>
        /// Size is set through the property, and the brush and pen are stored as given, without
        /// replacing a null.
        /// </summary>
        public SymbolStyle(SymbolType symbolType,
                            GeoBrush symbolBrush,
                            GeoPen symbolPen,
                            float symbolSize = 15f)
        {
            this.symbolType = symbolType;
            this.Size = symbolSize;
            this.fillBrush = symbolBrush;
            this.outlinePen = symbolPen;
        }

        /// <summary>
        /// A black circle with no outline.
        /// </summary>
        public SymbolStyle()
            : this(SymbolType.Circle, GeoColors.Black, 15f)
        {
        }

        /// <summary>
        /// A solid symbol of the given color with no outline.
        /// </summary>
        public SymbolStyle(SymbolType symbolType, GeoColor symbolColor, float symbolSize)
            : this(symbolType, new GeoSolidBrush(symbolColor), null, symbolSize)
        {
        }

        public SymbolStyle(SymbolType symbolType, GeoColor symbolColor, GeoPen symbolPen, float symbolSize)
            : this(symbolType, new GeoSolidBrush(symbolColor), symbolPen, symbolSize)
        {
        }

        /// <summary>
        /// Size is in screen pixels. It sets the circle's diameter, the cross's end-to-end length
        /// and the scale of every polygon in GetDrawingCoordinates.
        /// </summary>
        public float Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        public GeoBrush FillBrush
        {
            get { return this.fillBrush; }
            set { this.fillBrush = value; }
        }

        public GeoPen OutlinePen
        {
            get { return this.outlinePen; }
            set { this.outlinePen = value; }
        }

        public SymbolType SymbolType
        {
            get { return this.symbolType; }
            set { this.symbolType = value; }
        }

        public static SymbolStyle GetRandom()
        {
            return SymbolStyle.GetRandom(SymbolType.Circle);
        }

        public static SymbolStyle GetRandom(SymbolType symbolType)
        {
            return GetRandom(symbolType, 255);
        }

        public static SymbolStyle GetRandom(SymbolType symbolType, byte alpha)
        {
            return GetRandom(symbolType, alpha, alpha);
        }

        /// <summary>
        /// The fill and outline colours are picked separately. The size is fixed at 8 with a
        /// one-pixel outline, whatever the constructor defaults are.
        /// </summary>
        public static SymbolStyle GetRandom(SymbolType symbolType, byte fillAlpha, byte outlineAlpha)
        {
            return new SymbolStyle(symbolType, GeoColor.GetRandom(fillAlpha), new GeoPen(GeoColor.GetRandom(outlineAlpha), 1), 8f)
                       {
                           Name = "SymbolStyle-Random"
                       };
        }

        /// <summary>
        /// Renders a single symbol centred in a new image of the requested size. The using block
        /// disposes the renderer before the image is returned. For a 40 by 20 size the centre is
        /// (20, 10).
        /// </summary>
        public override GeoImage GetThumbnail(GeoSize size)
        {
            GeoImage image = new GeoImage(size.Width, size.Height);
            using (Renderer renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter))
            {
                renderer.DrawingQuality = DrawingQuality.HighQuality;
                DrawOneSymbol(new ScreenCoordinateF((float)(size.Width * 0.5), (float)(size.Height * 0.5)), renderer);
            }

            return image;
        }

        /// <summary>
        /// position is in map units. ConvertToScreenCoordinate uses the renderer's RenderBound and
        /// resolutions to place it in pixels before the symbol is built around it.
        /// </summary>
        protected override void DrawAt(GeoPoint position, Renderer renderer)
        {
            ScreenCoordinateF screenPoint = GeoConversion.ConvertToScreenCoordinate(position.X, position.Y, renderer.RenderBound, renderer.ResolutionX, renderer.ResolutionY);
            DrawOneSymbol(screenPoint, renderer);
        }

        /// <summary>
        /// Returns one array per stroke or ring. Circle yields one point, Cross yields two
        /// two-point strokes, and every other listed type yields one ring whose last point repeats
        /// the first. A SymbolType with no case leaves the collection empty.
        /// </summary>
        private Collection<ScreenCoordinateF[]> GetDrawingCoordinates(ScreenCoordinateF screenSymbolPoint)
        {
            Collection<ScreenCoordinateF[]> drawingCoordinatesList = new Collection<ScreenCoordinateF[]>();

            switch (this.symbolType)
            {
                case SymbolType.Circle:
                    drawingCoordinatesList.Add(new[] { screenSymbolPoint });
                    break;
                case SymbolType.Cross:
                    // Each arm reaches half of Size from the centre, so with Size 15 the
                    // horizontal stroke runs from X-7.5 to X+7.5.
                    float scaledSize = this.Size * 0.5f;
                    drawingCoordinatesList.Add(new[]
                                                   {
                                                       new ScreenCoordinateF(screenSymbolPoint.X + scaledSize, screenSymbolPoint.Y),
                                                       new ScreenCoordinateF(screenSymbolPoint.X - scaledSize, screenSymbolPoint.Y)
                                                   });
                    drawingCoordinatesList.Add(new[]
                                                   {
                                                       new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y - scaledSize),
                                                       new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y + scaledSize)
                                                   });
                    break;
                case SymbolType.Square:
                    {
                        // The four vertices lie on the axes at 0.70710677 times Size from the
                        // centre. This gives a square standing on a corner whose sides come to
                        // Size; with Size 10 the vertices sit 7.07 pixels out and each side is 10
                        // long.
                        drawingCoordinatesList.Add(new[]
                                                       {
                                                           new ScreenCoordinateF(screenSymbolPoint.X + (this.Size * 0.70710677f), screenSymbolPoint.Y),
                                                           new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y - (this.Size * 0.70710677f)),
                                                           new ScreenCoordinateF(screenSymbolPoint.X - (this.Size * 0.70710677f), screenSymbolPoint.Y),
                                                           new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y + (this.Size * 0.70710677f)),
                                                           new ScreenCoordinateF(screenSymbolPoint.X + (this.Size * 0.70710677f), screenSymbolPoint.Y)
                                                       });
                        break;
                    }

                case SymbolType.Triangle:
                    // root is the distance from the centre to each vertex. With Size 15, root is
                    // about 8.66: the apex sits 8.66 above the centre, the base 4.33 below, and
                    // the base corners 7.5 to either side, so the base is 15 wide. The fourth
                    // point repeats the apex to close the ring.
                    float root = 0.57735026f * this.Size;
                    drawingCoordinatesList.Add(new[]
                                                   {
                                                       new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y - root),
                                                       new ScreenCoordinateF(screenSymbolPoint.X - (0.8660254f * root), screenSymbolPoint.Y + (0.5f * root)),
                                                       new ScreenCoordinateF(screenSymbolPoint.X + (0.8660254f * root), screenSymbolPoint.Y + (0.5f * root)),
                                                       new ScreenCoordinateF(screenSymbolPoint.X, screenSymbolPoint.Y - root)
                                                   });
                    break;
                // Diamond, hexagon and pentagon use GetRegularPoly, whose vertices sit half of
                // Size from the centre.
                case SymbolType.Diamond:
                    drawingCoordinatesList.Add(GetRegularPoly(this.Size, 4, screenSymbolPoint));
                    break;
                case SymbolType.Hexagon:
                    drawingCoordinatesList.Add(GetRegularPoly(this.Size, 6, screenSymbolPoint));
                    break;
                case SymbolType.Pentagon:
                    drawingCoordinatesList.Add(GetRegularPoly(this.Size, 5, screenSymbolPoint));
                    break;
                case SymbolType.Star:
                    drawingCoordinatesList.Add(GetStars(this.Size, screenSymbolPoint));
                    break;
            }

            return drawingCoordinatesList;
        }

        /// <summary>
        /// Places numSides+1 points on a circle of radius scaledSize/2 around offset. The first
        /// point sits straight above the centre, because the angle starts a quarter turn back and
        /// screen Y grows downward. The extra point at i == numSides returns to the start angle
        /// plus a full turn, closing the ring. With scaledSize 10 and 4 sides, the points go top,
        /// right, bottom, left, each 5 pixels out.
        /// </summary>
        private static ScreenCoordinateF[] GetRegularPoly(float scaledSize, int numSides, ScreenCoordinateF offset)
        {
            ScreenCoordinateF[] coordinates = new ScreenCoordinateF[numSides + 1];

            double angle = (Math.PI * 2.0) / numSides;
            double rot = Math.PI / 2.0;
            for (int i = 0; i <= numSides; i++)
            {
                double a = i * angle - rot;
                float x = Convert.ToSingle(Math.Cos(a)) * scaledSize / 2 + offset.X;
                float y = Convert.ToSingle(Math.Sin(a)) * scaledSize / 2 + offset.Y;
                coordinates[i] = new ScreenCoordinateF(x, y);
            }

            return coordinates;
        }

        /// <summary>
        /// Builds a five-pointed star as an 11-point ring, stepping a tenth of a turn at a time
        /// from straight below the centre. Even indices are halved to radius scaledSize/4 for the
        /// inner corners, and odd ones stay at scaledSize/2 for the tips, so the tip at i == 5
        /// points straight up. Index 10 lands back on index 0's angle, closing the ring, and both
        /// are inner corners.
        /// </summary>
        private static ScreenCoordinateF[] GetStars(float scaledSize, ScreenCoordinateF offset)
        {
            ScreenCoordinateF[] coordinates = new ScreenCoordinateF[11];

            double angle = (Math.PI * 2.0) / 10.0;
            double rot = Math.PI / 2.0;
            for (int i = 0; i < coordinates.Length; i++)
            {
                double a = i * angle + rot;
                float x = Convert.ToSingle(Math.Cos(a)) * scaledSize / 2;
                float y = Convert.ToSingle(Math.Sin(a)) * scaledSize / 2;

                if ((i % 2) == 0)
                {
                    x /= 2;
                    y /= 2;
                }

                coordinates[i] = new ScreenCoordinateF(x + offset.X, y + offset.Y);
            }

            return coordinates;
        }

        /// <summary>
        /// Hands every vertex of every array to Rotate with the same angle, unit and anchor, so all
        /// the strokes of one symbol share a single pivot.
        /// </summary>
        private void RotateCoordinates(float angle, AngularUnit angleUnit, Collection<ScreenCoordinateF[]> coordinatesArray, ScreenCoordinateF anchor)
        {
            coordinatesArray.ForEach(coors => coors.ForEach(coordinate => coordinate.Rotate(angle, angleUnit, anchor)));
        }

        private void DrawOneSymbol(ScreenCoordinateF screenPoint, Renderer renderer)
        {
            Collection<ScreenCoordinateF[]> drawingCoordinatesArray = this.GetDrawingCoordinates(screenPoint);
            // An empty list means the SymbolType had no case in GetDrawingCoordinates. Returning
            // here keeps the [0] indexing below from running on an empty collection.
            if (drawingCoordinatesArray.Count <= 0)
            {
                return;
            }

            // Rotation is passed in degrees, with the symbol's own centre as the anchor.
            RotateCoordinates(this.Rotation, AngularUnit.Degree, drawingCoordinatesArray, screenPoint);

            // Only the first array decides the draw mode. A closed ring of more than three points
            // is filled and outlined as an area: 4 points for the triangle, 5 for the square and
            // diamond, up to 11 for the star. A single point becomes an ellipse Size wide and Size
            // high. Anything else, here the two cross strokes, is drawn as open lines with only
            // the outline pen.
            if (drawingCoordinatesArray[0].Length > 3 && drawingCoordinatesArray[0][0].Equals(drawingCoordinatesArray[0][drawingCoordinatesArray[0].Length - 1]))
            {
                renderer.DrawArea(drawingCoordinatesArray, this.outlinePen, this.fillBrush, this.OffsetX, this.OffsetY, this.Level);
            }
            else if (drawingCoordinatesArray[0].Length == 1)
            {
                renderer.DrawEllipse(drawingCoordinatesArray[0][0], this.Size, this.Size, this.outlinePen, this.fillBrush, this.OffsetX, this.OffsetY, this.Level);
            }
            else
            {
                foreach (ScreenCoordinateF[] coordinates in drawingCoordinatesArray)
                {
                    renderer.DrawLine(coordinates, this.outlinePen, this.OffsetX, this.OffsetY, this.Level);
                }
            }
        }

        /// <summary>
        /// Reads the four values under the names SaveAsXml writes, passing null as the fallback for
        /// the brush and the pen.
        /// </summary>
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            this.Size = StorageHelper.ReadFloat(state, "Size");
            this.FillBrush = StorageHelper.ReadStorable<GeoBrush>(state, "FillBrush", null);
            this.OutlinePen = StorageHelper.ReadStorable<GeoPen>(state, "OutlinePen", null);
            this.SymbolType = StorageHelper.ReadEnum<SymbolType>(state, "SymbolType");
        }

        /// <summary>
        /// These element names must stay in step with LoadFromXml, which looks them up by the same
        /// strings.
        /// </summary>
        public override XElement SaveAsXml()
        {
            XElement element = base.SaveAsXml();
            StorageHelper.AppendFloat(element, "Size", this.Size);
            StorageHelper.AppendStorable(element, "FillBrush", this.FillBrush);
            StorageHelper.AppendStorable(element, "OutlinePen", this.OutlinePen);
            StorageHelper.AppendEnum(element, "SymbolType", this.SymbolType);
            return element;
        }
    }
}
