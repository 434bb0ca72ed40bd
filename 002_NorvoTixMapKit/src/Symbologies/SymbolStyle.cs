using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;
namespace NorvoTix.MapKit.Symbologies {
    /// <summary>
    /// A style that represents a symbol geometry.
    /// </summary>
    public partial class SymbolStyle : PointStyle {
        private GeoBrush m_fillBrush;
        private GeoPen m_outlinePen;
        private SymbolType m_symbolType;
        /// <summary>
        /// Size is the symbol's extent in screen units: circle diameter, cross length end to end,
        /// polygon and star outer diameter, and side length of square and triangle.
        /// </summary>
        private float m_symbolSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolStyle"/> class.
        /// </summary>
        /// <param name="symbolType">The <see cref="SymbolType"/>.</param>
        /// <param name="symbolBrush">The symbol brush.</param>
        /// <param name="symbolPen">The symbol pen.</param>
        /// <param name="symbolSize">The symbol size.</param>
        public SymbolStyle(SymbolType symbolType, GeoBrush symbolBrush, GeoPen symbolPen, float symbolSize = 15.0f) {
            m_symbolType = symbolType;
            this.Size = symbolSize;
            m_fillBrush = symbolBrush;
            m_outlinePen = symbolPen;
        }

        /// <summary>
        /// Gets or sets the size of the point.
        /// </summary>
        /// <value>The size of the point.</value>
        public float Size { get { return m_symbolSize; } set { m_symbolSize = value; } }

        /// <summary>
        /// Gets or sets the color of the symbol.
        /// </summary>
        /// <value>The color of the symbol.</value>
        public GeoBrush FillBrush { get { return m_fillBrush; } set { m_fillBrush = value; } }

        /// <summary>
        /// Gets or sets the color of the symbol outline.
        /// </summary>
        /// <value>The color of the symbol outline.</value>
        public GeoPen OutlinePen { get { return m_outlinePen; } set { m_outlinePen = value; } }

        /// <summary>
        /// Gets or sets the type of the symbol.
        /// </summary>
        /// <value>The type of the symbol.</value>
        public SymbolType SymbolType { get { return m_symbolType; } set { m_symbolType = value; } }

        /// <summary>
        /// Gets a random <see cref="SymbolStyle"/>.
        /// </summary>
        public static SymbolStyle GetRandom() {
            return GetRandom(SymbolType.Circle);
        }

        /// <summary>
        /// Gets a random <see cref="SymbolStyle"/> using the specified symbol type.
        /// </summary>
        /// <param name="symbolType">The type of the symbol.</param>
        public static SymbolStyle GetRandom(SymbolType symbolType) {
            return GetRandom(symbolType, 255);
        }

