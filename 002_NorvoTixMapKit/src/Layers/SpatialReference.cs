using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Topologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Defines a abstract SpatialReference.
    /// </summary>
    public class SpatialReference : IStorable
    {
        // Spherical mercator for projections created by google and yahoo. Although yahoo's TPK tiles are in 3857,   
        // which is also supposed to be Mercator (Auxiliary Sphere), however the wkt returned by their metadata uses 
        // Mercator_2SP, while Mercator_1SP reommended by EPSG for spherical mercator. But here we use Mercator_1SP,
        // because the tiles of different services have been aligned tightly with it.
        internal static readonly string SphericalMercatorProj4 = "+proj=merc +a=6378137 +b=6378137 +lat_ts=0.0 +lon_0=0.0 +x_0=0.0 +y_0=0 +k=1.0 +units=m +no_defs";

        private string proj4;
        private ICoordinateSystem coordinateSystem;
        private bool isBaseParamsInited;
        private double unitMultiplicator;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpatialReference()
        {
        }

        /// <summary>
        /// Proj4
        /// </summary>
        public string Proj4
        {
            get 
            {
                return this.proj4;
            }
            set
            {
                // Only a changed value marks the cached coordinate system stale; setting the same
                // string again keeps the parsed system.
                if (this.proj4 != value)
                {
                    this.proj4 = value;
                    // The flag makes ConcreteInternal rebuild the coordinate system from the new
                    // Proj4 on its next access.
                    this.isBaseParamsInited = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the spatial reference is empty or not.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(proj4); }
        }

        /// <summary>
        /// Name
        /// </summary>
        public virtual string Name
        {
            get { return this.ConcreteInternal?.Name; }
        }

        /// <summary>
        /// Authority
        /// </summary>
        public string Authority
        {
            get { return this.ConcreteInternal?.Authority; }
        }

        /// <summary>
        /// AuthorityCode
        /// </summary>
        public long? AuthorityCode
        {
            get { return this.ConcreteInternal?.AuthorityCode; }
        }

        /// <summary>
        /// Gets the multiplicator if the linear unit of this spatial reference should be meter.
        /// </summary>
        public double UnitMultiplicator
        {
            get
            {
                return unitMultiplicator;
            }
        }

        /// <summary>
        /// Gets the <see cref="GeoUnit"/> that applies to this <see cref="CoordinateSystem"/>.
        /// </summary>
        public virtual GeoUnit Unit
        {
            get
            {
                var unit = GeoUnit.Unknown;
                ICoordinateSystem cs = this.ConcreteInternal;
                if (cs != null)
                {
                    // The unit of the last dimension is taken as the unit of the whole system.
                    IUnit wktUnit = cs.GetUnits(cs.Dimension);
                    switch (wktUnit.Name.ToUpperInvariant())
                    {
                        case "METRE":
                        case "METER":
                            return GeoUnit.Meter;
                        case "DEGREE":
                        case "GRAD":
                            return GeoUnit.Degree;
                        case "FEET":
                        case "FOOT":
                        case "FT":
                        case "US SURVEY FOOT":
                        case "CLARKE'S FOOT":
                            return GeoUnit.Feet;
                    }
                }

                // With no recognised unit name, a positive multiplicator from LoadProj4 is taken
                // to mean a linear unit convertible to metres.
                if(this.unitMultiplicator > 0.0)
                    return GeoUnit.Meter;

                return unit;
            }
        }
        #region Public Methods
        /// <summary>
        /// Gets a value indicates source spatial reference and target spatial reference are in same
        /// spheroid.
        /// </summary>
        /// <param name="sourceSpatialReference">Source spatial reference.</param>
        /// <param name="targetSpatialReference">Target spatial reference.</param>
        /// <returns><see langword="true"/> if they are in same sphere; otherwise false.</returns>
        public static bool AreParamsEqual(SpatialReference sourceSpatialReference, SpatialReference targetSpatialReference)
        {
            if (targetSpatialReference == null || sourceSpatialReference == null)
                return false;

            // Emptiness is checked before ConcreteInternal so that a null coordinate system is
            // never dereferenced.
            return !sourceSpatialReference.IsEmpty && 
                !targetSpatialReference.IsEmpty && 
                sourceSpatialReference.ConcreteInternal.EqualParams(targetSpatialReference.ConcreteInternal);
        }

        /// <summary>
        /// Returns a value indicates if the other <see cref="SpatialReference"/> has equal params.
        /// </summary>
        /// <param name="targetSpatialReference"></param>
        /// <returns></returns>
        public bool AreParamsEqual(SpatialReference targetSpatialReference)
        {
            return SpatialReference.AreParamsEqual(this, targetSpatialReference);
        }

        /// <summary>
        /// Load from an srid
        /// </summary>
        /// <param name="srid">OGC Spatial Reference Identifier</param>
        public void LoadSrid(int srid)
        {
            // The ESRI table is searched first and the EPSG Proj4 table only when it has no entry,
            // so an ID present in both gets the ESRI definition. Both lookups reject a srid of
            // zero or less.
            string proj4 = Proj4FromESRI(srid);

            if (string.IsNullOrEmpty(proj4))
                proj4 = Proj4FromEPSG(srid);
            if (!string.IsNullOrEmpty(proj4))
                this.LoadProj4(proj4);

            string wkt = null;
            using (Stream stream = new MemoryStream(Resources.EPSG_WKT))
            {
                using (GZipStream stream2 = new GZipStream(stream, CompressionMode.Decompress))
                {
                    StreamReader rd = new StreamReader(stream2);
                    string record = string.Empty;
                    // Reading stops at the first empty line as well as at the end, so records
                    // after a blank line are never searched. Each record is "id;wkt".
                    while(!string.IsNullOrEmpty(record = rd.ReadLine()))
                    {
                        string[] values = record.Split(';');
                        if (values.Length >= 2 &&
                            srid.ToString(CultureInfo.InvariantCulture) == values[0])
                        {
                            wkt = values[1];
                            break;
                        }
                    }
                }
            }

            // A WKT found here replaces the system derived from Proj4, but the Proj4 text and unit
            // multiplicator stay as loaded above.
            if (!string.IsNullOrEmpty(wkt))
                this.coordinateSystem = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt, PlatformSharedHelper.DefaultEncoding);
        }

        /// <summary>
        /// Initializes this instance with a spatial reference
        /// in Proj4 format.
        /// </summary>
        /// <param name="proj4">Proj4 format of the spatial reference.</param>
        public void LoadProj4(string proj4)
        {
            // The flag is set so that a coordinate system parsed earlier is rebuilt from this
            // Proj4.
            this.proj4 = proj4;
            this.isBaseParamsInited = true;
            this.unitMultiplicator = 0.0;
            // Reading ConcreteInternal here parses the new Proj4, so the multiplicator is set only
            // for a linear unit; for a geographic system it stays 0.
            var linear = this.ConcreteInternal?.GetUnits(this.ConcreteInternal.Dimension) as LinearUnit;
            if (linear != null)
                this.unitMultiplicator = linear.MetersPerUnit;
        }

        /// <summary>
        /// Initializes this instance from a well know text.
        /// </summary>
        /// <param name="wkt">Well know text.</param>
        public void LoadWkt(string wkt)
        {
            // Proj4 is loaded first so the unit multiplicator is set; a WKT that fails to parse
            // leaves the system derived from the converted Proj4, and an empty conversion result
            // leaves the instance empty.
            this.LoadProj4(SpatialReference.ConvertWktToProj4(wkt, CultureInfo.InvariantCulture));
            try
            {
                this.coordinateSystem = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt, PlatformSharedHelper.DefaultEncoding);
            }
            catch { }
        }

        internal ICoordinateSystem ConcreteInternal
        {
            get
            {
                if (string.IsNullOrEmpty(proj4))
                    return null;

                // The system is rebuilt lazily, only when none exists or the Proj4 has changed
                // since the last parse, and the flag is then cleared.
                if (this.coordinateSystem == null || this.isBaseParamsInited)
                {
                    string wkt = SpatialReference.ConvertProj4ToWkt(this.proj4, CultureInfo.InvariantCulture);
                    this.coordinateSystem = (CoordinateSystem)CoordinateSystemWktReader.Parse(wkt, PlatformSharedHelper.DefaultEncoding);
                    this.isBaseParamsInited = false;
                }
                return this.coordinateSystem;
            }
        }



        /// <summary>
        /// Gets a new instance of <see cref="SpatialReference"/> using spatial reference ID.
        /// </summary>
        /// <param name="srid">Spatial reference ID.</param>
        /// <returns>A new <see cref="SpatialReference"/> instance.</returns>
        public static SpatialReference ParseSrid(int srid)
        {
            var sr = new SpatialReference();
            sr.LoadSrid(srid);
            return sr;
        }

        /// <summary>
        /// Gets a new instance of <see cref="SpatialReference"/> using well known text format.
        /// </summary>
        /// <param name="wkt">Well known text.</param>
        /// <returns>A new <see cref="SpatialReference"/> instance.</returns>
        public static SpatialReference ParseWkt(string wkt)
        {
            var sr = new SpatialReference();
            sr.LoadWkt(wkt);
            return sr;
        }

        /// <summary>
        /// Gets a new instance of <see cref="SpatialReference"/> using Proj4 format.
        /// </summary>
        /// <param name="proj4">a string in proj4 format</param>
        /// <returns>A new <see cref="SpatialReference"/> instance.</returns>
        public static SpatialReference ParseProj4(string proj4)
        {
            var sr = new SpatialReference();
            sr.LoadProj4(proj4);
            return sr;
        }

        /// <summary>
        /// Converts wkt to proj4.
        /// </summary>
        /// <param name="wkt">a string in wkt format</param>
        /// <returns>string in proj4 format</returns>
        public static string ConvertWktToProj4(string wkt)
        {
            return ConvertWktToProj4(wkt, CultureInfo.InvariantCulture);
        }

        public static string ConvertWktToProj4(string wkt, IFormatProvider inputProvider)
        {
            try
            {
                OGRSpatialReference wktSr = new OGRSpatialReference(inputProvider);
                wktSr.ImportFromWkt(wkt);
                return wktSr.ExportToProj4();
            }
            catch (FileNotFoundException ex)
            {
                // A missing file is passed on to the caller; every other failure turns into an
                // empty string.
                throw ex;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Converts proj4 to wkt.
        /// </summary>
        /// <param name="proj4">a string in proj4 format</param>
        /// <returns>string in wkt format</returns>
        public static string ConvertProj4ToWkt(string proj4)
        {
            return ConvertProj4ToWkt(proj4, CultureInfo.InvariantCulture);
        }

        public static string ConvertProj4ToWkt(string proj4, IFormatProvider inputProvider)
        {
            try
            {
                OGRSpatialReference proj4Sr = new OGRSpatialReference(inputProvider);
                proj4Sr.ImportFromProj4(proj4);
                // The output is morphed to the ESRI dialect of WKT before export.
                proj4Sr.MorphToESRI();
                return proj4Sr.ExportToWkt();
            }
            catch { return string.Empty; }
        }

        #endregion

        #region Static Section
        private static string Proj4FromESRI(int srid)
        {
            // The third argument false makes the check exclusive, so only positive IDs pass.
            ValidationHelper.CheckValueGreaterThan(srid, 0d, false, "srid");
            string proj4 = null;
            byte[] data = Resources.ESRI;
            proj4 = SpatialReference.FindRecord(srid.ToString(CultureInfo.InvariantCulture), data);
            return proj4;
        }

        private static string Proj4FromEPSG(int srid)
        {
            ValidationHelper.CheckValueGreaterThan(srid, 0d, false, "srid");
            string proj4 = null;
            byte[] data = Resources.EPSG_Proj4;
            proj4 = SpatialReference.FindRecord(srid.ToString(CultureInfo.InvariantCulture), data);
            return proj4;
        }

        private static string FindRecord(string key, byte[] data)
        {
            string result = string.Empty;

            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {

                    using (StreamReader streamReader = new StreamReader(gzipStream))
                    {
                        string line;
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            // Each line is in the form "<key>value", the key starting after the
                            // first character and ending before the first ">". The value has "<>"
                            // markers removed and a space inserted before every "+" so parameters
                            // are separated, for example "+proj=merc+a=1" becomes "+proj=merc
                            // +a=1".
                            int index = line.IndexOf(">", StringComparison.Ordinal);
                            // A line with no ">" gives an index of -1 and a negative length, so
                            // Substring throws; the table must hold no such line.
                            if (key == line.Substring(1, index - 1))
                            {
                                result = line.Substring(index + 1).Replace("<>", "");
                                result = result.Replace("+", " +").Trim();
                                break;
                            }
                        }
                    }
                }
            }

            // An ID not found yields an empty string, which callers treat as not found.
            return result;
        }

        #endregion

        #region IStorable Members

        /// <summary>
        /// Loads the state of this object from serialized state.
        /// </summary>
        /// <param name="state">An <see cref="XElement"/> that encapsulated data used to 
        /// restore state of an object.</param>
        public virtual void LoadFromXml(XElement state)
        {
            // The whole element value is the Proj4 text; loading it rebuilds the coordinate system
            // and the unit multiplicator.
            this.LoadProj4(state.Value);
        }

        /// <summary>
        /// <see cref="SaveAsXml"/>
        /// </summary>
        /// <returns></returns>
        public virtual XElement SaveAsXml()
        {
            XElement xe = this.Element("SpatialReference");
            xe.Value = this.proj4;
            return xe;
        }
        #endregion
    }

    /// <summary>
    /// Provide commonly used <see cref="SpatialReference"/> static instances.
    /// </summary>
    public static class SpatialReferences
    {
        /// <summary>
        /// WGS84 with EPSG 4326.
        /// </summary>
        public static SpatialReference GetWgs84()
        {
            var sr = new SpatialReference();
            sr.LoadSrid(4326);
            return sr;
        }

        /// <summary>
        /// Spherical mercator for projections created by google and yahoo.
        /// </summary>
        public static SpatialReference GetSphericalMercator()
        {
            var sr = new SpatialReference();
            // 900913 is looked up in the same tables as other IDs, so it must have an entry in one
            // of them or the instance stays empty.
            sr.LoadSrid(900913);
            return sr;
        }
    }
}
