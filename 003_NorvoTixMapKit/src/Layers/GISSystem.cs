/*
 * Loads the projection, ellipsoid, datum, unit and prime-meridian tables once from configuration
 * nodes, then turns a space-separated argument string into an initialized ProjType. InitGISSystem
 * parses the string into a parameter dictionary and lets Proj build the projection from the loaded
 * list. It resolves datum, unit and meridian against the tables and passes everything to
 * _InitPjConst, which fills pjConsts step by step and ends with the projection's own setup. Errors
 * flow through the shared projectionError field: helpers set it by reference, and InitGISSystem
 * checks it at the end to decide whether to throw. Point transformation is delegated to a
 * GISDataOperation instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Xml.Linq;

using System.IO;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Holds the lookup tables for coordinate system setup; the tables are filled in the
    /// constructor and handed to the per-call helpers, while projectionError is reset at the start
    /// of every InitGISSystem call.
    /// </summary>
    internal class GISSystem
    {
        /// <summary>
        /// Replaced with a new instance on each InitGISSystem call; Pj_Transform uses whichever
        /// instance is current.
        /// </summary>
        private GISDataOperation gisDataOperation;

        /// <summary>
        /// Each table maps the ID text read from a configuration node to the parsed entry; because
        /// the loaders use Add, a repeated ID throws ArgumentException during construction.
        /// </summary>
        private Dictionary<string, ProjectionEllipse> projectionEllipseList;
        private Dictionary<string, ProjectionDatums> projectionDatumList;
        private Dictionary<string, ProjectionUnit> projectionUnitList;
        private Dictionary<string, ProjectionMeridians> projectionMeridianList;

        /*! \brief The dictionary list which records the supported-projection parameters 
         * 
         * Recode all the supported-projection list in dictionary. Every key-valuePair represent 
         * a type of projection and its description explanation
         * 
         * */
        private Dictionary<string, string> pj_List;

        //! to record the error flag: 0 success, or others failed!
        private int projectionError;

        /// <summary>
        /// Loads the projection list first and then the other four tables; each loader throws if
        /// its table ends up empty, so an empty configuration section makes construction fail
        /// instead of leaving a half-filled system.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal GISSystem()
        {
            projectionError = 0;

            _InitPJList();
            _InitPJEllps();
            _InitPJDatums();
            _InitPJUnits();
            _InitPJMeridians();

            // Created here so that Pj_Transform has an instance even before InitGISSystem has run.
            gisDataOperation = new GISDataOperation();
        }

        #region initializing Configuration file methods

        /// <summary>
        /// Reads every Unit node under UnitList and keys it by its ID child; the ToMeter text is
        /// passed on as a string, which SetToMeter later parses as either a decimal or an integer
        /// fraction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPJUnits()
        {
            projectionUnitList = new Dictionary<string, ProjectionUnit>();

            BaseInfoExtra baseInfo_pj_Unit = new BaseInfoExtra("Unit", "UnitList/Unit");

            string unitId = "";
            string toMeterValue = "";
            string unitName = "";
            XElement idElement = null;
            XElement toMeterElement = null;
            XElement nameElement = null;

            foreach (XElement xe in baseInfo_pj_Unit.NodeList)
            {
                if ( xe.HasElements )
                {
                    idElement = (XElement)xe.Element("ID");
                    if (idElement != null)
                    {
                        unitId = idElement.Value;
                    }

                    toMeterElement = (XElement)xe.Element("ToMeter");
                    if (toMeterElement != null) { toMeterValue = toMeterElement.Value; }

                    nameElement = (XElement)xe.Element("Name");
                    if (nameElement != null) { unitName = nameElement.Value; }
                }

                ProjectionUnit aUnit = new ProjectionUnit(unitId, toMeterValue, unitName);

                projectionUnitList.Add(unitId, aUnit);
            }

            // At least one unit must be loaded; an empty list aborts construction.
            if (0 >= projectionUnitList.Count)
            {
                throw new Exception("there is no PJDatums type  been loaded");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPJList()
        {
            // Builds the projection-type list from each Proj node's id attribute and the text of
            // its ProjDesc child; InitGISSystem hands this list to Proj.
            pj_List = new Dictionary<string, string>();

            string typeId = "";
            string typeDescription = "";
            XElement pjDesc = null;
            BaseInfoExtra baseInfo_pj_List = new BaseInfoExtra("Proj",
                                                               "ProjList/Proj");
            foreach (XElement xe in baseInfo_pj_List.NodeList)
            {
                // The id attribute is required: on a Proj node without one, Attribute returns null
                // and reading Value throws.
                typeId = xe.Attribute("id").Value;

                if (xe.HasElements)
                {
                    pjDesc = (XElement)xe.Element("ProjDesc");
                    if (pjDesc != null) { typeDescription = pjDesc.Value; }
                    // Only nodes with child elements are recorded; a Proj node with no children is
                    // skipped even though its id was read.
                    pj_List.Add(typeId, typeDescription);
                }                
            }

            if (0 >= pj_List.Count)
            {
                throw new Exception("The type list failed to load");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPJEllps()
        {
            // Reads each Ellps node's Id, Major, Ell and Name children into a ProjectionEllipse
            // keyed by Id; PjEllp later receives this table along with the chosen datum.
            projectionEllipseList = new Dictionary<string, ProjectionEllipse>();

            string id = "";
            string major = "";
            string ell = "";
            string name = "";
            XElement idEle = null;
            XElement majorEle = null;
            XElement ellEle = null;
            XElement nameEle = null;
            BaseInfoExtra baseInfo_ellps = new BaseInfoExtra("Ellps",
                                                             "EllpsList/Ellps");
            foreach (XElement xe in baseInfo_ellps.NodeList)
            {
                if ( xe.HasElements )
                {
                    idEle = (XElement)xe.Element("Id");
                    if (idEle != null) { id = idEle.Value; }
                    majorEle = (XElement)xe.Element("Major");
                    if (majorEle != null) { major = majorEle.Value; }
                    ellEle = (XElement)xe.Element("Ell");
                    if (ellEle != null) { ell = ellEle.Value; }
                    nameEle = (XElement)xe.Element("Name");
                    if (nameEle != null) { name = nameEle.Value; }
                }
                ProjectionEllipse pjEllipse = new ProjectionEllipse(id, major, ell,
                                                                    name);
                projectionEllipseList.Add(id, pjEllipse);
            }
            if (0 >= projectionEllipseList.Count)
            {
                throw new Exception("Ellipsoid Type failed to load！");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPJDatums()
        {
            // Each datum carries an optional parameter definition and the ID of its ellipsoid;
            // Pj_Datum_Set later uses both to fill in ellps and to append the definition to the
            // arguments.
            projectionDatumList = new Dictionary<string, ProjectionDatums>();

            BaseInfoExtra baseInfo_pj_Datums = new BaseInfoExtra("Datums",
                                                                 "PjDatumList/PjDatum");
            string id = "";
            string defn = "";
            string ellipsId = "";
            XElement idElement = null;
            XElement defnElement = null;
            XElement ellipsIdElement = null;
            
            foreach (XElement xe in baseInfo_pj_Datums.NodeList)
            {
                if ( xe.HasElements)
                {
                    idElement = (XElement)xe.Element("ID");
                    if (idElement != null) { id = idElement.Value; }
                    defnElement = (XElement)xe.Element("Defn");
                    if (defnElement != null) { defn = defnElement.Value; }
                    ellipsIdElement = (XElement)xe.Element("Ellipse_id");
                    if (ellipsIdElement != null) { ellipsId = ellipsIdElement.Value; }
                }

                ProjectionDatums aDatum = new ProjectionDatums(id, defn, ellipsId);
                projectionDatumList.Add(id, aDatum);

            }

            if (0 >= projectionDatumList.Count)
            {
                throw new Exception("The PJDatums type failed to load！");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPJMeridians()
        {
            // Meridian entries pair an ID with a definition string; when the entry is selected,
            // ComFunc.Dmstor converts that string to a number for from_greenwich.
            projectionMeridianList = new Dictionary<string, ProjectionMeridians>();
            BaseInfoExtra baseInfoMeridians = new BaseInfoExtra("Meridians",
                                                                "MeridianList/Meridian");

            string id = "";
            string defn = "";
            XElement idElement = null;
            XElement defnEle = null;

            foreach (XElement xe in baseInfoMeridians.NodeList)
            {
                if(xe.HasElements)
                {
                    idElement = (XElement)xe.Element("ID");
                    if (idElement != null) { id = idElement.Value; }
                    defnEle = (XElement)xe.Element("Defn");
                    if (defnEle != null) { defn = defnEle.Value; }
                }

                ProjectionMeridians meri = new ProjectionMeridians(id, defn);
                projectionMeridianList.Add(id, meri);
            }

            if (0 >= projectionMeridianList.Count)
            {
                throw new Exception("The PJMeridians type failed to load！");
            }
        }
        #endregion

        /// <summary>
        /// Datum, unit and meridian are looked up from the parsed arguments first; _InitPjConst
        /// then combines them with the ProjType that Proj produced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProjType InitGISSystem(string args)
        {
            // Resetting the flag keeps a failure from an earlier call from making this call throw.
            projectionError = 0;

            if(string.IsNullOrEmpty(args))
            {
                throw new Exception("Parameters is null！");
            }

            args = args.Trim();

            // Consecutive spaces produce empty tokens, and ComposePara receives them along with
            // the rest.
            string[] tempParams = args.Split(' ');

            // A fresh GISDataOperation replaces the current one, so later Pj_Transform calls use
            // this instance.
            gisDataOperation = new GISDataOperation();

            Dictionary<string, string> argList = GISDataOperation.ComposePara(tempParams);
            // Proj receives the loaded projection list and builds the ProjType from argList;
            // _InitPjConst then fills that object's pjConsts.
            Proj project = new Proj(pj_List);
            project._InitProj(argList);
            ProjType pjObj = project.ProjObj;

            PjDatum pjDatumObj = new PjDatum(argList, projectionDatumList);
            ProjUnit pjUnit = new ProjUnit(argList, projectionUnitList);
            // Of these three lookups, only the meridian one reports through projectionError; the
            // check after _InitPjConst catches any failure there.
            Meridian pjMeri = new Meridian(argList, projectionMeridianList, ref projectionError);

            _InitPjConst(pjDatumObj, pjUnit, pjMeri, pjObj, argList);

            // A null pjConsts or any non-zero error, including the -6 and -31 early returns in
            // _InitPjConst, becomes an exception, so callers never receive a ProjType whose setup
            // reported an error here.
            if (null == pjObj.pjConsts || 0 != projectionError)
            {
                throw new NullReferenceException("Initialize ProjConst Failed!");
            }

            return pjObj;
        }

        // Tranform point coordinates from src datum to dst datum
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int Pj_Transform(ProjType srcdefn, ProjType dstdefn,
                long point_count, int point_offset, ProjUV[] uvList, double[] z)
        {
            // Forwards to the current GISDataOperation and passes the shared error flag by
            // reference, so transformation errors land in projectionError; the result of that call
            // is returned unchanged.
            return (gisDataOperation.Pj_Transform(srcdefn, dstdefn, point_count, point_offset,
                                                  z, uvList, ref projectionError));
        }

        /// <summary>
        /// Fills projObj.pjConsts in a fixed order: defaults, datum, ellipsoid, derived
        /// eccentricity terms, datum-type refinement, flags, origin and scale, units, prime
        /// meridian, and finally the projection's own setup. If projObj or its pjConsts is null,
        /// nothing happens. The two early returns leave projectionError set, so InitGISSystem
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitPjConst(PjDatum datum, ProjUnit unitObj, Meridian meridian, ProjType projObj,
                         Dictionary<string, string> argList)
        {
            ProjectionUnit currentUnit = unitObj.CurrentUnit;
            ProjectionDatums currentDatum = datum.Datum;
            ProjectionMeridians currentMeri = meridian.Meri;

            if (null != projObj && null != projObj.pjConsts)
            {
                // From here on, pjConsts.paras and argList are the same dictionary, so entries
                // appended through either name are visible to both.
                projObj.pjConsts.paras = argList;

                // Defaults from proj_def.dat are merged unless the bno_defs lookup returns a
                // non-zero i; this runs before the datum and ellipsoid steps, so defaulted entries
                // take part in them.
                if (0 == ComFunc.GetParam(projObj.pjConsts.paras, "bno_defs",
                         ref projectionError).i)
                {
                    this.AddDefaultParaInProj(projObj, projObj.pjConsts.paras["proj"]);
                }

                // Starting values for the flags; long_wrap_center and from_greenwich are set again
                // further down, the latter only when a prime meridian is found.
                projObj.pjConsts.isLatlong = false;
                projObj.pjConsts.isGeocent = false;
                projObj.pjConsts.long_wrap_center = 0.0;
                projObj.pjConsts.from_greenwich = 0.0;

                // Must run before PjEllp, because it may add ellps from the datum and append the
                // datum definition to the parameters that the ellipsoid step reads.
                this.Pj_Datum_Set(currentDatum, argList, projObj);

                // PjEllp derives the ellipsoid constants from the parameters, the chosen datum and
                // the ellipse table; the PJConst it exposes replaces the current one just below.
                PjEllp pjEllpsObj = new PjEllp(projObj.pjConsts.paras,
                          currentDatum, projObj.pjConsts, projectionEllipseList, ref projectionError);

                if(0 != projectionError)
                {
                    throw new NullReferenceException("Initialize Ellps Failed!");
                }

                projObj.pjConsts = pjEllpsObj.PJConst;

                // Copies of a and es as they were set by the ellipsoid step.
                projObj.pjConsts.a_orig = projObj.pjConsts.a;
                projObj.pjConsts.es_orig = projObj.pjConsts.es;

                // Derived terms: e is sqrt(es), ra is 1/a, one_es is 1 - es and rone_es is its
                // reciprocal; for example, es = 0.00669438 gives one_es = 0.99330562.
                projObj.pjConsts.e = MyMath.Sqrt(projObj.pjConsts.es, ref projectionError);

                projObj.pjConsts.ra = 1.0 / projObj.pjConsts.a;
                projObj.pjConsts.one_es = 1.0 - projObj.pjConsts.es;
                // If es equals 1, rone_es would divide by zero, so setup stops with error -6,
                // which InitGISSystem turns into an exception.
                if (0.0 == projObj.pjConsts.one_es)
                {
                    projectionError = -6;
                    return;
                }
                projObj.pjConsts.rone_es = 1.0 / projObj.pjConsts.one_es;

                // A three-parameter datum with zero shifts, on an ellipsoid with a = 6378137 and
                // es within 5e-11 of 0.00669437999, is marked PJD_WGS84 instead; the type test
                // comes first, so datum_params is read only after Pj_Datum_Set has created it.
                if (projObj.pjConsts.datum_type == DatumType.PJD_3PARAM && 
                    projObj.pjConsts.datum_params[0] == 0.0 && 
                    projObj.pjConsts.datum_params[1] == 0.0 &&
                    projObj.pjConsts.datum_params[2] == 0.0 && 
                    projObj.pjConsts.a == 6378137.0 &&
                    MyMath.Abs(projObj.pjConsts.es - 0.00669437999, ref projectionError) < 0.000000000050)
                {
                    projObj.pjConsts.datum_type = DatumType.PJD_WGS84;
                }

                // geoc is 1 only when es is non-zero and the bgeoc lookup returns a non-zero i;
                // otherwise it is 0.
                projObj.pjConsts.geoc = 
                    (0.0 != projObj.pjConsts.es && 
                      0 != ComFunc.GetParam(argList, "bgeoc", ref projectionError).i ) ? 1: 0;

                // over becomes true only when the bover lookup returns a non-zero i.
                projObj.pjConsts.over = 
                    (0 != ComFunc.GetParam(argList, "bover", ref projectionError).i ) ? true: false;

                projObj.pjConsts.long_wrap_center = 
                    ComFunc.GetParam(argList, "rlon_wrap", ref projectionError).f;

                // Origin lam0 and phi0 and the offsets x0 and y0 are read through the f field of
                // the r- and d-prefixed lookups.
                projObj.pjConsts.lam0 = 
                    ComFunc.GetParam(argList, "rlon_0", ref projectionError).f;
                projObj.pjConsts.phi0 = 
                    ComFunc.GetParam(argList,  "rlat_0", ref projectionError).f;
                projObj.pjConsts.x0 = 
                    ComFunc.GetParam(argList, "dx_0", ref projectionError).f;
                projObj.pjConsts.y0 = 
                    ComFunc.GetParam(argList, "dy_0", ref projectionError).f;

                // Scale precedence: if the tk_0 lookup is non-zero, k0 comes from dk_0; otherwise
                // tk and dk are tried; with neither, k0 is 1.0.
                if(0 != ComFunc.GetParam(argList, "tk_0", ref projectionError).i )
                {
                    projObj.pjConsts.k0 = ComFunc.GetParam(argList, "dk_0", ref projectionError).f;
                }
                else if (0 != ComFunc.GetParam(argList, "tk", ref projectionError).i )
                {
                    projObj.pjConsts.k0 = ComFunc.GetParam(argList, "dk", ref projectionError).f;
                }
                else
                {
                    projObj.pjConsts.k0 = 1.0;
                }

                // A zero or negative scale stops setup with error -31 before the units, meridian
                // and projection steps run.
                if (projObj.pjConsts.k0 <= 0.0)
                {
                    projectionError = -31;
                    return;
                }

//                to_meter
                this.SetToMeter(currentUnit, argList, projObj);

                // A meridian found or built by Meridian supplies from_greenwich through its
                // definition; otherwise a raw pm value, if present, goes through the same Dmstor
                // conversion.
                if (null != currentMeri)
                {
                    projObj.pjConsts.from_greenwich = this.GetMeridianValue(currentMeri);
                }
                else
                {
                    string meriString = "";
                    if (argList.ContainsKey("pm"))
                    {
                        meriString = argList["pm"];                          
                        projObj.pjConsts.from_greenwich = this.Getvalue(meriString, ref projectionError);
                    }
                }

                // Last step: the projection-specific setup receives the completed constants, and
                // the object it returns replaces them; any error it reports goes to
                // projectionError.
                projObj.pjConsts = projObj.Proj(projObj.pjConsts, ref projectionError);
            }
        }

        // Set datum parameters
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Pj_Datum_Set(ProjectionDatums pjDatum,
            Dictionary<string, string> args, ProjType projObj)
        {
            // Resolves the datum type from the selected datum and the snadgrids and stowgs84
            // lookups: a grid file takes precedence, then a list of shift values, and otherwise
            // the type stays PJD_UNKNOWN.
            string s;
            string gridsFile;

            projObj.pjConsts.datum_type = DatumType.PJD_UNKNOWN;

            if (null != pjDatum)
            {
                // The datum's ellipsoid is used only when the parameters have no ellps entry or an
                // empty one, so an explicit non-empty ellps is kept.
                if (!string.IsNullOrEmpty(pjDatum.ellipseId))
                {
                    if (!projObj.pjConsts.paras.ContainsKey("ellps"))
                    {
                        projObj.pjConsts.paras.Add("ellps", pjDatum.ellipseId);
                    }
                    else if(string.IsNullOrEmpty(projObj.pjConsts.paras["ellps"]))
                    {
                        projObj.pjConsts.paras["ellps"] = pjDatum.ellipseId;
                    }
                }

                // args is the same dictionary as pjConsts.paras, so the appended datum definition
                // is visible to the lookups just below.
                if (!string.IsNullOrEmpty(pjDatum.definition))
                {
                    GISDataOperation.AppendParaToParas(args, pjDatum.definition);
                }

            }

            s = ComFunc.GetParam(args, "stowgs84", ref projectionError).s;
            gridsFile = ComFunc.GetParam(args, "snadgrids", ref projectionError).s;

            // For both strings, a value of "0" counts as absent.
            if (!string.IsNullOrEmpty(gridsFile) && "0" != gridsFile)
            {
                projObj.pjConsts.datum_type = DatumType.PJD_GRIDSHIFT;
            }
            else if (!string.IsNullOrEmpty(s) && "0" != s)
            {
                // Up to seven comma-separated numbers fill datum_params in order; a single value
                // is not parsed and leaves all slots at 0.0, which ends up as PJD_3PARAM.
                string[] parstr = s.Split(',');
                projObj.pjConsts.datum_params = new double[7];
                for (int i = 0; i < projObj.pjConsts.datum_params.Length - 1; i++)
                {
                    projObj.pjConsts.datum_params[i] = 0.0;
                }

                if (1 < parstr.Length)
                {
                    for (int i = 0; i < parstr.Length; i++)
                    {
                        // Parsing uses the invariant culture, so '.' is the decimal separator on
                        // any machine locale; a non-numeric item throws FormatException.
                        projObj.pjConsts.datum_params[i] = double.Parse(parstr[i],
                            System.Globalization.NumberFormatInfo.InvariantInfo);
                    }
                }

                // Any non-zero value in slots 3 to 6 makes it a 7-parameter datum. Example:
                // 1,2,3,4,5,6,7 keeps 1,2,3, multiplies 4,5,6 by SEC_TO_RAD and turns 7 into
                // 7/1000000 + 1 = 1.000007, while 1,2,3 alone stays PJD_3PARAM.
                if (0.0 != projObj.pjConsts.datum_params[3] ||
                    0.0 != projObj.pjConsts.datum_params[4] ||
                    0.0 != projObj.pjConsts.datum_params[5] ||
                    0.0 != projObj.pjConsts.datum_params[6])
                {
                    projObj.pjConsts.datum_type = DatumType.PJD_7PARAM;
                    projObj.pjConsts.datum_params[3] *= DataConst.SEC_TO_RAD;
                    projObj.pjConsts.datum_params[4] *= DataConst.SEC_TO_RAD;
                    projObj.pjConsts.datum_params[5] *= DataConst.SEC_TO_RAD;
                    projObj.pjConsts.datum_params[6] =
                        projObj.pjConsts.datum_params[6] / 1000000.0 + 1.0;
                }
                else
                {
                    projObj.pjConsts.datum_type = DatumType.PJD_3PARAM;
                }
            }
        }

        //add the default parameters defined in proj_def.dat 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddDefaultParaInProj(ProjType projObj, string projName)
        {
            // Reads the general section and then the section named after the projection, so both
            // sets of defaults are considered; if the file cannot be opened, no defaults are
            // added.
            FileStream fileStream = ComFunc.GetDefaultConfigFile("GISBaseInfo/proj_def.dat",
                                                                 FileAccess.Read);

            if (null != fileStream)
            {
                this.Set_Para(fileStream, "general", projObj);
                this.Set_Para(fileStream, projName, projObj);

                fileStream.Close();
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Scans the file for a line whose tag equals keyField and merges the name=value lines that
        /// follow it. An entry is skipped when it already exists with the same value, or when it is
        /// ellps and any t-prefixed lookup for datum, ellps, a, b, rf or f is true; every other
        /// entry goes to AppendParaToParas.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Set_Para(FileStream stream, string keyField, ProjType projObj)
        {
            bool lineValid = false;
            bool foundKeyField = false;

            // Rewinding lets the second call, for the projection section, scan from the start
            // after the general pass has reached the end.
            if (0 != stream.Position)
            {
                stream.Position = 0;
            }

            StreamReader sr = new StreamReader(stream);
            while (!sr.EndOfStream)
            {
                string tempStr = sr.ReadLine();

                // An invalid line also ends the current section, so the entries of a section must
                // be on consecutive lines.
                if (!LineValid(tempStr))
                {
                    lineValid = false;
                    foundKeyField = false;
                }
                else
                {
                    string param = ComFunc.GetTag(tempStr);
                    if( keyField == param )
                    {
                        foundKeyField = true;
                    }
                    else if(param.Contains("=") & foundKeyField)
                    {
                        // Splitting on '=' puts the name in [0] and the value in [1]; the
                        // t-prefixed lookup reports whether that name is already among the
                        // parameters.
                        string[] proStrList = param.Split('=');
                        if( ComFunc.GetParam(projObj.pjConsts.paras, ("t" + proStrList[0]),
                                ref projectionError).t)
                        {
                            // Same value already present: nothing to add.
                            if (proStrList[1] == projObj.pjConsts.paras[proStrList[0]])
                            {
                            }
                            else if ("ellps" == proStrList[0] &&
                                (ComFunc.GetParam(projObj.pjConsts.paras,
                                      "tdatum", ref projectionError).t ||
                                ComFunc.GetParam(projObj.pjConsts.paras, "tellps",
                                      ref projectionError).t ||
                                ComFunc.GetParam(projObj.pjConsts.paras, "ta",
                                      ref projectionError).t ||
                                ComFunc.GetParam(projObj.pjConsts.paras, "tb",
                                      ref projectionError).t ||
                                ComFunc.GetParam(projObj.pjConsts.paras, "trf",
                                      ref projectionError).t ||
                                ComFunc.GetParam(projObj.pjConsts.paras, "tf",
                                      ref projectionError).t ))
                            {
                            }
                            else // add to paras
                            {
                                GISDataOperation.AppendParaToParas(projObj.pjConsts.paras, param);
                            }
                       }
                       else if ("ellps" == proStrList[0] &&
                          (ComFunc.GetParam(projObj.pjConsts.paras,
                                "tdatum", ref projectionError).t ||
                          ComFunc.GetParam(projObj.pjConsts.paras,"tellps",
                                ref projectionError).t ||
                          ComFunc.GetParam(projObj.pjConsts.paras, "ta",
                                ref projectionError).t ||
                          ComFunc.GetParam(projObj.pjConsts.paras, "tb",
                                ref projectionError).t ||
                          ComFunc.GetParam(projObj.pjConsts.paras, "trf",
                                ref projectionError).t ||
                          ComFunc.GetParam(projObj.pjConsts.paras, "tf",
                                ref projectionError).t ))
                        {
                        }
                        else // add to paras
                        {
                            GISDataOperation.AppendParaToParas(projObj.pjConsts.paras, param);
                        }
                    }// end if( param.Contains("="))
                }// end if (LineValid)
            }
        }

        //Is line valid?
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LineValid(string lineStr)
        {
            // Empty lines, lines starting with '#' and lines starting with "<>" are invalid; the
            // empty check comes first, so Substring(0, 1) never runs on an empty string.
            bool isLineValid = false;
            
            if (!string.IsNullOrEmpty(lineStr) && "#" != lineStr.Substring(0, 1) &&
                !lineStr.StartsWith("<>", StringComparison.Ordinal))
            {
                isLineValid = true;
            }
  
            return isLineValid;
        }

        /// <summary>
        /// Sets to_meter and its reciprocal fr_meter; an explicit to_meter argument overrides the
        /// selected unit's ToMeter value, and with neither present both factors are 1.0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetToMeter(ProjectionUnit pjUnit,
             Dictionary<string, string> args, ProjType projObj)
        { 
            string toMeter = "";
            double gridWidthUnit = 1.0;
            if (null != pjUnit)
            {
                toMeter = pjUnit.toMeterValue;
            }

            if(args.ContainsKey("to_meter"))
            {
                toMeter = args["to_meter"];
            }

            if (!string.IsNullOrEmpty(toMeter) )
            {
                // Fraction form: both sides must parse as integers, so 1200/3937 gives about
                // 0.3048006; if either side fails to parse, the factor stays 1.0.
                if(toMeter.Contains("/"))
                {
                    int upper = 0;
                    int lower = 1;
                    string[] temp = toMeter.Split('/');
                    if (int.TryParse(temp[0], System.Globalization.NumberStyles.Number, 
                                   System.Globalization.NumberFormatInfo.InvariantInfo, out upper) &&
                        int.TryParse(temp[1], System.Globalization.NumberStyles.Number, 
                                   System.Globalization.NumberFormatInfo.InvariantInfo,out lower))
                    {
                        gridWidthUnit = (double)upper/lower;
                    }
                }
                else
                {
                    // Decimal form uses the invariant culture; text that is not a number throws
                    // FormatException.
                    gridWidthUnit = double.Parse(toMeter, 
                        System.Globalization.NumberFormatInfo.InvariantInfo);
                }

                projObj.pjConsts.to_meter = gridWidthUnit;
                // For example, to_meter 0.3048 gives fr_meter of about 3.28084.
                projObj.pjConsts.fr_meter = 1.0/projObj.pjConsts.to_meter;
            }
            else
            {
                projObj.pjConsts.to_meter = 1.0;
                projObj.pjConsts.fr_meter = 1.0;
            }
        }

        /// <summary>
        /// Returns 0.0 for a missing meridian or an empty definition; otherwise the definition is
        /// converted by Getvalue, which reports errors through projectionError.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double GetMeridianValue(ProjectionMeridians meri)
        {
            if (null == meri)
            {
                return 0.0;
            }

            string sValue = "";
            sValue = meri.defn;
            if (string.IsNullOrEmpty(sValue))
            {
                return 0.0;
            }
            else { return Getvalue(sValue, ref projectionError); }
        }

        /// <summary>
        /// Both meridian paths in _InitPjConst share this Dmstor conversion and report errors
        /// through the flag they pass in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double Getvalue(string meriDefn, ref int pj_Error)
        {
            return ComFunc.Dmstor(meriDefn, ref pj_Error);
        }

    }
}
