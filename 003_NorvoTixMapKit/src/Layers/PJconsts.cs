using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Holds the parsed parameters and ellipsoid values shared by PjEllp and the projection types.
	/// </summary>
	internal class PJconsts
	{
		internal string descr = string.Empty;

		/// <summary>
		/// Keyed by parameter name and read through ComFunc.GetParam. PjEllp adds missing keys from
		/// the named ellipsoid.
		/// </summary>
		internal Dictionary<string, string> paras;

		internal bool over;
		internal int geoc;
		internal bool isLatlong;
		internal bool isGeocent;

		/* maj ellipoid axis */
		internal double a;
		internal double a_orig;
		/* es and eccent must be set to zero for spheres */
		internal double es_orig;

		/* eccentricity */
		internal double es;
		internal double e;

		/* alternative ellipsoid parameters */
		internal double ra;
		/// <summary>
		/// Pj_Aea reads e and one_es, while PjEllp writes only a and es.
		/// </summary>
		internal double one_es;
		internal double rone_es;

		/* central longitude */
		internal double lam0;
		/* central latitude */
		internal double phi0;
		/* x coordinate of the origin - in map units */
		internal double x0;
		/* y coordinate of the origin - in map units */
		internal double y0;
		/* scaling factor */
		internal double k0;

		/* parameter for conversion from meters to map units
		 * scaling of ellipsoid radii must be done in proj_mercator::proj if needed
		*/
		internal double to_meter;
		internal double fr_meter;

		/* the type of datum involved in transformation */
		internal DatumType datum_type;
		/* the actual values for the datum */
		internal double[] datum_params;

		/* Longitude of greenwich according to the prime meridian, in radians.
		 * The prime meridian of the ellipsoid taken from the proj parameter list.
		*/
		internal double from_greenwich;

		/* longitude offset for wrapping (中心经线)*/
		internal double long_wrap_center;
}
}
