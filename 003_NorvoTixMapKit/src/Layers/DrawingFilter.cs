/*
 * Decides, for a map drawing pass, whether each geometry needs drawing, by checking its bound
 * against a drawing extent and a grid of screen pixels. Filter(GeoBound) reprojects the bound if
 * the projection allows it, excludes bounds outside the extent, and draws larger bounds in full. A
 * bound at most two pixels wide and high is drawn in simplified form only if it reaches a pixel
 * not yet claimed. Initialize recomputes the resolution and clears the grid and both result
 * collections whenever the extent, projection or screen size changes, so filtering state starts
 * over after any setting change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Determines whether the geometry need drawing.
    /// </summary>
    public class DrawingFilter
    {
        private int screenWidth;
        private int screenHeight;
        private Projection projection;
        private GeoBound drawingBound;
        private double resolutionX;
        private double resolutionY;
        private Collection<GeoBound> filteredBounds;
        /// <summary>
        /// Marks screen cells already claimed by a simplified bound; it persists across Filter
        /// calls until Initialize runs.
        /// </summary>
        private bool[,] filterMatrix;
        private bool canProjection;
        private KeyedCollection<Feature> filteredFeatures;

        public DrawingFilter() : this(null, null, 0, 0)
        {
        }

        public DrawingFilter(GeoBound drawingBound, Projection projection, int screenWidth, int screenHeight)
        {
            this.DrawingBound = drawingBound;
            this.Projection = projection;
            this.ScreenWidth = screenWidth;
            this.ScreenHeight = screenHeight;

            // The setters run Initialize only when a value differs from the field's default, so
            // this call makes sure the grid and collections exist even when every argument is null
            // or zero.
            this.Initialize();
        }

        public Projection Projection
        {
            get { return projection; }
            set
            {
                if (projection != value)
                {
                    projection = value;
                    // Filter reprojects bounds only while this flag is true; it changes only
                    // through this setter.
                    canProjection = projection != null && projection.CanReproject;
                    this.Initialize();
                }
            }
        }

        public int ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                if (screenWidth != value)
                {
                    screenWidth = value;
                    Initialize();
                }
            }
        }

        public int ScreenHeight
        {
            get { return screenHeight; }
            set
            {
                if (screenHeight != value)
                {
                    screenHeight = value;
                    Initialize();
                }
            }
        }

        public GeoBound DrawingBound
        {
            get { return drawingBound; }
            set
            {
                if (drawingBound != value)
                {
                    drawingBound = value;
                    Initialize();
                }
            }
        }

        public Collection<GeoBound> FilteredBounds
        {
            get { return this.filteredBounds; }
        }

        public double ResolutionX
        {
            get { return resolutionX; }
        }

        public double ResolutionY
        {
            get { return resolutionY; }
        }

        public bool[,] FilterMatrix
        {
            get { return filterMatrix; }
        }

        public bool CanProjection
        {
            get { return canProjection; }
        }

        public KeyedCollection<Feature> FilteredFeatures
        {
            get { return filteredFeatures; }
        }

        /// <summary>
        /// Builds a geometry from the bound's vertices matching the requested type; Point uses only
        /// the lower-left corner, GeometryCollection holds both a line and a polygon, and any other
        /// type returns null.
        /// </summary>
        public static Geometry SimplifyBound(GeoBound bound, WellKnownType wellKnownType)
        {
            Geometry shape = null;

            if (wellKnownType == WellKnownType.Point)
            {
                return new GeoPoint(bound.LowerLeft);
            }

            GeoCoordinate[] vertices = bound.GetVertices().ToArray();

            switch (wellKnownType)
            {
                case WellKnownType.LineString:
                case WellKnownType.MultiLineString:
                    shape = new GeoLine(vertices);
                    break;
                case WellKnownType.Polygon:
                case WellKnownType.MultiPolygon:
                    shape= new GeoPolygon(vertices);
                    break;
                case WellKnownType.MultiPoint:
                    shape = new GeoMultiPoint(vertices.Select(c => new GeoPoint(c)));
                    break;
                case WellKnownType.GeometryCollection:
                    shape = new GeometryCollection { Geometries = {
                        new GeoLine(vertices),
                        new GeoPolygon(vertices)
                    } };
                    break;
            }

            return shape;
        }

        /// <summary>
        /// Records the feature only when its bound is drawn simplified, so FilteredFeatures holds
        /// only features that claimed new pixels.
        /// </summary>
        public DrawingFilterResult Filter(Feature feature)
        {
            DrawingFilterResult filterResult = this.Filter(feature.GetBound());

            if (filterResult == DrawingFilterResult.IncludeSimplified)
            {
                this.FilteredFeatures.Add(feature);
            }

            return filterResult;
        }

        public DrawingFilterResult Filter(GeoBound bound)
        {
            GeoBound projectedBound = bound;
            projectedBound.Id = bound.Id;

            if (canProjection)
            {
                projectedBound = projection.ConvertToTarget(bound);
            }

            // Bounds outside the extent are excluded before the grid is touched, so they claim no
            // pixels.
            if (projectedBound.Disjoints(drawingBound))
            {
                return DrawingFilterResult.Exclude;
            }

            double width = projectedBound.Width / this.resolutionX;
            double height = projectedBound.Height / this.resolutionY;
            // Sizes in pixels: with resolution 1, a bound 1.5 by 0.5 units is 1.5 by 0.5 pixels
            // and is simplified.
            bool isSimplified = width <= 2 && height <= 2;

            DrawingFilterResult result = DrawingFilterResult.Include;

            if (isSimplified)
            {
                int screenMinX = GetValueInRange((int)((projectedBound.MinX - this.drawingBound.MinX) / this.resolutionX), 0, this.screenWidth);
                // Screen rows count down from the extent's top, so Y is measured from
                // drawingBound.MaxY.
                int screenMinY = GetValueInRange((int)((this.drawingBound.MaxY - projectedBound.MaxY) / this.resolutionY), 0, this.screenHeight);
                // The end cell is the start cell plus the truncated pixel size, clamped. Example
                // with extent MinX 0, MaxY 100 and resolution 1: bound MinX 10.2, MaxY 50, 1.5 by
                // 0.5 gives cells x 10 to 11, y 50; a second identical bound finds both cells set
                // and is excluded.
                int screenMaxX = GetValueInRange(screenMinX + (int)width, 0, this.screenWidth);
                int screenMaxY = GetValueInRange(screenMinY + (int)height, 0, this.screenHeight);

                if (FillSpaceMatrix(this.filterMatrix, screenMinX, screenMinY, screenMaxX, screenMaxY))
                {
                    result = DrawingFilterResult.IncludeSimplified;
                    filteredBounds.Add(projectedBound);
                }
                else
                {
                    result = DrawingFilterResult.Exclude;
                }
            }

            return result;
        }

        private void Initialize()
        {
            if (this.drawingBound != null)
            {
                // Units per pixel.
                this.resolutionX = this.drawingBound.Width / this.screenWidth;
                this.resolutionY = this.drawingBound.Height / this.screenHeight;
            }

            // One extra cell per axis, because clamped indexes can equal screenWidth or
            // screenHeight.
            this.filterMatrix = new bool[this.screenWidth + 1, this.screenHeight + 1];
            this.filteredBounds = new Collection<GeoBound>();
            this.filteredFeatures = new KeyedCollection<Feature>();
        }

        /// <summary>
        /// Marks every cell in the inclusive rectangle and returns true if at least one was unset
        /// beforehand; it does not stop at the first free cell, so the whole rectangle is always
        /// claimed.
        /// </summary>
        private static bool FillSpaceMatrix(bool[,] spaceMatrix, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            bool filter = true;

            for (int i = screenMinX; i <= screenMaxX; i++)
            {
                for (int j = screenMinY; j <= screenMaxY; j++)
                {
                    if (filter && !spaceMatrix[i, j])
                    {
                        filter = false;
                    }

                    spaceMatrix[i, j] = true;
                }
            }

            return !filter;
        }

        /// <summary>
        /// Clamps value to the inclusive range from minValue to maxValue.
        /// </summary>
        private static int GetValueInRange(int value, int minValue, int maxValue)
        {
            if (value < minValue)
            {
                return minValue;
            }

            if (value > maxValue)
            {
                return maxValue;
            }

            return value;
        }
    }
}
