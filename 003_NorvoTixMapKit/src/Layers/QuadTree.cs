/*
 * Builds a region quadtree over IndexRecord entries, each pairing an id with its bound. Quadtree
 * widens zero-size bounds, hands them to the Root node for filing and lookup, and filters what the
 * node returns by each record's own bound. Key snaps a bound to an aligned square cell, derived
 * from a level, that contains it, and IntervalSize judges whether an interval is too narrow to
 * count as having width. Saving writes a count and then caller-written items, and reading inserts
 * each record again, so the tree is rebuilt rather than stored. HexConverter converts number
 * strings between bases 2 and 36.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Pairs a record id with its bound; Query and NotWithin test this Bound, not the widened bound
    /// used for filing.
    /// </summary>
    public class IndexRecord
    {
        public IndexRecord(string id, GeoBound bound)
        {
            this.bound = bound;
            this.id = id;
        }
        
        private GeoBound bound;

        public GeoBound Bound
        {
            get { return bound; }
            set { bound = value; }
        }

        private string id;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }
    }

    class HexConverter
    {
        private HexConverter() { }//can not instantiate

        /// <summary>
        /// Converts a number string from one base to another (bases 2 to 36).
        /// </summary>
        public static string ConvertAny2Any(string valueIn, int baseIn, int baseOut)
        {
            // errorReturn holds the result on every path: it starts as the error text and is
            // replaced by the converted digits or by an exception's message, so failures come back
            // as text. A null valueIn throws at ToUpper, before the try.
            string errorReturn = "Error";
            valueIn = valueIn.ToUpper();
            if (baseIn < 2 || baseIn > 36 || baseOut < 2 || baseOut > 36)//can not use special formates that is bigger than 36.
                return errorReturn;
            if (valueIn.Trim().Length == 0)
                return errorReturn;
            // Equal bases return the upper-cased input without checking its digits.
            if (baseIn == baseOut)
                return valueIn;
            double myInt64 = 0;
            try
            {
                // Base 10 input is parsed as a double with invariant culture, so a sign or decimal
                // point is accepted; other bases accept only alphabet digits, so a minus sign
                // there yields Error.
                if (baseIn == 10)
                    myInt64 = double.Parse(valueIn, System.Globalization.NumberFormatInfo.InvariantInfo);
                else
                {
                    //其他格式转换成10进制的数字
                    char[] chars = valueIn.ToCharArray();
                    int ii = chars.Length;
                    for (int i = 0; i < chars.Length; i++)
                    {
                        // A character's position in the alphabet is its digit value, and ii counts
                        // down so the first character gets the highest power; "1F" in base 16
                        // gives 1*16 + 15*1 = 31.
                        int value = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(chars[i]);
                        if (value < 0 || value > baseIn - 1)
                            return errorReturn;
                        ii--;
                        myInt64 += value * Math.Pow(baseIn, ii);
                    }
                }
                if (baseOut == 10)
                    errorReturn = myInt64.ToString();
                else
                {
                    // Only the whole part is converted, and a negative value keeps its sign.
                    bool negative = myInt64 <= -1;
                    // Only values at or below -1 count as negative, so -0.5 truncates to 0 and
                    // returns "0" with no sign.
                    myInt64 = Math.Abs(Math.Truncate(myInt64));
                    errorReturn = myInt64 == 0 ? "0" : "";
                    while (myInt64 > 0)
                    {
                        // Remainders give digits least significant first, so each is prepended; 31
                        // in base 2 gives five remainders of 1 and so "11111".
                        int i = (int)(myInt64 % baseOut);
                        myInt64 = (myInt64 - i) / baseOut;
                        errorReturn = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(i, 1) + errorReturn;
                    }
                    if (negative)
                        errorReturn = "-" + errorReturn;
                }
            }
            catch (Exception er)
            {
                errorReturn = er.Message;
            }
            return errorReturn;
        }
    }

    //Intervals narrower than about 2^-50 times the largest absolute ordinate value count as zero width.
    class IntervalSize
    {
        public const int MinBinaryExponent = -50;
        private IntervalSize() { }

        public static bool IsZeroWidth(double min, double max) 
        {
            double width = max - min;
            // Equal ends return early, which also avoids dividing zero by zero when both ends are
            // 0.
            if (width == 0.0) return true;
 
            double maxAbs = Math.Max(Math.Abs(min), Math.Abs(max));
            // Dividing by the larger magnitude makes the test relative, so the same width can
            // count as zero far from the origin but not near it.
            return DoubleBits.GetExponent(width / maxAbs) <= MinBinaryExponent;
        }
    }

    class Key
    {
        private GeoCoordinate pt;
        private int level;
        private GeoBound env;

        public Key(GeoBound itemEnv)
        {
            pt = new GeoCoordinate();
            ComputeKey(itemEnv);
        }

        public GeoCoordinate Point
        {
            get { return pt; }
        }

        public int Level
        {
            get { return level; }
        }

        public GeoBound Bound
        {
            get { return env; }
        }

        public GeoCoordinate Centre
        {
            // Midpoint of the cell, not of the item's bound.
            get { return new GeoCoordinate((env.MinX + env.MaxX) / 2, (env.MinY + env.MaxY) / 2); }
        }

        public static int ComputeQuadLevel(GeoBound env)
        {
            double dx = env.Width;
            double dy = env.Height;
            double dMax = dx > dy ? dx : dy;
            // The starting level is one above the exponent DoubleBits.GetExponent gives for the
            // larger side.
            int level = DoubleBits.GetExponent(dMax) + 1;
            return level;
        }

        public void ComputeKey(GeoBound itemEnv)
        {
            level = ComputeQuadLevel(itemEnv);
            // env is created once and reused; the private overload overwrites pt and all four
            // edges of env on every attempt.
            env = new GeoBound();
            ComputeKey(level, itemEnv);
            // Snapping MinX and MinY down to a multiple of the cell size can leave MaxX or MaxY
            // past the far edge; with a cell size of 4, x from 3 to 5 snaps to 0..4, so the level
            // rises until a cell holds the whole bound.
            while (!env.Contains(itemEnv))
            {
                level += 1;
                ComputeKey(level, itemEnv);
            }
        }

        private void ComputeKey(int level, GeoBound itemEnv)
        {
            double quadSize = DoubleBits.PowerOf2(level);
            pt.X = Math.Floor(itemEnv.MinX / quadSize) * quadSize;
            pt.Y = Math.Floor(itemEnv.MinY / quadSize) * quadSize;
            env.MinX = pt.X;
            env.MaxX = pt.X + quadSize;
            env.MinY = pt.Y;
            env.MaxY = pt.Y + quadSize;

        }
    }

    /// <summary>
    /// A region quadtree of IndexRecord entries filed by their bounds. A bound of zero width or
    /// height is widened by the smallest extent seen so far, so points and axis-parallel lines
    /// are filed too.
    /// </summary>
    class Quadtree
    {
        private readonly Root root;
        /// <summary>
        /// Smallest positive width or height seen by Insert, starting at 1.0; it only shrinks, and
        /// sets how far EnsureExtent widens zero-size sides.
        /// </summary>
        private double minExtent;

        public Quadtree()
        {
            root = new Root();
            minExtent = 1.0;
        }

        public void Insert(GeoBound itemBound, IndexRecord item)
        {
            // Stats come from the raw bound before widening, and zero sides never lower minExtent.
            CollectStats(itemBound);
            root.Insert(EnsureExtent(itemBound), item);
        }

        public bool Remove(GeoBound itemBound, IndexRecord item)
        {
            // Remove collects no stats; it widens with minExtent as it stands when called.
            return root.Remove(EnsureExtent(itemBound), item);
        }

        /// <summary>
        /// Records whose bound meets the search bound, touching edges included.
        /// </summary>
        public Collection<IndexRecord> Query(GeoBound searchBound)
        {
            List<object> candidates = new List<object>();
            root.AddItemsOverlapping(searchBound, candidates);
            // The nodes give every record of a cell that meets the bound, so each record's own
            // bound is tested too.
            return new Collection<IndexRecord>(candidates.Cast<IndexRecord>().Where(r => !r.Bound.Disjoints(searchBound)).ToList());
        }

        /// <summary>
        /// Records whose bound does not lie wholly inside the search bound.
        /// </summary>
        public Collection<IndexRecord> NotWithin(GeoBound searchBound)
        {
            List<object> candidates = new List<object>();
            root.AddItemsNotWithin(searchBound, candidates);
            // Records that the search bound contains are dropped from the candidates the nodes
            // supply.
            return new Collection<IndexRecord>(candidates.Cast<IndexRecord>().Where(r => !searchBound.Contains(r.Bound)).ToList());
        }

        public List<object> QueryAll()
        {
            List<object> items = new List<object>();
            // Items come back in the order the nodes yield them, which is the order SaveTo writes.
            root.AddAllItems(items);
            return items;
        }

        public void ReadFrom(string filePath, Func<BinaryReader, object> readItem)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
            {
                ReadFrom(reader, readItem);
            }
        }

        /// <summary>
        /// Reads what SaveTo writes, the item count and then each item, and files every record
        /// by its bound again.
        /// </summary>
        public void ReadFrom(BinaryReader reader, Func<BinaryReader, object> readItem)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // The cast expects readItem to return an IndexRecord; any other object throws
                // InvalidCastException.
                IndexRecord record = (IndexRecord)readItem(reader);
                // Each record is filed again by its own Bound, so minExtent and the widening are
                // rebuilt from the file's order.
                Insert(record.Bound, record);
            }
        }

        public void SaveTo(string filePath, Action<BinaryWriter, object> writeItem)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                SaveTo(writer, writeItem);
            }
        }

        public void SaveTo(BinaryWriter writer, Action<BinaryWriter, object> writeItem)
        {
            List<object> items = QueryAll();
            // The count goes first as a 32-bit integer, matching ReadInt32 in ReadFrom.
            writer.Write(items.Count);
            foreach (object item in items)
            {
                writeItem(writer, item);
            }

            // Flush pushes buffered bytes to the stream; the file overload then disposes the
            // writer.
            writer.Flush();
        }

        private void CollectStats(GeoBound itemBound)
        {
            // Zero widths or heights are ignored, so minExtent stays positive.
            if (itemBound.Width > 0 && itemBound.Width < minExtent) minExtent = itemBound.Width;
            if (itemBound.Height > 0 && itemBound.Height < minExtent) minExtent = itemBound.Height;
        }

        private GeoBound EnsureExtent(GeoBound itemBound)
        {
            // Bounds with positive size on both axes are returned as they are, not copied.
            if (itemBound.Width > 0 && itemBound.Height > 0) return itemBound;

            // Only a zero-size axis is widened, by half of minExtent on each side; with minExtent
            // 1.0 the point (2, 3) becomes the square from (1.5, 2.5) to (2.5, 3.5).
            double halfX = itemBound.Width > 0 ? 0 : minExtent / 2;
            double halfY = itemBound.Height > 0 ? 0 : minExtent / 2;
            return new GeoBound(itemBound.MinX - halfX, itemBound.MinY - halfY, itemBound.MaxX + halfX, itemBound.MaxY + halfY);
        }
    }
}
