/*
 * Converts between the library's geometry types and well-known binary (WKB) byte arrays, and uses
 * that encoding as the bridge to and from the Topologies geometry types. Writing starts in ToWkb,
 * which emits a byte-order marker and then lets WriteGeometry dispatch on WellKnownType to a
 * writer for each shape. Reading mirrors this: WkbToGeometry reads the marker and ReadGeometry
 * dispatches to a reader for each shape. All byte-order handling sits in the int and double
 * helpers, so every count, type code and coordinate passes through them. Multi-geometries and
 * collections repeat an order byte and a type code before each member. WKT text is handed off to
 * WktWriter and WktReader.
 */
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Geometries
{
    internal static class GeometryConversion
    {
        /// <summary>
        /// Turns a Topologies geometry into this library's Geometry by writing it as little-endian
        /// WKB and parsing those bytes with WkbToGeometry. Any shape the readers below do not
        /// handle therefore fails here too. An empty input returns null rather than a geometry with
        /// no parts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Geometry NtsGeometry2Geometry(Topologies.Geometry ntsGeometry)
        {
            ValidationHelper.ThrowIfNull(ntsGeometry, "ntsGeometry");

            if (!ntsGeometry.IsEmpty)
            {
                // With little-endian output the first byte is 1, so the readers take their
                // BinaryReader path and no byte reversal happens on the way back in.
                var ntsWkbWriter = new Topologies.WKBWriter(Topologies.ByteOrder.LittleEndian);
                var buffer = ntsWkbWriter.Write(ntsGeometry);
                return WkbToGeometry(buffer);
            }
            else
                return null;
        }

        /// <summary>
        /// The reverse trip serialises the geometry with its own ToWkb in little-endian order and
        /// lets the Topologies WKBReader build the result, which is then cast to
        /// Topologies.Geometry. Circular direction is left at its default, so polygon rings are
        /// written in whatever orientation that default produces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Topologies.Geometry Geomtry2NtsGeometry(Geometry geometry)
        {
            ValidationHelper.ThrowIfNull(geometry, "geometry");
            ValidationHelper.ThrowApplicationExceptionIfNull(geometry, "geometry");

            var wkb = geometry.ToWkb(EndianByteOrder.LittleEndian);
            return (Topologies.Geometry)new Topologies.WKBReader().Read(wkb);
        }

        /// <summary>读取二进制geometry对象</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Geometry WkbToGeometry(byte[] wkb)
        {
            ValidationHelper.ThrowIfNull(wkb, "wkb");

            Geometry geometry = null;

            // The first byte of the buffer selects the byte order for the top-level geometry.
            // ReadGeometry then reads the type code and body, recursing into multi-shapes and
            // collections. Any bytes left after the geometry are not read or checked.
            using (Stream stream = new MemoryStream(wkb))
            {
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    var endian = ReadEndianByteOrder(binaryReader);
                    geometry = ReadGeometry(binaryReader, endian);
                }
            }

            return geometry;
        }

        /// <summary>writes a geometry in well-known binary format</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ToWkb(Geometry geometry, EndianByteOrder endianByteOrder = EndianByteOrder.LittleEndian, CircularDirection circularDirection = CircularDirection.Default)
        {
            ValidationHelper.ThrowIfNull(geometry, "geometry");

            byte[] buffer = null;
            // The output is one order byte, then a four-byte type code, then the body from the
            // shape's writer. For example, a point in little-endian order takes 1 + 4 + 8 + 8 = 21
            // bytes.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                {
                    WriteEndianByteOrder(endianByteOrder, binaryWriter);
                    WriteGeometry(geometry, binaryWriter, endianByteOrder, circularDirection);
                    // ToArray is taken while the writer is still open. BinaryWriter passes its
                    // writes straight to the MemoryStream, so the array already holds everything
                    // written.
                    buffer = memoryStream.ToArray();
                }
            }

            return buffer;
        }

        /// <summary>
        /// Writes the WKB order marker: 0 means big-endian and 1 little-endian. Any order other
        /// than BigEndian is written as 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteEndianByteOrder(EndianByteOrder endianByteOrder, BinaryWriter binaryWriter)
        {
            binaryWriter.Write(((endianByteOrder == EndianByteOrder.BigEndian) ? (byte)0 : (byte)1));
        }

        /// <summary>
        /// Writes the type code in the requested byte order, then the body. The type code is
        /// written before the switch, so a shape outside the seven listed cases throws
        /// NotSupportedException after those four bytes are already in the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteGeometry(Geometry geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder, CircularDirection circularDirection)
        {
            var t = geometry.WellKnownType;
            WriteInt(((int)t), binaryWriter, endianByteOrder);

            switch (t)
            {
                case WellKnownType.Point:
                    WritePoint((GeoPoint)geometry, binaryWriter, endianByteOrder);
                    break;
                case WellKnownType.LineString:
                    WriteLineString((GeoLine)geometry, binaryWriter, endianByteOrder);
                    break;
                case WellKnownType.Polygon:
                    WritePolygon((GeoPolygon)geometry, binaryWriter, endianByteOrder, circularDirection);
                    break;
                case WellKnownType.MultiPoint:
                    WriteMultiPoint((GeoMultiPoint)geometry, binaryWriter, endianByteOrder);
                    break;
                case WellKnownType.MultiLineString:
                    WriteMultiLineString((GeoMultiLine)geometry, binaryWriter, endianByteOrder);
                    break;
                case WellKnownType.MultiPolygon:
                    WriteMultiPolygon((GeoMultiPolygon)geometry, binaryWriter, endianByteOrder, circularDirection);
                    break;
                case WellKnownType.GeometryCollection:
                    WriteGeometryCollection((GeometryCollection)geometry, binaryWriter, endianByteOrder, circularDirection);
                    break;
                default:
                    throw new NotSupportedException("Unsupported WellKnownType.");
            }
        }

        /// <summary>
        /// A point body is just X then Y as eight-byte doubles; no Z or M values are written, here
        /// or in WriteCoordinate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePoint(GeoPoint geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            WriteDouble((geometry.X), binaryWriter, endianByteOrder);
            WriteDouble((geometry.Y), binaryWriter, endianByteOrder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteCoordinate(GeoCoordinate coordinate, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            WriteDouble((coordinate.X), binaryWriter, endianByteOrder);
            WriteDouble((coordinate.Y), binaryWriter, endianByteOrder);
        }

        /// <summary>
        /// The coordinate count comes before the coordinates, and ReadLineString uses it to know
        /// how many pairs follow. For example, a line with 3 coordinates takes 4 + 3 × 16 = 52
        /// bytes of body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLineString(GeoLine geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            WriteInt((geometry.Coordinates).Count, binaryWriter, endianByteOrder);

            for (int i = 0; i < geometry.Coordinates.Count; i++)
            {
                WriteCoordinate(geometry.Coordinates[i], binaryWriter, endianByteOrder);
            }
        }

        /// <summary>
        /// The ring count is the number of inner rings plus one for the outer ring. This matches
        /// ReadPolygon, which treats the first ring it reads as the outer ring. A polygon with two
        /// holes writes a count of 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePolygon(GeoPolygon geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder, CircularDirection circularDirection)
        {
            WriteInt((geometry.InnerRings.Count + 1), binaryWriter, endianByteOrder);

            // The orientation test runs on the outer ring only, and its flag is then applied to
            // every inner ring. All rings of one polygon are therefore reversed together or not at
            // all.
            bool reverse = GeoRing.IsClockwiseRing(geometry.OuterRing, circularDirection);
            WriteLinearRing(geometry.OuterRing, binaryWriter, endianByteOrder, reverse);

            foreach (var item in geometry.InnerRings)
            {
                WriteLinearRing(item, binaryWriter, endianByteOrder, reverse);
            }
        }

        /// <summary>
        /// The count is taken from the ring's own collection before any reversal; reversing keeps
        /// the same number of points, so count and body agree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLinearRing(GeoRing geoRing, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder, bool reverse)
        {
            WriteInt((geoRing.Coordinates).Count, binaryWriter, endianByteOrder);

            ICollection<GeoCoordinate> coords = geoRing.Coordinates;
            if (reverse)
                coords = new Collection<GeoCoordinate>(coords.Reverse().ToList());

            foreach (var item in coords)
            {
                WriteCoordinate(item, binaryWriter, endianByteOrder);
            }
        }

        /// <summary>
        /// Each member point is written as a full nested WKB geometry: its own order byte, the WKB
        /// point code 1, then X and Y. For example, two points take 4 + 2 × 21 = 46 bytes.
        /// ReadMultiPoint expects this layout and checks each member code against
        /// WellKnownType.Point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiPoint(GeoMultiPoint geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            WriteInt((geometry.Points).Count, binaryWriter, endianByteOrder);

            for (int i = 0; i < geometry.Points.Count; i++)
            {
                WriteEndianByteOrder(endianByteOrder, binaryWriter);
                WriteInt(1, binaryWriter, endianByteOrder);
                WritePoint(geometry.Points[i], binaryWriter, endianByteOrder);
            }
        }

        /// <summary>
        /// Uses the same nested layout as WriteMultiPoint. Each member line string gets its own
        /// order byte and the WKB line-string code 2, followed by its coordinate count and
        /// coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiLineString(GeoMultiLine geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            WriteInt((geometry.Lines).Count, binaryWriter, endianByteOrder);

            for (int i = 0; i < geometry.Lines.Count; i++)
            {
                WriteEndianByteOrder(endianByteOrder, binaryWriter);
                WriteInt(2, binaryWriter, endianByteOrder);
                WriteLineString(geometry.Lines[i], binaryWriter, endianByteOrder);
            }
        }

        /// <summary>
        /// Uses the same nested layout, with the WKB polygon code 3 for each member. The circular
        /// direction is passed down, so each member polygon decides its ring reversal from its own
        /// outer ring.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteMultiPolygon(GeoMultiPolygon geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder, CircularDirection circularDirection)
        {
            WriteInt((geometry.Polygons).Count, binaryWriter, endianByteOrder);

            for (int i = 0; i < geometry.Polygons.Count; i++)
            {
                WriteEndianByteOrder(endianByteOrder, binaryWriter);
                WriteInt(3, binaryWriter, endianByteOrder);
                WritePolygon(geometry.Polygons[i], binaryWriter, endianByteOrder, circularDirection);
            }
        }

        /// <summary>
        /// Unlike the multi writers, a collection may hold any type, so each member's code comes
        /// from its own WellKnownType rather than being fixed. Nested collections recurse with the
        /// same byte order and direction. An unsupported member throws ArgumentException after its
        /// order byte and type code have already been written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteGeometryCollection(GeometryCollection geometry, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder, CircularDirection circularDirection)
        {
            WriteInt((geometry.Geometries).Count, binaryWriter, endianByteOrder);

            for (int i = 0; i < geometry.Geometries.Count; i++)
            {
                WriteEndianByteOrder(endianByteOrder, binaryWriter);
                var t = geometry.Geometries[i].WellKnownType;
                WriteInt(((int)t), binaryWriter, endianByteOrder);

                switch (t)
                {
                    case WellKnownType.Point:
                        WritePoint((GeoPoint)geometry.Geometries[i], binaryWriter, endianByteOrder);
                        break;
                    case WellKnownType.LineString:
                        WriteLineString((GeoLine)geometry.Geometries[i], binaryWriter, endianByteOrder);
                        break;
                    case WellKnownType.Polygon:
                        WritePolygon((GeoPolygon)geometry.Geometries[i], binaryWriter, endianByteOrder, circularDirection);
                        break;
                    case WellKnownType.MultiPoint:
                        WriteMultiPoint((GeoMultiPoint)geometry.Geometries[i], binaryWriter, endianByteOrder);
                        break;
                    case WellKnownType.MultiLineString:
                        WriteMultiLineString((GeoMultiLine)geometry.Geometries[i], binaryWriter, endianByteOrder);
                        break;
                    case WellKnownType.MultiPolygon:
                        WriteMultiPolygon((GeoMultiPolygon)geometry.Geometries[i], binaryWriter, endianByteOrder, circularDirection);
                        break;
                    case WellKnownType.GeometryCollection:
                        WriteGeometryCollection((GeometryCollection)geometry.Geometries[i], binaryWriter, endianByteOrder, circularDirection);
                        break;
                    default:
                        throw new ArgumentException("Unsupported WellKnownType.");
                }
            }
        }

        /// <summary>
        /// Reads the type code using the byte order from the order byte just before it, then
        /// dispatches to the matching reader. The caller must already have consumed that order
        /// byte. A code outside the seven cases throws NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Geometry ReadGeometry(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometryType = ReadInt(binaryReader, endianByteOrder);

            switch ((WellKnownType)geometryType)
            {
                case WellKnownType.Point:
                    return ReadPoint(binaryReader, endianByteOrder);
                case WellKnownType.LineString:
                    return ReadLineString(binaryReader, endianByteOrder);
                case WellKnownType.Polygon:
                    return ReadPolygon(binaryReader, endianByteOrder);
                case WellKnownType.MultiPoint:
                    return ReadMultiPoint(binaryReader, endianByteOrder) as Geometry;
                case WellKnownType.MultiLineString:
                    return ReadMultiLineString(binaryReader, endianByteOrder) as Geometry;
                case WellKnownType.MultiPolygon:
                    return ReadMultiPolygon(binaryReader, endianByteOrder) as Geometry;
                case WellKnownType.GeometryCollection:
                    return ReadGeometryCollection(binaryReader, endianByteOrder);
                default:
                    throw new NotSupportedException("Unsupported WellKnownType.");
            }
        }

        /// <summary>
        /// For each member, the order byte that precedes it governs that polygon's body. The
        /// member's code must equal Polygon, or VerifyGemeotryTypeMatch throws ArgumentException,
        /// so a multipolygon holding any other shape is rejected. A count of 0 yields an empty
        /// GeoMultiPolygon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiPolygon ReadMultiPolygon(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeoMultiPolygon();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                var multiEndianByteOrde = ReadEndianByteOrder(binaryReader);
                var geometryType = ReadInt(binaryReader, endianByteOrder);
                VerifyGemeotryTypeMatch(geometryType, WellKnownType.Polygon);
                geometry.Polygons.Add(ReadPolygon(binaryReader, multiEndianByteOrde));
            }

            return geometry;
        }

        /// <summary>
        /// Uses the same member loop as ReadMultiPolygon, but requires every member code to be
        /// LineString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiLine ReadMultiLineString(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeoMultiLine();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                var multiEndianByteOrde = ReadEndianByteOrder(binaryReader);
                var geometryType = ReadInt(binaryReader, endianByteOrder);
                VerifyGemeotryTypeMatch(geometryType, WellKnownType.LineString);
                geometry.Lines.Add(ReadLineString(binaryReader, multiEndianByteOrde));
            }
            return geometry;
        }

        /// <summary>
        /// Uses the same member loop as ReadMultiPolygon, but requires every member code to be
        /// Point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoMultiPoint ReadMultiPoint(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeoMultiPoint();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                var multiEndianByteOrder = ReadEndianByteOrder(binaryReader);
                var geometryType = ReadInt(binaryReader, endianByteOrder);
                VerifyGemeotryTypeMatch(geometryType, WellKnownType.Point);
                geometry.Points.Add(ReadPoint(binaryReader, multiEndianByteOrder));
            }
            return geometry;
        }

        /// <summary>
        /// The first ring read becomes the outer ring, and each later ring is added to InnerRings
        /// in stream order; a count of 3 gives one outer and two inner rings. Rings are kept
        /// exactly as read, with no orientation change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoPolygon ReadPolygon(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeoPolygon();
            var count = ReadInt(binaryReader, endianByteOrder);
            if (count > 0)
                geometry.OuterRing = ReadLinearRing(binaryReader, endianByteOrder);

            // With a ring count of 1 or less, no inner rings are read, and with a count of 0 no
            // outer ring is read either.
            for (var i = 0; i < count - 1; i++)
            {
                geometry.InnerRings.Add(ReadLinearRing(binaryReader, endianByteOrder));
            }
            return geometry;
        }

        /// <summary>
        /// The point count is used as read. Nothing checks that the ring is closed or has any
        /// minimum number of points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoRing ReadLinearRing(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geoRing = new GeoRing();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                geoRing.Coordinates.Add(ReadCoordinate(binaryReader, endianByteOrder));
            }
            return geoRing;
        }

        /// <summary>
        /// A count of 0 yields a GeoLine with no coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoLine ReadLineString(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeoLine();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                geometry.Coordinates.Add(ReadCoordinate(binaryReader, endianByteOrder));
            }

            return geometry;
        }

        /// <summary>
        /// Used for line and ring vertices. ReadPoint below reads the same 16 bytes but builds a
        /// GeoPoint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoCoordinate ReadCoordinate(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var coordinate = new GeoCoordinate();
            coordinate.X = ReadDouble(binaryReader, endianByteOrder);
            coordinate.Y = ReadDouble(binaryReader, endianByteOrder);
            return coordinate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeoPoint ReadPoint(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var coordinate = new GeoPoint();
            coordinate.X = ReadDouble(binaryReader, endianByteOrder);
            coordinate.Y = ReadDouble(binaryReader, endianByteOrder);
            return coordinate;
        }

        /// <summary>
        /// Each member's own order byte decodes both its type code and its body, so members of one
        /// collection may use different byte orders. Nested collections recurse. An unknown code
        /// throws ArgumentException here, not the NotSupportedException that ReadGeometry uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static GeometryCollection ReadGeometryCollection(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var geometry = new GeometryCollection();
            var count = ReadInt(binaryReader, endianByteOrder);

            for (var i = 0; i < count; i++)
            {
                var geometryEndianByteOrder = ReadEndianByteOrder(binaryReader);
                var geometryType = (WellKnownType)ReadInt(binaryReader, geometryEndianByteOrder);
                switch (geometryType)
                {
                    case WellKnownType.Point:
                        geometry.Geometries.Add(ReadPoint(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.LineString:
                        geometry.Geometries.Add(ReadLineString(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.Polygon:
                        geometry.Geometries.Add(ReadPolygon(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.MultiPoint:
                        geometry.Geometries.Add(ReadMultiPoint(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.MultiLineString:
                        geometry.Geometries.Add(ReadMultiLineString(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.MultiPolygon:
                        geometry.Geometries.Add(ReadMultiPolygon(binaryReader, geometryEndianByteOrder));
                        break;
                    case WellKnownType.GeometryCollection:
                        geometry.Geometries.Add(ReadGeometryCollection(binaryReader, geometryEndianByteOrder));
                        break;
                    default:
                        throw new ArgumentException("Should never reach here!");
                }
            }
            return geometry;
        }

        /// <summary>
        /// Only the value 0 maps to big-endian; every other byte value is taken as little-endian.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EndianByteOrder ReadEndianByteOrder(BinaryReader binaryReader)
        {
            return (binaryReader.ReadByte() == 0 ? EndianByteOrder.BigEndian : EndianByteOrder.LittleEndian);
        }

        /// <summary>
        /// For little-endian, the value goes through BinaryReader.ReadInt32, which always reads
        /// little-endian. For big-endian, four bytes are read and reversed before BitConverter,
        /// which uses the host's byte order, builds the int. On a little-endian host, bytes 00 00
        /// 00 03 reverse to 03 00 00 00 and give 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ReadInt(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var result = 0;
            if (endianByteOrder == EndianByteOrder.BigEndian)
            {
                var num = new byte[4];
                binaryReader.Read(num, 0, 4);
                Array.Reverse(num);
                result = BitConverter.ToInt32(num, 0);
            }
            else
            {
                result = binaryReader.ReadInt32();
            }
            return result;
        }

        /// <summary>
        /// Uses the same scheme as ReadInt, with eight bytes and BinaryReader.ReadDouble for the
        /// little-endian case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ReadDouble(BinaryReader binaryReader, EndianByteOrder endianByteOrder)
        {
            var result = 0.0;
            if (endianByteOrder == EndianByteOrder.BigEndian)
            {
                var num = new byte[8];
                binaryReader.Read(num, 0, 8);
                Array.Reverse(num);
                result = BitConverter.ToDouble(num, 0);
            }
            else
            {
                result = binaryReader.ReadDouble();
            }
            return result;
        }

        /// <summary>
        /// Mirrors ReadInt. BinaryWriter.Write(int) emits little-endian; for big-endian, the
        /// host-order bytes from BitConverter are reversed, so on a little-endian host 3 is written
        /// as 00 00 00 03.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteInt(int value, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            if (endianByteOrder == EndianByteOrder.BigEndian)
            {
                var numArray = BitConverter.GetBytes(value);
                Array.Reverse(numArray);
                binaryWriter.Write(numArray);
            }
            else
                binaryWriter.Write(value);
        }

        /// <summary>
        /// Uses the same scheme as WriteInt, reversing the eight host-order bytes of the double for
        /// big-endian output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteDouble(double value, BinaryWriter binaryWriter, EndianByteOrder endianByteOrder)
        {
            if (endianByteOrder == EndianByteOrder.BigEndian)
            {
                var numArray = BitConverter.GetBytes(value);
                Array.Reverse(numArray);
                binaryWriter.Write(numArray);
            }
            else
                binaryWriter.Write(value);
        }

        /// <summary>
        /// Compares the raw code read from the stream with the expected type's numeric value. On a
        /// mismatch it throws ArgumentException, naming geometryType as the parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void VerifyGemeotryTypeMatch(int geometryType, WellKnownType specifiedGeometryType)
        {
            if (geometryType != (int)specifiedGeometryType)
                throw new ArgumentException("Specified WellKnownTypes are not matched.", "geometryType");
        }


        /// <summary>
        /// Uses CircularDirection.Default, the same default that ToWkb applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToWkt(Geometry geometry)
        {
            return ToWkt(geometry, CircularDirection.Default);
        }

        /// <summary>
        /// Ring orientation for WKT is decided by WktWriter, which receives the requested
        /// direction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToWkt(Geometry geometry, CircularDirection circularDirection)
        {
            WktWriter writer = new WktWriter();
            return writer.Write(geometry, circularDirection);
        }

        /// <summary>
        /// Parsing is done entirely by WktReader; a new reader is created for each call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Geometry Wkt2Geometry(string wkt)
        {
            WktReader reader = new WktReader();
            return reader.ReadGeometry(wkt);
        }
    }
}
