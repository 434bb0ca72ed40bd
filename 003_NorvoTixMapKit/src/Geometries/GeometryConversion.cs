/*
 * Converts geometries between this library's Geometry types and three exchange forms:
 * NetTopologySuite objects, well-known binary (WKB) byte arrays and well-known text. The NTS
 * conversions go through little-endian WKB rather than copying fields, so the WKB reader and
 * writer here carry all of the structure. Writing starts with a byte-order flag and a type code,
 * then recurses by type. Each nested member of a multi-geometry or collection gets its own flag
 * and type code, as WKB lays them out. Reading mirrors that path, decoding every count and double
 * in the byte order chosen by the latest flag, while text conversion is handed entirely to
 * WktWriter and WktReader.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using NetTopologySuite.IO;
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// All members are static and keep no state, so calls are independent of each other; position
    /// within the data lives only in the reader or writer passed along.
    /// </summary>
    internal static class GeometryConversion
    {
        /// <summary>
        /// An empty NTS geometry yields null rather than an empty Geometry, so callers must handle
        /// null. A non-empty one is written as little-endian WKB by the NTS writer and parsed by
        /// ConvertFromWkb, which follows the flag byte that WKB puts first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Geometry ConvertFromNts(NetTopologySuite.Geometries.Geometry ntsGeometry)
        {
            ValidationHelper.CheckParamIsNotNull(ntsGeometry, "ntsGeometry");

            if (!ntsGeometry.IsEmpty)
            {
                var wkbWriter = new WKBWriter(NetTopologySuite.IO.ByteOrder.LittleEndian);
                var wkb = wkbWriter.Write(ntsGeometry);
                return ConvertFromWkb(wkb);
            }
            return null;
        }

        /// <summary>
        /// Both checks run before any bytes are produced. The geometry's own ToWkb does the
        /// serializing, and NTS's WKBReader takes the byte order from the flag in the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static NetTopologySuite.Geometries.Geometry ConvertToNts(Geometry geometry)
        {
            ValidationHelper.CheckParamIsNotNull(geometry, "geometry");
            ValidationHelper.CheckGeometryIsValid(geometry, "geometry");

            var wkb = geometry.ToWkb(EndianByteOrder.LittleEndian);

            var wkbReader = new WKBReader();
            return wkbReader.Read(wkb);
        }

        /// <summary>
        /// Expects the array to start with the WKB byte-order flag, which governs the top-level
        /// type code and everything beneath it until a nested member supplies its own flag. Only
        /// one geometry is read, and any bytes after it are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Geometry ConvertFromWkb(Byte[] wkb)
        {
            ValidationHelper.CheckParamIsNotNull(wkb, "wkb");

            Geometry result = null;
            using (Stream stream = new MemoryStream(wkb))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    // The flag must be consumed first, because ReadGeometry begins by reading the
                    // four-byte type code.
                    EndianByteOrder byteOrder = ReadByteEndian(binaryReader);
                    result = ReadGeometry(binaryReader, byteOrder);
                }
            }

            return result;
        }

        /// <summary>
        /// byteOrder applies to every flag and number written. circularDirection reaches only
        /// polygon rings, including polygons nested inside multi-polygons and collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ConvertToWkb(Geometry geometry, EndianByteOrder byteOrder = EndianByteOrder.LittleEndian,
            CircularDirection circularDirection = CircularDirection.Default)
        {
            ValidationHelper.CheckParamIsNotNull(geometry, "geometry");

            byte[] result = null;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                {
                    WriteByteEndian(byteOrder, binaryWriter);
                    WriteGeometry(geometry, binaryWriter, byteOrder, circularDirection);
                    result = memoryStream.ToArray();
                }
            }

            return result;
        }
        /// <summary>
        /// Writes 0 for BigEndian and 1 for anything else, which are the WKB flag values for big-
        /// and little-endian.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteByteEndian(EndianByteOrder byteOrder, BinaryWriter binaryWriter)
        {
            binaryWriter.Write((byte)(byteOrder == EndianByteOrder.BigEndian ? 0 : 1));
        }

        /// <summary>
        /// The type code written is the WellKnownType value cast to int, so the enum's numbers are
        /// what land in the stream. Each case casts to the matching class, and an object whose
        /// WellKnownType disagrees with its runtime type throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteGeometry(Geometry geometry, BinaryWriter binaryWriter, EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            var wellKnownType = geometry.WellKnownType;
            WriteInt((int)wellKnownType, binaryWriter, byteOrder);
            switch (wellKnownType)
            {
                case WellKnownType.Point:
                    WritePoint((GeoPoint)geometry, binaryWriter, byteOrder);
                    break;
                case WellKnownType.LineString:
                    WriteLineString((GeoLine)geometry, binaryWriter, byteOrder);
                    break;
                case WellKnownType.Polygon:
                    WritePolygon((GeoPolygon)geometry, binaryWriter, byteOrder, circularDirection);
                    break;
                case WellKnownType.MultiPoint:
                    WriteMultiPoint((GeoMultiPoint)geometry, binaryWriter, byteOrder);
                    break;
                case WellKnownType.MultiLineString:
                    WriteMultiLineString((GeoMultiLine)geometry, binaryWriter, byteOrder);
                    break;
                case WellKnownType.MultiPolygon:
                    WriteMultiPolygon((GeoMultiPolygon)geometry, binaryWriter, byteOrder, circularDirection);
                    break;
                case WellKnownType.GeometryCollection:
                    WriteGeometryCollection((GeometryCollection)geometry, binaryWriter, byteOrder, circularDirection);
                    break;
                default:
                    throw new NotSupportedException("Unsupported WellKnownType.");
            }
        }

        /// <summary>
        /// Only X and Y are written, as two doubles, so a point body takes 16 bytes after its
        /// 5-byte header of flag and type code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePoint(GeoPoint geometry, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            WriteDouble(geometry.X, binaryWriter, byteOrder);
            WriteDouble(geometry.Y, binaryWriter, byteOrder);
        }

        /// <summary>
        /// Same two-double layout as a point body, used for each vertex of lines and rings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteCoordinate(GeoCoordinate coordinate, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            WriteDouble(coordinate.X, binaryWriter, byteOrder);
            WriteDouble(coordinate.Y, binaryWriter, byteOrder);
        }

        /// <summary>
        /// The count comes first, then that many X/Y pairs; a line of 3 coordinates takes 4 + 3 ×
        /// 16 = 52 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLineString(GeoLine geometry, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            WriteInt(geometry.Coordinates.Count, binaryWriter, byteOrder);
            for (int i = 0; i < geometry.Coordinates.Count; i++)
            {
                WriteCoordinate(geometry.Coordinates[i], binaryWriter, byteOrder);
            }
        }

        /// <summary>
        /// WKB counts the outer ring among the rings, hence InnerRings.Count + 1: a polygon with
        /// two holes writes 3, then the outer ring, then each hole.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePolygon(GeoPolygon geometry, BinaryWriter binaryWriter, EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            WriteInt(geometry.InnerRings.Count + 1, binaryWriter, byteOrder);

            // The decision is made once, from the outer ring, and passed unchanged to every inner
            // ring. Holes are therefore flipped exactly when the outer ring is, keeping their
            // orientation relative to it.
            var reverseRing = GeoRing.NeedReverseForDirection(geometry.OuterRing, circularDirection);
            WriteRing(geometry.OuterRing, binaryWriter, byteOrder, reverseRing);
            foreach (GeoRing innerRing in geometry.InnerRings)
            {
                WriteRing(innerRing, binaryWriter, byteOrder, reverseRing);
            }
        }

        /// <summary>
        /// Writing the count before the optional reversal is sound because reversing does not
        /// change how many coordinates there are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteRing(GeoRing geometry, BinaryWriter binaryWriter,  EndianByteOrder byteOrder, bool reverse)
        {
            WriteInt(geometry.Coordinates.Count, binaryWriter, byteOrder);
            ICollection<GeoCoordinate> coordinates = geometry.Coordinates;
            if (reverse)
            {
                // Because coordinates is typed as ICollection, this Reverse is the LINQ extension
                // that yields a new sequence, so the ring's own coordinate list keeps its stored
                // order.
                coordinates = new Collection<GeoCoordinate>(coordinates.Reverse().ToList());
            }
            foreach (var ptn in coordinates)
            {
                WriteCoordinate(ptn, binaryWriter, byteOrder);
            }
        }

        /// <summary>
        /// Each point is written as a complete nested WKB point: its own byte-order flag, the WKB
        /// type code 1 for Point, then X and Y. Every nested flag repeats the parent's byte order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiPoint(GeoMultiPoint multiPoint, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            WriteInt(multiPoint.Points.Count, binaryWriter, byteOrder);
            for (int i = 0; i < multiPoint.Points.Count; i++)
            {
                WriteByteEndian(byteOrder, binaryWriter);
                WriteInt(1, binaryWriter, byteOrder);
                WritePoint(multiPoint.Points[i], binaryWriter, byteOrder);
            }
        }

        /// <summary>
        /// Uses the same nesting as multipoints, with the WKB type code 2 for LineString ahead of
        /// each line's count and coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiLineString(GeoMultiLine multiLineString, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            WriteInt(multiLineString.Lines.Count, binaryWriter, byteOrder);
            for (int i = 0; i < multiLineString.Lines.Count; i++)
            {
                WriteByteEndian(byteOrder, binaryWriter);
                WriteInt(2, binaryWriter, byteOrder);
                WriteLineString(multiLineString.Lines[i], binaryWriter, byteOrder);
            }
        }

        /// <summary>
        /// Each polygon is nested under the WKB type code 3 and written by WritePolygon. That
        /// method decides ring reversal separately for each polygon, from that polygon's own outer
        /// ring.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiPolygon(GeoMultiPolygon geometry, BinaryWriter binaryWriter, EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            WriteInt(geometry.Polygons.Count, binaryWriter, byteOrder);

            for (int i = 0; i < geometry.Polygons.Count; i++)
            {
                WriteByteEndian(byteOrder, binaryWriter);
                WriteInt(3, binaryWriter, byteOrder);
                WritePolygon(geometry.Polygons[i], binaryWriter, byteOrder, circularDirection);
            }
        }

        /// <summary>
        /// Each member gets a byte-order flag and its own type code, then the same dispatch as
        /// WriteGeometry. A nested GeometryCollection recurses into this method. An unknown member
        /// type throws ArgumentException here, whereas an unknown top-level type throws
        /// NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteGeometryCollection(GeometryCollection geometryCollection, BinaryWriter binaryWriter, EndianByteOrder byteOrder, CircularDirection circularDirection)
        {
            WriteInt(geometryCollection.Geometries.Count, binaryWriter, byteOrder);
            for (int m = 0; m < geometryCollection.Geometries.Count; m++)
            {
                WriteByteEndian(byteOrder, binaryWriter);

                var wellKnownType = geometryCollection.Geometries[m].WellKnownType;
                WriteInt((int)wellKnownType, binaryWriter, byteOrder);
                switch (wellKnownType)
                {
                    case WellKnownType.Point:
                        WritePoint((GeoPoint)geometryCollection.Geometries[m], binaryWriter, byteOrder);
                        break;
                    case WellKnownType.LineString:
                        WriteLineString((GeoLine)geometryCollection.Geometries[m], binaryWriter, byteOrder);
                        break;
                    case WellKnownType.Polygon:
                        WritePolygon((GeoPolygon)geometryCollection.Geometries[m], binaryWriter, byteOrder, circularDirection);
                        break;
                    case WellKnownType.MultiPoint:
                        WriteMultiPoint((GeoMultiPoint)geometryCollection.Geometries[m], binaryWriter, byteOrder);
                        break;
                    case WellKnownType.MultiLineString:
                        WriteMultiLineString((GeoMultiLine)geometryCollection.Geometries[m], binaryWriter, byteOrder);
                        break;
                    case WellKnownType.MultiPolygon:
                        WriteMultiPolygon((GeoMultiPolygon)geometryCollection.Geometries[m], binaryWriter, byteOrder, circularDirection);
                        break;
                    case WellKnownType.GeometryCollection:
                        WriteGeometryCollection((GeometryCollection)geometryCollection.Geometries[m], binaryWriter, byteOrder, circularDirection);
                        break;
                    default:
                        throw new ArgumentException("Unsupported WellKnownType.");

                }
            }
        }

        /// <summary>
        /// The reader must sit just past a byte-order flag; the type code is read in that order and
        /// decides which body reader runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Geometry ReadGeometry(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            switch ((WellKnownType)ReadInt(binaryReader, byteOrder))
            {
                case WellKnownType.Point:
                    return ReadPoint(binaryReader, byteOrder);
                case WellKnownType.LineString:
                    return ReadLineString(binaryReader, byteOrder);
                case WellKnownType.Polygon:
                    return ReadPolygon(binaryReader, byteOrder);
                case WellKnownType.MultiPoint:
                    return ReadMultiPoint(binaryReader, byteOrder);
                case WellKnownType.MultiLineString:
                    return ReadMultiLineString(binaryReader, byteOrder);
                case WellKnownType.MultiPolygon:
                    return ReadMultiPolygon(binaryReader, byteOrder);
                case WellKnownType.GeometryCollection:
                    return ReadGeometryCollection(binaryReader, byteOrder);
                default:
                    throw new NotSupportedException("Unsupported WellKnownType.");

           }
        }

        /// <summary>
        /// The count is read in the container's byte order. Each polygon then reads its own flag,
        /// which decides how its rings and coordinates are decoded. A member whose type code is not
        /// Polygon stops the read with ArgumentException from AreGeometryTypesEqual.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiPolygon ReadMultiPolygon(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoMultiPolygon();

            var m = ReadInt(binaryReader, byteOrder);
            for (int i = 0; i < m; i++)
            {
                var endian = ReadByteEndian(binaryReader);

                AreGeometryTypesEqual(ReadInt(binaryReader, byteOrder), WellKnownType.Polygon);
                geom.Polygons.Add(ReadPolygon(binaryReader, endian));
            }
            return geom;
        }

        /// <summary>
        /// Mirrors ReadMultiPolygon for lines: a flag for each member, a type code that must equal
        /// LineString, then the line body in that member's byte order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiLine ReadMultiLineString(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoMultiLine();

            var m = ReadInt(binaryReader, byteOrder);
            for (int i = 0; i < m; i++)
            {
                var endian = ReadByteEndian(binaryReader);

                AreGeometryTypesEqual(ReadInt(binaryReader, byteOrder), WellKnownType.LineString);
                geom.Lines.Add(ReadLineString(binaryReader, endian));
            }
            return geom;
        }

        /// <summary>
        /// Uses the same per-member pattern for points; a count of 0 or less skips the loop and
        /// returns an empty multipoint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiPoint ReadMultiPoint(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoMultiPoint();

            var m = ReadInt(binaryReader, byteOrder);
            for (int i = 0; i < m; i++)
            {
                var endian = ReadByteEndian(binaryReader);

                AreGeometryTypesEqual(ReadInt(binaryReader, byteOrder), WellKnownType.Point);
                geom.Points.Add(ReadPoint(binaryReader, endian));
            }

            return geom;
        }

        /// <summary>
        /// Every ring and coordinate uses the byte order passed in, because WKB gives rings no flag
        /// of their own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoPolygon ReadPolygon(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoPolygon();

            var m = ReadInt(binaryReader, byteOrder);

            // A stored count of 0 gives an empty polygon with no ring read; a count of 1 gives
            // one outer ring and no inner rings.
            if (m > 0)
            {
                geom.OuterRing = ReadRing(binaryReader, byteOrder);
            }

            // With m = 3 this runs twice, adding two inner rings after the outer one; with m = 0
            // or 1 it does not run at all.
            for (int i = 0; i < m - 1; i++)
            {
                geom.InnerRings.Add(ReadRing(binaryReader, byteOrder));
            }

            return geom;
        }

        /// <summary>
        /// A ring is filled exactly as stored, a count followed by that many coordinates; a count
        /// of 0 or less yields a ring with no coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoRing ReadRing(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoRing();

            var m = ReadInt(binaryReader, byteOrder);

            for (int i = 0; i < m; i++)
            {
                geom.Coordinates.Add(ReadCoordinate(binaryReader, byteOrder));
            }

            return geom;
        }

        /// <summary>
        /// Same layout as a ring but produces a GeoLine; it also reads the body of each member of a
        /// multiline.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoLine ReadLineString(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var geom = new GeoLine();

            var m = ReadInt(binaryReader, byteOrder);

            for (int i = 0; i < m; i++)
            {
                geom.Coordinates.Add(ReadCoordinate(binaryReader, byteOrder));
            }

            return geom;
        }

        /// <summary>
        /// Object initializers assign in the order written, so X is read before Y; swapping the two
        /// lines would swap the axes of every decoded vertex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoCoordinate ReadCoordinate(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            GeoCoordinate coordinate = new GeoCoordinate
            {
                X = ReadDouble(binaryReader, byteOrder),
                Y = ReadDouble(binaryReader, byteOrder)
            };
            return coordinate;
        }

        /// <summary>
        /// Same two-double body as a coordinate, built as a GeoPoint for point geometries and
        /// multipoint members.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoPoint ReadPoint(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            var point = new GeoPoint
            {
                X = ReadDouble(binaryReader, byteOrder),
                Y = ReadDouble(binaryReader, byteOrder)
            };
            return point;
        }

        /// <summary>
        /// Each member's type code is read in that member's own byte order, and any supported type
        /// is accepted. A nested collection recurses into this method. The count itself uses the
        /// containing byte order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeometryCollection ReadGeometryCollection(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            GeometryCollection geometryCollection = new GeometryCollection();
            var geometriesCount = ReadInt(binaryReader, byteOrder);

            for (int i = 0; i < geometriesCount; i++)
            {
                var geometryByteOrder = ReadByteEndian(binaryReader);
                var wkt = (WellKnownType)ReadInt(binaryReader, geometryByteOrder);
                switch (wkt)
                {
                    case WellKnownType.Point:
                        geometryCollection.Geometries.Add(ReadPoint(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.LineString:
                        geometryCollection.Geometries.Add(ReadLineString(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.Polygon:
                        geometryCollection.Geometries.Add(ReadPolygon(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.MultiPoint:
                        geometryCollection.Geometries.Add(ReadMultiPoint(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.MultiLineString:
                        geometryCollection.Geometries.Add(ReadMultiLineString(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.MultiPolygon:
                        geometryCollection.Geometries.Add(ReadMultiPolygon(binaryReader, geometryByteOrder));
                        break;
                    case WellKnownType.GeometryCollection:
                        geometryCollection.Geometries.Add(ReadGeometryCollection(binaryReader, geometryByteOrder));
                        break;
                    default:
                        // An unknown member type code throws ArgumentException, while ReadGeometry
                        // throws NotSupportedException for an unknown top-level code.
                        throw new ArgumentException("Should never reach here!");
                }
            }

            return geometryCollection;
        }

        /// <summary>
        /// Only 0 means big-endian; 1 and every other byte value are treated as little-endian, so
        /// an unexpected flag value still decodes as little-endian.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EndianByteOrder ReadByteEndian(BinaryReader binaryReader)
        {
            var byteOrder = binaryReader.ReadByte();
            return byteOrder == 0 ? EndianByteOrder.BigEndian : EndianByteOrder.LittleEndian;
        }

        /// <summary>
        /// BinaryReader.ReadInt32 always reads little-endian, so only the big-endian case is
        /// handled by hand: four bytes are read, reversed and converted. For example, 00 00 00 07
        /// becomes 07 00 00 00 and yields 7 on a little-endian host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ReadInt(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            int value = 0;
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                var bigEndian = new Byte[4];
                binaryReader.Read(bigEndian, 0, 4);
                Array.Reverse(bigEndian);
                value = BitConverter.ToInt32(bigEndian, 0);
            }
            else
            {
                value = binaryReader.ReadInt32();
            }

            return value;
        }

        /// <summary>
        /// Uses the same scheme as ReadInt for eight-byte doubles, with BinaryReader.ReadDouble
        /// covering the little-endian case directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ReadDouble(BinaryReader binaryReader, EndianByteOrder byteOrder)
        {
            double value = 0;
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                var bigEndian = new Byte[8];
                binaryReader.Read(bigEndian, 0, 8);
                Array.Reverse(bigEndian);
                value = BitConverter.ToDouble(bigEndian, 0);
            }
            else
            {
                value = binaryReader.ReadDouble();
            }

            return value;
        }

        /// <summary>
        /// BitConverter.GetBytes returns bytes in host order, so on a little-endian host the
        /// reversal writes 7 as 00 00 00 07. The other branch relies on BinaryWriter, which writes
        /// 07 00 00 00.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteInt(int value, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                var bigEndian = BitConverter.GetBytes(value);
                Array.Reverse(bigEndian);
                binaryWriter.Write(bigEndian);
            }
            else
            {
                binaryWriter.Write(value);
            }
        }

        /// <summary>
        /// Same as WriteInt, applied to the eight bytes of a double.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteDouble(double value, BinaryWriter binaryWriter, EndianByteOrder byteOrder)
        {
            if (byteOrder == EndianByteOrder.BigEndian)
            {
                var bigEndian = BitConverter.GetBytes(value);
                Array.Reverse(bigEndian);
                binaryWriter.Write(bigEndian);
            }
            else
            {
                binaryWriter.Write(value);
            }
        }

        /// <summary>
        /// Returns nothing: a mismatch throws ArgumentException naming geometryType, and a match
        /// simply lets the caller go on reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AreGeometryTypesEqual(int geometryType, WellKnownType targetGeometryType)
        {
            if (geometryType != (int)targetGeometryType)
            {
                throw new ArgumentException("Specified WellKnownTypes are not matched.", "geometryType");
            }
        }

        #region WKT

        /// <summary>
        /// Uses CircularDirection.Default, the same default that ConvertToWkb applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertToWkt(Geometry geometry)
        {
            return ConvertToWkt(geometry, CircularDirection.Default);
        }

        /// <summary>
        /// The text is produced entirely by WktWriter with the given ring direction; unlike
        /// ConvertToWkb, this method makes no null check of its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertToWkt(Geometry geometry, CircularDirection circularDirection)
        {
            var writer = new WktWriter();
            return writer.Write(geometry, circularDirection);
        }

        /// <summary>
        /// Parsing is left entirely to WktReader; the WKB reader above plays no part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Geometry ConvertFromWkt(string wkt)
        {
            var reader = new WktReader();
            return reader.Read(wkt);
        }

        #endregion
    }
}
