using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    /// <summary>
    /// Acres is 0, so an unset AreaUnit means acres, not square meters. Worked numbers: 1 hectare =
    /// 10,000 m². 1 km² = 100 ha = 1,000,000 m². 1 square mile = 640 acres. 1 acre = 43,560 ft². 1
    /// yd² = 9 ft². Since an international foot is 0.3048 m, 1 ft² = 0.09290304 m².
    /// </summary>
    public enum AreaUnit : int {


        /// <summary>
        /// Area measurement unit Acres.
        /// </summary>
        /// <remarks>
        /// An acre is a unit of land measurement in the United States, Great
        /// Britain and a few other countries. Six hundred forty acres appear in a square
        /// mile and an acre is exactly 43,560 square feet. A square mile is
        /// often referred to a section of land. The area measurement can be
        /// either a US Survey Acre or an international acre.
        /// <para>Aliases: acres, acre, ac</para>
        /// </remarks>
        Acres = 0x0,

        /// <summary>
        /// Area measurement unit Square Meter.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The square meter is the SI derived unit of area. It is defined as
        /// the area of a square whose sides measure exactly one meter.
        /// </para>
        /// <para>
        /// Aliases: SquareMeters, SquarM, Meters², Meter², Meters^2, Meter^2
        /// </para>
        /// </remarks>
        SquareMeters = 0x1,

        /// <summary>
        /// Area measurement unit hectares.
        /// </summary>
        /// <remarks>
        /// <para>The hectare is a metric unit of area defined as 10,000 square meters.</para>
        /// <para>Alias: ha</para>
        /// </remarks>
        Hectares = 0x2,

        /// <summary>
        /// Area measurement unit Square Feet.
        /// </summary>
        /// <remarks>
        /// <para>Alias: SqFeet, international ft², international feet²,
        /// international ft^2, international feet^2, international square foot,
        /// international square feet, international squarefoot, international squarefeet,
        /// international foot², international foot^2, ft², ft^2, feet²,
        /// feet^2, international ft², international ft², international ft^2,
        /// international ft^2, Feet², Feet^2, Feet<per>2, Feet<per>ˆ2</para>
        /// </remarks>
        SquareFeet = 0x3,

        /// <summary>
        /// Area measurement unit Square Kilometer
        /// </summary>
        /// <remarks>
        /// <para>SQkm, SQkms, SQKilometers, SQkilometers, SQKms, Sqkilometers,
        /// SqKilometers, SqKms, Sqkms</para>
        /// </remarks>
        SquareKilometers = 0x4,

        /// <summary>
        /// Area measurement Square Mile.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The square mile is also known as a section of land. This unit of area
        /// is based on the international mile.
        /// </para>
        /// <para>Aliases: SqMi, SQMile, SQMiles</para>
        /// </remarks>
        SquareMiles = 0x5,

        /// <summary>
        /// Area measurement Square Us Survey Feet.
        /// </summary>
        /// <remarks>
        /// Area measurement Square Us Survey Feet. SQUsfeet, SQUsFeet, SQUfeet, SQUFeet, Squsfeet, SquFeet, Squfeet, Sqfeet, SqfeetUs, Sqft, SqUsfeet, SqUsFeet, SqUfeet, SqUFeet.
        /// </remarks>
        SquareUsSurveyFeet = 0x6,

        /// <summary>
        /// Area measurement Square Yards.
        /// </summary>
        /// <remarks>
        /// <para>Aliases: SQYds, SQYard, SQYards, SqYd</para>
        /// </remarks>
        SquareYards = 0x7
    }
}
