/*
 * Turns one feature into the bytes of a .shp record: an 8-byte big-endian header of record number
 * and content length, a little-endian shape type, then a body chosen from the geometry's kind.
 * GetBytesFromGeometry dispatches on WellKnownType, widening a single line or polygon into its
 * multi form so that one writer per layout serves both; points, multi-points, multi-lines and
 * multi-polygons each have their own writer. Every writer builds a fresh MemoryStream and returns
 * its contents, so records share no state and calls can come in any order.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    class ShapefileRecord
    {
        private int id;

        /// <summary>
        /// May be null, which gives a null-shape body and a null bound.
        /// </summary>
        private Geometry geometry;

        /// <summary>
        /// Written as given, while the body layout follows the geometry's own kind, so the caller
        /// keeps the two consistent.
        /// </summary>
        private ShapefileType shapeType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileRecord() :
            this(0, ShapefileType.NullShape, null)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileRecord(int id, ShapefileType shapeType, Geometry geometry)
        {
            this.id = id;
            this.geometry = geometry;
            this.shapeType = shapeType;
        }

        /// <summary>
        ///   Gets or sets record Id
        /// </summary>
        public int Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.id;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.id = value;
            }
        }

        public ShapefileType ShapeType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.shapeType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.shapeType = value;
            }
        }

        /// <summary>
        ///   Gets or sets Geometry of the record
        /// </summary>
        public Geometry Geometry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.geometry;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.geometry = value;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GeoBound GetBound()
        {
            // Returns null rather than an empty bound when no geometry is set.
            return this.geometry?.GetBound();
        }

        /// <summary>
        ///   Get content of this record
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetBytes()
        {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                // The body is built first because the content length in the header depends on its
                // size.
                var bytes = this.GetBytesFromGeometry(this.geometry);
                binaryWriter.Write(this.id, EndianByteOrder.BigEndian);
                // Content length counts 16-bit words and includes the 4-byte shape type: a 16-byte
                // body gives (16 + 4) / 2 = 10, and a null geometry's empty body gives 2.
                binaryWriter.Write((bytes.Length + 4) / 2, EndianByteOrder.BigEndian);
                // The shape type uses the default little-endian overload, unlike the two header
                // fields before it.
                binaryWriter.Write((int)this.shapeType);
                binaryWriter.Write(bytes);
                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }

        /// <summary>
        ///   Get bytes from Geometry
        /// </summary>
        /// <param name="geometry">Geometry</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBytesFromGeometry(Geometry geometry)
        {
            byte[] bytes = null;
            if (geometry == null)
            {
                // A null-shape record has no body after the shape type.
                return new byte[0];
            }

            // The dispatch uses WellKnownType rather than the runtime type, and each case casts to
            // the class that kind implies.
            switch (geometry.WellKnownType)
            {
                case WellKnownType.Point:
                    bytes = this.GetBytesFromPoint((GeoPoint)geometry);
                    break;

                case WellKnownType.LineString:
                    // A single line is wrapped as a one-line multi-line, so it is written with a
                    // part count of 1 and one part start of 0.
                    var line = new GeoMultiLine(new[] { (GeoLine)geometry });
                    bytes = this.GetBytesFromMultiLineString(line);
                    break;

                case WellKnownType.Polygon:
                    // A polygon is converted through ToPolygons into a multi-polygon so it shares
                    // the multi-polygon layout.
                    bytes = this.GetBytesFromMultiPolygon(new GeoMultiPolygon(((GeoAreaBase)geometry).ToPolygons()));
                    break;

                case WellKnownType.MultiPoint:
                    bytes = this.GetBytesFromMultiPoint((GeoMultiPoint)geometry);
                    break;

                case WellKnownType.MultiLineString:
                    bytes = this.GetBytesFromMultiLineString((GeoMultiLine)geometry);
                    break;

                case WellKnownType.MultiPolygon:
                    bytes = this.GetBytesFromMultiPolygon((GeoMultiPolygon)geometry);
                    break;
                case WellKnownType.GeometryCollection:
                    // Children's bodies are concatenated in order with nothing between them; a
                    // child that is itself a collection recurses the same way.
                    foreach (var child in ((GeometryCollection)geometry).Geometries)
                    {
                        if (bytes == null)
                        {
                            bytes = this.GetBytesFromGeometry(child);
                        }
                        else
                        {
                            bytes = bytes.Concat(this.GetBytesFromGeometry(child)).ToArray();
                        }
                    }
                    break;
            }

            return bytes;
        }

        /// <summary>
        ///   Get bytes from point
        /// </summary>
        /// <param name="point">The point</param>
        /// <returns>Bytes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBytesFromPoint(GeoPoint point)
        {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                // Only X and Y are written; a point body has no bound or count.
                binaryWriter.Write(point.X);
                binaryWriter.Write(point.Y);
                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }

        /// <summary>
        ///   Get bytes from multi-point
        /// </summary>
        /// <param name="multiPoint">The multi point</param>
        /// <returns>Bytes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBytesFromMultiPoint(GeoMultiPoint multiPoint)
        {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                // The layout is the bound, the point count, then each X and Y pair; the bound
                // comes from GetBound, not from the loop below.
                var bound = multiPoint.GetBound();
                binaryWriter.Write(bound.MinX);
                binaryWriter.Write(bound.MinY);
                binaryWriter.Write(bound.MaxX);
                binaryWriter.Write(bound.MaxY);

                binaryWriter.Write(multiPoint.Points.Count);
                for (int i = 0; i < multiPoint.Points.Count; i++)
                {
                    binaryWriter.Write(multiPoint.Points[i].X);
                    binaryWriter.Write(multiPoint.Points[i].Y);
                }

                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }

        /// <summary>
        ///   Get bytes from multi polygon
        /// </summary>
        /// <param name="multiPolygon">The multi polygon</param>
        /// <returns>Bytes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBytesFromMultiPolygon(GeoMultiPolygon multiPolygon)
        {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                var bound = multiPolygon.GetBound();
                binaryWriter.Write(bound.MinX);
                binaryWriter.Write(bound.MinY);
                binaryWriter.Write(bound.MaxX);
                binaryWriter.Write(bound.MaxY);
                // One part is counted per outer ring plus one per inner ring: two polygons with
                // one and zero holes give 2 + 1 = 3 parts.
                var ringCount = 0;
                foreach (var count in multiPolygon.Polygons.Select(p => p.InnerRings.Count + 1))
                {
                    ringCount += count;
                }

                // Materialized once so its count and the coordinate loop below see the same
                // sequence.
                var points = multiPolygon.GetVertices().ToList();

                binaryWriter.Write(ringCount);
                binaryWriter.Write(points.Count);

                // write offsets
                int index = 0;
                // Each part entry is the index of that ring's first point in the flattened list.
                // Rings of 5, 4 and 4 coordinates give 0, 5 and 9, which line up with the points
                // only if GetVertices yields each polygon's outer ring and then its inner rings in
                // this same order.
                foreach (var polygon in multiPolygon.Polygons)
                {
                    binaryWriter.Write(index);
                    index += polygon.OuterRing.Coordinates.Count;
                    foreach (var s in polygon.InnerRings)
                    {
                        binaryWriter.Write(index);
                        index += s.Coordinates.Count;
                    }
                }

                // The points are written after the full part table, once per vertex as an X then Y
                // pair.
                foreach (var point in points)
                {
                    binaryWriter.Write(point.X);
                    binaryWriter.Write(point.Y);
                }

                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }

        /// <summary>
        ///   Get bytes from multi line string
        /// </summary>
        /// <param name="multiLineString">The multi line string</param>
        /// <returns>Bytes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetBytesFromMultiLineString(GeoMultiLine multiLineString)
        {
            var memoryStream = new MemoryStream();
            var binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                // The same layout as the multi-polygon body, with one part per line and no inner
                // rings.
                var bound = multiLineString.GetBound();
                binaryWriter.Write(bound.MinX);
                binaryWriter.Write(bound.MinY);
                binaryWriter.Write(bound.MaxX);
                binaryWriter.Write(bound.MaxY);

                var ringCount = multiLineString.Lines.Count;
                var points = multiLineString.GetVertices().ToList();

                binaryWriter.Write(ringCount);
                binaryWriter.Write(points.Count);

                // write parts
                var index = 0;
                // Part starts accumulate coordinate counts: lines of 3 and 4 points give starts 0
                // and 3 over 7 points, provided GetVertices flattens the lines in this order.
                foreach (var line in multiLineString.Lines)
                {
                    binaryWriter.Write(index);
                    index += line.Coordinates.Count;
                }
                foreach (var point in points)
                {
                    binaryWriter.Write(point.X);
                    binaryWriter.Write(point.Y);
                }

                return memoryStream.ToArray();
            }
            finally
            {
                memoryStream.Close();
                binaryWriter.Close();
            }
        }
    }
}
