using System.Collections.Generic;
using System.Linq;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Symbologies
{
	/// <summary>
	/// Styling object for features currently in tracking moving / resizing.
	/// </summary>
	public class InTrackingFillStyle : FillStyle
	{
		private GeoPen dynamicStrokePen;

		/// <summary>
		/// Initializes a new instance with no brush and no pens; the storage code creates styles
		/// this way before loading their state.
		/// </summary>
		public InTrackingFillStyle ()
			: this(null, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the NorvoTix.MapKit.Symbologies.InTrackingFillStyle class.
		/// </summary>
		/// <param name="fillBrush">Fill brush</param>
		/// <param name="outlinePen">Outline pen</param>
		/// <param name="dynamicStrokePen">Stroke pen</param>
		public InTrackingFillStyle (GeoBrush fillBrush, GeoPen outlinePen, GeoPen dynamicStrokePen)
			: base(fillBrush, outlinePen)
		{
			this.dynamicStrokePen = dynamicStrokePen;

		}

		/// <summary>
		/// Gets or sets the stroke pen used when the feature is still changing.
		/// </summary>
		public GeoPen DynamicStrokePen
		{
			get { return dynamicStrokePen; }
			set { dynamicStrokePen = value; }
		}


		/// <summary>
		/// Gets the thumbnail for the current style class.
		/// </summary>
		public override GeoImage GetThumbnail(GeoSize size)
		{
			var lineWidth = (float)size.Width;
			var lineHeight = (float)size.Height;
			var image = new GeoImage((float)(size.Width), (float)(size.Height));
			var renderer = Renderer.Open(image, new GeoBound(0, 0, size.Width, size.Height), GeoUnit.Meter);
			ScreenCoordinateF[] points_fill;
			ScreenCoordinateF[] points_stroke;
			ScreenCoordinateF[] points_dynamic;
			ScreenCoordinateF[][] frames;
			points_fill = new[] { new ScreenCoordinateF(0, 0), new ScreenCoordinateF(lineWidth, 0), new ScreenCoordinateF(lineWidth, lineHeight), new ScreenCoordinateF(0, lineHeight), new ScreenCoordinateF(0, 0) };
			// The outline stops short of the closing edge so that edge can be drawn separately
			// with the dynamic pen.
			points_stroke = new[] { new ScreenCoordinateF(0, 0), new ScreenCoordinateF(lineWidth, 0), new ScreenCoordinateF(lineWidth, lineHeight) };
			// The closing edge from the bottom-left corner back to the origin stands for the edge
			// that is still being tracked, so it gets the dynamic pen.
			points_dynamic = new[] { new ScreenCoordinateF(0, lineHeight), new ScreenCoordinateF(0, 0) };
			frames = new[] { points_fill };
			// Only the fill is drawn here (no pen), so the edges below are not drawn twice.
			renderer.DrawArea(frames, null, FillBrush);
			frames = new[] { points_stroke };
			renderer.DrawArea(frames, OutlinePen, null);
			frames = new[] { points_dynamic };
			renderer.DrawArea(frames, dynamicStrokePen, null);
			renderer.Close();
			return image;
		}


		/// <summary>
		/// Draws the specified feature.
		/// </summary>
		/// <param name="features">The feature.</param>
		/// <param name="renderer">The renderer.</param>
		protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
		{
			foreach (var f in features)
			{
				if (f.Geometry is GeoAreaBase)
				{
					var polygon = f.Geometry as GeoPolygon;
					if (polygon == null)
					{
						// Areas that are not a GeoPolygon get the plain outline, with no dynamic
						// edge.
						renderer.DrawArea(f.Geometry, OutlinePen, FillBrush, OffsetX, OffsetY);
					}
					else
					{
						// The polygon is filled without a pen so each ring's edges can be stroked
						// separately below.
						renderer.DrawArea(f.Geometry, null, FillBrush, OffsetX, OffsetY);
						var multiLine = polygon.ToMultiLine();
						foreach (var line in multiLine.Lines)
						{
							// Only the last ring's final segment gets the dynamic pen. Every other
							// ring is outlined normally.
							if (multiLine.Lines.Last() == line)
							{
								var lastOuter = line.Coordinates.Last();
								// This drops the ring's closing point, so the edge into it can be
								// drawn apart from the rest of the ring.
								line.Coordinates.RemoveAt(line.Coordinates.Count - 1);
								// With two or fewer points left there is no polyline before the
								// dynamic edge, so the outline is skipped.
								if (line.Coordinates.Count > 2)
								{
									renderer.DrawLine(line, OutlinePen, OffsetX, OffsetY);
								}
								// This draws the segment from the new last point to the removed
								// closing point with the dynamic pen.
								renderer.DrawLine(new GeoLine(new[] { line.Coordinates[line.Coordinates.Count - 1], lastOuter }), dynamicStrokePen, OffsetX, OffsetY);
							}
							else
							{
								renderer.DrawLine(line, OutlinePen, OffsetX, OffsetY);
							}
						}
					}
				}
			}
		}
	}
}
