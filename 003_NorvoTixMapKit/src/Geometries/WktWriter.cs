using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;


namespace NorvoTix.MapKit.Geometries
{
	/// <summary>
	/// Writes geometries as Well-known Text.
	/// </summary>
	internal class WktWriter
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public WktWriter()
		{
		}

		/// <summary>
		/// Gets the WKT text representation of the supplied geometry.
		/// </summary>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
		/// <param name="geometry">the Geometry to write</param>
		/// <returns>the Well-known Text of the geometry</returns>
        public virtual string Write(Geometry geometry, CircularDirection circularDirection)
		{
			// A new builder per call, so each returned string holds just this one geometry.
			var sb = new StringBuilder();

            try
            {
                // If an IOException is thrown, it is swallowed and the text written up to that
                // point is returned.
                Write(geometry, sb, circularDirection);
            }
            catch (IOException)
            {
            }

            return sb.ToString();
		}
        /// <summary>
        /// Outputs the geometry in the WKT format.
        /// </summary>
        /// <param name="geometry">the Geometry to output</param>
        /// <param name="writer">a StringBuilder to write Well-Known Text to</param>
        public void Write(Geometry geometry, StringBuilder writer)
        {
            // Uses CircularDirection.Default as the outer-ring direction.
            Write(geometry, writer, CircularDirection.Default);
        }

		/// <summary>
		/// Outputs the geometry in the WKT format.
		/// </summary>
		/// <param name="writer">a StringBuilder to write Well-Known Text to</param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
		/// <param name="geometry">the Geometry to output</param>
		public virtual void Write(Geometry geometry, StringBuilder writer, CircularDirection circularDirection)
		{
			// Only the top-level geometry is checked for null. Members of collections are not
			// checked here.
			if(geometry == null)
				throw new ArgumentNullException("geometry");

			AppendGeometryTaggedText(geometry, writer, circularDirection);
		}

        /// <summary>
        /// Converts a Geometry to its Well-known Text representation.
        /// </summary>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        /// <param name="geometry">the Geometry to output</param>
        /// <param name="writer">a Writer to write Well-Known Text</param>
        private void AppendGeometryTaggedText(Geometry geometry, StringBuilder writer, CircularDirection circularDirection)
		{
			// Rings are tested before lines, so a ring is tagged LINEARRING and its direction is
			// applied. A geometry of any type not listed here adds nothing to the output.
			if (geometry is GeoPoint)
				AppendPointTaggedText((GeoPoint)geometry, writer);
            else if (geometry is GeoRing)
                AppendLinearRingTaggedText((GeoRing)geometry, writer, circularDirection);
            else if (geometry is GeoLine)
				AppendLineStringTaggedText((GeoLine)geometry, writer);
			else if (geometry is GeoPolygon)
				AppendPolygonTaggedText((GeoPolygon)geometry, writer, circularDirection);
			else if (geometry is GeoMultiPoint)
				AppendMultiPointTaggedText((GeoMultiPoint)geometry, writer);
			else if (geometry is GeoMultiLine)
				AppendMultiLineStringTaggedText((GeoMultiLine)geometry, writer);
			else if (geometry is GeoMultiPolygon)
				AppendMultiPolygonTaggedText((GeoMultiPolygon)geometry, writer, circularDirection);
			else if (geometry is GeometryCollection)
				AppendGeometryCollectionTaggedText((GeometryCollection)geometry, writer, circularDirection);
		}

        /// <summary>
        /// Converts a Coordinate structure to its Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate structure</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendPointTaggedText(GeoCoordinate coordinate, StringBuilder writer)
		{
			// No space is written between the tag and "(", which gives output like "POINT(1 2)".
			writer.Append("POINT");
			AppendPointText(coordinate, writer);
		}

        /// <summary>
        /// Converts a Coordinate structure to its Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate structure</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendPointTaggedText(GeoPoint coordinate, StringBuilder writer)
        {
            writer.Append("POINT");
            AppendPointText(coordinate, writer);
        }        

