/*
 * Wraps math functions so each one reports bad input through an int passed by reference, then uses
 * those wrappers while setting up projection parameters. NadInfo reads a binary-serialized CTable
 * header and its FLP record array from a stream, sizing each read by serializing sample objects to
 * memory. PjDatum looks up a named datum, and PjEllp combines that datum, a named ellipse and
 * explicit parameters into the semi-major axis and squared eccentricity it writes onto a shared
 * PJconsts. The error checks shown only ever assign errno, so a later error replaces an earlier
 * one and none of them clears it.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The methods that take an error code leave it untouched on success and never reset it, so a
    /// caller must zero it first and can test it once after a chain of calls. Each method returns
    /// the library result even when it records a code. The only codes written are 33, for the input
    /// tests in each method, and 34, for the overflow-side tests.
    /// </summary>
    internal class MyMath
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Floor(double a)
        {
            return (Math.Floor(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Hypot(double a, double b)
        {
            return (Math.Sqrt(a * a + b * b));
        }

        /// <summary>
        /// Only NaN and the infinities are flagged; Math.Cos returns NaN for all of them, so a
        /// caller that ignores b gets NaN.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Cos(double a, ref int b)
        {
            if ((double.IsNaN(a) || double.IsPositiveInfinity(a)) || double.IsNegativeInfinity(a))
            {
                b = 33;
            }
            return (Math.Cos(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Sin(double a, ref int b)
        {
            if ((double.IsNaN(a) || double.IsPositiveInfinity(a)) || double.IsNegativeInfinity(a))
            {
                b = 33;
            }
            return (Math.Sin(a));
        }

        /// <summary>
        /// NaN records 33; exactly double.MaxValue or double.MinValue records 34. Math.Sinh of
        /// either extreme is an infinity, and that infinity is still returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Sinh(double a, ref int b)
        {
            if (double.IsNaN(a))
            {
                b = 33;
            }
            if ((double.MaxValue == a) || (double.MinValue == a))
            {
                b = 34;
            }
            return (Math.Sinh(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Cosh(double a, ref int b)
        {
            if (double.IsNaN(a))
            {
                b = 33;
            }
            if ((double.MaxValue == a) || (double.MinValue == a))
            {
                b = 34;
            }
            return (Math.Cosh(a));
        }

        /// <summary>
        /// NaN, the infinities and the two extreme finite values record 33, whatever Math.Asin
        /// would return for them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Asin(double a, ref int b)
        {
            if ((double.IsNaN(a) || double.IsPositiveInfinity(a) || double.IsNegativeInfinity(a)) || (double.MaxValue == a || double.MinValue == a))
            {
                b = 33;
            }

            return (Math.Asin(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Acos(double a, ref int b)
        {
            if ((double.IsNaN(a) || double.IsPositiveInfinity(a) || double.IsNegativeInfinity(a)) || (double.MaxValue == a || double.MinValue == a))
            {
                b = 33;
            }
            return (Math.Acos(a));
        }

        /// <summary>
        /// The error code is the third argument here, and only a NaN in either coordinate is
        /// flagged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Atan2(double a, double b, ref int c)
        {
            if ((double.IsNaN(a) || double.IsNaN(b)))
            {
                c = 33;
            }
            return (Math.Atan2(a, b));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Atan(double a, ref int b)
        {
            if (double.IsNaN(a))
            {
                b = 33;
            }
            return (Math.Atan(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Tan(double a, ref int b)
        {
            if ((double.IsNaN(a) || (double.PositiveInfinity == a)) || (double.NegativeInfinity == a))
            {
                b = 33;
            }
            return (Math.Tan(a));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Abs(double a, ref int b)
        {
            if (double.IsNaN(a))
            {
                b = 33;
            }
            return (Math.Abs(a));
        }

        /// <summary>
        /// Tests run in order and the first match returns. Pow(-8, 1.0/3) hits the negative-base,
        /// fractional-exponent case and records 33. Pow(1, infinity) records 33. Pow(10, 400)
        /// reaches the last case, where the result is positive infinity and 34 is recorded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Pow(double a, double b, ref int c)
        {
            if ((double.IsNaN(a)) || (double.IsNaN(b)))
            {
                c = 33;
                return Math.Pow(a, b);
            }
            else if (b == double.PositiveInfinity || b == double.NegativeInfinity)
            {
                if (a == 1.0 || a == -1.0)
                    c = 33;
                return Math.Pow(a, b);
            }
            else if (a < 0 && !((int)b == b))
            {
                c = 33;
                return Math.Pow(a, b);
            }
            else
            {
                double result = Math.Pow(a, b);
                if ((result == double.PositiveInfinity) || (result == double.NegativeInfinity))
                {
                    c = 34;
                }
                return result;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Sqrt(double a, ref int b)
        {
            if (double.IsNaN(a))
            {
                b = 33;
            }
            return Math.Sqrt(a);
        }

        /// <summary>
        /// The bounds are tested before NaN. NaN fails every comparison, so it drops into the else
        /// branch. Exp(710) records 34 and returns infinity. Exp(-709) records 34 and returns a
        /// value below the smallest normal double.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Exp(double a, ref int b)
        {
            if ((709.7827 <= a) || (-708.3964 >= a) || double.MaxValue == a)
            {
                b = 34;
                return Math.Exp(a);
            }
            else
            {
                if (double.IsNaN(a))
                {
                    b = 33;
                }
                return Math.Exp(a);
            }
        }

        /// <summary>
        /// Negative or NaN input records 33. Zero is not tested, and Math.Log(0) returns negative
        /// infinity with b unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double Log(double a, ref int b)
        {
            if ((a < 0) || (double.IsNaN(a)))
            {
                b = 33;
            }
            return Math.Log(a);
        }
    }

    /// <summary>
    /// Owns an input stream that holds a serialized CTable followed by its FLP array. The expected
    /// call order is to construct it, call ReadCTable, pass the returned table to ReadPDArray, then
    /// call Dispose.
    /// </summary>
    internal class NadInfo : IDisposable
    {
        private string dataFile;
        private CTable pT;
        private System.IO.FileStream inputStream;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal NadInfo(string file)
        {
            this.pT = null;
            FileFromManifest(file);
        }

        /// <summary>
        /// The given stream becomes owned by this instance: Dispose flushes and disposes it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal NadInfo(System.IO.FileStream inputStream)
        {
            this.pT = null;
            this.inputStream = inputStream;
        }

        /// <summary>
        /// The path is the file name under a fixed folder, so "x.bin" opens "GISBaseInfo/x.bin"
        /// through ComFunc.ReadFile.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FileFromManifest(string file)
        {
            this.dataFile = file;
            inputStream = ComFunc.ReadFile("GISBaseInfo/" + dataFile, System.IO.FileAccess.Read);
        }

        /// <summary>
        /// Starts null and neither read method fills it; the result of ReadCTable reaches here only
        /// if a caller assigns it.
        /// </summary>
        internal CTable Ct
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.pT;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.pT = value;
            }
        }

        /// <summary>
        /// Reads exactly as many bytes as a default-constructed CTable serializes to, starting at
        /// the stream's current position. The stored header must therefore serialize to that same
        /// length. A short read or a grid size outside the accepted range returns null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal CTable ReadCTable()
        {
            CTable myct = new CTable();
            int lLen = 0;
            lLen = GetLength(myct);
            Byte[] myArray = new Byte[lLen];
            if (lLen == inputStream.Read(myArray, 0, lLen))
            {
                // Copying the bytes into a separate MemoryStream keeps the deserializer from
                // reading past the measured header into the record array.
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                mStream.Write(myArray, 0, lLen);
                mStream.Position = 0;
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter myBF = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                myct = (CTable)myBF.Deserialize(mStream);
            }
            else return null;

            // Rows and columns must each be between 1 and 100000 inclusive; for example, 0 rows or
            // 100001 columns rejects the table.
            if ((((1 > myct.GSInfo.row) || (100000 < myct.GSInfo.row)) || ((1 > myct.GSInfo.col) || (100000 < myct.GSInfo.col)))) return null;

            // Every space is removed first, so Trim afterwards can only strip other whitespace
            // such as tabs or newlines.
            myct.LookDownID = myct.LookDownID.Replace(" ", string.Empty);
            myct.LookDownID = myct.LookDownID.Trim();
            // The record array is left empty here and is loaded separately by ReadPDArray.
            myct.PDIDArray = null;

            return myct;
        }

        /// <summary>
        /// Measures size by serializing the object into memory. The count depends on the object's
        /// contents, not just its type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetLength(object mObj)
        {
            int iLength = 0;
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter myBF = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            myBF.Serialize(mStream, mObj);
            mStream.Position = 0;
            iLength = Convert.ToInt32(mStream.Length);
            return iLength;
        }

        /// <summary>
        /// Seeks from the start of the stream to the serialized length of the table passed in, so
        /// that table's current contents decide where the array is taken to begin. It then reads
        /// row*col records, each sized like a serialized default FLP, and returns false with
        /// PDIDArray null on a short read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool ReadPDArray(CTable myct)
        {
            inputStream.Seek(GetLength(myct), System.IO.SeekOrigin.Begin);
            // For example, a 3 by 4 grid with a 40-byte record reads 480 bytes. Those bytes are
            // then deserialized as one FLP array.
            int totalRecords = myct.GSInfo.row * myct.GSInfo.col;
            int recordLen = GetLength(default(FLP));
            Byte[] myArray = new Byte[totalRecords * recordLen];
            if (recordLen * totalRecords == inputStream.Read(myArray, 0, myArray.Length))
            {
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();
                mStream.Write(myArray, 0, myArray.Length);
                mStream.Position = 0;
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter myBF = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                myct.PDIDArray = (FLP[])myBF.Deserialize(mStream);
            }
            else
            {
                myct.PDIDArray = null;
                return false;
            }
            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Flushes before disposing; inputStream must be set, which both constructors arrange.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            System.IO.StreamEx.FlushEx(inputStream);
            inputStream.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

    }

    /// <summary>
    /// Result of a parameter lookup: Exist says whether the key was found, and the code here reads
    /// whichever of DVal, IVal or SVal matches the key it asked for.
    /// </summary>
    internal class ParaValue
    {
        internal bool Exist;
        internal double DVal;
        internal int IVal;
        internal string SVal;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ParaValue()
        {

        }
    }

    /// <summary>
    /// Shared state for one projection: the raw Params dictionary and the constants derived from
    /// it. PjEllp writes SemiMajorAxis and EccentricitySquared here and may add entries to Params.
    /// </summary>
    internal class PJconsts
    {
        internal string ProjString;
        internal Dictionary<string, string> Params;
        internal bool IsSetupValid;
        internal int SetupError;
        internal bool IsLatLong;
        internal bool IsGeocentric;
        internal double SemiMajorAxis;
        internal double SemiMinorAxis;
        internal double Flattening;
        internal double EccentricitySquared;
        internal double Eccentricity;
        internal double ReciprocalMajorAxis;
        internal double OneMinusEs;
        internal double ReciprocalOneMinusEs;
        internal double CentralMeridian;
        internal double LatitudeOfOrigin;
        internal double FalseEasting;
        internal double FalseNorthing;
        internal double ScaleFactor;
        internal double ToMeter;
        internal double FromMeter;
        internal DatumType DatumType;
        internal double[] DatumParams;
        internal double SphereRadius;
        internal double FromGreenwich;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PJconsts()
        {
            // ProjString starts empty rather than null; every other field keeps its default until
            // something assigns it.
            ProjString = string.Empty;
        }
    }

    internal class PjDatum
    {
        private ProjectionDatums dtm;
        private Dictionary<string, ProjectionDatums> pjDatums;
        /// <summary>
        /// A missing or empty "datum" argument leaves Datum null. A name that is absent from the
        /// supplied table makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal PjDatum(Dictionary<string, string> args, Dictionary<string, ProjectionDatums> pj_Datums_List)
        {
            pjDatums = pj_Datums_List;
            string SDatum = GetSDatum(args);
            if (string.IsNullOrEmpty(SDatum)) this.dtm = null;
            else
            {
                GetDatum(SDatum);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetSDatum(Dictionary<string, string> args)
        {
            string sdatum = "";
            if (args.ContainsKey("datum")) sdatum = args["datum"];
            return sdatum;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GetDatum(string sdatum)
        {
            this.dtm = pjDatums[sdatum];
        }

        internal ProjectionDatums Datum
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.dtm;
            }
        }

    }

    /// <summary>
    /// Derives the semi-major axis and squared eccentricity into the PJconsts it is given, then
    /// optionally replaces the ellipsoid with a sphere of equivalent radius.
    /// </summary>
    internal class PjEllp
    {
        private ProjectionEllipse ellipseVal;
        private ProjectionDatums dt;
        private Dictionary<string, ProjectionEllipse> pjEllipses;
        private PJconsts pjConst;
        private Dictionary<string, string> paras;

        /// <summary>
        /// The lookups use a t-prefixed key to test whether a parameter exists, and d- or
        /// s-prefixed keys to read its double or string value. The outcome is reported only through
        /// errno and the fields of p.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal PjEllp(Dictionary<string, string> argList, ProjectionDatums dt, PJconsts p, Dictionary<string, ProjectionEllipse> pj_Ellps_List, ref int errno)
        {
            this.pjConst = p;
            this.pjConst.SemiMajorAxis = 0.0;
            this.pjConst.EccentricitySquared = 0.0;
            this.dt = dt;
            pjEllipses = pj_Ellps_List;
            paras = argList;
            double e, f;
            double SRA = 0.0;
            bool bVal = false;
            // Sources are tried in priority order: an explicit R, then a named ellps, then the
            // datum's ellipse. With none of them present, only explicit parameters remain.
            if (ComFunc.GetPValue(p.Params, "tR", ref errno).Exist)
            {
                this.pjConst.SemiMajorAxis = ComFunc.GetPValue(p.Params, "dR", ref errno).DVal;
            }
            else if (ComFunc.GetPValue(p.Params, "tellps", ref errno).Exist)
            {
                string sell = ComFunc.GetPValue(p.Params, "sellps", ref errno).SVal;
                GetEllipseDet(p.Params, sell, ref errno);
            }
            else if (dt != null)
            {
                string ellipse = dt.Ellipse;
                GetEllipseDet(p.Params, ellipse, ref errno); 
            }
            else this.ellipseVal = null;

            // With R present, that radius stands as the axis. Otherwise the value under "a"
            // overwrites whatever was set above, including entries merged in from an ellipse.
            if (!ComFunc.GetPValue(p.Params, "tR", ref errno).Exist) this.pjConst.SemiMajorAxis = ComFunc.GetPValue(p.Params, "da", ref errno).DVal;
            // The first shape parameter found wins, in this order: es, e, rf, f, then b. The rf
            // and b cases are also parsed directly from Params with invariant culture.
            if (ComFunc.GetPValue(p.Params, "tes", ref errno).Exist) this.pjConst.EccentricitySquared = ComFunc.GetPValue(p.Params, "des", ref errno).DVal;
            else if (ComFunc.GetPValue(p.Params, "te", ref errno).Exist)
            {
                e = ComFunc.GetPValue(p.Params, "de", ref errno).DVal;
                this.pjConst.EccentricitySquared = e * e;
            }
            else if (ComFunc.GetPValue(p.Params, "trf", ref errno).Exist)
            {
                // For example, rf = 298.257223563 gives f ≈ 0.0033528 and es = f(2 - f) ≈
                // 0.0066944.
                f = ComFunc.GetPValue(p.Params, "drf", ref errno).DVal;
                f = 1.0 / f;
                this.pjConst.EccentricitySquared = f * (2.0 - f);
            }
            else if (p.Params.ContainsKey("rf"))
            {
                f = double.Parse(p.Params["rf"], NumberFormatInfo.InvariantInfo);
                f = 1.0 / f;
                this.pjConst.EccentricitySquared = f * (2.0 - f);
            }
            else if (ComFunc.GetPValue(p.Params, "tf", ref errno).Exist)
            {
                f = ComFunc.GetPValue(p.Params, "df", ref errno).DVal;
                this.pjConst.EccentricitySquared = f * (2.0 - f);
            }
            else if (ComFunc.GetPValue(p.Params, "tb", ref errno).Exist)
            {
                SRA = ComFunc.GetPValue(p.Params, "db", ref errno).DVal;
                // es = 1 - b²/a² relies on a having been set above. SRA keeps b for the spherical
                // options below.
                this.pjConst.EccentricitySquared = 1.0 - (SRA * SRA) / (this.pjConst.SemiMajorAxis * this.pjConst.SemiMajorAxis);
            }
            else if (p.Params.ContainsKey("b"))
            {
                SRA = double.Parse(p.Params["b"], NumberFormatInfo.InvariantInfo);
                this.pjConst.EccentricitySquared = 1.0 - (SRA * SRA) / (this.pjConst.SemiMajorAxis * this.pjConst.SemiMajorAxis);
            }
            
            // With no b given, it is derived from a and es. For example, a = 6378137 and es ≈
            // 0.0066944 give b ≈ 6356752.3.
            if (SRA == 0.0)
            {
                SRA = this.pjConst.SemiMajorAxis * MyMath.Sqrt(1.0 - this.pjConst.EccentricitySquared, ref errno);
            }

            // e and f are reused here to hold a and es, which the branches below read after
            // overwriting the fields.
            e = this.pjConst.SemiMajorAxis;
            f = this.pjConst.EccentricitySquared;
            // Each option replaces the ellipsoid with a sphere and sets es to zero. R_A and R_V
            // use the same DataConst series and differ only in its last coefficient.
            if (ComFunc.GetPValue(p.Params, "tR_A", ref errno).Exist)
            {
                this.pjConst.SemiMajorAxis = e * (1.0 - f * (DataConst.Sixth + f * (DataConst.RA4 + f * DataConst.RA6)));
                this.pjConst.EccentricitySquared = 0.0;
            }
            else if (ComFunc.GetPValue(p.Params, "tR_V", ref errno).Exist)
            {
                this.pjConst.SemiMajorAxis = e * (1.0 - f * (DataConst.Sixth + f * (DataConst.RA4 + f * DataConst.RV6)));
                this.pjConst.EccentricitySquared = 0.0;
            }
            else if (ComFunc.GetPValue(p.Params, "tR_a", ref errno).Exist)
            {
                // With a = 6378137 and b ≈ 6356752.3, the arithmetic mean is ≈ 6367444.7. The
                // geometric and harmonic options below use the same two values.
                this.pjConst.SemiMajorAxis = 0.5 * (e + SRA);
                this.pjConst.EccentricitySquared = 0.0;
            }
            else if (ComFunc.GetPValue(p.Params, "tR_g", ref errno).Exist)
            {
                this.pjConst.SemiMajorAxis = MyMath.Sqrt(e * SRA, ref errno);
                this.pjConst.EccentricitySquared = 0.0;
            }
            else if (ComFunc.GetPValue(p.Params, "tR_h", ref errno).Exist)
            {
                this.pjConst.SemiMajorAxis = 2.0 * e * SRA / (e + SRA);
                this.pjConst.EccentricitySquared = 0.0;
            }
            else if ((bVal = ComFunc.GetPValue(p.Params, "tR_lat_a", ref errno).Exist) || ComFunc.GetPValue(p.Params, "tR_lat_g", ref errno).Exist)
            {
                double tmp;
                if (bVal) tmp = MyMath.Sin(ComFunc.GetPValue(p.Params, "dR_lat_a", ref errno).DVal, ref errno);
                else tmp = MyMath.Sin(ComFunc.GetPValue(p.Params, "dR_lat_g", ref errno).DVal, ref errno);
                // A sine beyond DataConst.LatitudeLimit sets the error and returns at once. a and
                // es are left as they were, and the checks at the end are skipped.
                if (MyMath.Abs(tmp, ref errno) > DataConst.LatitudeLimit)
                {
                    errno = (int)ListErrors.ValidateParams.GEOCENTRIC;
                    return;
                }
                f = this.pjConst.EccentricitySquared;
                e = this.pjConst.SemiMajorAxis;
                // tmp = 1 - es·sin²φ. At φ = 0, tmp is 1, so R_lat_g yields a·sqrt(1 - es), the
                // semi-minor axis, and R_lat_a yields a(1 - es/2).
                tmp = 1.0 - f * tmp * tmp;
                if (bVal) this.pjConst.SemiMajorAxis = e * 0.5 * (1.0 - f + tmp) / (tmp * MyMath.Sqrt(tmp, ref errno));
                else this.pjConst.SemiMajorAxis = e * MyMath.Sqrt(1.0 - f, ref errno) / tmp;
                this.pjConst.EccentricitySquared = 0.0;
            }

            // Both checks can fire; the axis check runs second, so EQUIT replaces ESNEG.
            if (this.pjConst.EccentricitySquared < 0.0)
            {
                errno = (int)ListErrors.ValidateParams.ESNEG;
            }
            if (this.pjConst.SemiMajorAxis <= 0.0)
            {
                errno = (int)ListErrors.ValidateParams.EQUIT;
            }
        }

        /// <summary>
        /// Throws if the ellipse name is missing from the table. When R's integer value is nonzero,
        /// nothing is merged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GetEllipseDet(Dictionary<string, string> paras, string ellps, ref int errno)
        {
            this.ellipseVal = pjEllipses[ellps];
            if (ComFunc.GetPValue(paras, "tR", ref errno).IVal != 0)
            {
                double temp = ComFunc.GetPValue(paras, "dR", ref errno).DVal;
            }
            else
            {
                // The ellipse's size and shape strings are added to pjConst.Params, the same
                // dictionary the constructor's later lookups read. They are added only when the
                // key is absent, so explicitly supplied values win.
                if (pjConst.Params.ContainsKey("ellps") || this.dt != null)
                {
                    string dEllipsePara = this.ellipseVal.SizeParameter;
                    if (!string.IsNullOrEmpty(dEllipsePara))
                    {
                        // Each parameter string must have the form key=value; only the first two
                        // parts of the split are used.
                        string[] key_val = dEllipsePara.Split('=');
                        if (!pjConst.Params.ContainsKey(key_val[0])) pjConst.Params.Add(key_val[0], key_val[1]);
                    }
                    string dDatumE = this.ellipseVal.ShapeParameter;
                    if (!string.IsNullOrEmpty(dDatumE))
                    {
                        string[] dDatum_val = dDatumE.Split('=');
                        if (!pjConst.Params.ContainsKey(dDatum_val[0])) pjConst.Params.Add(dDatum_val[0], dDatum_val[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same PJconsts instance the constructor received, now holding the derived
        /// values.
        /// </summary>
        internal PJconsts PJConst
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.pjConst;
            }
        }
    }

}
