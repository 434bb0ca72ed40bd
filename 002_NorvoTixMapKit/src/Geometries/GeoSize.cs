/*
 * Holds a width and height pair as a value type, with value equality, hashing, copying and
 * componentwise addition. Equals compares both doubles exactly, and == and != route through it, so
 * the operators and Equals always agree.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// The default value has width and height both 0, and the constructor takes width first even
    /// though the height field is declared first.
    /// </summary>
    public struct GeoSize
    {
        double height;
        double width;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoSize(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public double Height
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.height; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.height = value; }
        }

        public double Width
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.width; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set { this.width = value; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("Width:{0}, Height:{1}", this.width, this.height);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            // A boxed GeoSize passes this check, but any other type returns false, even a
            // different struct with the same fields.
            if (!(obj is GeoSize))
                return false;
            GeoSize size = (GeoSize)obj;
            return this.width == size.width && this.height == size.height;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator ==(GeoSize size1, GeoSize size2)
        {
            return size1.Equals(size2);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoSize Clone()
        {
            return new GeoSize(this.width, this.height);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool operator !=(GeoSize size1, GeoSize size2)
        {
            return !(size1 == size2);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // XOR gives the same hash when the two sides are swapped: (2,3) and (3,2) hash alike
            // yet are unequal. That is allowed, because equal sizes still always hash alike.
            return width.GetHashCode() ^ height.GetHashCode();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GeoSize Add(GeoSize target)
        {
            // Adds each component separately, so (2,3) + (1,4) gives (3,7), and neither operand is
            // changed.
            return new GeoSize(this.width + target.Width, this.height + target.Height);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static GeoSize operator +(GeoSize size1, GeoSize size2)
        {
            return size1.Add(size2);
        }
    }
}
