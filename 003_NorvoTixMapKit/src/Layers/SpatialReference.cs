using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NorvoTix.MapKit.Utilities;
using OSGeo.OGR;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using ProjNet.CoordinateSystems;
using ProjNet.IO.CoordinateSystems;
using System.IO.Compression;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents the spatial reference used in map projection.
    /// </summary>
    public class SpatialReference : IStorable
	{
		internal static readonly string googleParameterString;

		/// <summary>
		/// Initializes the static variables of SpatialReference class.
		/// </summary>
		static SpatialReference()
		{
			// The semi-axes a and b are both 6378137 m, so this describes Mercator on a sphere
			// rather than an ellipsoid.
			googleParameterString = "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +no_defs";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SpatialReference"/> class.
		/// </summary>
		public SpatialReference()
		{

		}

		private string proj4;

		/// <summary>
		/// Gets or sets the spatial reference in PROJ4 format.
		/// </summary>
		/// <value>
		/// The PROJ4 format string.
		/// </value>
		public string Proj4
		{
			get { return proj4; }
			// Only a changed value marks the cache stale, and the coordinate system is rebuilt on
			// next use. Unlike LoadProj4, this leaves UnitMultiplicator as it is.
			set
			{
				if (proj4 != value)
				{
					proj4 = value;
					invalid = true;
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates whether the <see cref="Proj4"/> is null or empty.
		/// </summary>
		/// <value>
		/// A value that indicates whether the <see cref="Proj4"/> is null or empty.
		/// </value>
		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(proj4); }
		}

		/// <summary>
		/// The cached coordinate system is derived from proj4 and rebuilt from it when needed.
		/// </summary>
		[NonSerialized]
		private CoordinateSystem concrete;
		[NonSerialized]
		private bool invalid;

		/// <summary>
		/// Gets the ESRI format spatial reference name.
		/// </summary>
		/// <value>
		/// The ESRI spatial reference name.
		/// </value>
		public virtual string Name
		{
			get
			{
				CoordinateSystem cs = ConcreteInternal;
				if (cs != null)
					return cs.Name;
				return null;
			}
		}

		/// <summary>
		/// Gets the authority that either created the specified namespace or established the list of valid IDs that might be used.
		/// </summary>
		/// <value>
		/// The authority.
		/// </value>
		public string Authority
		{
			get
			{
				CoordinateSystem cs = ConcreteInternal;
				if (cs != null)
					return cs.Authority;
				return null;
			}
		}

		/// <summary>
		/// Gets the authority specific identification code of the object relative to the authority.
		/// </summary>
		/// <value>
		/// The authority code.
		/// </value>
		public long? AuthorityCode
		{
			get
			{
				CoordinateSystem cs = ConcreteInternal;
				if (cs != null)
					return cs.AuthorityCode;
				return null;
			}
		}

		private double unitMultiplicator = 0;

		/// <summary>
		/// Gets the unit multiplicator of the <see cref="Unit"/>.
		/// </summary>
		/// <value>
		/// The unit multiplicator.
		/// </value>
		public double UnitMultiplicator
		{
			get { return unitMultiplicator; }
		}

		/// <summary>
		/// Gets the spatial reference system rsing unit.
		/// </summary>
		/// <value>
		/// The spatial reference system unit.
		/// </value>
		public virtual GeoUnit Unit
		{
			get
			{
				GeoUnit result = GeoUnit.Unknown;
				var cs = ConcreteInternal;
				if (cs != null)
				{
					// Unit names are matched without regard to case, and GRAD is grouped with
					// degrees.
					switch (cs.GetUnits(cs.Dimension).Name.ToUpperInvariant())
					{
						case "METER":
						case "METRE":
							return GeoUnit.Meter;
						case "FOOT":
						case "US SURVEY FOOT":
						case "FT":
						case "CLARKE'S FOOT":
						case "FEET":
							return GeoUnit.Feet;
						case "DEGREE":
						case "GRAD":
							return GeoUnit.Degree;
					}
				}
				// An unrecognized unit name is treated as meters when a positive meters-per-unit
				// value exists, which LoadProj4 sets only for linear units.
				if (this.unitMultiplicator > 0)
					return GeoUnit.Meter;
				return result;
			}
		}

		/// <summary>
		/// Determines whether the unit of the two spatial references equals are not
		/// </summary>
		/// <param name="sourceSpatialReference">The source spatial reference.</param>
		/// <param name="targetSpatialReference">The target spatial reference.</param>
		/// <returns><c>true</c> if the <paramref name="sourceSpatialReference"/> and <paramref name="targetSpatialReference"/> are numerically equal; otherwise false.</returns>
		public static bool AreParamsEqual(SpatialReference sourceSpatialReference, SpatialReference targetSpatialReference)
		{
			if (targetSpatialReference == null || sourceSpatialReference == null)
			{
				return false;
			}
			// Empty references never compare equal, not even to each other.
			if (sourceSpatialReference.IsEmpty || targetSpatialReference.IsEmpty) return false;
			return sourceSpatialReference.ConcreteInternal.EqualParams(targetSpatialReference.ConcreteInternal);
		}

		/// <summary>
		/// Determines whether this instance is the same spatial reference as another.
		/// </summary>
		/// <param name="targetSpatialReference">The compared spatial reference.</param>
		/// <returns><c>true</c> if the <paramref name="targetSpatialReference"/> is numerically equal to this object; otherwise false.</returns>
		public bool AreParamsEqual(SpatialReference targetSpatialReference)
		{
			return AreParamsEqual(this, targetSpatialReference);
		}

		/// <summary>
		/// Parses the srid.
		/// </summary>
		/// <param name="srid">The srid.</param>
		public void LoadSrid(int srid)
		{
			string paraStr;
			// The ESRI table is searched before the EPSG table. If neither has the srid, Proj4
			// keeps its previous value.
			paraStr = GetEsriParametersString(srid);
			if (string.IsNullOrEmpty(paraStr))
				paraStr = GetEpsgParametersString(srid);
			if (!string.IsNullOrEmpty(paraStr))
				LoadProj4(paraStr);
			// A WKT entry for the srid replaces the coordinate system built from proj4. LoadProj4
			// has already cleared the stale flag, so the replacement lasts until Proj4 changes.
			// ConcreteInternal hands it out only while Proj4 is non-empty.
			string wkt = null;
			using (Stream wktStream = new MemoryStream(Resources.EPSG_WKT))
			{
				using (GZipStream zip = new GZipStream(wktStream, CompressionMode.Decompress))
				{
					StreamReader reader = new StreamReader(zip);
					string line = string.Empty;
					// Entries are "srid;wkt" lines. The scan stops at the first match, the first
					// empty line or the end.
					while (!string.IsNullOrEmpty(line = reader.ReadLine()))
					{
						string[] sps = line.Split(';');
						if (sps.Length >= 2 && srid.ToString(CultureInfo.InvariantCulture) == sps[0])
						{
							wkt = sps[1];
							break;
						}
					}
				}
			}
			if (!string.IsNullOrEmpty(wkt))
				concrete = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt);
		}

		public void LoadProj4(string proj4)
		{
			this.proj4 = proj4;
			this.invalid = true;
			// The value is reset first, so a reference with an angular or unknown unit gets 0
			// rather than the previous value.
			this.unitMultiplicator = 0;
			// Reading ConcreteInternal here builds the cache eagerly. For a system in
			// international feet, MetersPerUnit is 0.3048.
			LinearUnit linearUnit = ConcreteInternal?.GetUnits(ConcreteInternal.Dimension) as LinearUnit;
			if (linearUnit != null)
			{
				this.unitMultiplicator = linearUnit.MetersPerUnit;
			}
		}

		/// <summary>
		/// Parses the wkt.
		/// </summary>
		/// <param name="wkt">The wkt.</param>
		public void LoadWkt(string wkt)
		{
			// Proj4 comes from OGR's ESRI import. The direct parse below then replaces the cached
			// system, and if that parse fails, the proj4-derived one is kept.
			LoadProj4(ConvertWktToProj4(wkt, CultureInfo.InvariantCulture));
			try
			{
				concrete = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt);
			}
			catch
			{
			}
		}

		internal CoordinateSystem ConcreteInternal
		{
			get
			{
				// The conversion goes through ESRI-flavored WKT because the ProjNet reader takes
				// WKT, not PROJ4.
				if (string.IsNullOrEmpty(proj4))
					return null;
				if (concrete == null || invalid)
				{
					var wkt = ConvertProj4ToWkt(proj4, CultureInfo.InvariantCulture);
					concrete = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt);
					invalid = false;
				}
				return concrete;
			}
		}

		/// <summary>
		/// Parses the srid.
		/// </summary>
		/// <param name="srid">The srid.</param>
		/// <returns>The spatial reference.</returns>
		public static SpatialReference ParseSrid(int srid)
		{
			var spatialReference = new SpatialReference();
			spatialReference.LoadSrid(srid);
			return spatialReference;
		}

		/// <summary>
		/// Parses the wkt.
		/// </summary>
		/// <param name="wkt">The wkt.</param>
		/// <returns>The spatial reference.</returns>
		public static SpatialReference ParseWkt(string wkt)
		{
			var spatialReference = new SpatialReference();
			spatialReference.LoadWkt(wkt);
			return spatialReference;
		}

		/// <summary>
		/// Parses the proj4.
		/// </summary>
		/// <param name="proj4">The proj4.</param>
		/// <returns>The spatial reference.</returns>
		public static SpatialReference ParseProj4(string proj4)
		{
			var spatialReference = new SpatialReference();
			spatialReference.LoadProj4(proj4);
			return spatialReference;
		}

		/// <summary>
		/// Converts the Wkt to proj4.
		/// </summary>
		/// <param name="wkt">The wkt.</param>
		/// <returns>The converted proj4 string.</returns>
		public static string ConvertWktToProj4(string wkt)
		{
			return ConvertWktToProj4(wkt, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts the Wkt to proj4.
		/// </summary>
		/// <param name="wkt">The wkt.</param>
		/// <returns>The converted proj4 string.</returns>
		public static string ConvertWktToProj4(string wkt, IFormatProvider inputProvider)
		{
			try
			{
				var oSpatialRef = new OGRSpatialReference(inputProvider);
				oSpatialRef.ImportFromESRI(wkt);
				return oSpatialRef.ExportToProj4();
            }
			catch (System.IO.FileNotFoundException ex)
			{
				throw ex;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Converts the Proj4 to wkt.
		/// </summary>
		/// <param name="proj4">The proj4 string.</param>
		/// <returns>The converted Wkt.</returns>
		public static string ConvertProj4ToWkt(string proj4)
		{
			return ConvertProj4ToWkt(proj4, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts the Proj4 to wkt.
		/// </summary>
		/// <param name="proj4">The proj4 string.</param>
		/// <returns>The converted Wkt.</returns>
		public static string ConvertProj4ToWkt(string proj4, IFormatProvider inputProvider)
		{
			try
			{
				var oSpatialRef = new OGRSpatialReference(inputProvider);
				oSpatialRef.ImportFromProj4(proj4);
				// The definition is converted to ESRI naming before export. Any failure returns an
				// empty string.
				oSpatialRef.MorphToESRI();
				return oSpatialRef.ExportToWkt();
			}
			catch
			{
				return string.Empty;
			}
		}

        /// <summary>
        /// Gets the parameters string from the file using the given identifier (SRID).
        /// </summary>
        /// <param name="srid">The identifier.</param>
        /// <returns></returns>
		private static string GetEsriParametersString(int srid)
		{
			ValidationHelper.CheckNumberIsLargerThan(srid, 0, false, "srid");
			byte[] fileBuffer = Resources.ESRI;
			return GetParametersString(srid.ToString(CultureInfo.InvariantCulture), fileBuffer);
		}

        /// <summary>
        /// Gets the parameters string from the file using the given identifier (SRID).
        /// </summary>
        /// <param name="srid">The identifier.</param>
        /// <returns></returns>
        private static string GetEpsgParametersString(int srid)
        {
            ValidationHelper.CheckNumberIsLargerThan(srid, 0, false, "srid");
            byte[] fileBuffer = Resources.EPSG_Proj4;
            return GetParametersString(srid.ToString(CultureInfo.InvariantCulture), fileBuffer);
        }

        /// <summary>
        /// Each line is one lead character, the srid, "&gt;", then the parameters. "&lt;&gt;" is
        /// removed and a space is put before each "+", so "&lt;123&gt;+a=1+b=2&lt;&gt;" gives "+a=1
        /// +b=2". An empty string means no line matched.
        /// </summary>
        private static string GetParametersString(string srid, byte[] fileBuffer)
        {
            string result = string.Empty;
            MemoryStream stream = new MemoryStream(fileBuffer);
            GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress);
            StreamReader reader = new StreamReader(gzip);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int idx = line.IndexOf(">", StringComparison.OrdinalIgnoreCase);
                    if (srid == line.Substring(1, idx - 1))
                    {
                        result = line.Substring(idx + 1).Replace("<>", "");
                        result = result.Replace("+", " +").Trim();
                        break;
                    }
                }
            }
            finally
            {
                if (stream != null)
                    stream.Close();
                if (gzip != null)
                    gzip.Close();
                if (reader != null)
                    reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Reads the storage from the input XML element.
        /// </summary>
        /// <param name="state">The state.</param>
        public virtual void LoadFromXml(System.Xml.Linq.XElement state)
        {
            // The element text is the PROJ4 string written by SaveAsXml. Loading it through
            // LoadProj4 also restores UnitMultiplicator.
            LoadProj4(state.Value);
        }

        /// <summary>
        /// Saves the in memory storage to the output XML information.
        /// </summary>
        /// <returns>The output XML information.</returns>
        public virtual System.Xml.Linq.XElement SaveAsXml()
        {
            var state = StorageHelper.CreateObjectRoot(this, "SpatialReference");
			// Only proj4 is saved, so a coordinate system parsed from WKT comes back rebuilt from
			// proj4 on load.
			state.Value = proj4;
			return state;
        }
	}

	/// <summary>
	/// Contains common spatial references.
	/// </summary>
	public static class SpatialReferences
	{
		/// <summary>
		/// Returns the WGS 1984 spatial reference.
		/// </summary>
		/// <returns>The Wgs the 1984.</returns>
		public static SpatialReference GetWgs84()
		{
			var sr=new SpatialReference() ;
			sr.LoadSrid(4326);
			return sr;
		}

		/// <summary>
		/// Returns the Webmercator spatial reference.
		/// </summary>
		/// <returns>The Webmercator spatial reference.</returns>
		public static SpatialReference GetSphericalMercator()
		{
			var sr = new SpatialReference();
			sr.LoadSrid(900913);
			return sr;
		}
	}
}
