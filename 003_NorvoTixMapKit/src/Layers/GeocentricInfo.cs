namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Fields are independent; nothing here keeps a2, b2, e2 and ep2 consistent with a and b.
	/// </summary>
	internal class GeocentricInfo
	{
		internal double Geocent_a;   /* Semi-major axis of ellipsoid in meters */
		internal double Geocent_b;   /* Semi-minor axis of ellipsoid           */
		internal double Geocent_a2;  /* Square of semi-major axis */
		internal double Geocent_b2;  /* Square of semi-minor axis */
		/// <summary>
		/// Expected as (a2 - b2) / a2; ep2 as (a2 - b2) / b2.
		/// </summary>
		internal double Geocent_e2;  /* Square of first eccentricity */
		internal double Geocent_ep2; /* Square of second eccentricity */
	}
}
