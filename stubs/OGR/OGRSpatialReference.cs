// Stand-in for GDAL/OGR's OGRSpatialReference, written for this project. It covers the members that
// NorvoTix.MapKit.Layers.SpatialReference calls: PROJ.4 strings to and from WKT (OGC WKT1 and ESRI WKT)
// for geographic systems and the common projections, datums, ellipsoids and units.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace OSGeo.OGR
{
	/// <summary>
	/// Holds one spatial reference and converts it between PROJ.4 strings and OGC or ESRI WKT.
	/// </summary>
	internal class OGRSpatialReference
	{
		private const string DegreeText = "0.0174532925199433";
		private const double Degree = 0.0174532925199433;

		private static readonly string[] projections = { "longlat", "merc", "tmerc", "utm", "lcc", "aea", "stere", "sterea", "ups", "laea", "eqc", "cea", "aeqd", "omerc", "somerc",
			"aitoff", "cass", "nzmg", "bonne", "crast", "eck1", "eck2", "eck3", "eck4", "eck5", "eck6", "eqdc", "gall", "geos", "gnom", "goode", "imw_p", "krovak", "labrd", "loxim", "mbtfpq",
			"mill", "moll", "nsper", "ortho", "poly", "robin", "sinu", "gstmerc", "tcea", "tpeqd", "vandg", "wag1", "wag2", "wag3", "wag4", "wag5", "wag6", "wag7", "wintri", "wink1", "wink2" };
		private static readonly string[] parameterKeys = { "lat_0", "lat_1", "lat_2", "lat_ts", "lon_0", "lon_1", "lon_2", "lonc", "alpha", "azi", "gamma", "h", "k", "x_0", "y_0" };

		private static readonly Dictionary<string, double> meridians = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
		{
			{ "greenwich", 0 }, { "lisbon", -9.13190611111111 }, { "paris", 2.33722917 }, { "bogota", -74.0809166666667 }, { "madrid", -3.68793888888889 },
			{ "rome", 12.4523333333333 }, { "bern", 7.43958333333333 }, { "jakarta", 106.807719444444 }, { "ferro", -17.6666666666667 }, { "brussels", 4.367975 },
			{ "stockholm", 18.0582777777778 }, { "athens", 23.7163375 }, { "oslo", 10.7229166666667 }, { "copenhagen", 12.577875 },
		};

		private static readonly Ellipsoid[] ellipsoids =
		{
			new Ellipsoid("WGS84", 6378137, 298.257223563, "WGS 84", "WGS_1984"),
			new Ellipsoid("GRS80", 6378137, 298.257222101, "GRS 1980", "GRS_1980"),
			new Ellipsoid("clrk66", 6378206.4, 294.978698213898, "Clarke 1866", "Clarke_1866"),
			new Ellipsoid("airy", 6377563.396, 299.3249646, "Airy 1830", "Airy_1830"),
			new Ellipsoid("mod_airy", 6377340.189, 299.324937365482, "Modified Airy", "Modified_Airy"),
			new Ellipsoid("bessel", 6377397.155, 299.1528128, "Bessel 1841", "Bessel_1841"),
			new Ellipsoid("intl", 6378388, 297, "International 1924", "International_1924"),
			new Ellipsoid("krass", 6378245, 298.3, "Krassowsky 1940", "Krasovsky_1940"),
			new Ellipsoid("WGS72", 6378135, 298.26, "WGS 72", "WGS_1972"),
			new Ellipsoid("clrk80", 6378249.145, 293.4663, "Clarke 1880 (RGS)", "Clarke_1880_RGS"),
			new Ellipsoid("clrk80ign", 6378249.2, 293.466021293627, "Clarke 1880 (IGN)", "Clarke_1880_IGN"),
			new Ellipsoid("GSK2011", 6378136.5, 298.2564151, "GSK-2011", "GSK-2011"),
			new Ellipsoid("aust_SA", 6378160, 298.25, "Australian Natl & S. Amer. 1969", "Australian_Natl_S_Amer_1969"),
			new Ellipsoid("IAU76", 6378140, 298.257, "IAU 1976", "IAU_1976"),
			new Ellipsoid("GRS67", 6378160, 298.247167427, "GRS 67(IUGG 1967)", "GRS_67_IUGG_1967"),
			new Ellipsoid("evrst30", 6377276.345, 300.8017, "Everest 1830", "Everest_1830"),
			new Ellipsoid("evrst48", 6377304.063, 300.8017, "Everest 1948", "Everest_1948"),
			new Ellipsoid("evrst69", 6377295.664, 300.8017, "Everest 1969", "Everest_1969"),
			new Ellipsoid("evrstSS", 6377298.556, 300.8017, "Everest (Sabah & Sarawak)", "Everest_Sabah_Sarawak"),
			new Ellipsoid("helmert", 6378200, 298.3, "Helmert 1906", "Helmert_1906"),
			new Ellipsoid("bess_nam", 6377483.865, 299.1528128, "Bessel 1841 (Namibia)", "Bessel_1841_Namibia"),
			new Ellipsoid("NWL9D", 6378145, 298.25, "Naval Weapons Lab., 1965", "Naval_Weapons_Lab_1965"),
			new Ellipsoid("hough", 6378270, 297, "Hough", "Hough"),
			new Ellipsoid("fschr60", 6378166, 298.3, "Fischer (Mercury Datum) 1960", "Fischer_Mercury_Datum_1960"),
			new Ellipsoid("fschr60m", 6378155, 298.3, "Modified Fischer 1960", "Modified_Fischer_1960"),
			new Ellipsoid("fschr68", 6378150, 298.3, "Fischer 1968", "Fischer_1968"),
			new Ellipsoid("walbeck", 6376896, 302.780000181656, "Walbeck", "Walbeck"),
			new Ellipsoid("sphere", 6370997, 0, "Normal Sphere (r=6370997)", "Normal_Sphere_r_6370997"),
		};

		// The last entry has no PROJ.4 name: ETRS89 is read from WKT as GRS80 with a null shift.
		private static readonly Datum[] datums =
		{
			new Datum("WGS84", "WGS84", null, "WGS_1984", "D_WGS_1984", "WGS 84", "GCS_WGS_1984"),
			new Datum("NAD83", "GRS80", new double[] { 0, 0, 0 }, "North_American_Datum_1983", "D_North_American_1983", "NAD83", "GCS_North_American_1983"),
			new Datum("NAD27", "clrk66", null, "North_American_Datum_1927", "D_North_American_1927", "NAD27", "GCS_North_American_1927"),
			new Datum("OSGB36", "airy", new[] { 446.448, -125.157, 542.06, 0.1502, 0.247, 0.8421, -20.4894 }, "OSGB_1936", "D_OSGB_1936", "OSGB 1936", "GCS_OSGB_1936"),
			new Datum("potsdam", "bessel", new[] { 598.1, 73.7, 418.2, 0.202, 0.045, -2.455, 6.7 }, "Deutsches_Hauptdreiecksnetz", "D_Deutsches_Hauptdreiecksnetz", "DHDN", "GCS_Deutsches_Hauptdreiecksnetz"),
			new Datum("hermannskogel", "bessel", new[] { 577.326, 90.129, 463.919, 5.137, 1.474, 5.297, 2.4232 }, "Militar_Geographische_Institut", "D_MGI", "MGI", "GCS_MGI"),
			new Datum("GGRS87", "GRS80", new[] { -199.87, 74.79, 246.62 }, "Greek_Geodetic_Reference_System_1987", "D_GGRS_1987", "GGRS87", "GCS_GGRS_1987"),
			new Datum("carthage", "clrk80ign", new double[] { -263, 6, 431 }, "Carthage", "D_Carthage", "Carthage", "GCS_Carthage"),
			new Datum("ire65", "mod_airy", new[] { 482.53, -130.596, 564.557, -1.042, -0.214, -0.631, 8.15 }, "TM65", "D_TM65", "TM65", "GCS_TM65"),
			new Datum("nzgd49", "intl", new[] { 59.47, -5.04, 187.44, 0.47, -0.1, 1.024, -4.5993 }, "New_Zealand_Geodetic_Datum_1949", "D_New_Zealand_1949", "NZGD49", "GCS_New_Zealand_1949"),
			new Datum(null, "GRS80", new double[] { 0, 0, 0, 0, 0, 0, 0 }, "European_Terrestrial_Reference_System_1989", "D_ETRS_1989", "ETRS89", "GCS_ETRS_1989"),
		};

		// PROJ.4 name and WKT name (OGC or ESRI) of each method and its parameters; a parameter without default is written only when set,
		// one whose key is no PROJ.4 key (as "aux") always with its default.
		private static readonly Parameter[] ogcMeridian = { P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) };
		private static readonly Parameter[] ogcCenter = { P("lon_0", "longitude_of_center", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) };
		private static readonly Parameter[] ogcOrigin = { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) };
		private static readonly Parameter[] esriMeridian = { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0) };

		private static readonly Method[] ogcMethods =
		{
			new Method("merc", "Mercator_1SP", new[] { P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("merc", "Mercator_2SP", new[] { P("lat_ts", "standard_parallel_1", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("tmerc", "Transverse_Mercator", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }, "Gauss_Kruger"),
			new Method("lcc", "Lambert_Conformal_Conic_1SP", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("lcc", "Lambert_Conformal_Conic_2SP", new[] { P("lat_1", "standard_parallel_1", 0), P("lat_2", "standard_parallel_2", null), P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("aea", "Albers_Conic_Equal_Area", new[] { P("lat_1", "standard_parallel_1", 0), P("lat_2", "standard_parallel_2", 0), P("lat_0", "latitude_of_center", 0), P("lon_0", "longitude_of_center", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("stere", "Polar_Stereographic", new[] { P("lat_ts", "latitude_of_origin", 90), P("lon_0", "central_meridian", 0), P("k", "scale_factor", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("stere", "Stereographic", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("sterea", "Oblique_Stereographic", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("laea", "Lambert_Azimuthal_Equal_Area", new[] { P("lat_0", "latitude_of_center", 0), P("lon_0", "longitude_of_center", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("eqc", "Equirectangular", new[] { P("lat_ts", "standard_parallel_1", 0), P("lat_0", "latitude_of_origin", null), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("cea", "Cylindrical_Equal_Area", new[] { P("lat_ts", "standard_parallel_1", 0), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("aeqd", "Azimuthal_Equidistant", new[] { P("lat_0", "latitude_of_center", 0), P("lon_0", "longitude_of_center", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("omerc", "Hotine_Oblique_Mercator", new[] { P("lat_0", "latitude_of_center", 0), P("lonc", "longitude_of_center", 0), P("alpha", "azimuth", 0), P("gamma", "rectified_grid_angle", null), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("omerc", "Hotine_Oblique_Mercator_Azimuth_Center", new[] { P("lat_0", "latitude_of_center", 0), P("lonc", "longitude_of_center", 0), P("alpha", "azimuth", 0), P("gamma", "rectified_grid_angle", null), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("aitoff", "Aitoff", ogcMeridian),
			new Method("cass", "Cassini_Soldner", ogcOrigin),
			new Method("nzmg", "New_Zealand_Map_Grid", ogcOrigin),
			new Method("bonne", "Bonne", new[] { P("lat_1", "standard_parallel_1", null), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("crast", "Craster_Parabolic", ogcMeridian),
			new Method("eck1", "Eckert_I", ogcMeridian),
			new Method("eck2", "Eckert_II", ogcMeridian),
			new Method("eck3", "Eckert_III", ogcMeridian),
			new Method("eck4", "Eckert_IV", ogcMeridian),
			new Method("eck5", "Eckert_V", ogcMeridian),
			new Method("eck6", "Eckert_VI", ogcMeridian),
			new Method("eqdc", "Equidistant_Conic", new[] { P("lat_0", "latitude_of_center", 0), P("lon_0", "longitude_of_center", 0), P("lat_1", "standard_parallel_1", null), P("lat_2", "standard_parallel_2", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("gall", "Gall_Stereographic", ogcMeridian),
			new Method("geos", "Geostationary_Satellite", new[] { P("lon_0", "central_meridian", 0), P("h", "satellite_height", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("gnom", "Gnomonic", ogcOrigin),
			new Method("goode", "Goode_Homolosine", ogcMeridian),
			new Method("imw_p", "International_Map_of_the_World_Polyconic", new[] { P("lon_0", "central_meridian", 0), P("lat_1", "Latitude_Of_1st_Point", null), P("lat_2", "Latitude_Of_2nd_Point", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("krovak", "Krovak", new[] { P("lat_0", "latitude_of_center", 49.5), P("lon_0", "longitude_of_center", 24.8333333333333), P("alpha", "azimuth", 30.2881397527778), P("pseudo", "pseudo_standard_parallel_1", 78.5), P("k", "scale_factor", 0.9999), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("labrd", "Laborde_Oblique_Mercator", new[] { P("lat_0", "latitude_of_center", 0), P("lon_0", "longitude_of_center", 0), P("azi", "azimuth", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("loxim", "Loximuthal", new[] { P("lat_1", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("mbtfpq", "Flat_Polar_Quartic", ogcMeridian),
			new Method("mill", "Miller_Cylindrical", ogcCenter),
			new Method("moll", "Mollweide", ogcMeridian),
			new Method("ortho", "Orthographic", ogcOrigin),
			new Method("poly", "Polyconic", ogcOrigin),
			new Method("robin", "Robinson", ogcCenter),
			new Method("sinu", "Sinusoidal", ogcCenter),
			new Method("gstmerc", "Gauss_Schreiber_Transverse_Mercator", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("tcea", "Transverse_Cylindrical_Equal_Area", new[] { P("lat_0", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("k", "scale_factor", 1), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("tpeqd", "Two_Point_Equidistant", new[] { P("lat_1", "Latitude_Of_1st_Point", 0), P("lon_1", "Longitude_Of_1st_Point", 0), P("lat_2", "Latitude_Of_2nd_Point", 0), P("lon_2", "Longitude_Of_2nd_Point", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("vandg", "VanDerGrinten", ogcMeridian),
			new Method("wag1", "Wagner_I", ogcMeridian),
			new Method("wag2", "Wagner_II", ogcMeridian),
			new Method("wag3", "Wagner_III", new[] { P("lat_ts", "latitude_of_origin", 0), P("lon_0", "central_meridian", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("wag4", "Wagner_IV", ogcMeridian),
			new Method("wag5", "Wagner_V", ogcMeridian),
			new Method("wag6", "Wagner_VI", ogcMeridian),
			new Method("wag7", "Wagner_VII", ogcMeridian),
			new Method("wintri", "Winkel_Tripel", new[] { P("lon_0", "central_meridian", 0), P("lat_1", "standard_parallel_1", null), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("wink1", "Winkel_I", new[] { P("lon_0", "central_meridian", 0), P("lat_ts", "standard_parallel_1", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
			new Method("wink2", "Winkel_II", new[] { P("lon_0", "central_meridian", 0), P("lat_1", "standard_parallel_1", 0), P("x_0", "false_easting", 0), P("y_0", "false_northing", 0) }),
		};

		private static readonly Method[] esriMethods =
		{
			new Method("merc", "Mercator_Auxiliary_Sphere", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", 0), P("aux", "Auxiliary_Sphere_Type", 0) }),
			new Method("merc", "Mercator", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", null), P("k", "Scale_Factor", null) }),
			new Method("tmerc", "Transverse_Mercator", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("k", "Scale_Factor", 1), P("lat_0", "Latitude_Of_Origin", 0) }, "Gauss_Kruger"),
			new Method("lcc", "Lambert_Conformal_Conic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", 0), P("lat_2", "Standard_Parallel_2", null), P("k", "Scale_Factor", null), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("aea", "Albers", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", 0), P("lat_2", "Standard_Parallel_2", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("stere", "Stereographic_North_Pole", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", 90), P("k", "Scale_Factor", null) }),
			new Method("stere", "Stereographic_South_Pole", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", -90), P("k", "Scale_Factor", null) }),
			new Method("stere", "Stereographic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("k", "Scale_Factor", 1), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("sterea", "Double_Stereographic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("k", "Scale_Factor", 1), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("laea", "Lambert_Azimuthal_Equal_Area", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("eqc", "Equidistant_Cylindrical", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", 0), P("lat_0", "Latitude_Of_Origin", null) }, "Plate_Carree"),
			new Method("cea", "Cylindrical_Equal_Area", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", 0) }, "Behrmann"),
			new Method("aeqd", "Azimuthal_Equidistant", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("omerc", "Hotine_Oblique_Mercator_Azimuth_Natural_Origin", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("k", "Scale_Factor", 1), P("alpha", "Azimuth", 0), P("lonc", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0), P("gamma", "XY_Plane_Rotation", null) }, "Rectified_Skew_Orthomorphic_Natural_Origin"),
			new Method("omerc", "Hotine_Oblique_Mercator_Azimuth_Center", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("k", "Scale_Factor", 1), P("alpha", "Azimuth", 0), P("lonc", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0), P("gamma", "XY_Plane_Rotation", null) }, "Rectified_Skew_Orthomorphic_Center"),
			new Method("aitoff", "Aitoff", esriMeridian),
			new Method("cass", "Cassini", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("scale", "Scale_Factor", 1), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("nzmg", "New_Zealand_Map_Grid", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Longitude_Of_Origin", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("bonne", "Bonne", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", null) }),
			new Method("crast", "Craster_Parabolic", esriMeridian),
			new Method("eck1", "Eckert_I", esriMeridian),
			new Method("eck2", "Eckert_II", esriMeridian),
			new Method("eck3", "Eckert_III", esriMeridian),
			new Method("eck4", "Eckert_IV", esriMeridian),
			new Method("eck5", "Eckert_V", esriMeridian),
			new Method("eck6", "Eckert_VI", esriMeridian),
			new Method("eqdc", "Equidistant_Conic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", null), P("lat_2", "Standard_Parallel_2", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("gall", "Gall_Stereographic", esriMeridian),
			new Method("geos", "Geostationary_Satellite", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Longitude_Of_Center", 0), P("h", "Height", null), P("option", "Option", 0) }),
			new Method("gnom", "Gnomonic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0) }),
			new Method("goode", "Goode_Homolosine", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("option", "Option", 0) }),
			new Method("krovak", "Krovak", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("pseudo", "Pseudo_Standard_Parallel_1", 78.5), P("k", "Scale_Factor", 0.9999), P("alpha", "Azimuth", 30.2881397527778),
				P("lon_0", "Longitude_Of_Center", 24.8333333333333), P("lat_0", "Latitude_Of_Center", 49.5), P("xs", "X_Scale", -1), P("ys", "Y_Scale", 1), P("rotation", "XY_Plane_Rotation", 90) }),
			new Method("labrd", "Laborde_Oblique_Mercator", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("k", "Scale_Factor", 1), P("azi", "Azimuth", 0), P("lon_0", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0) }),
			new Method("loxim", "Loximuthal", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Central_Parallel", 0) }),
			new Method("mbtfpq", "Flat_Polar_Quartic", esriMeridian),
			new Method("mill", "Miller_Cylindrical", esriMeridian),
			new Method("moll", "Mollweide", esriMeridian),
			new Method("nsper", "Vertical_Near_Side_Perspective", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0), P("h", "Height", null) }),
			new Method("ortho", "Local", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("scale", "Scale_Factor", 1), P("azimuth", "Azimuth", 0), P("lon_0", "Longitude_Of_Center", 0), P("lat_0", "Latitude_Of_Center", 0) }),
			new Method("poly", "Polyconic", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("robin", "Robinson", esriMeridian),
			new Method("sinu", "Sinusoidal", esriMeridian),
			new Method("tcea", "Transverse_Cylindrical_Equal_Area", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("k", "Scale_Factor", 1), P("lat_0", "Latitude_Of_Origin", 0) }),
			new Method("tpeqd", "Two_Point_Equidistant", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lat_1", "Latitude_Of_1st_Point", 0), P("lat_2", "Latitude_Of_2nd_Point", 0), P("lon_1", "Longitude_Of_1st_Point", 0), P("lon_2", "Longitude_Of_2nd_Point", 0) }),
			new Method("vandg", "Van_der_Grinten_I", esriMeridian),
			new Method("wag4", "Wagner_IV", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("origin", "Latitude_Of_Origin", 0) }),
			new Method("wag5", "Wagner_V", esriMeridian),
			new Method("wag7", "Wagner_VII", esriMeridian),
			new Method("wintri", "Winkel_Tripel", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", null) }),
			new Method("wink1", "Winkel_I", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_ts", "Standard_Parallel_1", 0) }),
			new Method("wink2", "Winkel_II", new[] { P("x_0", "False_Easting", 0), P("y_0", "False_Northing", 0), P("lon_0", "Central_Meridian", 0), P("lat_1", "Standard_Parallel_1", 0) }),
		};

		private readonly NumberFormatInfo format;
		private readonly Dictionary<string, double> parameters = new Dictionary<string, double>();
		private bool esri;
		private string proj;
		private int zone;
		private bool south;
		private bool noUoff;
		private string datum;
		private string ellps;
		private double a;
		private double rf;
		private double[] towgs84;
		private string nadgrids;
		private double primeMeridian;
		private double toMeter;

		/// <summary>
		/// Initializes a new instance of the <see cref="OGRSpatialReference"/> class.
		/// </summary>
		/// <param name="provider">The provider used to read and write numbers.</param>
		public OGRSpatialReference(IFormatProvider provider)
		{
			// Numbers in the WKT and PROJ.4 text are read and written with this provider's number
			// format. GDAL always uses a period as the decimal separator in both forms, whatever
			// the locale, so a provider with a comma separator makes this stub read and write text
			// differently from GDAL.
			format = NumberFormatInfo.GetInstance(provider);
		}

		/// <summary>
		/// Reads a spatial reference from WKT, in the ESRI or the OGC flavour.
		/// </summary>
		/// <param name="wkt">The WKT, as found in a .prj file.</param>
		public void ImportFromESRI(string wkt)
		{
			int position = 0;
			// Takes the whole WKT as one string and throws FormatException for anything that is
			// not a single bracketed WKT node. GDAL's importFromESRI takes the lines of a .prj
			// file and also reads the older ESRI .prj layout with one keyword per line, which this
			// stub does not read.
			WktNode root = ReadNode(wkt, ref position);
			SkipSpace(wkt, ref position);
			if (position != wkt.Length)
				throw new FormatException("Unexpected text after the WKT.");
			WktNode extension = root.Find("EXTENSION");
			if (extension != null && extension.Text(0) == "PROJ4")
			{
				ImportFromProj4(extension.Text(1));
				return;
			}
			Reset();
			if (root.Name == "GEOGCS")
			{
				ReadGeographic(root);
				proj = "longlat";
				return;
			}
			if (root.Name != "PROJCS")
				throw new NotSupportedException("Unsupported WKT node " + root.Name + ".");
			double angle = ReadGeographic(Required(root, "GEOGCS"));
			WktNode unit = root.Find("UNIT");
			toMeter = unit == null ? 1 : MatchUnit(ParseNumber(unit.Text(1)));
			string name = Required(root, "PROJECTION").Text(0);
			// Only the methods in the two tables are recognized, and any other PROJECTION name
			// throws NotSupportedException. GDAL knows many more projection methods than these.
			Method method = ogcMethods.Concat(esriMethods).FirstOrDefault(m => m.Matches(name));
			if (method == null)
				throw new NotSupportedException("Unsupported projection " + name + ".");
			Method[] related = new[] { method }.Concat(ogcMethods.Concat(esriMethods).Where(m => m.Proj == method.Proj)).ToArray();
			foreach (WktNode node in root.Args.OfType<WktNode>().Where(n => n.Name == "PARAMETER"))
			{
				string parameterName = Normalize(node.Text(0));
				Parameter parameter = related.SelectMany(m => m.Parameters).FirstOrDefault(p => Normalize(p.Name) == parameterName);
				if (parameter == null)
					continue;
				double value = ParseNumber(node.Text(1));
				if (parameter.Key == "x_0" || parameter.Key == "y_0" || parameter.Key == "h")
					value = toMeter == 1 ? value : Math.Round(value * toMeter, 9);
				else if (parameter.Key != "k" && parameter.Key != "aux" && angle != 1)
					value = Math.Round(value * angle, 12);
				parameters[parameter.Key] = value;
			}
			proj = method.Proj;
			ReadProjection(method.Name, Normalize(root.Text(0)));
		}

		/// <summary>
		/// Reads a spatial reference from a PROJ.4 string.
		/// </summary>
		/// <param name="proj4">The PROJ.4 string.</param>
		public void ImportFromProj4(string proj4)
		{
			Reset();
			var args = new Dictionary<string, string>();
			foreach (string token in proj4.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string text = token.TrimStart('+');
				int equal = text.IndexOf('=');
				if (equal < 0)
					args[text] = null;
				else
					args[text.Substring(0, equal)] = text.Substring(equal + 1);
			}
			string value;
			// There is no EPSG or +init lookup: a string like "+init=epsg:4326" has no +proj, so
			// it throws ArgumentException here. GDAL resolves such strings through PROJ.
			if (!args.TryGetValue("proj", out value) || value == null)
				throw new ArgumentException("The PROJ.4 string has no +proj.");
			proj = value == "latlong" || value == "lonlat" || value == "latlon" ? "longlat" : value;
			// Projection names, and further down datums, ellipsoids and units, are checked against
			// the small tables in this class, and anything else throws NotSupportedException. GDAL
			// accepts every name that PROJ defines.
			if (Array.IndexOf(projections, proj) < 0)
				throw new NotSupportedException("Unsupported projection " + value + ".");
			if (proj == "utm")
				zone = int.Parse(args["zone"], NumberStyles.Integer, format);
			south = args.ContainsKey("south");
			noUoff = args.ContainsKey("no_uoff");
			if (proj != "longlat" && proj != "utm" && proj != "ups")
			{
				if (args.TryGetValue("k_0", out value))
					args["k"] = value;
				foreach (string key in parameterKeys)
				{
					if (args.TryGetValue(key, out value))
						parameters[key] = ParseNumber(value);
				}
			}

			if (args.TryGetValue("datum", out value))
			{
				Datum found = Array.Find(datums, d => d.Key != null && string.Equals(d.Key, value, StringComparison.OrdinalIgnoreCase));
				if (found == null)
					throw new NotSupportedException("Unsupported datum " + value + ".");
				datum = found.Key;
				SetEllipsoid(found.Ellps);
			}
			else if (args.TryGetValue("ellps", out value))
				SetEllipsoid(value);
			else if (args.TryGetValue("R", out value))
				a = ParseNumber(value);
			else if (args.TryGetValue("a", out value))
			{
				a = ParseNumber(value);
				if (args.TryGetValue("rf", out value))
					rf = ParseNumber(value);
				else if (args.TryGetValue("f", out value))
					rf = ParseNumber(value) == 0 ? 0 : 1 / ParseNumber(value);
				else if (args.TryGetValue("b", out value) && ParseNumber(value) != a)
					rf = a / (a - ParseNumber(value));
				ellps = MatchEllipsoid(a, rf)?.Key;
			}
			else
				SetEllipsoid("WGS84");
			if (args.TryGetValue("towgs84", out value))
				towgs84 = value.Split(',').Select(ParseNumber).ToArray();
			args.TryGetValue("nadgrids", out nadgrids);
			if (args.TryGetValue("pm", out value) && !meridians.TryGetValue(value, out primeMeridian))
				primeMeridian = ParseNumber(value);
			if (args.TryGetValue("to_meter", out value))
				toMeter = ParseNumber(value);
			else if (args.TryGetValue("units", out value))
			{
				Unit unit = Array.Find(Unit.All, u => u.Key == value);
				if (unit == null)
					throw new NotSupportedException("Unsupported unit " + value + ".");
				toMeter = unit.ToMeter;
			}
		}

		/// <summary>
		/// Switches the names written by <see cref="ExportToWkt"/> to the ESRI flavour.
		/// </summary>
		public void MorphToESRI()
		{
			// Only sets a flag that ExportToWkt reads, and ExportToProj4 ignores it. Reset does
			// not clear the flag, so every later import keeps ESRI naming on export. In GDAL,
			// morphToESRI rewrites the current definition, and a new import replaces that
			// definition along with its ESRI names.
			esri = true;
		}

		/// <summary>
		/// Writes the spatial reference as WKT.
		/// </summary>
		/// <returns>The WKT.</returns>
		public string ExportToWkt()
		{
			CheckImported();
			bool webMercator = IsWebMercator();
			Datum foundDatum = webMercator ? datums[0] : Array.Find(datums, d => d.Key != null && d.Key == datum);
			Ellipsoid ellipsoid = webMercator ? ellipsoids[0] : Array.Find(ellipsoids, e => e.Key == ellps);
			double[] shift = webMercator ? null : towgs84 ?? foundDatum?.ToWgs84;
			string geographicName = foundDatum == null ? (esri ? "GCS_unknown" : "unknown") : esri ? foundDatum.EsriGeographicName : foundDatum.GeographicName;

			var wkt = new StringBuilder();
			wkt.Append("GEOGCS[").Append(Quote(geographicName));
			wkt.Append(",DATUM[").Append(Quote(foundDatum == null ? (esri ? "D_unknown" : "unknown") : esri ? foundDatum.EsriName : foundDatum.Name));
			wkt.Append(",SPHEROID[").Append(Quote(ellipsoid == null ? "unknown" : esri ? ellipsoid.EsriName : ellipsoid.Name));
			wkt.Append(',').Append(WktNumber(ellipsoid == null ? a : ellipsoid.A)).Append(',').Append(WktNumber(ellipsoid == null ? rf : ellipsoid.Rf)).Append(']');
			if (shift != null)
				wkt.Append(",TOWGS84[").Append(string.Join(",", Enumerable.Range(0, 7).Select(i => WktNumber(i < shift.Length ? shift[i] : 0)))).Append(']');
			string meridian = MeridianName();
			wkt.Append("],PRIMEM[").Append(Quote(meridian == null ? "unknown" : char.ToUpperInvariant(meridian[0]) + meridian.Substring(1))).Append(',').Append(WktNumber(primeMeridian)).Append(']');
			wkt.Append(",UNIT[").Append(Quote(esri ? "Degree" : "degree")).Append(',').Append(DegreeText).Append("]]");
			if (proj == "longlat")
				return wkt.ToString();

			string methodName = MethodName(webMercator);
			Method method = (esri ? esriMethods.Concat(ogcMethods) : ogcMethods).First(m => m.Name == methodName);
			Dictionary<string, double> values = ExportParameters();
			var projected = new StringBuilder();
			projected.Append("PROJCS[").Append(Quote(ProjectedName(webMercator, geographicName))).Append(',').Append(wkt);
			projected.Append(",PROJECTION[").Append(Quote(methodName)).Append(']');
			foreach (Parameter parameter in method.Parameters)
			{
				double value;
				if (!values.TryGetValue(parameter.Key, out value))
				{
					if (parameter.Default == null)
						continue;
					value = parameter.Default.Value;
				}
				projected.Append(",PARAMETER[").Append(Quote(parameter.Name)).Append(',').Append(WktNumber(value)).Append(']');
			}
			Unit unit = Array.Find(Unit.All, u => u.ToMeter == toMeter);
			projected.Append(",UNIT[").Append(Quote(unit == null ? "unknown" : esri ? unit.EsriName : unit.Name)).Append(',').Append(WktNumber(toMeter)).Append(']');
			if (webMercator && !esri)
				projected.Append(",EXTENSION[\"PROJ4\",").Append(Quote(ExportToProj4())).Append(']');
			return projected.Append(']').ToString();
		}

		/// <summary>
		/// Writes the spatial reference as a PROJ.4 string.
		/// </summary>
		/// <returns>The PROJ.4 string.</returns>
		public string ExportToProj4()
		{
			CheckImported();
			var proj4 = new StringBuilder("+proj=").Append(proj);
			if (proj == "utm")
				proj4.Append(" +zone=").Append(zone.ToString(format));
			if (south && (proj == "utm" || proj == "ups"))
				proj4.Append(" +south");
			if (noUoff && proj == "omerc")
				proj4.Append(" +no_uoff");
			foreach (string key in parameterKeys)
			{
				double value;
				if (parameters.TryGetValue(key, out value))
					proj4.Append(" +").Append(key == "k" && (proj == "lcc" || proj == "somerc") ? "k_0" : key).Append('=').Append(Number(value));
			}
			if (datum != null)
				proj4.Append(" +datum=").Append(datum);
			else if (ellps != null)
				proj4.Append(" +ellps=").Append(ellps);
			else if (rf == 0)
				proj4.Append(" +a=").Append(Number(a)).Append(" +b=").Append(Number(a));
			else
				proj4.Append(" +a=").Append(Number(a)).Append(" +rf=").Append(Number(rf));
			if (towgs84 != null)
				proj4.Append(" +towgs84=").Append(string.Join(",", towgs84.Select(Number)));
			if (nadgrids != null)
				proj4.Append(" +nadgrids=").Append(nadgrids);
			if (primeMeridian != 0)
				proj4.Append(" +pm=").Append(MeridianName() ?? Number(primeMeridian));
			if (proj != "longlat")
			{
				Unit unit = Array.Find(Unit.All, u => u.ToMeter == toMeter);
				if (unit != null)
					proj4.Append(" +units=").Append(unit.Key);
				else
					proj4.Append(" +to_meter=").Append(Number(toMeter));
			}
			return proj4.Append(" +no_defs").ToString();
		}

		private void Reset()
		{
			proj = null;
			zone = 0;
			south = false;
			noUoff = false;
			parameters.Clear();
			datum = null;
			ellps = null;
			a = 0;
			rf = 0;
			towgs84 = null;
			nadgrids = null;
			primeMeridian = 0;
			toMeter = 1;
		}

		private void CheckImported()
		{
			if (proj == null)
				throw new InvalidOperationException("No spatial reference has been imported.");
		}

		private void SetEllipsoid(string key)
		{
			Ellipsoid ellipsoid = Array.Find(ellipsoids, e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
			if (ellipsoid == null)
				throw new NotSupportedException("Unsupported ellipsoid " + key + ".");
			ellps = ellipsoid.Key;
			a = ellipsoid.A;
			rf = ellipsoid.Rf;
		}

		private string MeridianName()
		{
			return meridians.Where(m => Math.Abs(m.Value - primeMeridian) < 1e-8).Select(m => m.Key).FirstOrDefault();
		}

		private static Ellipsoid MatchEllipsoid(double a, double rf)
		{
			return Array.Find(ellipsoids, e => Math.Abs(e.A - a) < 1e-4 && Math.Abs(e.Rf - rf) < 1e-7);
		}

		// Reads GEOGCS into the datum fields and returns the factor from its angular unit to degrees.
		private double ReadGeographic(WktNode geographic)
		{
			WktNode datumNode = Required(geographic, "DATUM");
			WktNode spheroid = Required(datumNode, "SPHEROID");
			a = ParseNumber(spheroid.Text(1));
			rf = ParseNumber(spheroid.Text(2));
			ellps = MatchEllipsoid(a, rf)?.Key;
			WktNode shiftNode = datumNode.Find("TOWGS84");
			double[] shift = shiftNode?.Args.Select(v => ParseNumber((string)v)).ToArray();
			string name = Normalize(datumNode.Text(0));
			Datum found = Array.Find(datums, d => (Normalize(d.Name) == name || Normalize(d.EsriName) == name || Normalize(d.GeographicName) == name || (d.Key != null && Normalize(d.Key) == name))
				&& Array.Exists(ellipsoids, e => e.Key == d.Ellps && Math.Abs(e.A - a) < 1e-3 && Math.Abs(e.Rf - rf) < 1e-4));
			if (found != null && found.Key != null)
			{
				datum = found.Key;
				SetEllipsoid(found.Ellps);
				towgs84 = SameShift(shift, found.ToWgs84) ? null : shift;
			}
			else
				towgs84 = shift ?? found?.ToWgs84;
			WktNode primem = geographic.Find("PRIMEM");
			primeMeridian = primem == null ? 0 : ParseNumber(primem.Text(1));
			WktNode unit = geographic.Find("UNIT");
			return unit == null ? 1 : ParseNumber(unit.Text(1)) / Degree;
		}

		private static bool SameShift(double[] first, double[] second)
		{
			for (int i = 0; i < 7; i++)
			{
				double x = first != null && i < first.Length ? first[i] : 0;
				double y = second != null && i < second.Length ? second[i] : 0;
				if (Math.Abs(x - y) > 1e-9)
					return false;
			}
			return true;
		}

		private static double MatchUnit(double value)
		{
			Unit unit = Array.Find(Unit.All, u => Math.Abs(u.ToMeter - value) < 1e-10 * u.ToMeter);
			return unit == null ? value : unit.ToMeter;
		}

		// Turns the WKT parameters of the method just read into the PROJ.4 form.
		private void ReadProjection(string methodName, string projectedName)
		{
			double value;
			switch (methodName)
			{
				case "Mercator_Auxiliary_Sphere":
					if (parameters.TryGetValue("aux", out value) && value != 0)
						throw new NotSupportedException("Only Auxiliary_Sphere_Type 0 is supported.");
					parameters.Remove("aux");
					rf = 0;
					datum = null;
					ellps = null;
					towgs84 = null;
					nadgrids = "@null";
					if (!parameters.ContainsKey("lat_ts"))
						parameters["lat_ts"] = 0;
					if (!parameters.ContainsKey("k"))
						parameters["k"] = 1;
					break;
				case "Transverse_Mercator":
					if (projectedName.Contains("utm") && Get("lat_0") == 0 && Get("k") == 0.9996 && Get("x_0") == 500000 && (Get("y_0") == 0 || Get("y_0") == 10000000)
						&& (Get("lon_0") + 183) % 6 == 0 && Get("lon_0") > -180 && Get("lon_0") < 180)
					{
						proj = "utm";
						zone = (int)((Get("lon_0") + 183) / 6);
						south = Get("y_0") != 0;
						parameters.Clear();
					}
					break;
				case "Lambert_Conformal_Conic_1SP":
					if (parameters.TryGetValue("lat_0", out value))
						parameters["lat_1"] = value;
					break;
				case "Polar_Stereographic":
					value = parameters.TryGetValue("lat_ts", out value) ? value : 90;
					if (Math.Abs(value) == 90)
						parameters.Remove("lat_ts");
					parameters["lat_0"] = value < 0 ? -90 : 90;
					if (projectedName.Contains("ups") && !parameters.ContainsKey("lat_ts") && Get("lon_0") == 0 && Get("k") == 0.994 && Get("x_0") == 2000000 && Get("y_0") == 2000000)
					{
						proj = "ups";
						south = value < 0;
						parameters.Clear();
					}
					break;
				case "Stereographic_North_Pole":
				case "Stereographic_South_Pole":
					parameters["lat_0"] = methodName == "Stereographic_North_Pole" ? 90 : -90;
					break;
				case "Hotine_Oblique_Mercator":
				case "Hotine_Oblique_Mercator_Azimuth_Natural_Origin":
					noUoff = true;
					break;
				case "Hotine_Oblique_Mercator_Azimuth_Center":
					if (Get("alpha") == 90 && (!parameters.TryGetValue("gamma", out value) || value == 90))
					{
						proj = "somerc";
						parameters["lon_0"] = Get("lonc");
						parameters.Remove("lonc");
						parameters.Remove("alpha");
						parameters.Remove("gamma");
					}
					break;
			}
		}

		private double Get(string key)
		{
			double value;
			return parameters.TryGetValue(key, out value) ? value : key == "k" ? 1 : 0;
		}

		private bool IsWebMercator()
		{
			return proj == "merc" && rf == 0 && a == 6378137 && towgs84 == null && primeMeridian == 0 && Get("lat_ts") == 0 && Get("k") == 1;
		}

		private bool IsPolar()
		{
			return proj == "ups" || (proj == "stere" && Math.Abs(Get("lat_0")) == 90);
		}

		private string MethodName(bool webMercator)
		{
			switch (proj)
			{
				case "merc":
					if (esri)
						return webMercator ? "Mercator_Auxiliary_Sphere" : "Mercator";
					return !webMercator && parameters.ContainsKey("lat_ts") ? "Mercator_2SP" : "Mercator_1SP";
				case "tmerc":
				case "utm":
					return "Transverse_Mercator";
				case "lcc":
					if (esri)
						return "Lambert_Conformal_Conic";
					return Get("lat_0") == Get("lat_1") && (!parameters.ContainsKey("lat_2") || Get("lat_2") == Get("lat_1")) ? "Lambert_Conformal_Conic_1SP" : "Lambert_Conformal_Conic_2SP";
				case "aea":
					return esri ? "Albers" : "Albers_Conic_Equal_Area";
				case "stere":
				case "ups":
					if (!IsPolar())
						return "Stereographic";
					if (esri && parameters.ContainsKey("lat_ts"))
						return Get("lat_0") > 0 ? "Stereographic_North_Pole" : "Stereographic_South_Pole";
					return "Polar_Stereographic";
				case "sterea":
					return esri ? "Double_Stereographic" : "Oblique_Stereographic";
				case "laea":
					return "Lambert_Azimuthal_Equal_Area";
				case "eqc":
					return esri ? "Equidistant_Cylindrical" : "Equirectangular";
				case "cea":
					return "Cylindrical_Equal_Area";
				case "aeqd":
					return "Azimuthal_Equidistant";
				case "omerc":
					if (noUoff)
						return esri ? "Hotine_Oblique_Mercator_Azimuth_Natural_Origin" : "Hotine_Oblique_Mercator";
					return "Hotine_Oblique_Mercator_Azimuth_Center";
				case "somerc":
					return "Hotine_Oblique_Mercator_Azimuth_Center";
				default:
					return (esri ? esriMethods.Concat(ogcMethods) : ogcMethods).First(m => m.Proj == proj).Name;
			}
		}

		// The parameters in the form the WKT method takes them, false easting and northing in the linear unit.
		private Dictionary<string, double> ExportParameters()
		{
			var values = new Dictionary<string, double>(parameters);
			if (proj == "utm")
			{
				values["lat_0"] = 0;
				values["lon_0"] = zone * 6 - 183;
				values["k"] = 0.9996;
				values["x_0"] = 500000;
				values["y_0"] = south ? 10000000 : 0;
			}
			else if (proj == "ups")
			{
				values["lat_0"] = south ? -90 : 90;
				values["lon_0"] = 0;
				values["k"] = 0.994;
				values["x_0"] = 2000000;
				values["y_0"] = 2000000;
			}
			else if (proj == "somerc")
			{
				values["lonc"] = Get("lon_0");
				values["alpha"] = 90;
				if (!esri)
					values["gamma"] = 90;
			}
			if (IsPolar() && !values.ContainsKey("lat_ts"))
				values["lat_ts"] = values["lat_0"];
			foreach (string key in new[] { "x_0", "y_0", "h" })
			{
				if (values.ContainsKey(key) && toMeter != 1)
					values[key] = Math.Round(values[key] / toMeter, 9);
			}
			return values;
		}

		private string ProjectedName(bool webMercator, string geographicName)
		{
			string baseName = geographicName.StartsWith("GCS_", StringComparison.Ordinal) ? geographicName.Substring(4) : geographicName;
			if (webMercator)
				return esri ? "WGS_1984_Web_Mercator_Auxiliary_Sphere" : "WGS 84 / Pseudo-Mercator";
			if (proj == "utm")
				return esri ? baseName + "_UTM_Zone_" + zone.ToString(CultureInfo.InvariantCulture) + (south ? "S" : "N") : geographicName + " / UTM zone " + zone.ToString(CultureInfo.InvariantCulture) + (south ? "S" : "N");
			if (proj == "ups")
				return esri ? baseName + "_UPS_" + (south ? "South" : "North") : geographicName + " / UPS " + (south ? "South" : "North");
			return "unknown";
		}

		private double ParseNumber(string text)
		{
			return double.Parse(text, NumberStyles.Float, format);
		}

		private string Number(double value)
		{
			return value.ToString("R", format);
		}

		private string WktNumber(double value)
		{
			string text = Number(value);
			if (esri && text.IndexOf(format.NumberDecimalSeparator, StringComparison.Ordinal) < 0 && text.IndexOf('E') < 0)
				text += format.NumberDecimalSeparator + "0";
			return text;
		}

		private static string Quote(string text)
		{
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		private static string Normalize(string name)
		{
			return new string((name ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
		}

		private static WktNode Required(WktNode node, string name)
		{
			WktNode child = node.Find(name);
			if (child == null)
				throw new FormatException("The WKT node " + node.Name + " has no " + name + ".");
			return child;
		}

		private static void SkipSpace(string wkt, ref int position)
		{
			while (position < wkt.Length && char.IsWhiteSpace(wkt[position]))
				position++;
		}

		private static char Next(string wkt, ref int position)
		{
			SkipSpace(wkt, ref position);
			if (position >= wkt.Length)
				throw new FormatException("The WKT ends too early.");
			return wkt[position];
		}

		private static string ReadWord(string wkt, ref int position)
		{
			Next(wkt, ref position);
			int start = position;
			while (position < wkt.Length && ",[]()\"".IndexOf(wkt[position]) < 0 && !char.IsWhiteSpace(wkt[position]))
				position++;
			return wkt.Substring(start, position - start);
		}

		private static WktNode ReadNode(string wkt, ref int position)
		{
			var node = new WktNode(ReadWord(wkt, ref position).ToUpperInvariant());
			char open = Next(wkt, ref position);
			if (node.Name.Length == 0 || (open != '[' && open != '('))
				throw new FormatException("A WKT node is expected at " + position + ".");
			char close = open == '[' ? ']' : ')';
			position++;
			while (true)
			{
				if (Next(wkt, ref position) == '"')
				{
					var text = new StringBuilder();
					position++;
					while (true)
					{
						if (position >= wkt.Length)
							throw new FormatException("A WKT string is not closed.");
						char c = wkt[position++];
						if (c == '"')
						{
							if (position >= wkt.Length || wkt[position] != '"')
								break;
							position++;
						}
						text.Append(c);
					}
					node.Args.Add(text.ToString());
				}
				else
				{
					int start = position;
					string word = ReadWord(wkt, ref position);
					char c = Next(wkt, ref position);
					if (c == '[' || c == '(')
					{
						position = start;
						node.Args.Add(ReadNode(wkt, ref position));
					}
					else
						node.Args.Add(word);
				}
				char separator = Next(wkt, ref position);
				position++;
				if (separator == close)
					return node;
				if (separator != ',')
					throw new FormatException("',' or '" + close + "' is expected at " + position + ".");
			}
		}

		private static Parameter P(string key, string name, double? defaultValue)
		{
			return new Parameter(key, name, defaultValue);
		}

		private sealed class WktNode
		{
			internal readonly string Name;
			internal readonly List<object> Args = new List<object>();

			internal WktNode(string name)
			{
				Name = name;
			}

			internal WktNode Find(string name)
			{
				return Args.OfType<WktNode>().FirstOrDefault(n => n.Name == name);
			}

			internal string Text(int index)
			{
				return index < Args.Count ? Args[index] as string : null;
			}
		}

		private sealed class Ellipsoid
		{
			internal readonly string Key, Name, EsriName;
			internal readonly double A, Rf;

			internal Ellipsoid(string key, double a, double rf, string name, string esriName)
			{
				Key = key;
				A = a;
				Rf = rf;
				Name = name;
				EsriName = esriName;
			}
		}

		private sealed class Datum
		{
			internal readonly string Key, Ellps, Name, EsriName, GeographicName, EsriGeographicName;
			internal readonly double[] ToWgs84;

			internal Datum(string key, string ellps, double[] toWgs84, string name, string esriName, string geographicName, string esriGeographicName)
			{
				Key = key;
				Ellps = ellps;
				ToWgs84 = toWgs84;
				Name = name;
				EsriName = esriName;
				GeographicName = geographicName;
				EsriGeographicName = esriGeographicName;
			}
		}

		private sealed class Unit
		{
			internal static readonly Unit[] All =
			{
				new Unit("m", 1, "metre", "Meter"),
				new Unit("ft", 0.3048, "foot", "Foot"),
				new Unit("us-ft", 1200.0 / 3937, "US survey foot", "Foot_US"),
				new Unit("km", 1000, "kilometre", "Kilometer"),
				new Unit("ch", 20.1168, "chain", "chain"),
				new Unit("link", 0.201168, "link", "link"),
				new Unit("ind-yd", 0.91439523, "Indian yard (1937)", "Indian yard (1937)"),
			};

			internal readonly string Key, Name, EsriName;
			internal readonly double ToMeter;

			private Unit(string key, double toMeter, string name, string esriName)
			{
				Key = key;
				ToMeter = toMeter;
				Name = name;
				EsriName = esriName;
			}
		}

		private sealed class Parameter
		{
			internal readonly string Key, Name;
			internal readonly double? Default;

			internal Parameter(string key, string name, double? defaultValue)
			{
				Key = key;
				Name = name;
				Default = defaultValue;
			}
		}

		private sealed class Method
		{
			internal readonly string Proj, Name;
			internal readonly Parameter[] Parameters;
			private readonly string[] aliases;

			internal Method(string proj, string name, Parameter[] parameters, params string[] aliases)
			{
				Proj = proj;
				Name = name;
				Parameters = parameters;
				this.aliases = aliases;
			}

			internal bool Matches(string name)
			{
				string normalized = Normalize(name);
				return Normalize(Name) == normalized || aliases.Any(alias => Normalize(alias) == normalized);
			}
		}
	}
}
