/*
 * Plain holder for what is known about one .shp record before its geometry is read: its position,
 * content length, shape type, record id and bound. It has no behaviour of its own; its setters
 * store values unchanged, and the constructor gives the defaults that mark a record not yet
 * located.
 */
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    class ShapefileRecordHeader
    {
        private int id;

        /// <summary>
        ///  Offset of this record
        /// </summary>
        private long offset;

        /// <summary>
        ///  Length of record content, 2-bytes based
        /// </summary>
        private int contentLength;

        /// <summary>
        ///  Bound of this record
        /// </summary>
        private GeoBound bound;

        /// <summary>
        ///  Type of shape of the record
        /// </summary>
        private ShapefileType shapeType;

        /// <summary>
        ///  Constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShapefileRecordHeader()
        {
            // -1 lies before any stream position and so marks an offset that has not been set;
            // Offset is a long, unlike the int offsets of ShapefileIndexRecord.
            this.offset = -1;
            // Bound stays null until assigned, so readers must allow for a header with no extent,
            // as with a null shape.
            this.bound = null;
            // Defaults to the null shape, matching the missing bound; id and content length stay
            // at zero.
            this.shapeType = ShapefileType.NullShape;
        }

        public long Offset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.offset;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.offset = value;
            }
        }

        public int ContentLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.contentLength;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.contentLength = value;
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
        
        public GeoBound Bound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.bound;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bound = value;
            }
        }
    }
}
