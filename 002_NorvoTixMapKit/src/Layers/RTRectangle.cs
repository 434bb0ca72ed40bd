/*
 * Represents an axis-aligned rectangle as two corner points and supplies containment,
 * intersection, distance, area and bounding-box merges, plus a fixed-size binary form. Contains,
 * ContainsPoint, IsWithin, Intersects and Write first call Normalize, which passes the corners
 * through RTHelpFunc.NormalizeRect. GetDistance, IsEqual and the union methods read the fields as
 * they are. Because RTRectangle is a struct, those Normalize calls change the stored corners of
 * the variable or field the method runs on, while a rectangle passed as a parameter is only a
 * copy.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace NorvoTix.MapKit.Layers
{
    internal struct RTRectangle
    {
        /// <summary>
        /// Corner treated as the lower bound on both axes; methods that skip Normalize assume it
        /// already holds the smaller values.
        /// </summary>
        public RTPoint Min;
        public RTPoint Max;

        /// <summary>
        /// Both corners go through RTHelpFunc.NormalizeRect before they are stored as Min and Max;
        /// Union relies on this step, since it passes maxY as the second argument and minY as the
        /// fourth.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTRectangle(double x1, double y1, double x2, double y2)
        {
            double minX;
            double minY;
            double maxX;
            double maxY;
            minX = x1;
            minY = y1;
            maxX = x2;
            maxY = y2;
            RTHelpFunc.NormalizeRect(ref minX, ref minY, ref maxX,
                ref maxY);
            Min.X = minX;
            Min.Y = minY;
            Max.X = maxX;
            Max.Y = maxY;
        }

        /// <summary>
        /// Returns the Euclidean distance to the nearest corner when the point lies beyond both an
        /// X and a Y edge, the gap to the nearer edge when it lies outside on one axis only, and 0
        /// inside or on the border. It does not normalize, so Min must already be below Max.
        /// Example with (0,0)-(10,10): point (13,14) takes the Max.X/Max.Y branch and gives
        /// sqrt(9+16) = 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetDistance(RTPoint point)
        {
            if (point.X < Min.X &&
                point.Y > Max.Y)
            {
                return Math.Sqrt(Math.Pow(Min.X - point.X, 2) +
                                 Math.Pow(point.Y - Max.Y, 2));
            }
            if (point.X > Max.X &&
                point.Y > Max.Y)
            {
                return Math.Sqrt(Math.Pow(point.X - Max.X, 2) +
                                 Math.Pow(point.Y - Max.Y, 2));
            }
            if (point.X > Max.X &&
                point.Y < Min.Y)
            {
                return Math.Sqrt(Math.Pow(point.X - Max.X, 2) +
                                 Math.Pow(Min.Y - point.Y, 2));
            }
            if (point.X < Min.X &&
                point.Y < Min.Y)
            {
                return Math.Sqrt(Math.Pow(Min.X - point.X, 2)
                                 + Math.Pow(Min.Y - point.Y, 2));
            }
            // Outside on X only: the smaller of the two gaps is the distance to the nearer
            // vertical edge, e.g. point (-2,5) gives min(2, 12) = 2.
            if (point.X < Min.X ||
                point.X > Max.X)
            {
                return Math.Min(Math.Abs(Min.X - point.X),
                    Math.Abs(point.X - Max.X));
            }
            if (point.Y < Min.Y || point.Y > Max.Y)
            {
                return Math.Min(Math.Abs(Min.Y - point.Y),
                    Math.Abs(point.Y - Max.Y));
            }

            return 0;
        }

        /// <summary>
        /// Rewrites this rectangle in place; the values are copied into locals and written back
        /// because NormalizeRect takes them by ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Normalize()
        {
            double minX;
            double minY;
            double maxX;
            double maxY;
            minX = Min.X;
            minY = Min.Y;
            maxX = Max.X;
            maxY = Max.Y;
            RTHelpFunc.NormalizeRect(ref minX, ref minY, ref maxX,
                ref maxY);
            Min.X = minX;
            Min.Y = minY;
            Max.X = maxX;
            Max.Y = maxY;
        }

        /// <summary>
        /// Bytes that Read and Write use for one rectangle: four 4-byte floats (16) or four 8-byte
        /// doubles (32).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetSize(bool singlePrecision)
        {
            if (singlePrecision)
            {
                return 16;
            }
            return 32;
        }

        /// <summary>
        /// Stream order is MinX, MaxX, MinY, MaxY, which differs from the point-by-point order of
        /// the fields; values are stored as read, without Normalize, and the result is true
        /// whenever no exception is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Read(BinaryReader reader, bool singlePrecision)
        {
            bool result;
            result = true;
            if (singlePrecision)
            {
                double minX;
                double maxX;
                double minY;
                double maxY;
                minX = reader.ReadSingle();
                maxX = reader.ReadSingle();
                minY = reader.ReadSingle();
                maxY = reader.ReadSingle();
                Min.X = minX;
                Min.Y = minY;
                Max.X = maxX;
                Max.Y = maxY;
            }
            else
            {
                double minX;
                double maxX;
                double minY;
                double maxY;
                minX = reader.ReadDouble();
                maxX = reader.ReadDouble();
                minY = reader.ReadDouble();
                maxY = reader.ReadDouble();
                Min.X = minX;
                Min.Y = minY;
                Max.X = maxX;
                Max.Y = maxY;
            }

            return result;
        }

        /// <summary>
        /// Normalizes this rectangle in place before writing, so the caller's instance changes too,
        /// then writes in the X-then-Y order that Read expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Write(BinaryWriter writer, bool singlePrecision)
        {
            bool result;
            result = true;
            Normalize();
            if (singlePrecision)
            {
                // Casting to float drops precision, so a value read back may not equal the double
                // that was held in memory.
                writer.Write((float) Min.X);
                writer.Write((float) Max.X);
                writer.Write((float) Min.Y);
                writer.Write((float) Max.Y);
            }
            else
            {
                writer.Write(Min.X);
                writer.Write(Max.X);
                writer.Write(Min.Y);
                writer.Write(Max.Y);
            }

            return result;
        }

        /// <summary>
        /// True when other lies fully inside this rectangle, edges included; e.g. (0,0)-(10,10)
        /// contains (0,2)-(10,5).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(RTRectangle other)
        {
            Normalize();
            other.Normalize();

            bool contains;
            contains = false;

            if (Min.X <= other.Min.X &&
                Min.Y <= other.Min.Y &&
                Max.X >= other.Max.X &&
                Max.Y >= other.Max.Y)
            {
                contains = true;
            }

            return contains;
        }

        /// <summary>
        /// Closed test: a point on any edge counts as inside.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsPoint(RTPoint point)
        {
            Normalize();

            bool contains;
            contains = true;

            if ((point.X < Min.X ||
                 point.X > Max.X) ||
                (point.Y < Min.Y ||
                 point.Y > Max.Y))
            {
                contains = false;
            }

            return contains;
        }

        /// <summary>
        /// Lets other test a copy of this rectangle through Contains; the first Normalize means
        /// that copy is already ordered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsWithin(RTRectangle other)
        {
            Normalize();
            other.Normalize();

            bool within;
            within = other.Contains(this);
            return within;
        }

        /// <summary>
        /// On each axis the ranges overlap when an end of one falls inside the closed range of the
        /// other, and both axes must overlap. Touching counts: X ranges [0,10] and [10,20] meet
        /// because Max.X 10 lies in [10,20].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Intersects(RTRectangle other)
        {
            Normalize();
            other.Normalize();

            bool intersects;
            intersects = false;
            if (((Min.X >= other.Min.X) &&
                 (Min.X <= other.Max.X) ||
                 ((Max.X >= other.Min.X) &&
                  (Max.X <= other.Max.X))) ||
                ((other.Min.X >= Min.X) &&
                 (other.Min.X <= Max.X)
                 || (other.Max.X >= Min.X) &&
                 (other.Max.X <= Max.X)))
            {
                if ((Min.Y >= other.Min.Y) &&
                    (Min.Y <= other.Max.Y) ||
                    ((Max.Y >= other.Min.Y) &&
                     (Max.Y <= other.Max.Y)) ||
                    ((other.Min.Y >= Min.Y) &&
                     (other.Min.Y <= Max.Y) ||
                     (other.Max.Y >= Min.Y) &&
                     (other.Max.Y <= Max.Y)))
                {
                    intersects = true;
                }
            }
            return intersects;
        }

        /// <summary>
        /// Abs keeps width and height non-negative even when the corners are not ordered, so
        /// GetArea works on an unnormalized rectangle too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetWidth()
        {
            double width;
            width = Math.Abs(Max.X - Min.X);
            return width;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetHeight()
        {
            double height;
            height = Math.Abs(Max.Y - Min.Y);
            return height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetArea()
        {
            double area;
            area = GetWidth() * GetHeight();
            return area;
        }

        /// <summary>
        /// Exact comparison of all four coordinates without normalizing, so the same box stored
        /// with swapped corners compares unequal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqual(RTRectangle other)
        {
            bool result;
            result = true;

            if ((Min.X != other.Min.X) ||
                (Min.Y != other.Min.Y) ||
                (Max.X != other.Max.X) ||
                (Max.Y != other.Max.Y))
            {
                result = false;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RectangleF ToRectangleF()
        {
            RectangleF rectangle;
            rectangle = new RectangleF((float) Min.X,
                (float) Min.Y, (float) GetWidth(), (float) GetHeight());
            return rectangle;
        }

        /// <summary>
        /// Builds the bounding box of both rectangles by checking all four coordinate values on
        /// each axis, so neither input has to be normalized. Example: (0,0)-(2,2) with (1,1)-(4,3)
        /// yields (0,0)-(4,3).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RTRectangle Union(RTRectangle other)
        {
            double minX;
            double minY;
            double maxX;
            double maxY;
            minX = Min.X;
            minY = Min.Y;
            // maxX and maxY also start from the Min corner; the comparisons below raise them to
            // the largest of the four values.
            maxX = Min.X;
            maxY = Min.Y;

            if (minX > Max.X)
            {
                minX = Max.X;
            }
            if (minX > other.Min.X)
            {
                minX = other.Min.X;
            }
            if (minX > other.Max.X)
            {
                minX = other.Max.X;
            }
            if (minY > Max.Y)
            {
                minY = Max.Y;
            }
            if (minY > other.Min.Y)
            {
                minY = other.Min.Y;
            }
            if (minY > other.Max.Y)
            {
                minY = other.Max.Y;
            }
            if (maxX < Max.X)
            {
                maxX = Max.X;
            }
            if (maxX < other.Min.X)
            {
                maxX = other.Min.X;
            }
            if (maxX < other.Max.X)
            {
                maxX = other.Max.X;
            }
            if (maxY < Max.Y)
            {
                maxY = Max.Y;
            }
            if (maxY < other.Min.Y)
            {
                maxY = other.Min.Y;
            }
            if (maxY < other.Max.Y)
            {
                maxY = other.Max.Y;
            }
            RTRectangle union;
            // Y bounds are passed as maxY then minY, so the order of the result depends on the
            // constructor's NormalizeRect call.
            union = new RTRectangle(minX, maxY, maxX, minY);
            return union;
        }

        /// <summary>
        /// Same bounding-box scan as Union, returning only the area; for the example above that is
        /// (4-0)*(3-0) = 12.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetUnionArea(RTRectangle other)
        {
            double minX;
            double minY;
            double maxX;
            double maxY;
            minX = Min.X;
            minY = Min.Y;
            maxX = Min.X;
            maxY = Min.Y;

            if (minX > Max.X)
            {
                minX = Max.X;
            }
            if (minX > other.Min.X)
            {
                minX = other.Min.X;
            }
            if (minX > other.Max.X)
            {
                minX = other.Max.X;
            }
            if (minY > Max.Y)
            {
                minY = Max.Y;
            }
            if (minY > other.Min.Y)
            {
                minY = other.Min.Y;
            }
            if (minY > other.Max.Y)
            {
                minY = other.Max.Y;
            }
            if (maxX < Max.X)
            {
                maxX = Max.X;
            }
            if (maxX < other.Min.X)
            {
                maxX = other.Min.X;
            }
            if (maxX < other.Max.X)
            {
                maxX = other.Max.X;
            }
            if (maxY < Max.Y)
            {
                maxY = Max.Y;
            }
            if (maxY < other.Min.Y)
            {
                maxY = other.Min.Y;
            }
            if (maxY < other.Max.Y)
            {
                maxY = other.Max.Y;
            }
            double area;
            area = (maxX - minX) * (maxY - minY);
            return area;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string text;
            // InvariantCulture keeps the decimal separator a period whatever the current culture.
            text = string.Format(CultureInfo.InvariantCulture,
                "X1: {0} Y1: {1} X2: {2} Y2: {3}", Min.X, Min.Y,
                Max.X, Max.Y);
            return text;
        }
    }
}