        /// <summary>
        /// Gets a random <see cref="SymbolStyle"/> using the specified symbol type and alpha value.
        /// </summary>
        /// <param name="symbolType">The type of the symbol.</param>
        /// <param name="alpha">The alpha.</param>
        public static SymbolStyle GetRandom(SymbolType symbolType, byte alpha) {
            return GetRandom(symbolType, alpha, alpha);
        }
        /// <summary>
        /// Gets a random <see cref="SymbolStyle"/> using the specified symbol, fill alpha and outline alpha.
        /// </summary>
        public static SymbolStyle GetRandom(SymbolType symbolType, byte fillAlpha, byte outlineAlpha) {
            SymbolStyle symbolStyle = new SymbolStyle(symbolType, GeoColor.GetRandom(fillAlpha), GeoColor.GetRandom(outlineAlpha), 1, 8);
            symbolStyle.Name = "SymbolStyle-Random";
            return symbolStyle;
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="size">The size.</param>
        public override GeoImage GetThumbnail(GeoSize size) {
            GeoImage image = new GeoImage((int)size.Width, (int)size.Height);
            using (Renderer renderer = Renderer.Open(
                image, new GeoBound(0, 0, size.Width, size.Height),
                GeoUnit.Meter)) {
                renderer.DrawingQuality = DrawingQuality.HighQuality;
                // The symbol is centred in the image. DrawAt still applies Rotation, OffsetX and
                // OffsetY, so the preview shows them.
                DrawAt(new ScreenCoordinateF((float)(size.Width * 0.5), (float)(size.Height * 0.5)), renderer);
            }
            return image;
        }

        /// <summary>
        /// Draws the symbol at the specified position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="renderer">The renderer.</param>
        protected override void DrawAt(GeoPoint position, Renderer renderer) {
            // The world position is converted to screen coordinates using the renderer's current
            // bound and resolution, then the screen-space overload draws it.
            ScreenCoordinateF coordinate = GeoConversion.ConvertToScreenCoordinate(position.X, position.Y, renderer.RenderBound, renderer.ResolutionX, renderer.ResolutionY);
            DrawAt(coordinate, renderer);
        }

        #region Helper
        private Collection<ScreenCoordinateF[]> GetCoordinates(ScreenCoordinateF anchor) {
            Collection<ScreenCoordinateF[]> coordinatesArray = new Collection<ScreenCoordinateF[]>();
            switch (m_symbolType) {
                case SymbolType.Circle:
                    coordinatesArray.Add(new[] { anchor });
                    break;
                case SymbolType.Cross:
                    // Each arm reaches Size / 2 from the anchor, so both strokes are Size long;
                    // for Size 15 they span 7.5 each way.
                    float axial = (Size * 0.5f);
                    coordinatesArray.Add(new[] { new ScreenCoordinateF(anchor.X + axial, anchor.Y), new ScreenCoordinateF(anchor.X - axial, anchor.Y) });
                    coordinatesArray.Add(new[] { new ScreenCoordinateF(anchor.X, anchor.Y - axial), new ScreenCoordinateF(anchor.X, anchor.Y + axial) });
                    break;
                case SymbolType.Square:
                    // A square turned 45 degrees: vertices lie Size * √2 / 2 from the anchor,
                    // giving sides of length Size. The fifth point repeats the first, so DrawAt
                    // draws it as an area.
                    coordinatesArray.Add(new[] { 
                        new ScreenCoordinateF(anchor.X + Size * (float)Math.Sqrt(2) * 0.5f, anchor.Y),
                        new ScreenCoordinateF(anchor.X, anchor.Y - Size * (float)Math.Sqrt(2)  * 0.5f),
                        new ScreenCoordinateF(anchor.X - Size*(float)Math.Sqrt(2) * 0.5f, anchor.Y),
                        new ScreenCoordinateF(anchor.X, anchor.Y + Size *(float)Math.Sqrt(2)  * 0.5f), 
                        new ScreenCoordinateF(anchor.X + Size*(float)Math.Sqrt(2) * 0.5f, anchor.Y) });
                    break;
                case SymbolType.Triangle:
                    // Equilateral triangle with side Size: the apex is at Y - Size / √3, and the
                    // base corners are Size / 2 to each side at Y + Size / (2√3). For Size 15 that
                    // is 8.66, ±7.5 and 4.33. The fourth point repeats the apex to close the ring.
                    coordinatesArray.Add(new[] { new ScreenCoordinateF(anchor.X, anchor.Y - Size * (float)(1 / Math.Sqrt(3))), new ScreenCoordinateF(
                        (float)(anchor.X - Size * Math.Sqrt(3) * 0.5f * (1 / Math.Sqrt(3))), (float)(anchor.Y + Size * 0.5 * (float)(1 / Math.Sqrt(3)))),
                        new ScreenCoordinateF((float)(anchor.X + Size * Math.Sqrt(3) * 0.5f * (1 / Math.Sqrt(3))), (float)(anchor.Y + Size * 0.5 * (float)(1 / Math.Sqrt(3)))),
                        new ScreenCoordinateF(anchor.X, anchor.Y - Size * (float)(1 / Math.Sqrt(3))) });
                    break;
                case SymbolType.Diamond:
                    coordinatesArray.Add(GetPolygonCoordinatesForSymbols(Size, 4, anchor));
                    break;
                case SymbolType.Hexagon:
                    coordinatesArray.Add(GetPolygonCoordinatesForSymbols(Size, 6, anchor));
                    break;
                case SymbolType.Pentagon:
                    coordinatesArray.Add(GetPolygonCoordinatesForSymbols(Size, 5, anchor));
                    break;
                case SymbolType.Star:
                    coordinatesArray.Add(GetStarCoordinatesForSymbols((Size), anchor));
                    break;
            }
            return coordinatesArray;
        }

        /// <summary>
        /// Regular polygon with circumradius size / 2. The first vertex is at angle -π/2, so it
        /// lies on the anchor's X. The array has vertexCount + 1 entries, and the last is computed
        /// a full turn after the first, closing the ring for area drawing.
        /// </summary>
        private static ScreenCoordinateF[] GetPolygonCoordinatesForSymbols(float size, int vertexCount, ScreenCoordinateF anchor) {
            ScreenCoordinateF[] coordinates = new ScreenCoordinateF[vertexCount + 1];
            double circle = Math.PI * 2 / vertexCount;
            // The minus value on the angle is used to adjust the shape to the top
            double offsetAngle = Math.PI * .5f;
            for (int i = 0; i <= vertexCount; i++) {
                double angle = i * circle - offsetAngle;
                float dx = Convert.ToSingle(Math.Cos(angle)) * size / 2 + anchor.X;
                float dy = Convert.ToSingle(Math.Sin(angle)) * size / 2 + anchor.Y;
                coordinates[i] = new ScreenCoordinateF(dx, dy);
            }
            return coordinates;
        }

        private static ScreenCoordinateF[] GetStarCoordinatesForSymbols(float size, ScreenCoordinateF anchor) {
            // Ten points alternate between inner radius size / 4 (even indices) and outer radius
            // size / 2 (odd indices), 36 degrees apart; the eleventh, a full turn on, closes the
            // ring. Index 5 is an outer point at 3π/2, the same direction polygons start from.
            ScreenCoordinateF[] coordinates = new ScreenCoordinateF[11];
            double circle = Math.PI / 5;
            double offsetAngle = Math.PI * .5f;
            for (int i = 0; i < coordinates.Length; i++) {
                double angle = i * circle + offsetAngle;
                float dx = Convert.ToSingle(Math.Cos(angle)) * size / 2;
                float dy = Convert.ToSingle(Math.Sin(angle)) * size / 2;
                if (i % 2 == 0) {
                    dx /= 2;
                    dy /= 2;
                }
                coordinates[i] = new ScreenCoordinateF(dx + anchor.X, dy + anchor.Y);
            }
            return coordinates;
        }

        private void RotateCoordinates(float angle, AngularUnit angleUnit, Collection<ScreenCoordinateF[]> coordinatesArray, ScreenCoordinateF anchor) {
            coordinatesArray.ForEach((coors) => coors.ForEach((coordinate) => coordinate.Rotate(angle, angleUnit, anchor)));
        }

        private void DrawAt(ScreenCoordinateF anchor, Renderer renderer) {
            // Generate referenced coodinates
            Collection<ScreenCoordinateF[]> coordinatesArray = GetCoordinates(anchor);

            // Symbol types without a case yield no parts, so nothing is drawn.
            if (coordinatesArray.Count > 0) {
                // Rotate symbol based on rotation angle
                RotateCoordinates(this.Rotation, AngularUnit.Degree, coordinatesArray, anchor);
                // Draw symbol
                if (coordinatesArray[0].Length > 3 && coordinatesArray[0][0].Equals(coordinatesArray[0][coordinatesArray[0].Length - 1])) {
                    renderer.DrawArea(coordinatesArray, m_outlinePen, m_fillBrush, OffsetX, OffsetY, Level);
                } else if (coordinatesArray[0].Length == 1) {
                    // The anchor is the circle's centre, and Size is used for both axes.
                    renderer.DrawEllipse(coordinatesArray[0][0], this.Size, this.Size, m_outlinePen, m_fillBrush, OffsetX, OffsetY, this.Level);
                } else {
                    foreach (ScreenCoordinateF[] coordinates in coordinatesArray) {
                        renderer.DrawLine(coordinates, m_outlinePen, OffsetX, OffsetY, Level);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="state">The <see cref="System.Xml.Linq.XElement"/> instance containing the state of this object</param>
        public override void LoadFromXml(XElement state) {
            base.LoadFromXml(state);
            // These keys must match those written by SaveAsXml.
            this.Size = StorageHelper.LoadSingle(state, "Size");
            this.FillBrush = StorageHelper.LoadObject<GeoBrush>(state, "FillBrush");
            this.OutlinePen = StorageHelper.LoadObject<GeoPen>(state, "OutlinePen");
            this.SymbolType = StorageHelper.LoadEnum<SymbolType>(state, "SymbolType");
        }

        /// <summary>
        /// Saves current object state as XML.
        /// </summary>
        public override XElement SaveAsXml() {
            XElement state = base.SaveAsXml();
            StorageHelper.SaveSingle(state, "Size", this.Size);
            StorageHelper.SaveObject(state, "FillBrush", this.FillBrush);
            StorageHelper.SaveObject(state, "OutlinePen", this.OutlinePen);
            StorageHelper.SaveEnum(state, "SymbolType", this.SymbolType);
            return state;
        }
    }
}
