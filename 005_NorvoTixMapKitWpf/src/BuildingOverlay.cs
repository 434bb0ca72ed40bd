/*
 * Renders map features as extruded pseudo-3D buildings on a bitmap that becomes the overlay's
 * image on each draw. Invalidate sorts the features farthest-first from a point 40 pixels below
 * the bottom centre of the screen. DrawCore paints them in that order, so nearer buildings cover
 * farther ones. Each polygon or multipolygon part becomes a Building whose height comes from a
 * field column or the default. Its rings are converted to pixels and scaled away from that same
 * base point to form the roof, and the visible walls are filled before the roof is filled over
 * them.
 */
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NorvoTix.MapKit.Wpf
{
	public class BuildingOverlay : DynamicOverlay
	{
		private Brush roofFillBrush;
		private Brush wallFillBrush;
		private Brush shadowFillBrush;
		private NativeDrawingContext drawingContext;
		private string heightColumn;
		private string levelsColumn;
		/// <summary>
		/// Height in metres used when no column gives a usable positive value.
		/// </summary>
		private int defaultHeight;
		private double metersPerLevel;

		public string HeightColumn
		{
			get { return heightColumn; }
			set { heightColumn = value; }
		}

		public string LevelsColumn
		{
			get { return levelsColumn; }
			set { levelsColumn = value; }
		}

		public int DefaultHeight
		{
			get { return defaultHeight; }
			set { defaultHeight = value; }
		}

		public double MetersPerLevel
		{
			get { return metersPerLevel; }
			set { metersPerLevel = value; }
		}

		public NativeDrawingContext DrawingContext
		{
			get { return drawingContext; }
			set { drawingContext = value; }
		}

		public Brush WallFillBrush
		{
			get { return wallFillBrush; }
			set { wallFillBrush = value; }
		}

		public Brush ShadowFillBrush
		{
			get { return shadowFillBrush; }
			set { shadowFillBrush = value; }
		}

		public Brush RoofFillBrush
		{
			get { return roofFillBrush; }
			set { roofFillBrush = value; }
		}

		public BuildingOverlay() : this(null) { }

		public BuildingOverlay(FeatureSource buildingSource) : base(buildingSource)
		{
			// Defaults: 40 m per building and 3.5 m per level; the overlay is drawn only up to
			// scale 5000.
			defaultHeight = 40;
			metersPerLevel = 3.5;

			MaxScale = 5000;

			// Alpha 219 of 255 leaves the roof, wall and shadow fills slightly transparent.
			roofFillBrush = new SolidColorBrush(Color.FromArgb(219, 232, 228, 224));
			wallFillBrush = new SolidColorBrush(Color.FromArgb(219, 200, 190, 180));
			shadowFillBrush = new SolidColorBrush(Color.FromArgb(219, 168, 152, 136));

			drawingContext = new RenderTargetBitmapDrawingContext();
		}

		/// <summary>
		/// Returns only the configured non-empty column names, so the list is empty when neither
		/// HeightColumn nor LevelsColumn is set.
		/// </summary>
		protected override IEnumerable<string> GetRequiredFieldColumns()
		{
			List<string> columnNames = new List<string>();

			if (!string.IsNullOrEmpty(HeightColumn))
				columnNames.Add(HeightColumn);

			if (!string.IsNullOrEmpty(LevelsColumn))
				columnNames.Add(LevelsColumn);

			return columnNames;
		}

		protected internal override void Invalidate(MapInfo mapInfo)
		{
			base.Invalidate(mapInfo);

			// This screen point matches baseLocation in DrawCore, so sorting distance and
			// perspective projection use the same origin.
			ScreenCoordinateF screenLocation = new ScreenCoordinateF((float)mapInfo.ScreenWidth * 0.5f, (float)mapInfo.ScreenHeight + 40f);
			GeoPoint geoPoint = new GeoPoint(GeoConversion.ConvertToWorldCoordinate(screenLocation, mapInfo.CurrentBound, mapInfo.ScreenWidth, mapInfo.ScreenHeight));

			//Features are sorted by their distance to a point below the screen
			DrawingFeatures.Sort(new FeatureLocationComparer(geoPoint));
		}

		protected override void DrawCore(MapInfo mapInfo)
		{
			DynamicImage.Width = mapInfo.ScreenWidth;
			DynamicImage.Height = mapInfo.ScreenHeight;

			int width = (int)Math.Ceiling(DynamicImage.Width);
			int height = (int)Math.Ceiling(DynamicImage.Height);

			ImageSource imageSource = DynamicImage.Source as ImageSource;

			// An existing image of the same pixel size is cleared and reused; a missing or
			// differently sized image is replaced with a new one.
			if (imageSource == null || Math.Abs(imageSource.Width - width) > 0.000001 || Math.Abs(imageSource.Height - height) > 0.000001)
				imageSource = drawingContext.NewImageSource(width, height);
			else
				drawingContext.Clear(imageSource);

			try
			{
				drawingContext.Open(imageSource);

				Point baseLocation = new Point(mapInfo.ScreenWidth * 0.5, mapInfo.ScreenHeight + 40);

				var buildings = DrawingFeatures.SelectMany(GetBuildings);
				foreach (var item in buildings)
				{
					// Scales metres to pixels by zoom: at ScaleLevelIndex 18 the divisor is 8, so
					// 40 m gives 5 px; at 19 it is 4, giving 10 px.
					double adjacent = 8.0 / Math.Pow(2, mapInfo.ScaleLevelIndex - buildingMaxLvl);
					// Capping at MaxSideHeight (400) keeps footprintHeightPoint - height at 50 or
					// more in CreateVanishingPointView, so the scale factor stays finite and
					// positive.
					double sideHeight = Math.Min(item.Height / adjacent, MaxSideHeight);

					double vp = 0;
					var outerVertices = item.BuildingPolygon.OuterRing.Coordinates.Select(c => GeoCoordinateToPoint(c)).ToArray();

					Point[][] innerVertices = null;
					if (item.BuildingPolygon.InnerRings.Count > 0)
						innerVertices = item.BuildingPolygon.InnerRings.Select(r => r.Coordinates.Select(c => GeoCoordinateToPoint(c)).ToArray()).ToArray();

					DrawOnBase(drawingContext, sideHeight, vp, outerVertices, innerVertices, item.IsCounterClockwise,
						baseLocation, wallFillBrush, shadowFillBrush, roofFillBrush);
				}

			}
			finally
			{
				// Runs even if drawing throws, so the context is closed and whatever was drawn is
				// still assigned to the image.
				drawingContext.Close();
				DynamicImage.Source = drawingContext.ImageSource;
			}

		}

		/// <summary>
		/// Walls of the outer ring are drawn first, then walls of each inner ring, and the roof
		/// last so it covers them. Inner roof rings become holes in the roof fill.
		/// </summary>
		private void DrawOnBase(NativeDrawingContext gps, double height, double vp, Point[] outerPoints, Point[][] innerPoints, bool isClockwise,
			Point basePoint, Brush wallBrush, Brush shadowBrush, Brush roofBrush)
		{
			var roofPoints = CreateVanishingPointView(gps, height, vp, outerPoints, isClockwise, basePoint, wallBrush, shadowBrush);

			Point[][] roofInnerPoints = null;
			if (innerPoints != null)
			{
				roofInnerPoints = new Point[innerPoints.Length][];

				for (int i = 0; i < innerPoints.Length; i++)
				{
					var points = innerPoints[i];

					var innerPolygon = CreateVanishingPointView(gps, height, vp, points, isClockwise, basePoint, wallBrush, shadowBrush);

					roofInnerPoints[i] = innerPolygon.ToArray();
				}
			}

			DrawRoof(gps, roofPoints, roofInnerPoints, roofBrush);
		}

		/// <summary>
		/// A multipolygon yields one Building per part, all with the feature's height; any other
		/// geometry type yields nothing and is not drawn.
		/// </summary>
		private IEnumerable<Building> GetBuildings(Feature feature)
		{
			var geometry = feature.Geometry;

			var polygon = geometry as GeoPolygon;
			if (polygon != null)
			{
				yield return new Building { BuildingPolygon = polygon, Height = GetFeatureHeight(feature) };
			}
			else
			{
				var multiPolygon = geometry as GeoMultiPolygon;
				if (multiPolygon != null)
				{
					foreach (var subPolygon in multiPolygon.Polygons)
						yield return new Building { BuildingPolygon = subPolygon, Height = GetFeatureHeight(feature) };
				}
			}
		}

		private int GetFeatureHeight(Feature feature)
		{
			int result = DefaultHeight;

			// A height column that is present takes precedence. If its value fails to parse or is
			// not positive, the default is used even when a levels column exists. A parsed value
			// is used as the height in metres.
			if (!string.IsNullOrEmpty(HeightColumn) && feature.FieldValues.ContainsKey(HeightColumn))
			{
				int height;
				if (int.TryParse(feature.FieldValues[HeightColumn], NumberStyles.Number, CultureInfo.InvariantCulture, out height) && height > 0)
					result = height;
			}
			else if (!string.IsNullOrEmpty(LevelsColumn) && feature.FieldValues.ContainsKey(LevelsColumn))
			{
				int levels;
				// For example, "5" levels at 3.5 m gives 17.5, truncated to 17.
				if (int.TryParse(feature.FieldValues[LevelsColumn], NumberStyles.Number, CultureInfo.InvariantCulture, out levels) && levels > 0)
					result = (int)(levels * MetersPerLevel);
			}

			return result;
		}

		/// <summary>
		/// Maps world to pixel coordinates with Y flipped. With upper-left (1000, 5000) and
		/// resolution 2, the coordinate (1100, 4800) becomes (50, 100).
		/// </summary>
		private Point GeoCoordinateToPoint(GeoCoordinate c)
		{
			double x = (c.X - MapInfo.CurrentBound.UpperLeft.X) / MapInfo.CurrentResolution;
			double y = (MapInfo.CurrentBound.UpperLeft.Y - c.Y) / MapInfo.CurrentResolution;
			return new Point(x, y);
		}

		private static void DrawRoof(NativeDrawingContext gps, Point[] roofPoints, Point[][] roofInnerPoints, Brush roofBrush)
		{
			gps.FillPolygon(roofPoints, roofInnerPoints, roofBrush);
		}

		/// <summary>
		/// Starts at the first point and adds unstroked line segments to each later one; an empty
		/// list throws at roof[0].
		/// </summary>
		private static PathFigure CreateRoofPath(List<Point> roof)
		{
			PathFigure result = new PathFigure();
			result.StartPoint = roof[0];

			for (int i = 1; i < roof.Count; i++)
				result.Segments.Add(new LineSegment(roof[i], false));

			return result;
		}

		private static Point[] CreateVanishingPointView(NativeDrawingContext gps, double height, double vp, Point[] footprint, bool isClockwise,
			Point basePoint, Brush wallBrush, Brush shadowBrush)
		{
			// Scale factor for roof vertices: a side height of 5 gives 450 / 445 ≈ 1.011, and the
			// 400 cap gives 9.
			double footHeightPoint = footprintHeightPoint / (footprintHeightPoint - height);

			List<Point> roof = new List<Point>();

			// Treats the ring as closed with the last vertex repeating the first, so Length - 1
			// edges are walked and the roof gets one point per distinct vertex.
			for (int i = 0; i < footprint.Length - 1; i++)
			{
				//Assume footprint in counter-clockwise
				int x = (int)footprint[i].X;
				int y = (int)footprint[i].Y;
				Point PointA = new Point(x, y);

				int ax = (int)footprint[i + 1].X;
				int ay = (int)footprint[i + 1].Y;
				Point PointB = new Point(ax, ay);

				Point transformedPA = TransformPoint2Point(PointA, footHeightPoint, basePoint);
				Point transformedPB = TransformPoint2Point(PointB, footHeightPoint, basePoint);

				// Stays null when the cross-product test below fails, and that edge gets no wall.
				Brush fillBrush = null;

				if (isClockwise)
				{
					Swap(ref PointA, ref PointB);
					Swap(ref transformedPA, ref transformedPB);
				}

				//Facing North, NE, E, SE is not visible (clock wise)
				if ((PointB.X - PointA.X) * (transformedPA.Y - PointA.Y) > (transformedPA.X - PointA.X) * (PointB.Y - PointA.Y))
				{
					// Edges running down-right or up-left on screen (X and Y change with the same
					// sign) get the shadow brush; all others, including purely horizontal or
					// vertical edges, get the wall brush.
					if ((PointA.X < PointB.X && PointA.Y < PointB.Y) ||
						(PointA.X > PointB.X && PointA.Y > PointB.Y))
					{
						//Shadowside
						fillBrush = shadowBrush;
					}
					else
					{
						//Wall side
						fillBrush = wallBrush;
					}
				}

				if (fillBrush != null)
				{
					// Quad order: base edge reversed, then the matching roof edge, giving a
					// non-crossing outline.
					Point[] pointArray = { PointB, PointA, transformedPA, transformedPB };

					gps.FillQuad(pointArray, fillBrush);
				}

				roof.Add(transformedPA);
			}

			return roof.ToArray();
		}

		/// <summary>
		/// Pushes a point away from mapZeroPoint by factor and truncates. With base (400, 640),
		/// point (400, 540) and factor 1.011, Y becomes 538.9, stored as 538.
		/// </summary>
		private static Point TransformPoint2Point(Point b, double factor, Point mapZeroPoint)
		{
			double result1 = (b.X - mapZeroPoint.X) * factor + mapZeroPoint.X;
			double result2 = (b.Y - mapZeroPoint.Y) * factor + mapZeroPoint.Y;

			return new Point((int)result1, (int)result2);
		}

		private static void Swap<T>(ref T lhs, ref T rhs)
		{
			T temp = lhs;
			lhs = rhs;
			rhs = temp;
		}



		/// <summary>
		/// Zoom index at which the metres-to-pixels divisor in DrawCore equals 8.
		/// </summary>
		private static int buildingMaxLvl = 18;
		private static int footprintHeightPoint = 450;
		private static int MaxSideHeight = footprintHeightPoint - 50;

		/// <summary>
		/// One polygon to extrude, with its height and the orientation of its outer ring;
		/// orientation is recomputed whenever a different polygon is assigned.
		/// </summary>
		class Building
		{
			private static readonly double DefaultHeight = 40;

			private GeoPolygon buildingPolygon;
			private double height;
			private bool isCounterClockwise;

			public Building()
			{
				Height = DefaultHeight;
			}

			public GeoPolygon BuildingPolygon
			{
				get { return buildingPolygon; }
				set
				{
					if (buildingPolygon == value)
						return;

					buildingPolygon = value;

					IsCounterClockwise = IsPolygonCounterClockwise(buildingPolygon.OuterRing.Coordinates.ToArray());
				}
			}

			public double Height
			{
				get { return height; }
				set { height = value; }
			}

			public bool IsCounterClockwise
			{
				get { return isCounterClockwise; }
				private set { isCounterClockwise = value; }
			}

			/// <summary>
			/// Checks orientation at the vertex with the greatest Y, the first one on ties, using
			/// its neighbours in a closed ring. For the square (0,0),(1,0),(1,1),(0,1),(0,0), the
			/// top vertex is (1,1) at index 2, so vLast is (1,0) and vNext is (0,1). That gives z =
			/// 1, so the ring is counterclockwise.
			/// </summary>
			private static bool IsPolygonCounterClockwise(GeoCoordinate[] vertices)
			{
				{
					GeoCoordinate v0 = new GeoCoordinate(double.MinValue, double.MinValue);
					int maxPointIndex = 0;
					int maxPointCount = vertices.Length;

					for (int maxIndex = 0; maxIndex < maxPointCount; maxIndex++)
					{
						if (vertices[maxIndex].Y > v0.Y)
						{
							v0 = vertices[maxIndex];
							maxPointIndex = maxIndex;
						}
					}
					// Wrapping skips the duplicated closing vertex: before index 0 comes Length -
					// 2, and after the last index comes 1.
					int last = maxPointIndex - 1;
					if (last < 0)
						last = maxPointCount - 2;
					GeoCoordinate vLast = vertices[last];

					int next = maxPointIndex + 1;
					if (next >= maxPointCount)
						next = 1;
					GeoCoordinate vNext = vertices[next];

					double ax = vLast.X - v0.X;
					double ay = vLast.Y - v0.Y;
					double bx = vNext.X - v0.X;
					double by = vNext.Y - v0.Y;
					double z = (bx * ay) - (by * ax);

					if (z != 0)
						return z > 0;

					// When the neighbours are collinear with the top vertex, the order of their X
					// values decides.
					return vLast.X > vNext.X;
				}
			}
		}

		/// <summary>
		/// Farthest first comparer
		/// </summary>
		private class FeatureLocationComparer : Comparer<Feature>
		{
			private GeoPoint baseLocation;

			public FeatureLocationComparer(GeoPoint baseLocation)
			{
				this.baseLocation = baseLocation;
			}

			public override int Compare(Feature x, Feature y)
			{
				double xDist = x.Geometry.GetCentroid().GetDistanceTo(baseLocation);
				double yDist = y.Geometry.GetCentroid().GetDistanceTo(baseLocation);
				// Larger distance sorts first. The truncation to int makes features whose
				// distances differ by less than 1 unit compare equal, such as 10.7 and 10.2.
				return (int)(yDist - xDist);
			}
		}
	}
}