        /// <summary>
        /// Converts a LineString to its Well-known Text representation.
        /// </summary>
        /// <param name="lineString">a LineString</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendLineStringTaggedText(GeoLine lineString, StringBuilder writer)
		{
			writer.Append("LINESTRING");
			AppendLineStringText(lineString, writer);
		}

        /// <summary>
        /// Converts a LinearRing to its Well-known Text representation.
        /// </summary>
        /// <param name="linearRing">a LinearRing</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendLinearRingTaggedText(GeoRing linearRing, StringBuilder writer, CircularDirection circularDirection)
		{
			writer.Append("LINEARRING");
            AppendRingText(linearRing, writer, circularDirection);
		}

        /// <summary>
        /// Converts a Polygon to its Well-known Text representation.
        /// </summary>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="polygon">a Polygon</param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendPolygonTaggedText(GeoPolygon polygon, StringBuilder writer, CircularDirection circularDirection)
		{
			writer.Append("POLYGON");
            AppendPolygonText(polygon, writer, circularDirection);
		}

        /// <summary>
        /// Converts a MultiPoint to its Well-known Text representation.
        /// </summary>
        /// <param name="multipoint">a MultiPoint</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendMultiPointTaggedText(GeoMultiPoint multipoint, StringBuilder writer)
		{
			writer.Append("MULTIPOINT");
			AppendMultiPointText(multipoint, writer);
		}

        /// <summary>
        /// Converts a MultiLineString to its Well-known Text representation.
        /// </summary>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="multiLineString">a MultiLineString</param>
        private void AppendMultiLineStringTaggedText(GeoMultiLine multiLineString, StringBuilder writer)
		{
			writer.Append("MULTILINESTRING");
			AppendMultiLineStringText(multiLineString, writer);
		}

        /// <summary>
        /// Converts a MultiPolygon to its Well-known Text representation.
        /// </summary>
        /// <param name="multiPolygon">a MultiPolygon</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendMultiPolygonTaggedText(GeoMultiPolygon multiPolygon, StringBuilder writer, CircularDirection circularDirection)
        {
            writer.Append("MULTIPOLYGON");
            AppendMultiPolygonText(multiPolygon, writer, circularDirection);
        }

        /// <summary>
        /// Converts a GeometryCollection to its Well-known Text representation.
        /// </summary>
        /// <param name="geometryCollection">a GeometryCollection to process</param>
        /// <param name="writer">a Writer to write Well-Known Text</param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendGeometryCollectionTaggedText(GeometryCollection geometryCollection, StringBuilder writer, CircularDirection circularDirection)
		{
			writer.Append("GEOMETRYCOLLECTION");
			AppendGeometryCollectionText(geometryCollection, writer, circularDirection);
		}

        /// <summary>
        /// Converts a Coordinate to its Point Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate structure to process</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendPointText(GeoCoordinate coordinate, StringBuilder writer)
		{
			writer.Append("(");
			AppendCoordinate(coordinate, writer);
			writer.Append(")");
		}

        /// <summary>
        /// Converts a Coordinate to its Point Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate structure to process</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendPointText(GeoPoint coordinate, StringBuilder writer)
        {
            writer.Append("(");
            AppendCoordinate(coordinate, writer);
            writer.Append(")");
        }        

        /// <summary>
        /// Converts a Coordinate to its (x y) Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate to process</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendCoordinate(GeoCoordinate coordinate, StringBuilder writer)
		{
			// Invariant culture keeps "." as the decimal mark whatever the device locale, so "1.5"
			// is never written as "1,5".
			writer.Append(coordinate.X.ToString(CultureInfo.InvariantCulture));
			writer.Append(" ");
			writer.Append(coordinate.Y.ToString(CultureInfo.InvariantCulture));
		}

