using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    /// <summary>
    /// Degree is 0, so it is the default. One radian is 180/π, about 57.2958 degrees, and a full
    /// circle is 360 degrees or 2π radians.
    /// </summary>
    public enum AngularUnit : int {


        /// <summary>
        /// Angular measurement unit Degree.
        /// </summary>
        /// <remarks>
        /// <para>
        /// A degree is a measurement of arc on the Earth's surface, equal
        /// to 1/360 of a circle.
        /// </para>
        /// <para>
        /// Aliases: deg, arc-degree, arcdegree
        /// </para>
        /// </remarks>
        Degree = 0x0,

        /// <summary>
        /// Angular measurement unit Radian
        /// </summary>
        /// <remarks>
        /// <para>
        /// Radians, unlike all the other units, are not equal subdivisions
        /// of the full range of possibilities.
        /// </para>
        /// <para>
        /// Aliases: radian, arc-radian, arcradian
        /// </para>
        /// </remarks>
        Radian = 0x1
    }
}
