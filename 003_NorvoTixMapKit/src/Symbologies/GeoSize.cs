using System;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Describes the width and height of an object.
    /// </summary>
    public struct GeoSize
    {
        /// <summary>
        /// A default GeoSize has both width and height set to 0.
        /// </summary>
        private double height;
        private double width;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoSize"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public GeoSize(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Gets or sets the height component of the size.
        /// </summary>
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Gets or sets the width component of the size.
        /// </summary>
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Returns a string that describes the width and height of this <see cref="GeoSize"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Width:{0}, Height:{1}", width, height);
        }

        /// <summary>
        /// Tests whether this <see cref="GeoSize"/> has equal width and height to another <see cref="GeoSize"/>.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is GeoSize))
            {
                return false;
            }

            var other = (GeoSize)obj;

            // Doubles are compared exactly, so sizes that differ only by rounding are unequal. A
            // NaN component makes a size unequal even to itself.
            return width == other.width
                && height == other.height;
        }

        /// <summary>
        /// Tests the equality between two <see cref="GeoSize"/>.
        /// </summary>
        /// <param name="size1">The first size.</param>
        /// <param name="size2">The second size.</param>
        /// <returns></returns>
        public static bool operator ==(GeoSize size1, GeoSize size2)
        {
            // The operator goes through Equals, so it follows the same exact comparison of both
            // components.
            return size1.Equals(size2);
        }

        /// <summary>
        /// Copies all members of this <see cref="GeoSize"/> to another.
        /// </summary>
        /// <returns></returns>
        public GeoSize Clone()
        {
            // GeoSize is a struct, so a plain assignment already copies it. Clone gives the same
            // result.
            return new GeoSize(width, height);
        }

        /// <summary>
        /// Tests the inequality between two GeoSize.
        /// </summary>
        /// <param name="size1">The first size.</param>
        /// <param name="size2">The second size.</param>
        /// <returns></returns>
        public static bool operator !=(GeoSize size1, GeoSize size2)
        {
            return !(size1 == size2);
        }

        /// <summary>
        /// The hash code of this <see cref="GeoSize"/>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR gives mirrored sizes the same hash: (2, 3) and (3, 2) collide. Equal sizes still
            // always hash the same.
            return width.GetHashCode()
                 ^ height.GetHashCode();
        }

        /// <summary>
        /// Adds the GeoSize.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        public GeoSize Add(GeoSize target)
        {
            // The sum is taken per component. For example, (2, 3) + (4, 1) = (6, 4). Neither
            // operand is changed.
            return new GeoSize(width + target.Width, height + target.Height);
        }

        /// <summary>
        /// Adds two sizes.
        /// </summary>
        /// <param name="size1">The size1.</param>
        /// <param name="size2">The size2.</param>
        /// <returns></returns>
        public static GeoSize operator +(GeoSize size1, GeoSize size2)
        {
            return size1.Add(size2);
        }
    }
}
