using System;
using System.Collections.Generic;
using System.Linq;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Reprojects coordinates between two spatial references given as PROJ4 strings, on the
    /// core's own projection engine (GISSystem).
    /// </summary>
    public class Proj4Projection : Projection
    {
        private const double DegreeToRadian = Math.PI / 180;

        private GISSystem gisSystem;
        private readonly Dictionary<string, ProjType> projTypes = new Dictionary<string, ProjType>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Proj4Projection"/> class without spatial references.
        /// </summary>
        public Proj4Projection()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Proj4Projection"/> class.
        /// </summary>
        /// <param name="sourceSpatialReference">The source spatial reference.</param>
        /// <param name="targetSpatialReference">The target spatial reference.</param>
        public Proj4Projection(SpatialReference sourceSpatialReference, SpatialReference targetSpatialReference)
            : base(sourceSpatialReference, targetSpatialReference)
        {
        }

        /// <summary>
        /// Gets a value indicating whether both spatial references are set and differ, so that
        /// coordinates change when converted.
        /// </summary>
        public override bool CanReproject
        {
            get
            {
                return SourceSpatialReference != null && !SourceSpatialReference.IsEmpty
                    && TargetSpatialReference != null && !TargetSpatialReference.IsEmpty
                    && SourceSpatialReference.Proj4.Trim() != TargetSpatialReference.Proj4.Trim();
            }
        }

        protected override GeoCoordinate[] ConvertToTargetCore(IEnumerable<GeoCoordinate> coordinates)
        {
            return Transform(coordinates, SourceSpatialReference, TargetSpatialReference);
        }

        protected override GeoCoordinate[] ConvertToSourceCore(IEnumerable<GeoCoordinate> coordinates)
        {
            return Transform(coordinates, TargetSpatialReference, SourceSpatialReference);
        }

        private GeoCoordinate[] Transform(IEnumerable<GeoCoordinate> coordinates, SpatialReference from, SpatialReference to)
        {
            GeoCoordinate[] input = coordinates.ToArray();
            if (!CanReproject)
            {
                return input;
            }

            // The system and the dictionary are built lazily, and the system keeps each call's error
            // (some projections their working values) in fields: parallel draws convert one at a time.
            lock (projTypes)
            {
                ProjType fromProjType = GetProjType(from.Proj4);
                ProjType toProjType = GetProjType(to.Proj4);

                // The engine takes and gives geographic coordinates in radians.
                double fromFactor = fromProjType.pjConsts.isLatlong ? DegreeToRadian : 1;
                double toFactor = toProjType.pjConsts.isLatlong ? DegreeToRadian : 1;
                ProjUV[] uv = input.Select(c => new ProjUV { u = c.X * fromFactor, v = c.Y * fromFactor }).ToArray();
                double[] z = new double[uv.Length];

                int error = gisSystem.Pj_Transform(fromProjType, toProjType, uv.Length, 1, uv, z);
                if (error != 0)
                {
                    throw new InvalidOperationException(string.Format("The coordinates cannot be reprojected from \"{0}\" to \"{1}\" (error {2}).", from.Proj4, to.Proj4, error));
                }

                return uv.Select(p => new GeoCoordinate(p.u / toFactor, p.v / toFactor)).ToArray();
            }
        }

        private ProjType GetProjType(string proj4)
        {
            if (gisSystem == null)
            {
                gisSystem = new GISSystem();
            }

            // Each definition is parsed once; the engine loads its tables in the GISSystem
            // constructor, so one system serves every definition of this projection.
            ProjType projType;
            if (!projTypes.TryGetValue(proj4, out projType))
            {
                projType = gisSystem.InitGISSystem(proj4);
                projTypes[proj4] = projType;
            }
            return projType;
        }
    }
}
