using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Geometries {
    /// <summary>
    /// Meter is 0 here, but it is 2 in GeoUnit, where Feet is 3 rather than 1. Convert between the
    /// two types by name, not by number. Worked numbers: 1 ft = 0.3048 m. 1 yd = 3 ft = 0.9144 m. 1
    /// mile = 5,280 ft = 1,609.344 m. 1 km = 1,000 m. A US survey foot is 1200/3937 m, about
    /// 0.3048006 m.
    /// </summary>
    public enum LengthUnit : int {


        /// <summary>
        /// Length measurement unit Meter.
        /// </summary>
        /// <remarks>
        /// <para>M, Metre, metres, meters</para>
        /// </remarks>
        Meter = 0x0,

        /// <summary>
        /// Length measurement unit International Feet.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The international standard foot has been legally defined
        /// as exactly 0.3048 meters. It is the standard foot used on
        /// this perpetual inventory.
        /// </para>
        /// <para>Aliases: Feet/ft, internationalfoot, foot, Foot, feet, ft, FT, Int'l Ft,
        /// international ft, int'l Ft, Int'l Ft, int'l Ft, Intern'l Ft, intern'l Ft, Int'l ft,
        /// int'l ft, Intern'l ft, intern'l ft, internationalfeet, internationalft, international foot,
        /// international feet, internationalft,internationalft</para>
        /// </remarks>
        Feet = 0x1,

        /// <summary>
        /// Length measurement unit Kilometer.
        /// </summary>
        /// <remarks>
        /// <para>Killimeter is a distance measurement unit.</para>
        /// <para>Aliases: KM, Kilometre, Kilometer, Kms, km, kms, kilom, kilometers, kilometres</para>
        /// </remarks>
        Kilometer = 0x2,

        /// <summary>
        /// Length measurement unit Mile.
        /// </summary>
        /// <remarks>
        /// <para>A mile is a distance measurement unit using for land and sea.</para>
        /// <para>Aliases: mi, sm, miles</para>
        /// </remarks>
        Mile = 0x3,

        /// <summary>
        /// Length measurement unit US Survey Feet.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The U.S. Survey Foot (also known as survey foot or U.S. foot) is a unit of
        /// length which was used alongside the foot in the United States.
        /// </para>
        /// <para>Aliases: US feet, USfeet, SFT, us ft, US ft, SFt, Sft, Us ft, Ust ft, USft,
        /// sft, Sfoot, us feet, US feet, Us feet, Ust feet, Ust ft, us ft, US ft, Us ft, Ust ft,
        /// Feet/ft, ft</para>
        /// </remarks>
        UsSurveyFeet = 0x4,

        /// <summary>
        /// Length measurement unit Yard.
        /// </summary>
        /// <remarks>
        /// <para>A measurement unit where 1 yard is equal 3 feet.</para>
        /// <para>Aliases: yd, yds, yards</para>
        /// </remarks>
        Yard = 0x5
    }

}
