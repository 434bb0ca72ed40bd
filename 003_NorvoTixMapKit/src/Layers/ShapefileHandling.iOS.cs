/*
 * Reads the records of a shapefile-style main file through one FileStream and turns them into
 * geometry objects. Open creates the stream and a reader, plus a writer in the write modes. The
 * primitive read and write helpers, Length and GetFileTime check IsOpened first, while the header
 * and record readers expect Open to have run already. Record scans start at byte 100 and use
 * ReadNextRecordHeader to read each record's big-endian 8-byte header, little-endian shape type
 * and bound. They then either seek past the record or let ReadRecord read the rest from where the
 * header read stopped. Every method moves the one shared stream position, so scans and reads must
 * not interleave.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Keeps one open file and its reader and writer together, and knows the byte layout of the
    /// main file's header and records.
    /// </summary>
    internal class ShapefileHandling
    {
        #region Fields
        private string filePath;
        private FileAccess fileAccess;
        /// <summary>
        /// The one stream that both the reader and the writer wrap; its Position is the cursor that
        /// every Read, Write, Seek and scan method shares.
        /// </summary>
        private FileStream fileStream;
        private BinaryWriter binaryWriter;
        private BinaryReader binaryReader;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// Only stores the path and access mode; nothing touches the file until Open is called.
        /// </summary>
        public ShapefileHandling(string filePath, FileAccess fileAccess)
        {
            this.IsOpened = false;
            this.filePath = filePath;
            this.fileAccess = fileAccess;
        }

        #endregion Constructors

        #region Properties
        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        public FileAccess FileAccessMode
        {
            get { return this.fileAccess; }
            set { this.fileAccess = value; }
        }

        public bool IsOpened { get; private set; }

        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Returns the stream length cast to int, so it only fits files under 2 GB.
        /// </summary>
        public int Length()
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            return (int)this.fileStream.Length;
        }

        /// <summary>
        /// Returns early if already open, so calling it twice keeps the existing stream.
        /// </summary>
        public void Open()
        {
            if (this.IsOpened)
                return;

            // FileMode.Open requires the file to exist already, and FileShare.Read lets other
            // handles read the file while this one is open.
            fileStream = new FileStream(FilePath, FileMode.Open, fileAccess, FileShare.Read);
            binaryReader = new BinaryReader(fileStream);

            // A writer is created only for Write or ReadWrite access, so the Write methods are
            // usable only after opening in one of those modes.
            if (FileAccessMode == FileAccess.ReadWrite || FileAccessMode == FileAccess.Write)
                binaryWriter = new BinaryWriter(fileStream);

            IsOpened = true;
        }

        /// <summary>
        /// Returns early when not open, so repeated calls do nothing; each member is released and
        /// set to null, and a later Open builds fresh ones.
        /// </summary>
        public void Close()
        {
            if (!IsOpened)
                return;

            if (binaryReader != null)
            {
                binaryReader.Close();
                binaryReader = null;
            }

            if (binaryWriter != null)
            {
                binaryWriter.Close();
                binaryWriter = null;
            }

            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }

            IsOpened = false;
        }

        public byte[] ReadBytes(int length)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            return binaryReader.ReadBytes(length);
        }

        public void Seek(long position)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            this.fileStream.Seek(position, SeekOrigin.Begin);
        }

        /// <summary>
        /// Writes the first length bytes of source at the current stream position and returns true
        /// once the write has finished without throwing.
        /// </summary>
        public bool WriteBytes(byte[] source, int length)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            binaryWriter.Write(source, 0, length);
            return true;
        }

        public int ReadInt16()
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            return binaryReader.ReadInt16();
        }

        public void WriteInt16(Int16 value)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            binaryWriter.Write(value);
        }

        /// <summary>
        /// The byte order is passed on to the reader's ReadInt32 overload; little-endian is the
        /// default, and the record headers read with big-endian.
        /// </summary>
        public int ReadInt32(EndianByteOrder byteOrder = EndianByteOrder.LittleEndian)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            return binaryReader.ReadInt32(byteOrder);
        }

        public void WriteInt32(int value, EndianByteOrder byteOrder = EndianByteOrder.LittleEndian)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            binaryWriter.Write(value, byteOrder);
        }

        public double ReadDouble()
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            return binaryReader.ReadDouble();
        }

        public void WriteDouble(double value)
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);
            binaryWriter.Write(value);
        }

        /// <summary>
        /// Takes the UTC last-write time from the file system by path rather than from the open
        /// stream; the IsOpened check only ties the call to an open session.
        /// </summary>
        public DateTime GetFileTime()
        {
            ValidationHelper.CheckIsOpened(this.IsOpened);

            return File.GetLastWriteTimeUtc(this.FilePath);
        }

        /// <summary>
        /// Reads the fixed 100-byte file header. The file code is big-endian at byte 0, and the
        /// file length is big-endian at byte 24. Version, shape type and the four bounding doubles
        /// follow from byte 28 in little-endian order.
        /// </summary>
        public ShapefileHeader ReadHeader()
        {
            ShapefileHeader fileHeader = new ShapefileHeader();
            this.fileStream.Seek(0, SeekOrigin.Begin);
            fileHeader.FileCode = binaryReader.ReadInt32(EndianByteOrder.BigEndian);
            this.fileStream.Seek(24, SeekOrigin.Begin);
            // The stored length counts 16-bit words, so doubling it gives bytes; a stored 50 means
            // a 100-byte file.
            fileHeader.FileLength = binaryReader.ReadInt32(EndianByteOrder.BigEndian) * 2;
            fileHeader.Version = binaryReader.ReadInt32();
            fileHeader.FileType = (ShapefileType)binaryReader.ReadInt32();
            fileHeader.Bound.MinX = binaryReader.ReadDouble();
            fileHeader.Bound.MinY = binaryReader.ReadDouble();
            fileHeader.Bound.MaxX = binaryReader.ReadDouble();
            fileHeader.Bound.MaxY = binaryReader.ReadDouble();

            return fileHeader;
        }

        /// <summary>
        /// Lazily yields the header of each drawable record. After each yield the stream sits just
        /// past that record's bound, and the next record is reached only when enumeration resumes.
        /// Any consumer that reads record content has to do it before asking for the next header.
        /// </summary>
        public IEnumerable<ShapefileRecordHeader> GetRecordHeaders(ShapefileIndex shapefileIndex)
        {
            // Records begin right after the 100-byte file header.
            this.fileStream.Seek(100, SeekOrigin.Begin);

            ShapefileRecordHeader recordHeader = null;
            int recordNumber = 1;
            long nextPosition;

            while (this.fileStream.Position != this.fileStream.Length
                || this.fileStream.Position + recordHeader?.ContentLength < this.fileStream.Length)
            {
                recordHeader = this.ReadNextRecordHeader();
                recordNumber++;

                // A record spans 8 header bytes plus ContentLength content bytes from its Offset.
                // For example, a record at 100 with 20 content bytes ends at 128, which is where
                // the next one starts.
                nextPosition = recordHeader.ContentLength + recordHeader.Offset + 8;
                // A length that points before the file or past its end cannot be followed, so the
                // scan takes the next record's offset from the index. If the index has no such
                // record, the scan stops.
                if (nextPosition < 0 || nextPosition > this.fileStream.Length)
                {
                    ShapefileIndexRecord shapefileRecord = shapefileIndex.GetRecord(recordNumber);
                    if (shapefileRecord == null)
                        break;

                    this.fileStream.Seek(shapefileRecord.Offset, SeekOrigin.Begin);
                    continue;
                }

                // Null shapes, types without a bound, such as the default case in
                // ReadNextRecordHeader, and copies the index no longer points at (an edited
                // record's earlier bytes) are skipped without being yielded.
                if (recordHeader.ShapeType == ShapefileType.NullShape || recordHeader.Bound == null
                    || shapefileIndex.GetRecord(recordHeader.Id)?.Offset != recordHeader.Offset)
                {
                    // Skipped records are passed by absolute seek, so it does not matter how far
                    // ReadNextRecordHeader read into them.
                    this.fileStream.Seek(nextPosition, SeekOrigin.Begin);
                    continue;
                }

                yield return recordHeader;

                // The consumer may have read some or none of the record's content, so the scan
                // seeks to the computed end instead of trusting the current position.
                this.fileStream.Seek(nextPosition, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Builds a lazy, filtered sequence of full records. Each header is tested against the view
        /// bound and then against the drawing filter, and only headers that pass are read in full.
        /// Rejected headers map to null and are removed by the final Where.
        /// </summary>
        public IEnumerable<ShapefileRecord> GetRecordsToDraw(ShapefileIndex shapefileIndex, GeoBound bound,
            DrawingFilter drawingFilter)
        {
            // ReadRecord runs inside Select, while the stream is still just past the header that
            // GetRecordHeaders yielded; that is the position it needs.
            return this.GetRecordHeaders(shapefileIndex).Select(header =>
                {
                    ShapefileRecord record = null;

                    // The id is written onto the bound before filtering, so the filter sees the
                    // record id as the bound's Id.
                    header.Bound.Id = header.Id.ToString(CultureInfo.InvariantCulture);
                    if (bound != null && header.Bound.Disjoints(bound))
                        return null;

                    DrawingFilterResult? filterResult = drawingFilter != null ? drawingFilter.Filter(header.Bound) : (DrawingFilterResult?)null;
                    // With no filter, filterResult stays null and every bound-passing record is
                    // read; with a filter, any result other than Include drops the record.
                    if (filterResult.HasValue && filterResult != DrawingFilterResult.Include)
                        return record;

                    return this.ReadRecord(header);
                }).Where(r => r != null);
        }

        /// <summary>
        /// Scans the whole file eagerly and collects each record whose header bound meets the given
        /// bound. Unlike GetRecordHeaders, it does not consult an index, so a record with a bad
        /// length is not recovered from.
        /// </summary>
        public Collection<ShapefileRecord> GetIntersections(GeoBound bound)
        {
            Collection<ShapefileRecord> records = new Collection<ShapefileRecord>();
            this.fileStream.Seek(100, SeekOrigin.Begin);

            ShapefileRecordHeader recordHeader = null;
            while (this.fileStream.Position != this.fileStream.Length
                || this.fileStream.Position + recordHeader?.ContentLength < this.fileStream.Length)
            {
                recordHeader = this.ReadNextRecordHeader();
                // Null shapes, records whose header has no bound, and disjoint bounds jump ahead
                // to the next record.
                if (recordHeader.ShapeType == ShapefileType.NullShape || recordHeader.Bound == null || bound.Disjoints(recordHeader.Bound))
                {
                    this.fileStream.Seek(recordHeader.Offset + recordHeader.ContentLength + 8, SeekOrigin.Begin);
                    continue;
                }

                // ReadRecord reads exactly the rest of the content, which leaves the stream at the
                // start of the next record, so no seek is needed here.
                ShapefileRecord record = this.ReadRecord(recordHeader);
                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Reads one record directly from its index entry. Offset + 12 skips the 8-byte record
        /// header and the 4-byte shape type, and ContentLength - 4 is the rest of the content. The
        /// shape type comes from the caller, not from the file.
        /// </summary>
        public ShapefileRecord ReadRecord(ShapefileIndexRecord shapefileIndexRecord, ShapefileType shapefileType)
        {
            this.fileStream.Seek(shapefileIndexRecord.Offset + 12, SeekOrigin.Begin);
            byte[] bytes = binaryReader.ReadBytes(shapefileIndexRecord.ContentLength - 4);

            ShapefileRecord record = new ShapefileRecord();
            record.Id = shapefileIndexRecord.Id;
            record.ShapeType = shapefileType;
            // For non-point types the first 32 bytes of the read content are the bounding box, so
            // parsing starts at 32; a point's x and y start at 0.
            record.Geometry = ReadGeometry(bytes, record.ShapeType, shapefileType == ShapefileType.Point ? 0 : 32);

            return record;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Finishes a record whose header ReadNextRecordHeader has just read, continuing from the
        /// current stream position.
        /// </summary>
        private ShapefileRecord ReadRecord(ShapefileRecordHeader shapefileRecordHeader)
        {
            if (shapefileRecordHeader.ShapeType == ShapefileType.NullShape)
                return null;

            byte[] bytes = null;
            // By this point ReadNextRecordHeader has already consumed the shape type and its
            // bound. For other shapes that is 4 + 32 = 36 bytes of the content; for a point it is
            // 4 + 16 = 20.
            if (shapefileRecordHeader.ShapeType != ShapefileType.Point)
                bytes = binaryReader.ReadBytes(shapefileRecordHeader.ContentLength - 36);
            else
                bytes = binaryReader.ReadBytes(shapefileRecordHeader.ContentLength - 20);

            ShapefileRecord record = new ShapefileRecord();

            record.Id = shapefileRecordHeader.Id;
            record.ShapeType = shapefileRecordHeader.ShapeType;
            // A point's coordinates were already read into its degenerate bound, whose four values
            // are x, y, x, y. The point is therefore rebuilt from the bound's UpperLeft, and the
            // remaining bytes are not parsed.
            record.Geometry = shapefileRecordHeader.ShapeType != ShapefileType.Point ?
                ReadGeometry(bytes, record.ShapeType, 0) :
                new GeoPoint(shapefileRecordHeader.Bound.UpperLeft);

            return record;
        }

        /// <summary>
        /// Reads a record header together with the start of its content and leaves the stream after
        /// the bound, or right after the shape type for null and unknown types, which get no bound.
        /// </summary>
        private ShapefileRecordHeader ReadNextRecordHeader()
        {
            ShapefileRecordHeader recordHeader = new ShapefileRecordHeader();
            recordHeader.Id = this.ReadInt32(EndianByteOrder.BigEndian);
            // The id has just consumed 4 bytes, so subtracting 4 gives the record's own start.
            recordHeader.Offset = this.fileStream.Position - 4;
            // Content length is stored in 16-bit words, so doubling gives bytes; a stored 10 is 20
            // bytes, the size of a point record's content.
            recordHeader.ContentLength = this.ReadInt32(EndianByteOrder.BigEndian) * 2;
            recordHeader.ShapeType = (ShapefileType)this.ReadInt32(EndianByteOrder.LittleEndian);
            switch (recordHeader.ShapeType)
            {
                case ShapefileType.Point:
                    double x = this.ReadDouble();
                    double y = this.ReadDouble();
                    // A point has no box in the file, so its bound is the zero-size box at the
                    // point.
                    recordHeader.Bound = new GeoBound(x, y, x, y);
                    break;
                case ShapefileType.PolyLine:
                case ShapefileType.Polygon:
                case ShapefileType.MultiPoint:
                    // C# evaluates arguments left to right, so the four doubles fill the
                    // constructor in file order.
                    recordHeader.Bound = new GeoBound(this.ReadDouble(), this.ReadDouble(), this.ReadDouble(), this.ReadDouble());
                    break;
                case ShapefileType.NullShape:
                default:
                    break;
            }

            // The bound carries the record id as invariant-culture text, so ids do not depend on
            // the current culture.
            if (recordHeader.Bound != null)
                recordHeader.Bound.Id = recordHeader.Id.ToString(CultureInfo.InvariantCulture);

            return recordHeader;
        }

        /// <summary>
        /// Dispatches on shape type to a parser that starts at startIndex in bytes. A line or
        /// polygon collection with exactly one member is returned as that single member, and an
        /// unlisted type yields null.
        /// </summary>
        private static Geometry ReadGeometry(Byte[] bytes, ShapefileType shapefileType, int startIndex)
        {
            Geometry geometry = null;
            switch (shapefileType)
            {
                case ShapefileType.Point:
                    geometry = ReadPoint(bytes, startIndex);
                    break;
                case ShapefileType.PolyLine:
                    var lines = ReadMultiLineString(bytes, startIndex);
                    geometry = lines.Lines.Count == 1 ? lines.Lines[0] : (Geometry)lines;
                    break;
                case ShapefileType.MultiPoint:
                    geometry = ReadMultiPoint(bytes, startIndex);
                    break;
                case ShapefileType.Polygon:
                    GeoMultiPolygon polygons = ReadMultiPolygon(bytes, startIndex);
                    geometry = polygons.Polygons.Count == 1 ? polygons.Polygons[0] : (Geometry)polygons;
                    break;
            }

            return geometry;
        }

        /// <summary>
        /// Reads the part count, point count, the part start indices and then the x and y doubles,
        /// all little-endian as BitConverter reads them on common platforms. Each part start opens
        /// a new line.
        /// </summary>
        private static GeoMultiLine ReadMultiLineString(Byte[] bytes, int startIndex)
        {
            int index = startIndex;

            Int32 numParts = BitConverter.ToInt32(bytes, index);
            index += 4;

            Int32 numPoints = BitConverter.ToInt32(bytes, index);
            index += 4;

            // The counts are validated before the array is allocated, so a corrupt count fails
            // with ArgumentException instead of a huge allocation or a read past the buffer.
            CheckCounts(bytes, index, numParts, numPoints);

            int[] parts = new Int32[numParts];
            for (var i = 0; i < numParts; i++)
            {
                parts[i] = BitConverter.ToInt32(bytes, index);
                index += 4;
            }

            int partIndex = 0;
            GeoLine currentLine = null;
            GeoMultiLine multiLine = new GeoMultiLine();
            for (var i = 0; i < numPoints; i++)
            {
                double x = BitConverter.ToDouble(bytes, index);
                index += 8;

                double y = BitConverter.ToDouble(bytes, index);
                index += 8;

                // parts holds the index of each part's first point. For example, with parts [0, 3]
                // and 5 points, the first line gets points 0 to 2 and the second gets 3 and 4.
                if (partIndex < numParts && i == parts[partIndex])
                {
                    partIndex++;
                    currentLine = new GeoLine();
                    multiLine.Lines.Add(currentLine);
                }

                currentLine.Coordinates.Add(new GeoCoordinate { X = x, Y = y });
            }

            return multiLine;
        }

        private static GeoPoint ReadPoint(Byte[] bytes, int startIndex)
        {
            double x = BitConverter.ToDouble(bytes, startIndex);
            double y = BitConverter.ToDouble(bytes, startIndex + 8);

            return new GeoPoint(x, y);
        }

        /// <summary>
        /// Reads a point count followed by that many x and y pairs; the format has no parts array
        /// here, so zero parts go to CheckCounts.
        /// </summary>
        private static GeoMultiPoint ReadMultiPoint(byte[] bytes, int startIndex)
        {
            int index = startIndex;

            GeoMultiPoint multiPoint = new GeoMultiPoint();
            Int32 numPoints = BitConverter.ToInt32(bytes, index);
            index += 4;

            CheckCounts(bytes, index, 0, numPoints);

            for (var i = 0; i < numPoints; i++)
            {
                double x = BitConverter.ToDouble(bytes, index);
                index += 8;

                double y = BitConverter.ToDouble(bytes, index);
                index += 8;

                multiPoint.Points.Add(new GeoPoint(x, y));
            }

            return multiPoint;
        }

        /// <summary>
        /// Splits the points into rings at the part starts, just like ReadMultiLineString. It then
        /// passes all the rings to ReadMultiPolygonFromRings, which decides which rings are outer
        /// rings and which are holes.
        /// </summary>
        private static GeoMultiPolygon ReadMultiPolygon(Byte[] bytes, int startIndex)
        {
            int index = startIndex;

            Int32 numParts = BitConverter.ToInt32(bytes, index);
            index += 4;

            Int32 numPoints = BitConverter.ToInt32(bytes, index);
            index += 4;

            CheckCounts(bytes, index, numParts, numPoints);

            int[] parts = new Int32[numParts];
            for (var i = 0; i < numParts; i++)
            {
                parts[i] = BitConverter.ToInt32(bytes, index);
                index += 4;
            }

            int partIndex = 0;
            GeoRing currentRing = null;
            List<GeoRing> rings = new List<GeoRing>();
            for (var i = 0; i < numPoints; i++)
            {
                double x = BitConverter.ToDouble(bytes, index);
                index += 8;

                double y = BitConverter.ToDouble(bytes, index);
                index += 8;

                if (partIndex < numParts && i == parts[partIndex])
                {
                    // When a new part starts, the ring that just ended is closed by repeating its
                    // first coordinate if its last coordinate differs.
                    if (currentRing != null)
                    {
                        if (!currentRing.Coordinates[0].Equals(currentRing.Coordinates[currentRing.Coordinates.Count - 1]))
                        {
                            currentRing.Coordinates.Add(new GeoCoordinate(currentRing.Coordinates[0].X,
                                currentRing.Coordinates[0].Y));
                        }
                    }

                    partIndex++;

                    currentRing = new GeoRing();
                    rings.Add(currentRing);
                }

                currentRing.Coordinates.Add(new GeoCoordinate { X = x, Y = y });
            }

            return ReadMultiPolygonFromRings(rings.ToArray());
        }

        /// <summary>
        /// Rejects negative counts, and also counts whose part indices (4 bytes each) and points
        /// (16 bytes each) would need more bytes than remain after index. The long parameters keep
        /// the products from overflowing; for example, 200,000,000 points need 3.2 billion bytes,
        /// which is past int's range.
        /// </summary>
        private static void CheckCounts(byte[] bytes, int index, long numParts, long numPoints)
        {
            if (numParts < 0 || numPoints < 0 || numParts * 4 + numPoints * 16 > bytes.Length - index)
                throw new ArgumentException("Record content is shorter than its part and point counts.", nameof(bytes));
        }

        /// <summary>
        /// A single ring becomes one polygon as it is, with no validation or direction check. When
        /// there are several rings, invalid ones are dropped and counterclockwise rings are treated
        /// as holes, while all others become outer rings. Holes are placed only after every outer
        /// ring has been collected, so ring order in the file does not decide the result.
        /// </summary>
        private static GeoMultiPolygon ReadMultiPolygonFromRings(GeoRing[] rings)
        {
            GeoMultiPolygon multiPolygon = new GeoMultiPolygon();

            List<GeoRing> innerRings = new List<GeoRing>();
            // Kept index-aligned with multiPolygon.Polygons, so entry i is the bound of polygon
            // i's outer ring.
            List<GeoBound> outerRingBounds = new List<GeoBound>();
            if (rings.Length == 1)
            {
                GeoPolygon polygon = new GeoPolygon(rings[0]);
                multiPolygon.Polygons.Add(polygon);
            }
            else
            {
                foreach (GeoRing ring in rings)
                {
                    if (!ring.Validate().IsValid)
                        continue;

                    if (ring.GetCircularDirection() == CircularDirection.Counterclockwise)
                        innerRings.Add(ring);
                    else
                    {
                        multiPolygon.Polygons.Add(new GeoPolygon(ring));
                        outerRingBounds.Add(ring.GetBound());
                    }
                }

                foreach (GeoRing innerRing in innerRings)
                {
                    AddInnerRingToPolygonShapes(innerRing, multiPolygon, outerRingBounds);
                }
            }

            return multiPolygon;
        }
        /// <summary>
        /// Places a hole in the one polygon whose outer bound contains the hole's bound. When
        /// several bounds contain it, the hole's first coordinate picks the polygon: the first
        /// polygon whose outer ring has that coordinate as a vertex or contains it wins. If none
        /// qualifies, the hole is left out.
        /// </summary>
        private static void AddInnerRingToPolygonShapes(GeoRing innerRing, GeoMultiPolygon multiPolygon, List<GeoBound> polygonBounds)
        {
            GeoBound bound = innerRing.GetBound();

            List<Int32> matchIndexes = new List<int>();
            for (int i = 0; i < multiPolygon.Polygons.Count; i++)
            {
                if (polygonBounds[i].Contains(bound))
                    matchIndexes.Add(i);
            }

            // One containing bound is enough, and no point test is run.
            if (matchIndexes.Count == 1)
            {
                multiPolygon.Polygons[matchIndexes[0]].InnerRings.Add(innerRing);
            }
            else if (matchIndexes.Count > 1)
            {
                foreach (int matchIndex in matchIndexes)
                {
                    GeoRing outerRing = multiPolygon.Polygons[matchIndex].OuterRing;
                    GeoCoordinate coordinate = innerRing.Coordinates[0];
                    if (PointInList(coordinate, outerRing) || IsPointInRing(coordinate, outerRing))
                    {
                        multiPolygon.Polygons[matchIndex].InnerRings.Add(innerRing);
                        break;
                    }
                }
            }
            else if (matchIndexes.Count == 0)
            {
                // When no outer bound contains the ring, it becomes a polygon of its own. Its
                // bound is appended so the two lists stay aligned and later holes can be placed
                // inside it.
                multiPolygon.Polygons.Add(new GeoPolygon(innerRing));
                polygonBounds.Add(innerRing.GetBound());
            }
        }

        /// <summary>
        /// Reports whether coordinate equals any vertex of the ring, using GeoCoordinate's ==
        /// operator; this catches points that lie on the outer ring, where the crossing test below
        /// is not decisive.
        /// </summary>
        private static bool PointInList(GeoCoordinate coordinate, GeoRing ring)
        {
            foreach (GeoCoordinate tempCoordinate in ring.Coordinates)
            {
                if (tempCoordinate == coordinate)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts how many ring edges cross the horizontal ray that runs from the point toward +X,
        /// and treats an odd count as inside. The edges run from Coordinates[i-1] to Coordinates[i]
        /// with no edge from the last coordinate back to the first, so the ring must repeat its
        /// first coordinate at the end.
        /// </summary>
        private static bool IsPointInRing(GeoCoordinate coordinate, GeoRing ring)
        {
            int length = ring.Coordinates.Count;
            int sum = 0;

            for (int i = 1; i < length; i++)
            {
                int i2 = i - 1;

                GeoCoordinate p1 = ring.Coordinates[i];
                GeoCoordinate p2 = ring.Coordinates[i2];

                double xd1 = p1.X - coordinate.X;
                double yd1 = p1.Y - coordinate.Y;
                double xd2 = p2.X - coordinate.X;
                double yd2 = p2.Y - coordinate.Y;

                // An edge counts only when one end is strictly above the point and the other is at
                // or below it, so a vertex lying exactly on the ray is counted once, not twice.
                if ((yd1 > 0 && yd2 <= 0) || (yd2 > 0 && yd1 <= 0))
                {
                    // The edge crosses the ray's line at x = det / (yd2 - yd1), measured from the
                    // point, so a positive r means the crossing lies to the right. For the point
                    // (0,0) and an edge from (1,-1) to (1,1), det is -2 and yd2 - yd1 is -2, so r
                    // = 0.5 and the crossing is counted.
                    double r = SignOfDet2x2(xd1, yd1, xd2, yd2) / (yd2 - yd1);
                    if (0 < r)
                        sum++;
                }
            }

            if (sum % 2 == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the sign (-1, 0 or 1) of x1*y2 - y1*x2 without forming the products, which keeps
        /// the result exact where floating-point products would round. It first handles zero
        /// entries, then rearranges the inputs so both y values are positive with y1 at most y2,
        /// tracking each swap or negation in sign.
        /// </summary>
        private static int SignOfDet2x2(double x1, double y1, double x2, double y2)
        {
            long count = 0;

            int sign = 1;

            // With x1 or y2 zero, the determinant reduces to -y1*x2, so the signs of y1 and x2
            // decide it directly.
            if ((x1 == 0) || (y2 == 0))
            {
                if ((y1 == 0) || (x2 == 0))
                {
                    return 0;
                }
                else if (y1 > 0)
                    if (x2 > 0)
                        return -sign;
                    else
                        return sign;
                else if (x2 > 0)
                    return sign;
                else
                    return -sign;
            }

            // With y1 or x2 zero, the determinant reduces to x1*y2.
            if ((y1 == 0) || (x2 == 0))
            {
                if (y2 > 0)
                {
                    if (x1 > 0)
                        return sign;
                    else
                        return -sign;
                }
                else if (x1 > 0)
                    return -sign;
                else
                    return sign;
            }

            // Each case either swaps the two columns or negates one of them. Both steps flip the
            // determinant's sign, while negating both columns keeps it, and sign is updated to
            // match. The result always has 0 < y1 <= y2.
            if (y1 > 0)
            {
                if (y2 > 0)
                {
                    if (y1 > y2)
                    {
                        sign = -sign;
                        double t = x1;
                        x1 = x2;
                        x2 = t;
                        double u = y1;
                        y1 = y2;
                        y2 = u;
                    }
                    /* otherwise leave as is */
                }
                else if (y1 <= -y2)
                {
                    sign = -sign;
                    x2 = -x2;
                    y2 = -y2;
                }
                else
                {
                    double t = x1;
                    x1 = -x2;
                    x2 = t;
                    double u = y1;
                    y1 = -y2;
                    y2 = u;
                }
            }
            else if (y2 > 0)
            {
                if (-y1 <= y2)
                {
                    sign = -sign;
                    x1 = -x1;
                    y1 = -y1;
                }
                else
                {
                    double t = -x1;
                    x1 = x2;
                    x2 = t;
                    double u = -y1;
                    y1 = y2;
                    y2 = u;
                }

            }
            else
            {
                if (y1 >= y2)
                {
                    x1 = -x1;
                    y1 = -y1;
                    x2 = -x2;
                    y2 = -y2;
                }
                else
                {
                    sign = -sign;
                    double t = -x1;
                    x1 = -x2;
                    x2 = t;
                    double u = -y1;
                    y1 = -y2;
                    y2 = u;
                }
            }

            // With y1 <= y2 both positive, the signs of the x values settle most cases. When both
            // x values are negative they are negated, which leaves 0 < x1 <= x2 for the loop.
            if (0 < x1)
            {
                if (0 < x2)
                {
                    if (x1 > x2)
                        return sign;
                }
                else
                    return sign;
            }
            else
            {
                if (0 < x2)
                    return -sign;
                else if (x1 >= x2)
                {
                    sign = -sign;
                    x1 = -x1;
                    x2 = -x2;
                }
                else
                    return -sign;
            }

            // Each half-step subtracts a whole multiple of one column from the other, which keeps
            // the determinant unchanged, until comparing what remains shows the sign. For example,
            // (1, 1, 2, 3) gives q = 2, x2 = 0 and y2 = 1; then x1 > 2*x2 and y1 < 2*y2, so it
            // returns 1, which matches 1*3 - 1*2 = 1.
            do
            {
                count++;

                double q = Math.Floor(x2 / x1);
                double r = x2 - q * x1;

                x2 = r;

                y2 = y2 - q * y1;

                if (y2 < 0)
                    return -sign;

                if (y2 > y1)
                    return sign;

                if (x1 > x2 + x2)
                {
                    if (y1 < y2 + y2)
                        return sign;
                }
                else
                {
                    if (y1 > y2 + y2)
                        return -sign;
                    else
                    {
                        // Replacing the second column with its difference from the first column
                        // flips the determinant's sign, so sign is flipped too. This keeps the
                        // remainders under half the divisor, which speeds up the reduction.
                        x2 = x1 - x2;
                        y2 = y1 - y2;
                        sign = -sign;
                    }
                }

                if (y2 == 0)
                {
                    if (x2 == 0)
                        return 0;
                    else
                        return -sign;
                }


                if (x2 == 0)
                    return sign;

                // This is the same reduction with the roles swapped, now reducing the first column
                // by the second, so every outcome returns the opposite sign.
                q = Math.Floor(x1 / x2);
                r = x1 - q * x2;

                x1 = r;

                y1 = y1 - q * y2;

                if (y1 < 0)
                    return sign;

                if (y1 > y2)
                    return -sign;

                if (x2 > x1 + x1)
                {
                    if (y2 < y1 + y1)
                        return -sign;
                }
                else
                {
                    if (y2 > y1 + y1)
                        return sign;
                    else
                    {
                        x1 = x2 - x1;
                        y1 = y2 - y1;
                        sign = -sign;
                    }
                }
                if (y1 == 0)
                {
                    if (x1 == 0)
                        return 0;
                    else
                        return sign;
                }
            } while (x1 != 0);

            return -sign;
        }

        #endregion Private Methods
    }
}