        /// <summary>
        /// Converts a Coordinate to its (x y) Well-known Text representation.
        /// </summary>
        /// <param name="coordinate">a Coordinate to process</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendCoordinate(GeoPoint coordinate, StringBuilder writer)
        {
            writer.Append(coordinate.X.ToString(CultureInfo.InvariantCulture));
            writer.Append(" ");
            writer.Append(coordinate.Y.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts a LineString to its "##.## ##.##, ##.## ##.##,..." Well-known Text representation.
        /// </summary>
        /// <param name="lineString">a LineString</param>
        /// <param name="writer">a Writer to write Well-Known Text  </param>
        private void AppendLineStringText(GeoLine lineString, StringBuilder writer)
		{
			// Line vertices are written in their stored order, because direction applies only to
			// rings.
			GeoCoordinate[] coordinates = GetVertices(lineString).ToArray();
			writer.Append("(");
			for (int i = 0; i < coordinates.Length; i++)
			{
				if (i > 0)
                    writer.Append(",");
                AppendCoordinate(coordinates[i], writer);
			}
			writer.Append(")");
		}

        /// <summary>
        /// Converts a LinearRing to its "(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="ring">a LinearRing</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendRingText(GeoRing ring, StringBuilder writer, CircularDirection circularDirection)
		{
			// This overload decides reversal from this ring alone, using its own orientation
			// against circularDirection.
			GeoCoordinate[] coordinates = GetVertices(ring, circularDirection).ToArray();
            writer.Append("(");
			for (int i = 0; i < coordinates.Length; i++)
			{
				if (i > 0)
					writer.Append(",");
                AppendCoordinate(coordinates[i], writer);
            }
			writer.Append(")");
		}

        /// <summary>
        /// Converts a LinearRing to its "(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="ring">a LinearRing</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="reversed">if to reverse ring for.</param>
        private void AppendRingText(GeoRing ring, StringBuilder writer, bool reversed)
        {
            // This overload takes the reversal decision from the caller, so several rings can
            // share one decision.
            var coordinates = reversed ? ring.Coordinates.Reverse().ToArray() : ring.Coordinates.ToArray();
            writer.Append("(");
            for (var i = 0; i < coordinates.Length; i++)
            {
                if (i > 0)
                    writer.Append(",");
                AppendCoordinate(coordinates[i], writer);
            }
            writer.Append(")");
        }

        /// <summary>
        /// Converts a Polygon to its "((##.## ##.##, ##.## ##.##, ...),(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="polygon">a Polygon</param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendPolygonText(GeoPolygon polygon, StringBuilder writer, CircularDirection circularDirection)
		{
			writer.Append("(");
		    // The reverse decision is made once from the outer ring.
		    var reversed = GeoRing.NeedReverseForDirection(polygon.OuterRing, circularDirection);
            AppendRingText(polygon.OuterRing, writer, reversed);

			// A polygon with no inner rings gives a single ring, such as "((0 0,1 0,1 1,0 0))".
			for (int i = 0; i < polygon.InnerRings.Count; i++)
			{
				writer.Append(",");
                // Inner rings reuse the outer ring's flag rather than testing their own
                // orientation, so each keeps its stored direction relative to the outer ring.
                AppendRingText(polygon.InnerRings[i], writer, reversed);
			}
			writer.Append(")");
		}

        /// <summary>
        /// Converts a MultiPoint to its "(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="multiPoint">a MultiPoint</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendMultiPointText(GeoMultiPoint multiPoint, StringBuilder writer)
		{
			writer.Append("(");

			// An empty multipoint gives "MULTIPOINT()".
			for (int i = 0; i < multiPoint.Points.Count; i++)
			{
				if (i > 0)
				{
					writer.Append(",");
				}

				//This is a sub-geometry, so don't write the type name
                AppendCoordinate(multiPoint.Points[i], writer);
			}

			writer.Append(")");
		}

        /// <summary>
        /// Converts a MultiLineString to its "(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="multiLineString">a MultiLineString</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        private void AppendMultiLineStringText(GeoMultiLine multiLineString, StringBuilder writer)
		{
			writer.Append("(");

			for (int i = 0; i < multiLineString.Lines.Count; i++)
			{
				if (i > 0)
				{
					writer.Append(",");
				}

				//This is a sub-geometry, so don't write the type name
                AppendLineStringText(multiLineString.Lines[i], writer);
            }
            writer.Append(")");
        }

        /// <summary>
        /// Converts a MultiPolygon to its "(##.## ##.##, ##.## ##.##, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="multiPolygon">a MultiPolygon</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendMultiPolygonText(GeoMultiPolygon multiPolygon, StringBuilder writer, CircularDirection circularDirection)
        {
            writer.Append("(");

            // The same circularDirection goes to every polygon, and each polygon decides its own
            // reversal from its outer ring.
            for (int i = 0; i < multiPolygon.Polygons.Count; i++)
            {
                if (i > 0)
                    writer.Append(",");

                //This is a sub-geometry, so don't write the type name
                AppendPolygonText(multiPolygon.Polygons[i], writer, circularDirection);
            }

            writer.Append(")");
        }

        /// <summary>
        /// Converts a GeometryCollection to its "(geometry, geometry, ...)" Well-known Text representation.
        /// </summary>
        /// <param name="geometryCollection">a GeometryCollection</param>
        /// <param name="writer">a Writer to write Well-Known Text </param>
        /// <param name="circularDirection">the direction that is considered the "outer".</param>
        private void AppendGeometryCollectionText(GeometryCollection geometryCollection, StringBuilder writer, CircularDirection circularDirection)
		{
			writer.Append("(");

			for (int i = 0; i < geometryCollection.Geometries.Count; i++)
			{
				if (i > 0)
				{
					writer.Append(",");
				}

				//This is a sub-geometry, we want the geometry including his full type information.
                AppendGeometryTaggedText(geometryCollection.Geometries[i], writer, circularDirection);
			}

			writer.Append(")");
		}

		/// <summary>
		/// This flattens any geometry into one vertex sequence. For a point it wraps the point in a
		/// new coordinate. A type not listed, including GeometryCollection, yields no vertices.
		/// </summary>
		private static IEnumerable<GeoCoordinate> GetVertices(Geometry shape, CircularDirection circularDirection = CircularDirection.Default)
		{
			if (shape is GeoPoint)
			{
				return new GeoCoordinate[] {new GeoCoordinate((GeoPoint)shape)};
			}
			// GeoLine is tested before GeoRing here, unlike in AppendGeometryTaggedText. So if a
			// ring is also a GeoLine, it is returned unreordered.
			if (shape is GeoLine)
			{
				return ((GeoLine)shape).Coordinates;
			}
			if (shape is GeoRing)
			{
				return GetVerticesByOrder((GeoRing) shape, circularDirection);
			}
			if (shape is GeoPolygon)
			{
				return GetVerticesByOrder((GeoPolygon)shape, circularDirection);
			}
			if (shape is GeoMultiPoint)
			{
				// The Cast only types the sequence as IEnumerable<GeoCoordinate>. The Select
				// already yields that type.
				return ((GeoMultiPoint) shape).Points.Select(p => new GeoCoordinate(p)).Cast<GeoCoordinate>();
			}
			if (shape is GeoMultiLine)
			{
				return ((GeoMultiLine) shape).Lines.SelectMany(l => GetVertices(l, circularDirection));
			}
			if (shape is GeoMultiPolygon)
			{
				return ((GeoMultiPolygon)shape).Polygons.SelectMany(p => GetVerticesByOrder(p, circularDirection));
			}

			return new GeoCoordinate[0];
		}

        /// <summary>
        /// The sequence is reversed lazily, so the ring's stored coordinates are not modified.
        /// </summary>
        private static IEnumerable<GeoCoordinate> GetVerticesByOrder(GeoRing ring, CircularDirection circularDirection)
        {
            // The reversal is decided per ring, unlike AppendPolygonText, where inner rings follow
            // the outer ring's decision.
            return GeoRing.NeedReverseForDirection(ring, circularDirection) ? ring.Coordinates.Reverse() : ring.Coordinates;
        }

        private static IEnumerable<GeoCoordinate> GetVerticesByOrder(GeoPolygon polygon, CircularDirection circularDirection)
        {
            // The outer ring comes first and the inner rings follow in their stored order, with
            // each ring oriented on its own.
            return GetVerticesByOrder(polygon.OuterRing, circularDirection).Concat(polygon.InnerRings.SelectMany(r => GetVerticesByOrder(r, circularDirection)));
        }
	}
}
